/*
 * Certificate checks of the trusted
 * certificates CMSecurity loads from the program's resources.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class CertificateCache
    {
        /// <summary>True when the certificate's basic constraints mark it as a certificate authority.</summary>
        public static bool IsCA(X509Certificate2 cert)
        {
            return cert.Extensions.OfType<X509BasicConstraintsExtension>().Any(e => e.CertificateAuthority);
        }
    }
}
