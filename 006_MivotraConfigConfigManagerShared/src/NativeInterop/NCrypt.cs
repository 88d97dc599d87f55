/*
 * P/Invoke declarations for enumerating CNG key storage providers, their algorithms and their
 * stored keys. Each returns a status code, zero on success, rather than setting the last Win32
 * error.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Mivotra.Config.ConfigManager.Shared.NativeInterop
{
    // ncrypt.dll (Windows only)
    public static class NCrypt
    {
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        public static extern int NCryptEnumKeys(SafeNCryptProviderHandle hProvider, string pszScope, out IntPtr ppKeyName,
            ref IntPtr ppEnumState, int dwFlags);

        [DllImport("ncrypt.dll")]
        public static extern int NCryptEnumAlgorithms(SafeNCryptProviderHandle hProvider, int dwAlgOperations, out int pdwAlgCount,
            out IntPtr ppAlgList, int dwFlags);

        [DllImport("ncrypt.dll")]
        public static extern int NCryptEnumStorageProviders(out int pdwProviderCount, out IntPtr ppProviderList, int dwFlags);

        /// <summary>
        /// Releases the buffers that the enumeration calls return through their out pointers.
        /// </summary>
        [DllImport("ncrypt.dll")]
        public static extern int NCryptFreeBuffer(IntPtr pvInput);
    }
}
