/*
 * Certificate encoding formats: Base64PEM is 0, DER 1, PKCS12 2.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateFormatType : uint
{
    Base64PEM,
    DER,
    PKCS12
};
