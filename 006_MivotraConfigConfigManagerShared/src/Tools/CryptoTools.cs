/*
 * Independent helpers for certificates, keys and smart cards. They enumerate NCrypt storage
 * providers, load certificate files, and map hash names to framework algorithm types. They also
 * build the strings used for subject names, key formats, ATR bytes and reader scopes. None of them
 * share state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Mivotra.Config.ConfigManager.Shared.NativeInterop;

namespace Mivotra.Config.ConfigManager.Shared.Tools
{
    public static class CryptoTools
    {
        #region Consts

        /// <summary>
        /// Each element is a single storage flag rather than a combination, listed with the machine
        /// set first.
        /// </summary>
        public static readonly X509KeyStorageFlags[] KeySets =
        {
            X509KeyStorageFlags.MachineKeySet, X509KeyStorageFlags.DefaultKeySet, X509KeyStorageFlags.PersistKeySet,
            X509KeyStorageFlags.UserKeySet
        };

        #endregion

        #region Properties

        public static IEnumerable<string> StorageProviders
        {
            get
            {
                List<string> providers = new List<string>();
                // Enumerates afresh on every read of the property.
                NCrypt.NCryptEnumStorageProviders(out int count, out IntPtr list, 0);

                for (int index = 0; index < count; index++)
                {
                    // Each native provider entry holds two string pointers, name then comment, so
                    // the stride is twice the pointer size and only the first pointer is read; in
                    // a 64-bit process, entry 3 starts at offset 48.
                    IntPtr ptr = Marshal.ReadIntPtr(list, Marshal.SizeOf(typeof(IntPtr)) * 2 * index);
                    providers.Add(Marshal.PtrToStringUni(ptr));
                }

                NCrypt.NCryptFreeBuffer(list);

                return providers;
            }
        }

        #endregion Properties

        #region Methods

        public static X509Certificate2 GetCertificateFromFile(string path, SecureString password = null)
        {
            if (!File.Exists(path))
            {
                throw new Exception("File not found");
            }

            // Exportable lets the loaded private key be exported later; a null password is passed
            // through for files that have none.
            return new X509Certificate2(path, password, X509KeyStorageFlags.Exportable);
        }

        public static HashAlgorithmName GetHashAlgorithmName(string hashName)
        {
            // Matching is exact and case sensitive: "sha256", an unknown name or null all fall to
            // the default and give SHA256.
            switch (hashName)
            {
                case "MD5":
                    return HashAlgorithmName.MD5;
                case "SHA1":
                    return HashAlgorithmName.SHA1;
                case "SHA384":
                    return HashAlgorithmName.SHA384;
                case "SHA512":
                    return HashAlgorithmName.SHA512;
                case "SHA256":
                    return HashAlgorithmName.SHA256;
                default:
                    return HashAlgorithmName.SHA256;
            }
        }

        public static CngAlgorithm GetCngAlgorithm(string hashName)
        {
            // Uses the same name table and SHA256 fallback as GetHashAlgorithmName, so both
            // methods agree for any input.
            switch (hashName)
            {
                case "MD5":
                    return CngAlgorithm.MD5;
                case "SHA1":
                    return CngAlgorithm.Sha1;
                case "SHA384":
                    return CngAlgorithm.Sha384;
                case "SHA512":
                    return CngAlgorithm.Sha512;
                case "SHA256":
                    return CngAlgorithm.Sha256;
                default:
                    return CngAlgorithm.Sha256;
            }
        }

        /// <summary>
        /// Gets XCN format subject name
        /// </summary>
        public static string GetCertificateSubjectName(
            string commonName,
            string organizationName = null,
            string organizationUnitName = null,
            string localityName = null,
            string stateOrProvinceName = null,
            string countryName = null)
        {
            // Parts are joined by spaces in CN, O, OU, L, S, C order. Null parts are dropped but
            // empty strings stay. For example, ("web", "Org", null, null, null, "DE") gives
            // "CN=web O=Org C=DE". Values go in as given, without quoting.
            return string.Join(" ", new[] {
                    "CN=" + commonName,
                    organizationName != null ? "O=" + organizationName : null,
                    organizationUnitName != null ? "OU=" + organizationUnitName : null,
                    localityName != null ? "L=" + localityName : null,
                    stateOrProvinceName != null ? "S=" + stateOrProvinceName : null,
                    countryName != null ? "C=" + countryName : null
                }.Where(part => part != null));
        }

        public static bool IsCertificateProviderTPM(string providerName)
        {
            // Case-insensitive substring test: any name containing "platform" or "tpm" in any case
            // matches, and a null name throws NullReferenceException.
            return providerName.ToUpperInvariant().Contains("PLATFORM") || providerName.ToUpperInvariant().Contains("TPM");
        }

        public static string GetCertificateKeyFormat(
            string algorithm,
            string length)
        {
            // Example: ("RSA", "2048") gives "RSA_2048"; the int overload produces the same text
            // for 2048.
            return algorithm + "_" + length;
        }

        public static string GetCertificateKeyFormat(
            string algorithm,
            int length)
        {
            return string.Format("{0}_{1}", algorithm, length);
        }

        public static string GetCertificateKeyFormat(
            string enhanced,
            string algorithm,
            string length)
        {
            return enhanced + "_" + algorithm + "_" + length;
        }

        /// <summary>
        /// We need to convert byte[] to convert string to avoid having just "System.Byte[]".
        /// Now looks like:
        /// "3B-F2-18-00-02-22-25-89-F0-F7-10-60-00-00-00-00-01-68"
        /// </summary>
        public static string GetATR(byte[] bytes)
        {
            // BitConverter writes uppercase hex pairs joined by hyphens, e.g. {0x3B, 0xF2} gives
            // "3B-F2"; null yields an empty string.
            return BitConverter.ToString(bytes ?? Array.Empty<byte>());
        }

        /// <summary>
        /// Scope format: \\.\SCReader Name\
        /// </summary>
        public static string GetScopeFromReader(string readerName)
        {
            if (string.IsNullOrEmpty(readerName))
            {
                return null;
            }

            // Example: "Reader 1" gives \\.\Reader 1\ ; null or empty input returns null rather
            // than a bare prefix.
            return $"\\\\.\\{readerName}\\";
        }

        #endregion Methods
    }
}
