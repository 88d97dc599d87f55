/*
 * Checks a BouncyCastle CMS signer against an X.509 certificate, and provides a certificate
 * through GetCertificate.
 */
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;

namespace Ixdalin.Trs.WebApp.Host.Services;

#pragma warning disable SA1600

public interface ISignatureVerifier
{
    bool Verify(SignerInformation signer, X509Certificate cert);
    X509Certificate GetCertificate();
}
