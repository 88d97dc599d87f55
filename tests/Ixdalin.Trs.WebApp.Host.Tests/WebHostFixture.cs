// Starts the web host as the program does (AddWebAppHost + AddDownloadManagerService, IWebServer.InitializeAsync) on
// 127.0.0.1 with an installed sample web app, an "echo" external service and the cloud update source on the loopback
// stand-in server, which offers a newer version of the sample app.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Ixdalin.Trs.WebApp.Host.Authentication;
using Ixdalin.Trs.WebApp.Host.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Mivotra.Config.Openface.Generated.Models;
using RemoteServiceStandIns;
using Xunit;

namespace Ixdalin.Trs.WebApp.Host.Tests
{
    /// <summary>
    /// One host shared by every test in the "web host" collection, built once and disposed at the
    /// end. Under a unique temp root it installs the sample app at 1.0.0 and has the loopback
    /// server offer 1.1.0, both before the server starts. That order lets the app tests expect the
    /// newer version.
    /// </summary>
    public sealed class WebHostFixture : IDisposable
    {
        private readonly ServiceProvider provider;
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each fixture gets its own folder,
        /// which Dispose removes.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "webhost-tests-" + Guid.NewGuid().ToString("N"));

        public WebHostFixture()
        {
            Remote = new LoopbackHttpServer();
            ContentRoot = Path.Combine(root, "wwwroot");
            DownloadsRoot = Path.Combine(root, "Downloads");
            WriteApp(Path.Combine(ContentRoot, "sample"), "1.0.0");
            OfferUpdate("1.1.0");

            // Port 0 lets the system pick a free HTTP port.
            var kestrel = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["Kestrel:Endpoints:Http:Url"] = "http://127.0.0.1:0" })
                .Build();

            var services = new ServiceCollection();
            services.AddLogging();
            // Registered by concrete type, so Cameras and the FakeHostService constructor get the
            // same instance.
            services.AddSingleton<FakeCameraService>();
            // Makes the loopback server reachable as service "echo" under /api/v1/services/echo.
            services.AddSingleton(new ServiceDefinition("echo", "Echo", "Echo service", Stage.Prod, "/api/v1/services", Remote.BaseUri, null));
            services.Configure<HostOptions>(o =>
            {
                o.ContentRootPath = ContentRoot;
                o.DownloadsRootPath = DownloadsRoot;
                // Remote.BaseUri ends with a slash (the download test appends "files/fw.bin" to it
                // directly), so this resolves to the "releases/v1" folder where OfferUpdate
                // registers its files.
                o.WebAppAutoUpdateSource = new Uri(Remote.BaseUri, "releases/v1");
                o.WebAppAutoUpdateDownloadPath = Path.Combine(root, "updates");
                o.KestrelConfig = kestrel;
                // The OAuth2 callback test completes sign-ins through this browser.
                o.Browser = Browser;
            });
            // "configurationManager" matches the manifest's hostInitialization key and the
            // release's supportedHosts, so the sample app and its update both fit this host.
            services.AddWebAppHost<FakeHostService>(HostType.FromString("configurationManager"));
            services.AddHttpClient();
            services.AddDownloadManagerService();
            provider = services.BuildServiceProvider();

            Server = provider.GetRequiredService<IWebServer>();
            // Blocks because a constructor cannot await. The server is listening before any test
            // runs.
            Server.InitializeAsync(CancellationToken.None).GetAwaiter().GetResult();
            // Client sends this key as a header. Anonymous sends none and is used for the 401
            // checks and for the key given in the query string.
            ApiKey = provider.GetRequiredService<IApiKeyProvider>().ApiKey;

            var baseUri = Server.Uris.First();
            Client = NewClient(baseUri);
            Client.DefaultRequestHeaders.Add("X-API-Key", ApiKey);
            Anonymous = NewClient(baseUri);
        }

        public LoopbackHttpServer Remote { get; }
        public BrowserStandIn Browser { get; } = new();
        public IWebServer Server { get; }
        public string ApiKey { get; }
        public string ContentRoot { get; }
        public string DownloadsRoot { get; }
        public HttpClient Client { get; }
        public HttpClient Anonymous { get; }
        public FakeCameraService Cameras => provider.GetRequiredService<FakeCameraService>();
        public Interfaces.IEventBrokerService EventBroker => provider.GetRequiredService<Interfaces.IEventBrokerService>();
        /// <summary>
        /// The cast depends on AddWebAppHost&lt;FakeHostService&gt; resolving IHostService to that
        /// type.
        /// </summary>
        public FakeHostService Host => (FakeHostService)provider.GetRequiredService<Interfaces.IHostService>();

        private static HttpClient NewClient(Uri baseUri)
        {
            var client = new HttpClient { BaseAddress = baseUri, Timeout = TimeSpan.FromSeconds(30) };
            client.DefaultRequestHeaders.Add("User-Agent", "tests");
            return client;
        }

        /// <summary>
        /// Only the version varies. The second string is not interpolated, so its braces are
        /// single. The dark theme set here reappears as theme=dark in the served app URL.
        /// </summary>
        private static string Manifest(string version) =>
            $"{{\"webAppId\":\"sample\",\"webAppVersion\":\"{version}\",\"openfaceVersion\":\"1.0.0\"," +
            "\"hostInitialization\":{\"configurationManager\":{\"theme\":\"dark\",\"locale\":\"de\",\"excludedFeatures\":[],\"timezoneOffsetSeconds\":0}}}";

        /// <summary>
        /// index.html holds "sample {version}", which the served-page test searches for.
        /// </summary>
        private static void WriteApp(string folder, string version)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "manifest.json"), Manifest(version));
            File.WriteAllText(Path.Combine(folder, "index.html"), $"<html>sample {version}</html>");
        }

        /// <summary>
        /// Zips the same two files at the new version in memory. It registers the zip under the
        /// download path with its SHA-256 as uppercase hex without dashes, and registers the
        /// release list whose artifactFilename names that zip.
        /// </summary>
        private void OfferUpdate(string version)
        {
            var zip = new MemoryStream();
            // leaveOpen keeps the memory stream usable, and disposing the archive before ToArray
            // writes the finished zip into it.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (var (name, text) in new[] { ("manifest.json", Manifest(version)), ("index.html", $"<html>sample {version}</html>") })
                {
                    // Each entry's writer is disposed before the next entry is created, because an
                    // archive in Create mode allows only one open entry stream.
                    using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                    writer.Write(text);
                }
            }
            var bytes = zip.ToArray();
            using var sha = SHA256.Create();
            var hash = BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", string.Empty);
            Remote.AddFile($"/releases/v1/sample/download/sample-{version}.zip", bytes, "application/zip", hash);
            Remote.AddFile("/releases/v1/sample", Encoding.UTF8.GetBytes(
                $"[{{\"openfaceVersion\":\"1.0.0\",\"webAppVersion\":\"{version}\",\"artifactFilename\":\"sample-{version}.zip\",\"supportedHosts\":[\"configurationManager\"]}}]"),
                "application/json");
        }

        /// <summary>
        /// Clients and server go first, then the provider and the loopback server. A failed folder
        /// delete with IOException, for example a file still open, is ignored.
        /// </summary>
        public void Dispose()
        {
            Client.Dispose();
            Anonymous.Dispose();
            Server.Dispose();
            provider.Dispose();
            Remote.Dispose();
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Ties the fixture to every class marked [Collection("web host")]. xUnit creates one fixture
    /// for them and does not run them in parallel with each other.
    /// </summary>
    [CollectionDefinition("web host")]
    public sealed class WebHostCollection : ICollectionFixture<WebHostFixture>
    {
    }
}
