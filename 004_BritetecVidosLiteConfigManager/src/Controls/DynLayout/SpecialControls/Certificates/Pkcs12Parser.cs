/*
 * Reads a password-protected PKCS#12 file with BouncyCastle and returns one KeyPair for each alias
 * that carries a certificate, a private key or both. The constructor only stores the path and the
 * password. Parse does all the reading inside SecureStringTools.Use, so the password is handled
 * only within that callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Security;
using Org.BouncyCastle.Pkcs;
using Britetec.VidosLite.ConfigManager.Utility;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Certificates
{
    public class Pkcs12Parser : IDisposable
    {
        private SecureString m_password = null;
        /// <summary>
        /// Only drops the parser's reference to the password; the SecureString itself is not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            m_password = null;
        }

        private string m_file = string.Empty;

        public Pkcs12Parser(string filePath, SecureString password)
        {
            m_file = filePath;
            m_password = password;
        }
        public List<KeyPair> Parse()
        {
            List<KeyPair> ret = new List<KeyPair>();

            SecureStringTools.Use(m_password, pass =>
            {
                Pkcs12Store pkcs12Store = new Pkcs12StoreBuilder().Build();
                using (var stream = new FileStream(m_file, FileMode.Open, FileAccess.Read))
                {
                    pkcs12Store.Load(stream, pass.ToArray());
                }


                // The alias, as UTF-8 bytes, becomes the pair's ID. The certificate is kept in its
                // encoded form, and the key as a DER-encoded PrivateKeyInfo.
                foreach (string alias in pkcs12Store.Aliases)
                {
                    KeyPair kp = new KeyPair(Encoding.UTF8.GetBytes(alias));

                    var certEntry = pkcs12Store.GetCertificate(alias);
                    if (certEntry != null)
                    {
                        kp.Certificate = certEntry.Certificate.GetEncoded();
                    }

                    var keyEntry = pkcs12Store.GetKey(alias);
                    if (keyEntry != null)
                    {
                        PrivateKeyInfo info = PrivateKeyInfoFactory.CreatePrivateKeyInfo(keyEntry.Key);
                        kp.Key = info.GetDerEncoded(); // pk8 format bytes
                    }

                    // Aliases that have neither a certificate nor a key are left out of the
                    // result.
                    if ((kp.Certificate != null) || (kp.Key != null))
                    { ret.Add(kp); }
                }
            });
            return ret;
        }
    }
}
