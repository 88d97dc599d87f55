/*
 * Native algorithm identifier: an ANSI OID string, then a byte count and a pointer to parameter
 * bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Mivotra.Config.ConfigManager.Shared.Models;

[StructLayout(LayoutKind.Sequential)]
public struct CryptAlgorithmIdentifier
{
    [MarshalAs(UnmanagedType.LPStr)]
    public string pszObjId;

    public int cbData;
    public IntPtr pbData;
}
