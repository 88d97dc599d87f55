// Stand-in for the remote HTTP servers the web host reaches (proxied external services, the cloud web-app update
// server, download sources, the telemetry collector the OpenTelemetry export posts to): a loopback HTTP server that
// answers a fixed file for a path it was given, and echoes any other request (method, path and query, Authorization
// header, body) as JSON and keeps it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace RemoteServiceStandIns
{
    public sealed class LoopbackHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, (byte[] Content, string ContentType, string ETag)> files = new ConcurrentDictionary<string, (byte[], string, string)>();

        public LoopbackHttpServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUri = new Uri($"http://127.0.0.1:{port}/");
            listener.Prefixes.Add(BaseUri.ToString());
            listener.Start();
            _ = Task.Run(ServeAsync);
        }

        public Uri BaseUri { get; }

        /// <summary>Method, path and query, and body of each request echoed, in arrival order.</summary>
        public ConcurrentQueue<(string Method, string Path, string Body)> Requests { get; } = new ConcurrentQueue<(string, string, string)>();

        /// <summary>Serves content under the path (e.g. "/files/a.bin").</summary>
        public void AddFile(string path, byte[] content, string contentType = "application/octet-stream", string eTag = null)
            => files[path] = (content, contentType, eTag);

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

                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            byte[] content;
            if (files.TryGetValue(request.Url.AbsolutePath, out var file))
            {
                content = file.Content;
                response.ContentType = file.ContentType;
                if (file.ETag != null)
                {
                    response.Headers["ETag"] = "\"" + file.ETag + "\"";
                }
            }
            else
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                Requests.Enqueue((request.HttpMethod, request.Url.PathAndQuery, body));
                content = Encoding.UTF8.GetBytes(
                    $"{{\"method\":\"{request.HttpMethod}\",\"path\":\"{Escape(request.Url.PathAndQuery)}\",\"authorization\":\"{Escape(request.Headers["Authorization"])}\",\"body\":\"{Escape(body)}\"}}");
                response.ContentType = "application/json";
            }
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
        }

        private static string Escape(string value) => (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
