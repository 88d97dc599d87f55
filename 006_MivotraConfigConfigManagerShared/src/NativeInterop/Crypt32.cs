/*
 * P/Invoke declarations for certificate contexts, their properties, private key acquisition,
 * public key export and ASN.1 decoding; each one records the last Win32 error, which
 * Marshal.GetLastWin32Error reads after a false result.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Cng;
using Mivotra.Config.ConfigManager.Shared.Models;

namespace Mivotra.Config.ConfigManager.Shared.NativeInterop
{
    // crypt32.dll (Windows only)
    public static class Crypt32
    {
        /// <summary>
        /// The returned handle holds its own reference, and the input pointer stays the caller's to
        /// release.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern SafeCertContextHandle CertDuplicateCertificateContext(IntPtr pCertContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertFreeCertificateContext(IntPtr pCertContext);

        /// <summary>
        /// Call with pvData null to get the needed size in pcbData, then call again with a buffer
        /// that large.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertGetCertificateContextProperty(SafeCertContextHandle pCertContext, CertificateProperty dwPropId,
            [Out] byte[] pvData, ref int pcbData);

        /// <summary>
        /// pfCallerFreeProvOrNCryptKey tells whether the caller must release the key, and
        /// pdwKeySpec reports which kind of key was returned.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptAcquireCertificatePrivateKey(SafeCertContextHandle pCert, CertificateKeyOptions dwFlags,
            IntPtr pvReserved, out SafeNCryptKeyHandle phCryptProvOrNCryptKey, out int pdwKeySpec,
            [MarshalAs(UnmanagedType.Bool)] out bool pfCallerFreeProvOrNCryptKey);

        /// <summary>
        /// With pInfo zero the call only sets pcbInfo; allocate that many bytes and call again to
        /// get a CertPublicKeyInfo.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptExportPublicKeyInfoEx(IntPtr hCryptProvOrNCryptKey, uint dwKeySpec, uint dwCertEncodingType,
            [MarshalAs(UnmanagedType.LPStr)] string pszPublicKeyObjId, uint dwFlags, IntPtr pvAuxInfo, IntPtr pInfo, ref uint pcbInfo);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptDecodeObject(uint dwCertEncodingType, IntPtr lpszStructType, IntPtr pbEncoded, int cbEncoded,
            uint dwFlags, IntPtr pvStructInfo, ref uint pcbStructInfo);
    }
}
