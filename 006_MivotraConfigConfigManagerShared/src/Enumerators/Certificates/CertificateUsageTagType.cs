/*
 * Ushort tags: CertUsageID 0, CertificateKeyLabel 1, None 255.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateUsageTagType : ushort
{
    CertUsageID = 0,
    CertificateKeyLabel = 1,
    None = 255
}
