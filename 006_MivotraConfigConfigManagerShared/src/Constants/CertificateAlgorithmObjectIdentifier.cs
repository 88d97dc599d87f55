/*
 * Dotted-string object identifiers for RSA and ECDSA signatures over SHA-1 and the SHA-2 hashes,
 * kept as constants so they can serve in switch labels.
 */
namespace Mivotra.Config.ConfigManager.Shared.Constants;

// Object identifiers of the signature algorithms (PKCS #1 / RFC 8017 and ANSI X9.62 / RFC 5758).
public static class CertificateAlgorithmObjectIdentifier
{
    public const string RSASignatureSHA1WithRSAEncryption = "1.2.840.113549.1.1.5";
    public const string RSASignatureSHA256WithRSAEncryption = "1.2.840.113549.1.1.11";
    public const string RSASignatureSHA384WithRSAEncryption = "1.2.840.113549.1.1.12";
    public const string RSASignatureSHA512WithRSAEncryption = "1.2.840.113549.1.1.13";

    /// <summary>
    /// The SHA-1 ECDSA identifier is one arc shorter than the SHA-2 ones, so no shared prefix
    /// covers all four.
    /// </summary>
    public const string ECDSASignatureSHA1 = "1.2.840.10045.4.1";
    public const string ECDSASignatureSHA256 = "1.2.840.10045.4.3.2";
    public const string ECDSASignatureSHA384 = "1.2.840.10045.4.3.3";
    public const string ECDSASignatureSHA512 = "1.2.840.10045.4.3.4";
}
