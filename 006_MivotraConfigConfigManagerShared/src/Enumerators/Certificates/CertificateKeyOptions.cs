/*
 * Key option flags; OnlyNCryptKeyFlag is the single set bit 0x40000.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateKeyOptions
{
    None = 0,
    OnlyNCryptKeyFlag = 0x40000
}
