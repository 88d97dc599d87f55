using System.Collections.Generic;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Components.Tests
{
    /// <summary>The trust the program gives a server's certificate (CMSecurity), with a root CA that the program bundles.</summary>
    public class CertificateTrustTests
    {
        /// <summary>A self-signed CA certificate, "Bundled Test CA".</summary>
        private const string CaCertificate = "-----BEGIN CERTIFICATE-----\n" +
            "MIIBzzCCATigAwIBAgIBATANBgkqhkiG9w0BAQsFADAaMRgwFgYDVQQDDA9CdW5k\nbGVkIFRlc3QgQ0EwIBcNMjAwMTAxMDAwMDAwWhgPMjEyMDAxMDEwMDAwMDBaMBox\n" +
            "GDAWBgNVBAMMD0J1bmRsZWQgVGVzdCBDQTCBnzANBgkqhkiG9w0BAQEFAAOBjQAw\ngYkCgYEAsJ93plYmaYCzqikAvjtO5nYgwX0rsMzWLczV4vbjwE9AiZikctpwma1B\n" +
            "3bc7n3742A4c+EEJPTYq7jVVOv3bHf4FGnB5jXBXOonWWXxpr7LRYvHXOliQ4ky5\nHXnbzoI2FK18Ixz4Bc8w1efHNsxKyUIQfilyB4q+Ly0Mzfcda3UCAwEAAaMjMCEw\n" +
            "DwYDVR0TAQH/BAUwAwEB/zAOBgNVHQ8BAf8EBAMCAQYwDQYJKoZIhvcNAQELBQAD\ngYEAa65XWMIfcfVjXNEvJxFxlAz+JqWBAfjP20I3nkzVnMcMOhsWo+ky4PVxLh4O\n" +
            "JlzhlGGw3qky75EHqd9cy00H2JxqdRviyKoK7/aD0Qf1plXLMqkwSMoHIP9rYYGj\nsoiYIrQt6NYwXAxeB7P8zt+fVdEPk1SefzgWPG7xdPGc3iI=\n" +
            "-----END CERTIFICATE-----\n";

        /// <summary>A certificate for other.example that the CA above issued.</summary>
        private const string ServerCertificate = "-----BEGIN CERTIFICATE-----\n" +
            "MIIBxjCCAS+gAwIBAgIBAjANBgkqhkiG9w0BAQsFADAaMRgwFgYDVQQDDA9CdW5k\nbGVkIFRlc3QgQ0EwIBcNMjAwMTAxMDAwMDAwWhgPMjEyMDAxMDEwMDAwMDBaMBgx\n" +
            "FjAUBgNVBAMMDW90aGVyLmV4YW1wbGUwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJ\nAoGBANdasBlu9LWLpSl4QkiQBB7MuFHleJwu4ILIvP/h8xiHpslEfazCsGtJwWAu\n" +
            "Zs6AsWKyezWbiGBBTINldW0KLfhsf4wf/TyyWm1cTYUrgzTRL/7QLeJwgUhooQ01\n9jsxGcSWRT/HJaO1v23rhxbhvygJ25iIPsFUXX2RdT3i5HbnAgMBAAGjHDAaMBgG\n" +
            "A1UdEQQRMA+CDW90aGVyLmV4YW1wbGUwDQYJKoZIhvcNAQELBQADgYEAjpVSVhW9\naN32mRv5WwY4t93RKrSsIiM9FiD2vaAW2w4VpzxRcL/TRMHUIcEImXdk4uXW39wL\n" +
            "jR+CkQ+XPi9FuhTn5/jeuEFwxL0nL9J2ozWsu+imfoGjnbXHxtEs3nHJ7rC4Bm66\n07aEz1kU5DoH1u/B1aZxFJKSnpgYxPTnSVo=\n" +
            "-----END CERTIFICATE-----\n";

        /// <summary>A bundled CA is a trust anchor for the host its certificate names, not for another host.</summary>
        [Fact]
        public void BundledRootDoesNotCoverAnotherHostsName()
        {
            TestEnvironment.Ensure();
            var ca = new X509Certificate2(Encoding.ASCII.GetBytes(CaCertificate));
            var server = new X509Certificate2(Encoding.ASCII.GetBytes(ServerCertificate));
            FieldInfo bundled = typeof(CMSecurity).GetField("s_trustedCAcerts", BindingFlags.NonPublic | BindingFlags.Static);
            var level = CMSecurity.CertificateVerificationLevel;
            bundled.SetValue(null, new List<X509Certificate2> { ca });
            CMSecurity.CertificateVerificationLevel = CMSecurity.X509CertificateVerification.Trusted;
            try
            {
                var result = CMSecurity.ValidateRemoteCertificate("https://127.0.0.1:2702", server, new[] { server, ca },
                    SslPolicyErrors.RemoteCertificateNameMismatch, null);
                Assert.Equal(CMSecurity.TrustLevel.NotTrusted, result.Trust);
                Assert.Contains("name mismatch", result.ErrorMessage);
                Assert.Equal(CMSecurity.TrustLevel.Trusted, CMSecurity.ValidateRemoteCertificate("https://other.example:2702", server,
                    new[] { server, ca }, SslPolicyErrors.RemoteCertificateChainErrors, null).Trust);
            }
            finally
            {
                CMSecurity.CertificateVerificationLevel = level;
                bundled.SetValue(null, null);
            }
        }
    }
}
