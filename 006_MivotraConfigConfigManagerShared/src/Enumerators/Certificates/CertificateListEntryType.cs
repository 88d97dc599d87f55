/*
 * Certificate list entry kinds as bit flags from 1 to 64, so several can be combined; AllList,
 * 255, sets every low-byte bit.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateListEntryType
{
    Certificate = 1,
    SigningRequest = 2,
    PrivateKey = 4,
    EncryptedPrivateKey = 8,
    CertificateGenerationInProgress = 16,
    SigningRequestGenerationInProgress = 32,
    KeyDecryptionInProgress = 64,
    AllList = 255
}
