/*
 * Builds TLS validation callbacks that accept server certificates failing the platform checks when
 * they chain to one of two embedded root CA certificates. The callback tries the platform result
 * first, then CheckInternalCerts, then an optional extra callback. CheckInternalCerts converts
 * certificates to BouncyCastle form and checks signatures and validity periods itself. The roots
 * are loaded once from embedded PEM resources through a lazily created list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using X509 = System.Security.Cryptography.X509Certificates.X509Certificate;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

internal static class CertificateHelper
{

    internal static RemoteCertificateValidationCallback CreateRemoteCertificateValidationCallback(RemoteCertificateValidationCallback? additionalCallback = default)
    {
        // Order matters: the extra callback is consulted only when the platform reported errors
        // and no embedded root accepted the chain.
        return new RemoteCertificateValidationCallback(new Func<object, X509, X509Chain?, SslPolicyErrors, bool>((request, certificate, chain, sslPolicyErrors) =>
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors && CheckInternalCerts(certificate, chain))
            {
                return true;
            }

            if (additionalCallback != null && additionalCallback.Invoke(request, certificate, chain, sslPolicyErrors))
            {
                return true;
            }

            return false;
        }));
    }

    internal static Org.BouncyCastle.X509.X509Certificate? GetCertificateFromResource(string resourceName)
    {
        var certBuf = ResourcesHelper.GetEmbeddedResource(resourceName);
        using var stringReader = new StringReader(Encoding.UTF8.GetString(certBuf));
        using var reader = new PemReader(stringReader);
        // Only the first PEM object is read. Anything other than a certificate, including an empty
        // resource, throws instead of returning null.
        if (reader.ReadObject() is not Org.BouncyCastle.X509.X509Certificate cert)
        {
            throw new InvalidDataException("Failed to load the cert " + resourceName + " from PEM.");
        }

        return cert;
    }

    /// <summary>
    /// CA certificates used to validate the certificates used by the MivoTra cameras etc.
    /// Those CA certificates are normally pre-installed into the Window Cert-Store manually. On linux it comes with the image.
    /// </summary>
    /// <remarks>
    /// We will manually validate those certificates.
    /// This is needed because our whole MivoTra Azure-PKI infrastructure is not trusted by windows.
    /// </remarks>
    private static IReadOnlyList<Org.BouncyCastle.X509.X509Certificate> LoadCaCertificates()
    {
        var certs = new List<Org.BouncyCastle.X509.X509Certificate>();

        var certificate = GetCertificateFromResource("Test_CBS_Root_CA.pem");
        if (certificate != null)
        {
            certs.Add(certificate);
        }

        certificate = GetCertificateFromResource("Ixdalin_ST_Root_CA.pem");
        if (certificate != null)
        {
            certs.Add(certificate);
        }

        return certs;
    }

    /// <summary>
    /// Lazy with a factory loads the roots once in a thread-safe way. If loading throws, that
    /// exception is cached and rethrown on every later validation.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<Org.BouncyCastle.X509.X509Certificate>> InternalCaCertificates = new (LoadCaCertificates);

    private static bool CheckInternalCerts(X509? certificate, X509Chain? chain)
    {
        if (certificate == null)
        {
            return false;
        }

        var certParser = new X509CertificateParser();
        // The certificate is re-parsed from its raw DER bytes because signatures are verified with
        // BouncyCastle rather than the platform chain.
        var current = certParser.ReadCertificate(certificate.GetRawCertData());

        // Try with the leaf-certificate first
        if (!current.IsValidNow)
        {
            return false;
        }

        // A leaf signed directly by an embedded root is accepted without inspecting the chain.
        if (IsSignedByInternalCa(current))
        {
            return true;
        }

        if (chain == null)
        {
            return false;
        }

        // Then walk up the X509-Chain: each certificate has to be signed by the next one
        for (var i = 0; i < chain.ChainElements.Count; i++)
        {
            var issuer = certParser.ReadCertificate(chain.ChainElements[i].Certificate.GetRawCertData());
            // Chain elements run from leaf to root, so the leaf itself is skipped here. For [leaf,
            // intermediate, root], the intermediate must verify the leaf's signature and be valid
            // now, and it is accepted if an embedded root signed it. Otherwise the root is checked
            // against the intermediate in turn.
            if (issuer.Equals(current))
            {
                continue;
            }

            var issuerKeyUsage = issuer.GetKeyUsage();
            if (issuer.GetBasicConstraints() < 0 || (issuerKeyUsage != null && !issuerKeyUsage[5]))
            {
                return false;
            }

            if (!IsSignedBy(current, issuer))
            {
                return false;
            }

            current = issuer;
            if (!current.IsValidNow)
            {
                return false;
            }

            if (IsSignedByInternalCa(current))
            {
                return true;
            }
        }

        // Reached when no element was signed by an embedded root, even if every signature up the
        // chain verified.
        return false;
    }

    private static bool IsSignedBy(Org.BouncyCastle.X509.X509Certificate certificate, Org.BouncyCastle.X509.X509Certificate issuer)
    {
        try
        {
            // Verify throws on a bad signature or unusable key. Only those two exception types map
            // to false; others propagate.
            certificate.Verify(issuer.GetPublicKey());
            return true;
        }
        catch (InvalidKeyException)
        {
            return false;
        }
        catch (SignatureException)
        {
            return false;
        }
    }

    private static bool IsSignedByInternalCa(X509 systemCertificate)
    {
        // Convert the system certificate to BouncyCastle's X509Certificate
        var certParser = new X509CertificateParser();
        return IsSignedByInternalCa(certParser.ReadCertificate(systemCertificate.GetRawCertData()));
    }

    private static bool IsSignedByInternalCa(Org.BouncyCastle.X509.X509Certificate certificateX509)
    {
        // Verify the certificate against each internal root ca cert.
        // If one of them signed it, then we accept the certificate.
        foreach (var ca in InternalCaCertificates.Value)
        {
            // The first root whose key verifies the signature wins. With no roots loaded, the
            // method returns false.
            try
            {
                certificateX509.Verify(ca.GetPublicKey());
                return true;
            }
            catch (InvalidKeyException)
            {
                // try the next one
            }
            catch (SignatureException)
            {
                // try the next one
            }
        }

        return false;
    }
}
