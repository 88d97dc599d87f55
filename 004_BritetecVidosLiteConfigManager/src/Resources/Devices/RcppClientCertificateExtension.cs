using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public static class RcppClientCertificateExtension
    {
        /// <summary>
        /// Retrieves the remote server certificates from the specified <see cref="MivoTra.VideoSystems.RcppNet.Wrapper.RcpClient"/>.
        /// </summary>
        /// <param name="client">The <see cref="MivoTra.VideoSystems.RcppNet.Wrapper.RcpClient"/> instance representing the client connection.</param>
        /// <returns>A list of server certificates obtained from the client. If no certificates are available, an empty list is returned.</returns>
        public static List<X509Certificate2> GetRemoteCertificates(this MivoTra.VideoSystems.RcppNet.Wrapper.RcpClient client)
        { 
            var certs = client?.getRemoteCertificate();
            var result = new List<X509Certificate2>();
            if (certs is not null && certs.Count > 0)
            {
                foreach (var cert in certs)
                {
                    try
                    {
                        var x509 = new X509Certificate2(cert);
                        result.Add(x509);
                    }
                    catch
                    {
                    }
                }
            }
            return result;
        }
    }
}
