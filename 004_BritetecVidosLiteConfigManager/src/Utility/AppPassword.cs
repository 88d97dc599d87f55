/*
 * Protection of the program's own
 * secrets for the current user (DPAPI; Mono keeps the user's key in the user's profile).
 */
using System.Security.Cryptography;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class AppPassword
    {
        public static byte[] DpapiProtect(byte[] data)
        {
            return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
        }

        public static byte[] DpapiUnprotect(byte[] data)
        {
            return ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
        }
    }
}
