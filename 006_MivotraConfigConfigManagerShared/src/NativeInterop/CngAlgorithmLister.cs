/*
 * Asks bcrypt.dll for every algorithm that supports any of seven operation classes and returns
 * their names. BCryptEnumAlgorithms hands back one native array of identifier structs, which is
 * read entry by entry and then released with BCryptFreeBuffer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace Mivotra.Config.ConfigManager.Shared.NativeInterop
{

    public static class CngAlgorithmLister
    {
        /// <summary>
        /// Mirrors the native identifier layout: a string pointer followed by two 32-bit values.
        /// Marshal.SizeOf is therefore 16 bytes in a 64-bit process and 12 in a 32-bit one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BCRYPT_ALGORITHM_IDENTIFIER
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszName;
            public uint dwClass;
            public uint dwFlags;
        }

        [DllImport("bcrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int BCryptEnumAlgorithms(
            uint dwAlgOperations,
            out uint pAlgCount,
            out IntPtr ppAlgList,
            uint dwFlags);

        [DllImport("bcrypt.dll")]
        private static extern int BCryptFreeBuffer(IntPtr pvBuffer);

        private const uint BCRYPT_CIPHER_OPERATION = 0x00000001;
        private const uint BCRYPT_HASH_OPERATION = 0x00000002;
        private const uint BCRYPT_ASYMMETRIC_ENCRYPTION_OPERATION = 0x00000004;
        private const uint BCRYPT_SECRET_AGREEMENT_OPERATION = 0x00000008;
        private const uint BCRYPT_SIGNATURE_OPERATION = 0x00000010;
        private const uint BCRYPT_RNG_OPERATION = 0x00000020;
        private const uint BCRYPT_KEY_DERIVATION_OPERATION = 0x00000040;

        public static IEnumerable<string> ListCngAlgorithms()
        {
            List<string> algorithms = new List<string>();

            // Combine all “primary” operations
            uint onlyPrimaryOps =
                BCRYPT_CIPHER_OPERATION |
                BCRYPT_HASH_OPERATION |
                BCRYPT_ASYMMETRIC_ENCRYPTION_OPERATION |
                BCRYPT_SECRET_AGREEMENT_OPERATION |
                BCRYPT_SIGNATURE_OPERATION |
                BCRYPT_RNG_OPERATION |
                BCRYPT_KEY_DERIVATION_OPERATION;

            // The combined mask is 0x7F. A nonzero status or a null list throws, and a negative
            // status prints as eight hex digits.
            int status = CngAlgorithmLister.BCryptEnumAlgorithms(onlyPrimaryOps, out uint algCount, out IntPtr algList, 0);

            if (status != 0 || algList == IntPtr.Zero)
            {
                throw new Exception($"BCryptEnumAlgorithms failed: 0x{status:X}");
            }

            try
            {
                int structSize = Marshal.SizeOf<BCRYPT_ALGORITHM_IDENTIFIER>();

                for (int i = 0; i < algCount; i++)
                {
                    // Entries are contiguous, so entry i starts at i times the struct size; with
                    // 16-byte entries, entry 2 begins at offset 32.
                    var ptr = IntPtr.Add(algList, i * structSize);
                    var algInfo = Marshal.PtrToStructure<BCRYPT_ALGORITHM_IDENTIFIER>(ptr);

                    algorithms.Add(algInfo.pszName);
                }
            }
            finally
            {
                // Runs even when marshaling an entry throws; names already read were copied into
                // managed strings.
                BCryptFreeBuffer(algList);
            }

            return algorithms;
        }
    }

}
