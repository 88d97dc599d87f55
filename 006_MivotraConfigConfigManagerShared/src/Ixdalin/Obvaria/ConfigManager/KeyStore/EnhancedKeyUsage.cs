using System.Collections.Generic;

namespace Ixdalin.Obvaria.ConfigManager.KeyStore
{
    /// <summary>
    ///     This enumeration defines the various Enhanced Key Usage (EKU) certification
    ///     field values as defined by the "Internet X.509 Public Key Infrastructure
    ///     Certificate and Certificate Revocation List (CRL) Profile" document
    ///     from The Internet Society, May 2008.
    ///     <para>
    ///         Specifically this is Table 60 (Object Identifiers) in section 4.2.1.13
    ///         Extended Key Usage (pages 84-5).
    ///     </para>
    /// </summary>
    /// <remarks>
    ///     A V1 certificate class did not have an extension section nor Enhanced Key Usage value.
    /// </remarks>

    public static class EnhancedKeyUsage
    {
        /// <summary>
        /// TLS client certificate.
        /// </summary>
        public const string ClientAuth = "1.3.6.1.5.5.7.3.2";

        /// <summary>
        /// Used for Code Signing certificates.
        /// </summary>
        public const string CodeSign = "1.3.6.1.5.5.7.3.3";

        /// <summary>
        /// Email technical (email certificate).
        /// </summary>
        public const string EmailProtection = "1.3.6.1.5.5.7.3.4";

        /// <summary>
        /// Any Enhanced Key Usage.
        /// </summary>
        public const string Any = "2.5.29.37.0";

        /// <summary>
        /// TLS server certificate.
        /// </summary>
        public const string ServerAuth = "1.3.6.1.5.5.7.3.1";

        /// <summary>
        /// Time stamping.
        /// </summary>
        public const string TimeStamping = "1.3.6.1.5.5.7.3.8";

        /// <summary>
        /// OCSP signing.
        /// </summary>
        public const string OCSPSign = "1.3.6.1.5.5.7.3.9";

        /// <summary>
        /// Collection of known EKUs.
        /// </summary>
        public static readonly IDictionary<string, string> OIDs =
            new Dictionary<string, string>
            {
                { "ServerAuth", ServerAuth },
                { "ClientAuth", ClientAuth },
                { "CodeSign", CodeSign },
                { "EmailProtection", EmailProtection },
                { "TimeStamping", TimeStamping },
                { "OCSPSign", OCSPSign },
                { "Any", Any }
            };
    }
}
