/*
 * Finds or creates the self-signed certificate for the local web server and returns its
 * distinguished name and thumbprint. The certificate lives in the software key store for the
 * current user's personal store and is identified by a subject built from the Builder namespace. A
 * certificate that is near expiry or lacks the required usage is replaced, and after creating one
 * the method calls itself to load it from the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Threading.Tasks;
using Mivotra.Config.ConfigManager.WebAppsHost.Builders;
using Britetec.VidosLite.ConfigManager.Certificates;

namespace Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop
{
    internal class WebServerCertificate
    {
        internal static  StoreName StoreName { get; } = StoreName.My;
        internal static StoreLocation StoreLocation { get; } = StoreLocation.CurrentUser;
        internal static X509Certificate2 Certificate { get; private set; }
        
        internal static async Task<(string, string)> CertificateDetails()
        {
            // For a namespace A.B.C the subject becomes a-b-c-web-server.
            var subject = typeof(Builder).Namespace.ToLower()?.Replace(".", "-") + "-web-server";
            KeyStore store = Store.Instance.GetStore(Store.KeyLocation.SoftKeyStore, SoftwareKeyStore.GetTarget(StoreLocation, StoreName));            
            var keys = store.GetKeys();
            string certKeyId = null;
            bool deleteCert = false;
            
            foreach (KeyValuePair<string, CngKeyData> keyEntry in keys)
            {
                if (keyEntry.Value.Certificate != null)
                {
                    var cn = keyEntry.Value.Certificate.GetNameInfo(X509NameType.SimpleName, false);
                    // Names are compared ignoring case, and the first matching key is used even if
                    // later keys also match.
                    if (cn.Equals(subject, StringComparison.OrdinalIgnoreCase))
                    {
                        // A certificate that expires within the next day is treated as due for
                        // replacement.
                        if (keyEntry.Value.Certificate.NotAfter <= DateTime.UtcNow.AddDays(1))
                            deleteCert = true;
                        //the certificate also has to carry the server authentication usage
                        if (!HasServerAuthExtension(keyEntry.Value.Certificate))
                            deleteCert = true;
                        certKeyId = keyEntry.Key;
                        Certificate = keyEntry.Value.Certificate;
                        break;
                    }
                }
            }

            if (deleteCert)
            {
                store.DeleteKey(certKeyId);
                certKeyId = null;
            }

            if (string.IsNullOrEmpty(certKeyId))
            {                
                var purposes = new OidCollection();
                //add ServerAuth extension
                purposes.Add(new Oid("1.3.6.1.5.5.7.3.1"));
                var enhancedKeyUsageExtension = new X509EnhancedKeyUsageExtension(purposes, true);
                // Creates a 4096-bit RSA key and a certificate valid from now for one year, with
                // the server-auth usage as a critical extension, so the next lookup passes
                // HasServerAuthExtension.
                await Crypto.CreateSelfSignedCertificate(new X500DistinguishedName($"CN={subject}"),
                    store,
                    CngAlgorithm.Rsa,
                    4096,
                    string.Empty,
                    DateTime.Now.ToUniversalTime(),
                    DateTime.Now.AddYears(1), 
                    null, 
                    CngKeyUsages.Signing | CngKeyUsages.KeyAgreement, 
                    IntPtr.Zero,
                    new X509Extension[] { enhancedKeyUsageExtension });
                return await CertificateDetails();
            }
            // Certificate still holds the one found by the search, so callers can also read it
            // from the property.
            return ($"CN={subject}", Certificate?.Thumbprint);
        }
        
        private static bool HasServerAuthExtension(X509Certificate2 certificate)
        {
            // Only the first enhanced-key-usage extension is examined, and a certificate without
            // one fails, as does one whose list holds any purpose besides server authentication.
            if (certificate == null || certificate.Extensions == null) return false;

            // Find key usage purposes
            foreach (var extension in certificate.Extensions)
            {
                if (extension.Oid.Value == /*Enhanced Key Usage*/ "2.5.29.37")
                {
                    if (extension is X509EnhancedKeyUsageExtension ext)
                    {
                        // Having the ServerAuth OID as the only usage purpose.
                        if (ext.EnhancedKeyUsages.Cast<Oid>().Any(oid => "1.3.6.1.5.5.7.3.1" == oid.Value))
                            return ext.EnhancedKeyUsages.Count == 1;
                        // No proper usage purpose found
                        return false;
                    }
                    // Wrong X509 certificate extension
                    return false;
                }
            }
            // No Key Usage
            return false;
        }
    }
}
