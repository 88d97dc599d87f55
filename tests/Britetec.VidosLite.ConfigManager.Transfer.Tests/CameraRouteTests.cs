/*
 * Tests the web host's camera routes against two devices the program is logged in to. The
 * ProgramWebHost fixture is built once for the class and shared by all its tests. It clears the
 * device manager, connects both devices, builds and starts the host on a free port, and checks
 * that the cameras route lists the first camera. Each test sends requests through Send, which
 * fails on any status but 200 and returns the body. Tests then match fragments of that JSON.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;
using Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.ConfigManager.WebAppsHost.Builders;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Transfer.Tests
{
    /// <summary>
    /// The web host's camera routes on the devices the program holds: two device stand-ins, logged in, and the host
    /// built as the program's start builds it, with the program's device provider, host behaviour, navigation, network
    /// scan and telemetry. Each route answers from the devices. Run under xvfb-run.
    /// </summary>
    [Collection("Program")]
    public class CameraRouteTests : IClassFixture<CameraRouteTests.ProgramWebHost>
    {
        /// <summary>
        /// xUnit makes one instance of this class for all tests of the class and disposes it after
        /// the last one, so the host and both logins are shared.
        /// </summary>
        public sealed class ProgramWebHost : IDisposable
        {
            /// <summary>
            /// A unique temporary folder that serves as the host's content root and holds its
            /// download folder; it is deleted with its contents in Dispose.
            /// </summary>
            private readonly string m_root = Path.Combine(Path.GetTempPath(), "cmroutes_" + Guid.NewGuid().ToString("N"));

            public StandIns StandIns { get; } = new StandIns();
            public IWebAppsHostRunnable Host { get; }
            public HttpClient Client { get; }
            public Guid Camera1 { get; }
            public Guid Camera2 { get; }

            public ProgramWebHost()
            {
                // Runs first, because the steps below use the program's security setting, device
                // manager, GUI synchronizing object and main view resource.
                ProgramHost.Ensure();
                // the stand-ins speak rcpp:// without TLS (a main window started in this process reads the setting again)
                CMSecurity.EncryptConnection = CMSecurity.EncryptionEn.Optional;
                // the program holds these two devices only (other tests' stand-ins carry the same device GUIDs)
                DeviceManager.Remove(DeviceManager.Devices.ToList());
                // The GUIDs of the connected devices are the cameraIds the tests put into each
                // route's query.
                Camera1 = StandIns.Connect(StandIns.RcpPort1, StandIns.Password).GetGuid();
                Camera2 = StandIns.Connect(StandIns.RcpPort2, StandIns.Password2).GetGuid();
                // The synchronizing object is cast to Control so its Invoke can run work on the
                // GUI thread.
                var gui = (Control)Settings.Settings.GuiThreadSynchronizingObject;
                // A main view resource is created only if none exists yet in this process. It is
                // built through Invoke so its controls belong to the GUI thread.
                if (GlobalState.Instance.MainViewResource == null)
                    GlobalState.Instance.MainViewResource = (IMainViewResource)gui.Invoke(new Func<MainViewResource>(() => new MainViewResource(null)));
                Directory.CreateDirectory(m_root);
                // The API key is turned off so the plain HttpClient needs no key header. The port
                // comes from StandIns.FreePort for a TCP stream socket.
                Host = new Builder()
                    .WithContentRootPath(m_root)
                    .WithDownloadPath(Path.Combine(m_root, "updates"))
                    .WithAutoUpdateEnabled(false)
                    .WithDeviceProvider(new DeviceProvider(new Logging.CmLogProviderWebServer()), new HostBehavior(GlobalState.Instance.MainViewResource))
                    .WithNavigation(new DynLayoutNav(gui, () => null, () => null))
                    .WithNetworkScanner(new NetworkScanRcpPlusDevices())
                    .WithTelemetryClient(TelemetryLogger.Instance)
                    .WithRequireApiKey(false)
                    .WithPortNumber(StandIns.FreePort(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp))
                    .Build();
                // Blocks until the host is listening. GetResult rethrows a start failure as
                // itself, not wrapped, so the fixture's construction fails with the real error.
                Host.Start(CancellationToken.None).GetAwaiter().GetResult();
                // The first of the host's URIs becomes the base address, so Send can use relative
                // route paths.
                Client = new HttpClient { BaseAddress = Host.Uris.First(), Timeout = TimeSpan.FromSeconds(60) };
                // a web app first lists the cameras, then asks about them
                Assert.Contains(Camera1.ToString(), Client.GetStringAsync("/api/v1/cameras").GetAwaiter().GetResult());
            }

            /// <summary>
            /// The client is disposed before the host, and the host before the devices. The content
            /// folder is deleted last.
            /// </summary>
            public void Dispose()
            {
                Client.Dispose();
                Host.Dispose();
                StandIns.Dispose();
                Directory.Delete(m_root, true);
            }
        }

        private readonly ProgramWebHost m_host;

        public CameraRouteTests(ProgramWebHost host)
        {
            m_host = host;
        }

        /// <summary>
        /// The body is attached only when json is given, with the given content type (JSON by
        /// default). A status other than 200 fails the test, with the status and body as the
        /// message.
        /// </summary>
        private string Send(HttpMethod method, string path, string json = null, string contentType = "application/json")
        {
            var request = new HttpRequestMessage(method, path);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, contentType);
            HttpResponseMessage response = m_host.Client.SendAsync(request).GetAwaiter().GetResult();
            string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            Assert.True(response.StatusCode == HttpStatusCode.OK, response.StatusCode + " " + body);
            return body;
        }

        /// <summary>
        /// Fails with the whole body as the message, so a mismatch shows what the route actually
        /// returned.
        /// </summary>
        private static void Contains(string expected, string body)
        {
            Assert.True(body.Contains(expected), body);
        }

        [Fact]
        public void Ping_MarksTheLoggedInCamerasConnected()
        {
            string body = Send(HttpMethod.Get, $"/api/v1/cameras/ping?cameraIds={m_host.Camera1}&cameraIds={m_host.Camera2}&sync=true");

            // Splitting on the connected-state fragment gives n+1 parts for n matches; for
            // example, two connected cameras give 3 parts. So exactly both cameras must report
            // connected.
            Assert.True(body.Split(new[] { "\"state\":\"connected\"" }, StringSplitOptions.None).Length == 3, body);
        }

        [Fact]
        public void Network_ReadsTheDevicesAddressesAndWritesDhcp()
        {
            // The same path is used for the read, the write and the read back.
            string path = $"/api/v1/cameras/network?cameraIds={m_host.Camera1}&sync=true";
            Contains("\"dhcp\":false,\"ipv4\":[{\"address\":\"127.0.0.1\",\"prefixLength\":8", Send(HttpMethod.Get, path));

            // The write uses the route's own media type instead of application/json. It sets DHCP
            // on and sends an empty DNS list.
            Send(HttpMethod.Put, path, "{\"protocol\":\"iPv4\",\"dhcp\":true,\"dns\":[]}", "application/vnd.mivotra.camera-network+json");

            // Reading again shows the DHCP flag written above.
            Contains("\"dhcp\":true", Send(HttpMethod.Get, path));
        }

        [Fact]
        public void Users_OptionsComeFromTheDeviceAndAnAddedUserIsListed()
        {
            Contains("\"maxUsernameLength\":31", Send(HttpMethod.Get, $"/api/v1/cameras/users/options?cameraIds={m_host.Camera2}&sync=true"));

            // The route answers with HTTP 200 (Send requires it) and reports 201 inside the JSON
            // body.
            Contains("\"status\":201", Send(HttpMethod.Post, $"/api/v1/cameras/users?cameraIds={m_host.Camera2}&sync=true",
                "{\"username\":\"viewer\",\"password\":\"Viewer-pass1!\",\"userGroup\":\"viewer\",\"userType\":\"password\"}"));

            // The user added above must now appear in the second camera's user list.
            Contains("\"username\":\"viewer\"", Send(HttpMethod.Get, $"/api/v1/cameras/users?cameraIds={m_host.Camera2}&sync=true"));
        }

        [Fact]
        public void DeviceImage_IsTheDevicesPhoto()
        {
            string body = Send(HttpMethod.Get, $"/api/v1/cameras/device-image?cameraIds={m_host.Camera1}&sync=true");

            // The image is returned inside JSON as a content type and a base64 body.
            Contains("\"contentType\":\"image/jpeg\",\"body\":\"/9j/", body);
        }
    }
}
