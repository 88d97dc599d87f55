/*
 * Supplies TLS details for an RcppDevice by reading them from the device's RcpClient. The client
 * and server certificate lists are filled on first access and reused afterwards. While they stay
 * empty, for example because there is no client yet, every access tries again.
 */
using MivoTra.VideoSystems.RcppNet.Wrapper;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    internal class RcpTLS : HttpTLS
    {
        private RcppDevice Device => m_device as RcppDevice;

        public override IEnumerable<X509Certificate2> ClientCertificate
        {
            get
            {
                // getInfo(1) must return a positive value for its bytes to be wrapped as the
                // single client certificate. Otherwise the list stays empty.
                if (m_clientCerts.Count == 0)
                {
                    byte[] certificate = null;
                    RcpClient client = Device.m_rcpClient;
                    if (client?.getInfo(1, out certificate) > 0)
                    {
                        m_clientCerts = new List<X509Certificate2>() { new X509Certificate2( certificate ) };
                    }
                }
                return m_clientCerts;
            }
        }

        public override IEnumerable<X509Certificate2> ServerCertificate
        {
            get
            {
                // The remote certificates are fetched only while the cached list is empty and a
                // client exists.
                if (m_serverCerts.Count == 0)
                {
                    RcpClient client = Device.m_rcpClient;
                    if (client != null)
                    {
                        m_serverCerts = client.GetRemoteCertificates();
                    }
                }
                return m_serverCerts;
            }
        }

        public override System.Version Version
        {
            get
            {
                RcpClient client = Device.m_rcpClient;
                if (client != null)
                {
                    int resp = client.getInfo(32769);
                    // Values above 0x300 are decoded arithmetically. For example, 0x303 gives
                    // (0x103 >> 8) = 1 and 3 - 1 = 2, so the version is 1.2. Exactly 0x300 gives
                    // 3.0. Anything lower, or a missing client, gives the default 0.0.
                    if(resp > 0x300)
                    {
                        return new System.Version((resp - 0x200) >> 8, (resp & 0xFF) - 1);
                    }
                    else if (resp == 0x300)
                    {
                        return new System.Version(3,0);
                    }
                }

                return new System.Version();
            }
        }

        internal RcpTLS(RcppDevice d) : base(d, null) { }
    }
}
