/*
 * Ushort tags numbered 0 to 3 in order, with None fixed at 255.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateTagType : ushort
{
    CertificateSigningRequestKeyLabel = 0,
    Format,
    CertificateData,
    EntryType,
    None = 255
}
