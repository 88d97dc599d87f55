/*
 * The Windows structures and
 * result codes that SignatureTool hands to WinVerifyTrust (wintrust.dll) and reads back from the
 * signer information (crypt32.dll), as the Windows SDK declares them, and the three levels of a
 * signature check. The calls exist on Windows only.
 */
using System;
using System.Runtime.InteropServices;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Invalid is 0, the enum's default, so a result that was never set reads as Invalid.
    /// </summary>
    internal enum SignatureValidationResult
    {
        Invalid,
        ValidFromUnknownCompany,
        ValidFromKnownCompany
    }

    internal sealed partial class SignatureTool
    {
        /// <summary>
        /// The values are unsigned so the 0x800B... codes fit without a cast; Success (0) is the
        /// only value that is not an error.
        /// </summary>
        private enum Result : uint
        {
            Success = 0,
            ProviderUnknown = 0x800B0001,
            ActionUnknown = 0x800B0002,
            SubjectFormUnknown = 0x800B0003,
            SubjectNotTrusted = 0x800B0004,
            FileNotSigned = 0x800B0100,
            SubjectCertExpired = 0x800B0101,
            UntrustedRoot = 0x800B0109,
            SubjectCertificateRevoked = 0x800B010C,
            SubjectExplicitlyDistrusted = 0x800B0111,
            SignatureOrFileCorrupt = 0x80096010
        }

        // WINTRUST_FILE_INFO
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private sealed class Info : IDisposable
        {
            /// <summary>
            /// Holds the size of this class's own marshalled layout, as the Windows structure's
            /// first member requires.
            /// </summary>
            private readonly uint cbStruct = (uint)Marshal.SizeOf(typeof(Info));
            /// <summary>
            /// An unmanaged UTF-16 copy of the path, owned by this object and freed by Dispose.
            /// </summary>
            private IntPtr pcwszFilePath;
            /// <summary>
            /// hFile and pgKnownSubject stay zero, so only the path names the file.
            /// </summary>
            private readonly IntPtr hFile = IntPtr.Zero;
            private readonly IntPtr pgKnownSubject = IntPtr.Zero;

            public Info(string filePath)
            {
                pcwszFilePath = Marshal.StringToHGlobalUni(filePath);
            }

            public void Dispose()
            {
                // Zeroing the pointer after freeing makes a second Dispose do nothing.
                if (pcwszFilePath != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pcwszFilePath);
                    pcwszFilePath = IntPtr.Zero;
                }
            }
        }

        // WINTRUST_DATA: no UI, no revocation check, one file.
        [StructLayout(LayoutKind.Sequential)]
        private sealed class Data : IDisposable
        {
            private readonly uint cbStruct = (uint)Marshal.SizeOf(typeof(Data));
            private readonly IntPtr pPolicyCallbackData = IntPtr.Zero;
            private readonly IntPtr pSIPClientData = IntPtr.Zero;
            private readonly uint dwUIChoice = 2;
            private readonly uint fdwRevocationChecks = 0;
            /// <summary>
            /// Selects the file member of the union, so pFile must point to a WINTRUST_FILE_INFO
            /// layout.
            /// </summary>
            private readonly uint dwUnionChoice = 1;
            private IntPtr pFile;
            /// <summary>
            /// With state action 0, no state handle is kept open after the call.
            /// </summary>
            private readonly uint dwStateAction = 0;
            private readonly IntPtr hWVTStateData = IntPtr.Zero;
            private readonly IntPtr pwszURLReference = IntPtr.Zero;
            private readonly uint dwProvFlags = 0x10;
            private readonly uint dwUIContext = 0;

            public Data(Info fileInfo)
            {
                // pFile gets its own unmanaged copy of the Info layout. That copy shares Info's
                // path pointer, so the Info must stay undisposed while this Data is in use.
                pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Info)));
                // false because the freshly allocated block holds no earlier structure to release.
                Marshal.StructureToPtr(fileInfo, pFile, false);
            }

            public void Dispose()
            {
                if (pFile != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pFile);
                    pFile = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// cbData bytes starting at pbData. The memory belongs to the unmanaged data the structure
        /// was read from.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPTOAPI_BLOB
        {
            public uint cbData;
            public IntPtr pbData;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_ALGORITHM_IDENTIFIER
        {
            public IntPtr pszObjId;
            public CRYPTOAPI_BLOB Parameters;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_ATTRIBUTES
        {
            /// <summary>
            /// cAttr CRYPT_ATTRIBUTE entries lie one after another from rgAttr on.
            /// </summary>
            public uint cAttr;
            public IntPtr rgAttr;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_ATTRIBUTE
        {
            public IntPtr pszObjId;
            /// <summary>
            /// cValue CRYPTOAPI_BLOB entries lie one after another from rgValue on.
            /// </summary>
            public uint cValue;
            public IntPtr rgValue;
        }

        /// <summary>
        /// Sequential layout keeps the fields in this order to match the unmanaged structure, so
        /// they must not be reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CMSG_SIGNER_INFO
        {
            public uint dwVersion;
            public CRYPTOAPI_BLOB Issuer;
            public CRYPTOAPI_BLOB SerialNumber;
            public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
            public CRYPT_ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;
            public CRYPTOAPI_BLOB EncryptedHash;
            public CRYPT_ATTRIBUTES AuthAttrs;
            public CRYPT_ATTRIBUTES UnauthAttrs;
        }
    }
}
