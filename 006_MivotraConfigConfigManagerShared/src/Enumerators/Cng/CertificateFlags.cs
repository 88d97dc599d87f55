/*
 * Certificate flag values: None is 0, and NoCryptRelease is the single bit 1.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Cng;

public enum CertificateFlags
{
    None = 0,
    NoCryptRelease = 1
}
