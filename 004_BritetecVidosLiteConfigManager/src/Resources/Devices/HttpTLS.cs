using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>TLS details of a device connection: certificates seen, TLS version and the user's trust exception.</summary>
    public interface ITLS
    {
        event Action CertificateExceptionAdded;

        IEnumerable<X509Certificate2> ClientCertificate { get; }
        IEnumerable<X509Certificate2> ServerCertificate { get; }
        Version Version { get; }

        void AddServerCertificate(X509Certificate2 certificate);
        void Clear();

        /// <summary>True when the user trusts the server certificates by an exception; changed tells that the certificate differs from the one excepted.</summary>
        bool TrustException(out bool changed);
    }

    /// <summary>TLS details of an HTTPS connection: the server certificates the connection reported.</summary>
    public class HttpTLS : ITLS
    {
        protected IDevice m_device;
        protected List<X509Certificate2> m_clientCerts = new List<X509Certificate2>();
        protected List<X509Certificate2> m_serverCerts = new List<X509Certificate2>();

        public event Action CertificateExceptionAdded;

        public HttpTLS(IDevice device, X509Certificate2 serverCertificate)
        {
            m_device = device;
            if (serverCertificate != null)
            {
                m_serverCerts.Add(serverCertificate);
            }
        }

        public virtual IEnumerable<X509Certificate2> ClientCertificate => m_clientCerts;

        public virtual IEnumerable<X509Certificate2> ServerCertificate => m_serverCerts;

        public virtual Version Version => new Version();

        public void AddServerCertificate(X509Certificate2 certificate)
        {
            m_serverCerts.Add(certificate);
        }

        public void Clear()
        {
            m_clientCerts = new List<X509Certificate2>();
            m_serverCerts = new List<X509Certificate2>();
        }

        public bool TrustException(out bool changed)
        {
            return CMSecurity.IsTrustedByException(ServerCertificate, m_device.URL.ID, out changed);
        }
    }
}
