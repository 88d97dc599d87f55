/*
 * Tests of how CMSecurity.ValidateRemoteCertificate and a recorder device's
 * CustomHttpCertificateValidator decide trust, using PEM certificates kept as string constants and
 * parsed by Pem. WithBundledCa puts one CA into CMSecurity's private static s_trustedCAcerts list
 * by reflection and raises the verification level to Trusted. It then runs the check and, in a
 * finally block, puts the earlier level back and sets the list field to null. Each test builds its
 * certificates first and makes its trust assertions inside that window, except for the one
 * recorder assertion that must run without the product root.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Components.Tests
{
    /// <summary>The trust the program gives a server's certificate (CMSecurity), with a root CA that the program bundles.</summary>
    public class CertificateTrustTests
    {
        /// <summary>A self-signed CA certificate, "Bundled Test CA".</summary>
        internal const string CaCertificate = "-----BEGIN CERTIFICATE-----\n" +
            "MIIBzzCCATigAwIBAgIBATANBgkqhkiG9w0BAQsFADAaMRgwFgYDVQQDDA9CdW5k\nbGVkIFRlc3QgQ0EwIBcNMjAwMTAxMDAwMDAwWhgPMjEyMDAxMDEwMDAwMDBaMBox\n" +
            "GDAWBgNVBAMMD0J1bmRsZWQgVGVzdCBDQTCBnzANBgkqhkiG9w0BAQEFAAOBjQAw\ngYkCgYEAsJ93plYmaYCzqikAvjtO5nYgwX0rsMzWLczV4vbjwE9AiZikctpwma1B\n" +
            "3bc7n3742A4c+EEJPTYq7jVVOv3bHf4FGnB5jXBXOonWWXxpr7LRYvHXOliQ4ky5\nHXnbzoI2FK18Ixz4Bc8w1efHNsxKyUIQfilyB4q+Ly0Mzfcda3UCAwEAAaMjMCEw\n" +
            "DwYDVR0TAQH/BAUwAwEB/zAOBgNVHQ8BAf8EBAMCAQYwDQYJKoZIhvcNAQELBQAD\ngYEAa65XWMIfcfVjXNEvJxFxlAz+JqWBAfjP20I3nkzVnMcMOhsWo+ky4PVxLh4O\n" +
            "JlzhlGGw3qky75EHqd9cy00H2JxqdRviyKoK7/aD0Qf1plXLMqkwSMoHIP9rYYGj\nsoiYIrQt6NYwXAxeB7P8zt+fVdEPk1SefzgWPG7xdPGc3iI=\n" +
            "-----END CERTIFICATE-----\n";

        /// <summary>A certificate for other.example that the CA above issued.</summary>
        internal const string ServerCertificate = "-----BEGIN CERTIFICATE-----\n" +
            "MIIBxjCCAS+gAwIBAgIBAjANBgkqhkiG9w0BAQsFADAaMRgwFgYDVQQDDA9CdW5k\nbGVkIFRlc3QgQ0EwIBcNMjAwMTAxMDAwMDAwWhgPMjEyMDAxMDEwMDAwMDBaMBgx\n" +
            "FjAUBgNVBAMMDW90aGVyLmV4YW1wbGUwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJ\nAoGBANdasBlu9LWLpSl4QkiQBB7MuFHleJwu4ILIvP/h8xiHpslEfazCsGtJwWAu\n" +
            "Zs6AsWKyezWbiGBBTINldW0KLfhsf4wf/TyyWm1cTYUrgzTRL/7QLeJwgUhooQ01\n9jsxGcSWRT/HJaO1v23rhxbhvygJ25iIPsFUXX2RdT3i5HbnAgMBAAGjHDAaMBgG\n" +
            "A1UdEQQRMA+CDW90aGVyLmV4YW1wbGUwDQYJKoZIhvcNAQELBQADgYEAjpVSVhW9\naN32mRv5WwY4t93RKrSsIiM9FiD2vaAW2w4VpzxRcL/TRMHUIcEImXdk4uXW39wL\n" +
            "jR+CkQ+XPi9FuhTn5/jeuEFwxL0nL9J2ozWsu+imfoGjnbXHxtEs3nHJ7rC4Bm66\n07aEz1kU5DoH1u/B1aZxFJKSnpgYxPTnSVo=\n" +
            "-----END CERTIFICATE-----\n";

        /// <summary>A self-signed CA certificate named as the recorders' product root.</summary>
        private const string ProductRootCertificate = "-----BEGIN CERTIFICATE-----\n" +
            "MIICsTCCAhqgAwIBAgIBAzANBgkqhkiG9w0BAQsFADCBijELMAkGA1UEBhMCTkwx\nGDAWBgNVBAgMD1RoZSBOZXRoZXJsYW5kczESMBAGA1UEBwwJRWluZGhvdmVuMSYw\n" +
            "JAYDVQQKDB1JeGRhbGluIFNlY3VyaXR5IFN5c3RlbXMgQi5WLjEOMAwGA1UECwwF\nU1QtVlMxFTATBgNVBAMMDFByb2R1Y3QgUm9vdDAgFw0yMDAxMDEwMDAwMDBaGA8y\n" +
            "MTIwMDEwMTAwMDAwMFowgYoxCzAJBgNVBAYTAk5MMRgwFgYDVQQIDA9UaGUgTmV0\naGVybGFuZHMxEjAQBgNVBAcMCUVpbmRob3ZlbjEmMCQGA1UECgwdSXhkYWxpbiBT\n" +
            "ZWN1cml0eSBTeXN0ZW1zIEIuVi4xDjAMBgNVBAsMBVNULVZTMRUwEwYDVQQDDAxQ\ncm9kdWN0IFJvb3QwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBAMLoGWzvJyEO\n" +
            "7itu7bJmMc6cc+rgkp9dmQscRxqQuxQXSgna5NpdMjlOEeZ6KIqXL0kBbVg+0l3f\niKGAzCg8nFa8wOpHcs4wMGF14z6im8tnK9E0w8YzQAtvXooEotjA2iyEXbwJFQ1/\n" +
            "V5Ijjh3mmtxZJYAhISbqAVP+84S4Bpd7AgMBAAGjIzAhMA8GA1UdEwEB/wQFMAMB\nAf8wDgYDVR0PAQH/BAQDAgEGMA0GCSqGSIb3DQEBCwUAA4GBADPTEDDMbkga3Jvt\n" +
            "38y5yFwAsR94gpXjGqER9jBWGoddPwPltZB1sbAXpDzaBPcWO2SCp+U/L50/gsbn\nIkwWEFQxOq17KUfFevgNxj9Y5iheUcX0EvjZYLoguHql3ZwE90ONE1cu1BKmPhTK\n" +
            "Gha2R5xs5koZ8kfNfjIDbgOQAin5\n" +
            "-----END CERTIFICATE-----\n";

        /// <summary>A recorder's certificate that the CA above issued (subject CN=Product Root, naming no host).</summary>
        private const string RecorderCertificate = "-----BEGIN CERTIFICATE-----\n" +
            "MIICGDCCAYGgAwIBAgIBBDANBgkqhkiG9w0BAQsFADCBijELMAkGA1UEBhMCTkwx\nGDAWBgNVBAgMD1RoZSBOZXRoZXJsYW5kczESMBAGA1UEBwwJRWluZGhvdmVuMSYw\n" +
            "JAYDVQQKDB1JeGRhbGluIFNlY3VyaXR5IFN5c3RlbXMgQi5WLjEOMAwGA1UECwwF\nU1QtVlMxFTATBgNVBAMMDFByb2R1Y3QgUm9vdDAgFw0yMDAxMDEwMDAwMDBaGA8y\n" +
            "MTIwMDEwMTAwMDAwMFowFzEVMBMGA1UEAwwMUHJvZHVjdCBSb290MIGfMA0GCSqG\nSIb3DQEBAQUAA4GNADCBiQKBgQDYjCWUz13mBU3FCX/1K6XHRRJOwaxNgMVRIEg2\n" +
            "zZRdksO+kzLCdOgQ9uRKEdVTor72ODRDhXwMi6ldVd1C34KIHN18QzD4d4mFW8I4\n27fVTdYT03ZrQBtO/tZbNvdAsEWWCipYmRCN9WFN+/TL7af8ippWN/0fvLXVCc3W\n" +
            "+EtnYwIDAQABMA0GCSqGSIb3DQEBCwUAA4GBAG6e1f3S1cEm6L6wDN6xYqV6Rf3G\nhYAIj6qnTQbibXaEjTm53Qf4MApAgO0FO8JWbHwkutUUY4HFiROgea6zxfI+QY3c\n" +
            "wOvgKpJbf9KUFGFcnD9WMzp2C5oXOAQ4Ii2OvfD5KbFUUbnB/2s5cxXKDtTdcBqq\n3WL/6jZ/T/Rz4MA2\n" +
            "-----END CERTIFICATE-----\n";

        /// <summary>
        /// Hands the ASCII bytes of the whole PEM text, header and footer lines included, to the
        /// X509Certificate2 byte-array constructor, and every test parses its certificates through
        /// it.
        /// </summary>
        internal static X509Certificate2 Pem(string pem) => new X509Certificate2(Encoding.ASCII.GetBytes(pem));

        /// <summary>Runs check while ca is the root CA the program bundles, at the verification level Trusted.</summary>
        internal static void WithBundledCa(X509Certificate2 ca, Action check)
        {
            // Runs the shared test setup before CMSecurity's static state is read or replaced.
            TestEnvironment.Ensure();
            // GetField returns null if the private static field is not found by this exact name,
            // and the SetValue below would then throw before the check runs.
            FieldInfo bundled = typeof(CMSecurity).GetField("s_trustedCAcerts", BindingFlags.NonPublic | BindingFlags.Static);
            // The current level is read before it is changed so that the finally block can restore
            // it.
            var level = CMSecurity.CertificateVerificationLevel;
            // The list holds only the given CA, so during the check no other bundled root can
            // anchor a chain.
            bundled.SetValue(null, new List<X509Certificate2> { ca });
            CMSecurity.CertificateVerificationLevel = CMSecurity.X509CertificateVerification.Trusted;
            try
            {
                // A failing Assert inside check throws, and the finally block still restores the
                // level and clears the field, so later tests do not see this CA.
                check();
            }
            finally
            {
                CMSecurity.CertificateVerificationLevel = level;
                // Sets the list field to null rather than to an earlier value; no earlier value is
                // read above.
                bundled.SetValue(null, null);
            }
        }

        /// <summary>A bundled CA is a trust anchor for the host its certificate names, not for another host.</summary>
        [Fact]
        public void BundledRootDoesNotCoverAnotherHostsName()
        {
            // Both certificates are parsed outside the trust window; only the validation calls
            // need the bundled CA.
            X509Certificate2 ca = Pem(CaCertificate), server = Pem(ServerCertificate);
            WithBundledCa(ca, () =>
            {
                var result = CMSecurity.ValidateRemoteCertificate("https://127.0.0.1:2702", server, new[] { server, ca },
                    SslPolicyErrors.RemoteCertificateNameMismatch, null);
                Assert.Equal(CMSecurity.TrustLevel.NotTrusted, result.Trust);
                Assert.Contains("name mismatch", result.ErrorMessage);
                // Same certificate and chain, but the host other.example matches the certificate
                // and only RemoteCertificateChainErrors is passed. The bundled CA then anchors the
                // chain and the result is Trusted, so the name check, not the chain, decided the
                // first call.
                Assert.Equal(CMSecurity.TrustLevel.Trusted, CMSecurity.ValidateRemoteCertificate("https://other.example:2702", server,
                    new[] { server, ca }, SslPolicyErrors.RemoteCertificateChainErrors, null).Trust);
            });
        }

        /// <summary>A recorder's certificate is trusted when the bundled product root issued it, not for its issuer's name alone.</summary>
        [Fact]
        public void RecorderCertificateNeedsTheBundledProductRoot()
        {
            TestEnvironment.Ensure();
            X509Certificate2 root = Pem(ProductRootCertificate), recorder = Pem(RecorderCertificate);
            // The device is built only to reach its validator; its URL matches the one passed to
            // the validator calls below.
            var device = new DivarAN3k5kDevice(DeviceType.Unknown, "recorder", new Url("https://127.0.0.1:2703"));
            var errors = SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateChainErrors;
            // Runs before WithBundledCa, with no product root swapped in by this test, and expects
            // Applied to be false, so the issuer's name on its own does not make the custom
            // validator apply.
            Assert.False(device.CustomHttpCertificateValidator("https://127.0.0.1:2703", recorder, new[] { recorder }, errors).Applied);
            // With the product root bundled at level Trusted, the same call and the same error
            // flags give TrustLevel Trusted.
            WithBundledCa(root, () => Assert.Equal(CMSecurity.TrustLevel.Trusted,
                device.CustomHttpCertificateValidator("https://127.0.0.1:2703", recorder, new[] { recorder }, errors).TrustLevel));
        }
    }
}
