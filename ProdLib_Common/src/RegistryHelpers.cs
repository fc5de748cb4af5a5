using System;
using Microsoft.Win32;

namespace ProdLib_Common
{
    public static class RegistryHelpers
    {
        /// <summary>
        /// Reads a value under a key given with its hive, e.g.
        /// "hkey_local_machine\SOFTWARE\ProdLib\ProdLib" (hive names in any case). A missing hive,
        /// key or value, or a read error, gives defaultValue.
        /// </summary>
        public static object ReadRegistryValue(string keyPath, string valueName, object defaultValue)
        {
            try
            {
                int split = keyPath.IndexOf('\\');
                string hiveName = (split < 0 ? keyPath : keyPath.Substring(0, split)).ToUpperInvariant();
                string subKey = split < 0 ? "" : keyPath.Substring(split + 1);
                RegistryHive hive;
                switch (hiveName)
                {
                    case "HKEY_LOCAL_MACHINE": hive = RegistryHive.LocalMachine; break;
                    case "HKEY_CURRENT_USER": hive = RegistryHive.CurrentUser; break;
                    default: return defaultValue;
                }
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                using (RegistryKey key = baseKey.OpenSubKey(subKey))
                {
                    return key?.GetValue(valueName, defaultValue) ?? defaultValue;
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
