// Stand-in for the cloud licence service (/rest/swlicense/v1/...) that CBSLicensingClient talks to: a loopback HTTP
// server that refuses every request (403 with a JSON error) and hands out no product, activation or licence.
// It remembers the paths it was asked for.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace RemoteServiceStandIns
{
    public sealed class LicenceServiceStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LicenceServiceStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUri = new Uri($"http://127.0.0.1:{port}");
            listener.Prefixes.Add(BaseUri + "/");
            listener.Start();
            _ = Task.Run(ServeAsync);
        }

        public Uri BaseUri { get; }

        /// <summary>Path and query of each request received.</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                Requests.Enqueue(context.Request.Url.PathAndQuery);
                byte[] content = Encoding.UTF8.GetBytes("{\"error\":\"licence request refused\"}");
                context.Response.StatusCode = 403;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = content.Length;
                context.Response.OutputStream.Write(content, 0, content.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
