// Stand-in for the remote package repository and download-manager server (another machine in the real setup):
// serves, on 127.0.0.1, the routes the generated clients call (base address PackageRepositoryUri + "api/v1"):
//   GET  /api/v1/packages?fingerprint=JSON   GET /api/v1/packages/{id}   POST /api/v1/packages
//   POST|GET /api/v1/downloads   GET|DELETE /api/v1/downloads/{id}   GET /api/v1/downloads/files[/{fileId}]
//   POST /api/v1/downloads/files/{fileId}/retry   and GET /files/{name} (the package artifacts).
// Usage: mono PackageRepositoryStandIn.exe PORT PACKAGEFOLDER [DOWNLOADFOLDER]
// Packages come from PACKAGEFOLDER: one <packageId>.json manifest per package beside its artifact file (README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace PackageRepositoryStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port) || !Directory.Exists(args[1]))
            {
                Console.Error.WriteLine("usage: PackageRepositoryStandIn.exe PORT PACKAGEFOLDER [DOWNLOADFOLDER]");
                return 2;
            }
            string downloads = args.Length > 2 ? args[2] : Path.Combine(args[1], "downloads");
            var server = new Server(port, args[1], downloads);
            server.Start();
            Console.WriteLine("package repository: http://127.0.0.1:{0}/api/v1 ({1} packages), downloads to {2}", port, server.Packages.Count, downloads);
            Console.WriteLine("running; Ctrl+C ends");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }

    /// <summary>The HTTP front: routes each request to the package store or the download manager.</summary>
    internal sealed class Server
    {
        private readonly HttpListener m_listener = new HttpListener();
        internal readonly PackageStore Packages;
        internal readonly DownloadManager Downloads;

        internal Server(int port, string packageFolder, string downloadFolder)
        {
            string baseUrl = "http://127.0.0.1:" + port + "/";
            m_listener.Prefixes.Add(baseUrl);
            Packages = new PackageStore(packageFolder, baseUrl + "files/");
            Downloads = new DownloadManager(downloadFolder);
        }

        internal void Start()
        {
            m_listener.Start();
            new Thread(() =>
            {
                while (m_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = m_listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try { Handle(context); }
                        catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException || e is IOException)
                        {
                            // The client went away, or the listener answered the request itself (e.g. 411).
                        }
                    });
                }
            }) { IsBackground = true }.Start();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            string method = request.HttpMethod;
            Reply reply;
            try
            {
                if (path.Length == 2 && path[0] == "files" && method == "GET")
                {
                    SendFile(context.Response, Packages.ArtifactPath(Uri.UnescapeDataString(path[1])));
                    return;
                }
                if (path.Length < 3 || path[0] != "api" || path[1] != "v1")
                    reply = Reply.Problem(404, "Not found", "No route for " + request.Url.AbsolutePath);
                else if (path[2] == "packages")
                    reply = Packages.Handle(method, path, request.QueryString["fingerprint"], ReadBody(request));
                else if (path[2] == "downloads")
                    reply = Downloads.Handle(method, path, ReadBody(request));
                else
                    reply = Reply.Problem(404, "Not found", "No route for " + request.Url.AbsolutePath);
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidOperationException || e is KeyNotFoundException)
            {
                reply = Reply.Problem(400, "Bad request", e.Message);
            }
            Send(context.Response, reply);
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            if (!request.HasEntityBody) return null;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) return reader.ReadToEnd();
        }

        private static void Send(HttpListenerResponse response, Reply reply)
        {
            byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply.Body));
            response.StatusCode = reply.Status;
            response.ContentType = reply.Status >= 400 ? "application/problem+json" : "application/json";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private static void SendFile(HttpListenerResponse response, string file)
        {
            if (file == null)
            {
                Send(response, Reply.Problem(404, "Not found", "No such artifact"));
                return;
            }
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = new FileInfo(file).Length;
            using (FileStream stream = File.OpenRead(file)) stream.CopyTo(response.OutputStream);
            response.Close();
        }
    }

    /// <summary>A status code and a body to be written as JSON.</summary>
    internal sealed class Reply
    {
        internal int Status;
        internal object Body;

        internal static Reply Ok(int status, object body) => new Reply { Status = status, Body = body };

        internal static Reply Problem(int status, string title, string detail) =>
            new Reply { Status = status, Body = new Dictionary<string, object> { ["title"] = title, ["status"] = status, ["detail"] = detail } };
    }
}
