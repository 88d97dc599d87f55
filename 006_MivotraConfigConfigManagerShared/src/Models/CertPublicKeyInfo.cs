/*
 * Sequential layouts mirror the native structures field for field, so reordering the fields breaks
 * marshalling.
 */
using System;
using System.Runtime.InteropServices;

namespace Mivotra.Config.ConfigManager.Shared.Models;

// CERT_PUBLIC_KEY_INFO as CryptExportPublicKeyInfoEx fills it.
[StructLayout(LayoutKind.Sequential)]
public struct CertPublicKeyInfo
{
    public CryptAlgorithmIdentifier Algorithm;
    public CryptBitBlob PublicKey;
}

// CRYPT_BIT_BLOB
[StructLayout(LayoutKind.Sequential)]
public struct CryptBitBlob
{
    public uint cbData;
    /// <summary>
    /// This is an unmanaged pointer to cbData bytes, and the struct does not own that memory.
    /// </summary>
    public IntPtr pbData;
    public uint cUnusedBits;
}
