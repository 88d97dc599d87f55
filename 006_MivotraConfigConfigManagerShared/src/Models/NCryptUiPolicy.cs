/*
 * UI policy for CNG key calls in sequential Unicode layout: a version, protection flags typed as
 * CngUIProtectionLevels, and three strings marshaled as LPWStr.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Mivotra.Config.ConfigManager.Shared.Models;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct NCryptUiPolicy
{
    public int dwVersion;
    public CngUIProtectionLevels dwFlags;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string pszCreationTitle;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string pszFriendlyName;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string pszDescription;
}
