/*
 * Progress operation kinds numbered 0, 3 and 4, matching CertificateRequestType, plus None at 255.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateProgressType : int
{
    CreatePKCS10CSR = 0,
    CreateSelfSignedCertificate = 3,
    DecryptPrivatekey = 4,
    None = 255
}
