/*
 * Reads one registry value named
 * as "winreg:HKEY_...\key\path\valueName". A missing key or value, another prefix or any error
 * gives the default. (Under Mono the registry is Mono's own store in the user's home.)
 */
using System;
using Microsoft.Win32;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class RegistryAccess
    {
        private const string Prefix = "winreg:";

        public static string GetValue(string path, string defaultValue)
        {
            try
            {
                if (path == null || !path.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
                    return defaultValue;
                string full = path.Substring(Prefix.Length);
                int lastSep = full.LastIndexOf('\\');
                if (lastSep < 0)
                    return defaultValue;
                string key = full.Substring(0, lastSep);
                string valueName = full.Substring(lastSep + 1);
                object value = Registry.GetValue(key, valueName, null);
                return value == null ? defaultValue : value.ToString();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
