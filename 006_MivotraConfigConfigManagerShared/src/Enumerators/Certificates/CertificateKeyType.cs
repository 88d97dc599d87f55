/*
 * Key algorithm choices; the numbering does not follow key size, since RSA4096bit is 3 and
 * RSA3072bit is 4.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateKeyType : uint
{
    RSA1024bit = 0,
    RSA2048bit = 1,
    EllipticCurveP256 = 2,
    RSA4096bit = 3,
    RSA3072bit = 4
};
