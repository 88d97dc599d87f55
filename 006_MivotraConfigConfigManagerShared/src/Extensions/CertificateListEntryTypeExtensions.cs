/*
 * Reads CertificateListEntryType as a set of bit flags to classify a certificate list entry as
 * trusted or as busy with a pending operation.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

namespace Mivotra.Config.ConfigManager.Shared.Extensions
{
    public static class CertificateListEntryTypeExtensions
    {
        public static bool IsCertificateTrusted(this CertificateListEntryType entryType)
        {
            return entryType.HasFlag(CertificateListEntryType.Certificate) &&
                !entryType.HasFlag(CertificateListEntryType.PrivateKey);
        }

        public static bool IsInProgress(this CertificateListEntryType entryType)
        {
            // Any one of the three progress flags is enough to return true.
            return entryType.HasFlag(CertificateListEntryType.CertificateGenerationInProgress)
                || entryType.HasFlag(CertificateListEntryType.SigningRequestGenerationInProgress)
                || entryType.HasFlag(CertificateListEntryType.KeyDecryptionInProgress);
        }
    }
}
