/*
 * Integration tests for the web apps host as Builder assembles it, run through real HTTP against a
 * loopback port. HostFixture builds and starts a single host for the test class. It writes a
 * sample web app into a temporary content root, plugs in the program-side doubles and starts an
 * echoing package repository. It also sets up a client that carries the sample app's API key. The
 * tests then use that shared host to list devices, send RCP reads and pings, go through the
 * repository proxy, start a software update and follow the event stream. Because the host is
 * shared, devices added by one test stay visible to the tests that run after it.
 */
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.ConfigManager.WebAppsHost.Builders;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Tests
{
    /// <summary>
    /// The host as the program builds it (Builder -> 005 services -> 001 server), with the program's side as doubles,
    /// serving one web app whose path carries the API key.
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        /// <summary>
        /// A unique folder per fixture, so concurrent runs don't share web apps or downloads;
        /// Dispose deletes it recursively.
        /// </summary>
        private readonly string m_contentRoot = Path.Combine(Path.GetTempPath(), "webappshost-tests-" + Guid.NewGuid().ToString("N"));

        internal TestDeviceProvider Devices { get; } = new TestDeviceProvider();
        internal TestDevice Camera { get; } = new TestDevice("Camera 1", new byte[] { 0x12, 0x34, 0x56 });
        /// <summary>The package repository the program names (a loopback server that answers each GET with its path).</summary>
        internal HttpListener PackageRepository { get; } = new HttpListener();
        public IWebAppsHostRunnable Host { get; }
        public HttpClient Client { get; }

        public HostFixture()
        {
            // The camera is put straight into the tree without a state event, so it is there
            // before the host is built and started.
            Devices.Root.Devices.Add(Camera);
            WriteSampleApp(m_contentRoot);
            int port = FreePort();
            // A second free port is used for the repository, apart from the host's own port.
            var repository = new Uri($"http://127.0.0.1:{FreePort()}/");
            PackageRepository.Prefixes.Add(repository.ToString());
            PackageRepository.Start();
            // Serves requests in the background for as long as the listener is listening. Each
            // reply body is the request's absolute path in UTF-8, which lets the proxy test see
            // exactly which path reached the repository.
            Task.Run(async () =>
            {
                while (PackageRepository.IsListening)
                {
                    var context = await PackageRepository.GetContextAsync();
                    var path = System.Text.Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath);
                    context.Response.OutputStream.Write(path, 0, path.Length);
                    context.Response.Close();
                }
            });

            var programSide = new TestProgramSide();
            // Auto-update is off and the download folder sits under the content root, so Dispose
            // removes anything the update service writes there.
            Host = new Builder()
                .WithContentRootPath(m_contentRoot)
                .WithDownloadPath(Path.Combine(m_contentRoot, "updates"))
                .WithAutoUpdateEnabled(false)
                .WithDeviceProvider(Devices, Devices)
                .WithNavigation(programSide)
                .WithNetworkScanner(programSide)
                .WithTelemetryClient(programSide)
                .WithRequireApiKey(true)
                .WithPortNumber(port)
                .WithPackageServiceUri(repository)
                .Build();
            // The constructor blocks on Start because an xUnit fixture constructor can't be async;
            // the host is ready before the first test runs.
            Host.Start(CancellationToken.None).GetAwaiter().GetResult();

            Client = new HttpClient { BaseAddress = Host.Uris.First(), Timeout = TimeSpan.FromSeconds(30) };
            // Every request from this client carries the sample app's key, since the host was
            // built with an API key required.
            Client.DefaultRequestHeaders.Add("X-API-Key", ApiKeyOf(Host, "sample"));
        }

        /// <summary>One web app, "sample", in the content root.</summary>
        internal static void WriteSampleApp(string contentRoot)
        {
            var app = Path.Combine(contentRoot, "sample");
            Directory.CreateDirectory(app);
            File.WriteAllText(Path.Combine(app, "manifest.json"), "{\"webAppId\":\"sample\",\"webAppVersion\":\"1.0.0\",\"openfaceVersion\":\"1.0.0\"}");
            File.WriteAllText(Path.Combine(app, "index.html"), "<html></html>");
        }

        internal static int FreePort()
        {
            // Binding to port 0 lets the system choose a free port; the listener is stopped again
            // so the host can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The API key as the program gets it: in the query of the web app's path.</summary>
        internal static string ApiKeyOf(IWebAppsHost host, string app)
        {
            // WebApps[app] is a SecureString. It is copied to unmanaged memory only long enough to
            // read it, and the finally block zeroes and frees that copy even if parsing throws.
            IntPtr p = Marshal.SecureStringToGlobalAllocUnicode(host.WebApps[app]);
            try
            {
                var path = Marshal.PtrToStringUni(p);
                // Only the query part is parsed. For "…/sample/?apiKey=abc&x=1" the result is
                // "abc". If there is no '?', IndexOf gives −1, so parsing starts at 0. Single
                // throws if apiKey is missing or appears twice.
                return path.Substring(path.IndexOf('?') + 1).Split('&')
                    .Select(kv => kv.Split('='))
                    .Single(kv => kv[0] == "apiKey")[1];
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(p);
            }
        }

        /// <summary>
        /// The client is released first, then the host, then the repository listener, which ends
        /// its background loop; the content root is deleted last.
        /// </summary>
        public void Dispose()
        {
            Client.Dispose();
            Host.Dispose();
            PackageRepository.Close();
            Directory.Delete(m_contentRoot, true);
        }
    }

    /// <summary>
    /// The fixture is created once and shared by every test in this class.
    /// </summary>
    public class WebAppsHostTests : IClassFixture<HostFixture>
    {
        private readonly HostFixture m_host;

        public WebAppsHostTests(HostFixture host)
        {
            m_host = host;
        }

        [Fact]
        public async Task Cameras_ListsTheProgramsDevice()
        {
            Assert.Equal(WebServerStatus.Ready, m_host.Host.Status);

            var response = await m_host.Client.GetAsync("/api/v1/cameras");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Contains is used rather than an exact list, because other tests add devices to the
            // same shared tree.
            Assert.Contains(m_host.Camera.Id.ToString(), await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Rcp_ReadsAValueFromTheDevice()
        {
            var content = new ByteArrayContent(new byte[0]);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

            // The op code is passed as hex text in the query; LastOpcode shows that the host
            // parsed it to 0x0A0A and sent it to this camera.
            var response = await m_host.Client.PostAsync($"/api/v1/cameras/rcp?cameraIds={m_host.Camera.Id}&rcpOpcode=0x0a0a&sync=true", content);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(0x0a0au, m_host.Camera.LastOpcode);
            // The reply holds the device's bytes in Base64: 12 34 56 encodes as "EjRW".
            Assert.Contains(Convert.ToBase64String(m_host.Camera.RcpValue), await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Ping_OfADeviceWantingItsInitialPassword_ShowsTheAuthLevelState()
        {
            // The device is in initial-password mode and fails RCP with an auth-level error, so
            // the ping reports that state rather than a plain failure.
            var camera = new TestDevice("Camera 3", new byte[0])
            {
                InitialPasswordMode = true,
                RcpError = new Exceptions.RcppException(Exceptions.RcppException.RcppErrorCode.InvalidAuthLevel)
            };
            m_host.Devices.Add(camera);

            var response = await m_host.Client.GetAsync($"/api/v1/cameras/ping?cameraIds={camera.Id}&sync=true");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            string body = await response.Content.ReadAsStringAsync();
            Assert.Contains(camera.Id.ToString(), body);
            // The state name is compared ignoring case, so it matches however the JSON serializer
            // cases the value.
            Assert.Contains("IncorrectAuthLevel", body, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public async Task PackageRepositoryProxy_ForwardsToTheRepository()
        {
            var response = await m_host.Client.GetAsync("/api/v1/services/package-repository/api/v1/packages/camfw");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The proxy strips its own prefix before forwarding, so the echo shows only the
            // repository path.
            Assert.Equal("/api/v1/packages/camfw", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Host_Answers()
        {
            var response = await m_host.Client.GetAsync("/api/v1/host");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        [Fact]
        public async Task SoftwareUpdate_ForAnUnknownCameraOnly_EndsAsFailed()
        {
            const string updates = "/api/v1/services/software-update/api/v1/updates";
            // A random uuid matches no device in the tree, so the update has no target it can
            // reach.
            var request = new StringContent("{\"targets\":[{\"systemFingerprint\":{\"fingerprintType\":\"uuid\",\"systemId\":\"" + Guid.NewGuid() + "\"},\"packageId\":\"camfw\"}]}",
                System.Text.Encoding.UTF8, "application/json");

            var started = await m_host.Client.PostAsync(updates, request);
            // The update is accepted with 202 and an id; its outcome is then read from a separate
            // GET.
            Assert.Equal(HttpStatusCode.Accepted, started.StatusCode);
            string updateId = Newtonsoft.Json.Linq.JObject.Parse(await started.Content.ReadAsStringAsync()).Value<string>("updateId");

            var response = await m_host.Client.GetAsync(updates + "/" + updateId);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("failed", Newtonsoft.Json.Linq.JObject.Parse(await response.Content.ReadAsStringAsync()).Value<string>("status"));
        }

        [Fact]
        public async Task AddedDevice_ShowsOnTheEventStream()
        {
            var added = new TestDevice("Camera 2", new byte[0]);
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/v1/events");
            // Last-Event-ID is set to 0 before the request is sent.
            request.Headers.Add("Last-Event-ID", "0");
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
            using (var response = await m_host.Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token))
            using (var reader = new StreamReader(await response.Content.ReadAsStreamAsync()))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // Once the 20 s token fires, disposing the response breaks off the pending read,
                // so a missing event can't hang the test.
                cts.Token.Register(response.Dispose);
                // The device is added only after the stream's headers have arrived, so its event
                // comes after the subscription is open.
                m_host.Devices.Add(added);

                string line;
                do
                {
                    line = await reader.ReadLineAsync();
                }
                while (line != null && !(line.StartsWith("data:") && line.Contains(added.Id.ToString())));
                Assert.NotNull(line);
            }
        }
    }
}
