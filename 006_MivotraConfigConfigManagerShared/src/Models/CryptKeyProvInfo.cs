/*
 * Key provider info for native calls: the container and provider names marshal as wide strings,
 * followed by int fields and a parameter array pointer whose count sits in cProvParam.
 */
using System;
using System.Runtime.InteropServices;

namespace Mivotra.Config.ConfigManager.Shared.Models;

[StructLayout(LayoutKind.Sequential)]
public struct CryptKeyProvInfo
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pwszContainerName;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string pwszProvName;

    public int dwProvType;
    public int dwFlags;
    public int cProvParam;
    public IntPtr rgProvParam;
    public int dwKeySpec;
}
