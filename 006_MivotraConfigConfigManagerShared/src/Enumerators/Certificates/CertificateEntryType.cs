/*
 * Certificate entry kinds as single bits; AnyType, 0xff, covers every bit.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateEntryType : uint
{
    Certificate = 1,
    SigningRequest = 2,
    PrivateKey = 4,
    EncryptedKey = 8,
    AnyType = 0xff
};
