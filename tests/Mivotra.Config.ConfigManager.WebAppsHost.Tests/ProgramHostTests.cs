using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Tests
{
    /// <summary>
    /// The program's own start of the web host: its main window (library mode) with its resource views, then the call
    /// its OnShown makes, so the host runs with the program's device provider, host behaviour and navigation, on the
    /// port its setting gives, listing the devices the program holds; disposing it, as the window does on closing, stops
    /// it. Run under xvfb-run.
    /// </summary>
    public class ProgramHostTests
    {
        [Fact]
        public void Program_StartsItsWebHostOnTheSettingsPort_ListsItsDevices_AndStopsIt()
        {
            string root = Path.Combine(Path.GetTempPath(), "cmwebhost_" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "appdata"));
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(root, "documents"));
            Directory.CreateDirectory(Path.Combine(root, "app", "bin"));
            Directory.CreateDirectory(Path.Combine(root, "app", "conf"));
            File.WriteAllText(Path.Combine(root, "app", "conf", "AppConfig.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><config><ConfigManager><Advanced><DisableLogCheck>true</DisableLogCheck></Advanced>"
                + "<NetworkScan><RcppNsEnabled>false</RcppNsEnabled><ONVIFNsEnabled>false</ONVIFNsEnabled><DivarAN3k5kNsEnabled>false</DivarAN3k5kNsEnabled><ESeriesNsEnabled>false</ESeriesNsEnabled><VsdkNsEnabled>false</VsdkNsEnabled><RcpRelayHost>127.0.0.1</RcpRelayHost></NetworkScan></ConfigManager></config>");
            Britetec.VidosLite.Config.BinPath = Path.Combine(root, "app", "bin", "ConfigManager.exe");
            HostFixture.WriteSampleApp(Path.Combine(root, "webapps"));
            int port = HostFixture.FreePort();

            MainStartup.m_library = true;
            MainStartup.Main(new[] { "--dontCheckConcurrentApp", "--webapps-host-server-port", port.ToString(), "--webapps-host-tls", "false",
                "--webapps-host-server-root", Path.Combine(root, "webapps") });
            var resource = (MainViewResource)GlobalState.Instance.MainViewResource;
            resource.SetActiveView(CM_Resource.Devices, true);
            Pump(Task.Run(() => MainStartup.Options.WebAppHost.StartWebserver(GlobalState.Instance.MainViewConfig, GlobalState.Instance.MainViewConfig, resource, TelemetryLogger.Instance)));

            IWebAppsHost host = MainStartup.Options.WebAppHost.WebServer;
            Assert.Equal(WebServerStatus.Ready, host.Status);
            Assert.Equal(new Uri($"http://127.0.0.1:{port}"), host.Uris.Single());
            using (var client = new HttpClient { BaseAddress = host.Uris.Single() })
            {
                client.DefaultRequestHeaders.Add("X-API-Key", HostFixture.ApiKeyOf(host, "sample"));
                var response = Pump(client.GetAsync("/api/v1/cameras"));
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.StartsWith("[{", Pump(response.Content.ReadAsStringAsync()));

                // the list holds the devices the program holds whichever tab is shown (here the System tab)
                string url = "rcpp://127.0.0.1:" + HostFixture.FreePort();
                var device = new RcppDevice(DeviceType.Unknown, url, new Url(url));
                DeviceManager.Add(device);
                resource.SetActiveView(CM_Resource.SystemDevices);
                response = Pump(client.GetAsync("/api/v1/cameras"));
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains(device.GetGuid().ToString(), Pump(response.Content.ReadAsStringAsync()));

                ((IDisposable)host).Dispose();
                Assert.ThrowsAny<Exception>(() => Pump(client.GetAsync("/api/v1/cameras")));
            }
        }

        /// <summary>Waits for the task on the window's thread, which goes on handling its messages meanwhile.</summary>
        private static T Pump<T>(Task<T> task)
        {
            Pump((Task)task);
            return task.GetAwaiter().GetResult();
        }

        private static void Pump(Task task)
        {
            while (!task.Wait(50))
            {
                Application.DoEvents();
            }
        }
    }
}
