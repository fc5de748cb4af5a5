using System;

namespace ProdLib_Common
{
    /// <summary>
    /// The version of the product's common library, which is what the programs report to the
    /// update server.
    /// </summary>
    public static class SolriTiaVersion
    {
        public static Version GetVersion()
        {
            return typeof(SolriTiaVersion).Assembly.GetName().Version;
        }

        public static string GetVersionString()
        {
            return GetVersion().ToString();
        }
    }
}
