using System;
using System.Security.Cryptography;
using System.Text;

namespace Mivotra.Config.ConfigManager.WebAppsHost
{
    /// <summary>
    /// Tools for (deterministic) Guids
    /// </summary>
    public static class GuidTools
    {
        public static Guid GuidFromStringHash(string input)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
                // Use the first 16 bytes (128 bits) from the hash
                byte[] guidBytes = new byte[16];
                Array.Copy(hash, guidBytes, 16);

                // Set the version and variant bits to make it RFC-conform
                guidBytes[8] = (byte)((guidBytes[8] & 0x3F) | 0x80); // variant bits
                guidBytes[7] = (byte)((guidBytes[7] & 0x0F) | 0x80); // version 8 (custom)
                return new Guid(guidBytes);
            }
        }

        public static bool IsRfc4122Conform(Guid guid)
        {
            byte[] b = guid.ToByteArray();

            // Variant check
            bool variantOk = (b[8] & 0xC0) == 0x80; // only 0x80 allowed for RFC 4122

            // Version check (high nibble of byte[7])
            int version = (b[7] & 0xF0) >> 4;
            bool versionOk = version >= 1 && version <= 5 || version == 8; // version 8 = custom

            return variantOk && versionOk;
        }        
    }
}
