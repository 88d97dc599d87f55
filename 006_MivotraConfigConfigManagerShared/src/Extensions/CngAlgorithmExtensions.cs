/*
 * Maps CNG hash algorithms to the object identifier of an RSA or ECDSA signature, and classifies a
 * CngAlgorithm by passing its name string to the checks in CngAlgorithmName. GetSigAlgOID picks a
 * branch by key type first and then by hash. The Is* helpers add no logic of their own.
 */
using System.Security.Cryptography;
using Mivotra.Config.ConfigManager.Shared.Constants;

namespace Mivotra.Config.ConfigManager.Shared.Extensions
{
    public static class CngAlgorithmExtensions
    {
        /// <summary>
        /// isRSA chooses the RSA family and false chooses ECDSA. Each == on CngAlgorithm compares
        /// the algorithm name, so an instance built from the string "SHA256" matches
        /// CngAlgorithm.Sha256.
        /// </summary>
        public static string GetSigAlgOID(this CngAlgorithm algorithm, bool isRSA)
        {
            if (isRSA)
            {
                if (algorithm == CngAlgorithm.Sha1)
                {
                    return CertificateAlgorithmObjectIdentifier.RSASignatureSHA1WithRSAEncryption;
                }
                else if (algorithm == CngAlgorithm.Sha256)
                {
                    return CertificateAlgorithmObjectIdentifier.RSASignatureSHA256WithRSAEncryption;
                }
                else if (algorithm == CngAlgorithm.Sha384)
                {
                    return CertificateAlgorithmObjectIdentifier.RSASignatureSHA384WithRSAEncryption;
                }
                else if (algorithm == CngAlgorithm.Sha512)
                {
                    return CertificateAlgorithmObjectIdentifier.RSASignatureSHA512WithRSAEncryption;
                }
            }
            else
            {
                // Hashes other than SHA-1/256/384/512, such as CngAlgorithm.MD5, pass through both
                // branches to the final return even when isRSA is false; for example, (MD5, false)
                // yields the RSA SHA-256 identifier.
                if (algorithm == CngAlgorithm.Sha1)
                {
                    return CertificateAlgorithmObjectIdentifier.ECDSASignatureSHA1;
                }
                else if (algorithm == CngAlgorithm.Sha256)
                {
                    return CertificateAlgorithmObjectIdentifier.ECDSASignatureSHA256;
                }
                else if (algorithm == CngAlgorithm.Sha384)
                {
                    return CertificateAlgorithmObjectIdentifier.ECDSASignatureSHA384;
                }
                else if (algorithm == CngAlgorithm.Sha512)
                {
                    return CertificateAlgorithmObjectIdentifier.ECDSASignatureSHA512;
                }
            }

            // Default to SHA-256 with RSA
            return CertificateAlgorithmObjectIdentifier.RSASignatureSHA256WithRSAEncryption;
        }

        /// <summary>
        /// Each Is* helper forwards algorithm.Algorithm, the plain name string, so its result
        /// depends entirely on CngAlgorithmName's rules for that string.
        /// </summary>
        public static bool IsDSA(this CngAlgorithm algorithm)
        {
            return CngAlgorithmName.IsDSA(algorithm.Algorithm);
        }

        public static bool IsEC(this CngAlgorithm algorithm)
        {
            return CngAlgorithmName.IsEC(algorithm.Algorithm);
        }

        public static bool IsECDH(this CngAlgorithm algorithm)
        {
            return CngAlgorithmName.IsECDH(algorithm.Algorithm);
        }

        public static bool IsECDSA(this CngAlgorithm algorithm)
        {
            return CngAlgorithmName.IsECDSA(algorithm.Algorithm);
        }

        public static bool IsMD5(this CngAlgorithm algorithm)
        {
            return CngAlgorithmName.IsMD5(algorithm.Algorithm);
        }

        public static bool IsRSA(this CngAlgorithm algorithm)
        {
            return CngAlgorithmName.IsRSA(algorithm.Algorithm);
        }

        public static bool IsSHA(this CngAlgorithm algorithm)
        {
            return CngAlgorithmName.IsSHA(algorithm.Algorithm);
        }
    }
}
