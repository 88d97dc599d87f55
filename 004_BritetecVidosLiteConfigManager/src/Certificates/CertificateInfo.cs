/*
 * Wraps a certificate and, when it is built, parses the certificate's subject into a name-to-value
 * dictionary by splitting on commas. Each fragment with an inner equals sign starts an entry, and
 * other fragments are added to the latest one. Subject stays null when the certificate is null.
 */
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public class CertificateInfo
    {
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 m_certificate;
        private Dictionary<string, string> m_subject;

        public System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate
        {
            get { return this.m_certificate; }
        }

        public Dictionary<string, string> Subject
        {
            get { return this.m_subject; }
        }

        public CertificateInfo(System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
        {
            this.m_certificate = cert;
            if (cert != null)
            {
                InitSubject(cert.Subject);
            }
        }

        private void InitSubject(string subject)
        {
            this.m_subject = new Dictionary<string, string>();

            string[] subitems = subject.Split(',');
            string attributename = null;

            foreach (string item in subitems)
            {
                int ixEqual = item.IndexOf('=');

                // The equals sign must be neither first nor last, so "CN=" or "=x" count as
                // continuation text. A repeated name overwrites its earlier value.
                if (ixEqual > 0 && ixEqual < (item.Length - 1))
                {
                    string name = item.Substring(0, ixEqual).Trim();
                    string attribute = item.Substring(ixEqual + 1).Trim();

                    attributename = name;

                    this.m_subject[name] = attribute;
                }
                else if (attributename != null)
                {
                    char[] trimchars = new char[] { '"', ' ' };
                    // Fragments before any name are dropped. For "O=A, B", the fragment " B" turns
                    // "A" into "A, B", and trimming touches only the ends of the joined string.
                    this.m_subject[attributename] = (this.m_subject[attributename] + "," + item).Trim(trimchars);
                }
            }
        }
    }
}
