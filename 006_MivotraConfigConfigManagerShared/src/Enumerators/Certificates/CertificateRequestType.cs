/*
 * Request kinds with the same numbers 0, 3 and 4 as CertificateProgressType.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateRequestType : uint
{
    CreatePKCS10CSR = 0,
    CreateSelfSignedCertificate = 3,
    DecryptPrivateKey = 4
};
