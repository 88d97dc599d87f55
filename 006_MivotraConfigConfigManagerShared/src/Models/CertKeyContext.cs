/*
 * Sequential layout keeps field order for native marshaling: a size, an NCrypt key handle, and the
 * key spec as an int-sized enum.
 */
using System;
using System.Runtime.InteropServices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

namespace Mivotra.Config.ConfigManager.Shared.Models;

[StructLayout(LayoutKind.Sequential)]
public struct CertKeyContext
{
    public int cbSize;
    public IntPtr hNCryptKey;
    public CertificateKeySpecType dwKeySpec;
}
