using System;
using System.Globalization;
using Application = Bricscad.ApplicationServices.Application;

namespace ProdLib_BcadExtension
{
    public static class BcadTools
    {
        /// <summary>
        /// The running BricsCAD's version: cadMajor is the major version (24 for 24.2.03), cadMinor
        /// the major and minor version as one number (24.2).
        /// </summary>
        public static void ReadBcadVersion(out decimal cadMajor, out decimal cadMinor)
        {
            System.Version version = Application.Version;
            cadMajor = version.Major;
            cadMinor = decimal.Parse(version.Major + "." + version.Minor, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// ElreRia.Helpers.VerifyFileCertificate as a test: true when the file passes (or its supplier
        /// needs no signing), false when the check throws.
        /// </summary>
        public static bool VerifyFileCertificate(string filePath, string supplierGuid, bool verbose)
        {
            try
            {
                ElreRia.Helpers.VerifyFileCertificate(filePath, supplierGuid, verbose);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
