using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Microsoft.Web.WebView2.WinForms;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Transfer.Tests
{
    /// <summary>
    /// The web app page: the program's main window (library mode) starts its web host as its OnShown does; a web app
    /// asks the host to navigate to another web app (webapp://), the program's navigation opens the web view page in
    /// the devices' configuration view, whose browser fills the page and reaches the host for the app. Run under xvfb-run.
    /// </summary>
    [Collection("Program")]
    public class WebAppPageTests
    {
        [Fact]
        public void NavigationToAWebAppOpensItsPageWhichReachesTheWebHost()
        {
            string root = Path.Combine(Path.GetTempPath(), "cmwebapp_" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "appdata"));
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(root, "documents"));
            Directory.CreateDirectory(Path.Combine(root, "app", "bin"));
            Directory.CreateDirectory(Path.Combine(root, "app", "conf"));
            File.WriteAllText(Path.Combine(root, "app", "conf", "AppConfig.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><config><ConfigManager><Advanced><DisableLogCheck>true</DisableLogCheck></Advanced>"
                + "<NetworkScan><RcppNsEnabled>false</RcppNsEnabled><ONVIFNsEnabled>false</ONVIFNsEnabled><DivarAN3k5kNsEnabled>false</DivarAN3k5kNsEnabled><ESeriesNsEnabled>false</ESeriesNsEnabled><VsdkNsEnabled>false</VsdkNsEnabled><RcpRelayHost>127.0.0.1</RcpRelayHost></NetworkScan></ConfigManager></config>");
            Config.BinPath = Path.Combine(root, "app", "bin", "ConfigManager.exe");
            string app = Path.Combine(root, "webapps", "sample");
            Directory.CreateDirectory(app);
            File.WriteAllText(Path.Combine(app, "manifest.json"), "{\"webAppId\":\"sample\",\"webAppVersion\":\"1.0.0\",\"openfaceVersion\":\"1.0.0\"}");
            File.WriteAllText(Path.Combine(app, "index.html"), "<html><head><title>Sample app</title></head><body></body></html>");

            var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            MainStartup.m_library = true;
            MainStartup.Main(new[] { "--dontCheckConcurrentApp", "--webapps-host-server-port", port.ToString(), "--webapps-host-tls", "false",
                "--webapps-host-server-root", Path.Combine(root, "webapps") });
            var resource = (MainViewResource)GlobalState.Instance.MainViewResource;
            resource.SetActiveView(CM_Resource.Devices, true);
            Pump(Task.Run(() => MainStartup.Options.WebAppHost.StartWebserver(GlobalState.Instance.MainViewConfig, GlobalState.Instance.MainViewConfig, resource, TelemetryLogger.Instance)));
            IWebAppsHost host = MainStartup.Options.WebAppHost.WebServer;
            Assert.Equal(WebServerStatus.Ready, host.Status);

            using (var client = new HttpClient { BaseAddress = host.Uris.First() })
            {
                client.DefaultRequestHeaders.Add("X-API-Key", ApiKey(host, "sample"));
                var body = new StringContent("{\"target\":\"webapp://sample\"}", Encoding.UTF8, "application/vnd.mivotra.host-actions-navigation+json");
                HttpResponseMessage answer = Pump(client.PostAsync("/api/v1/host/actions/navigate?sync=true", body));
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            }

            WebView2 browser = null;
            Assert.True(PumpUntil(() => (browser = Browser()) != null && browser.CoreWebView2?.Status == "200 OK"),
                browser == null ? "no web view page" : browser.CoreWebView2?.Source + " " + browser.CoreWebView2?.Status);
            Assert.Equal("Sample app", browser.CoreWebView2.DocumentTitle);
            Assert.StartsWith(host.Uris.First() + "apps/sample/", browser.CoreWebView2.Source);
            // the web view fills the page area
            Control area = ((FormsDynTabPage)((DeviceConfigView)GlobalState.Instance.MainViewConfig.GetConfigView(CM_Resource.Devices)).SelectedPage).TabPage;
            Assert.True(PumpUntil(() => browser.Width > area.ClientSize.Width * 3 / 4 && browser.Height > area.ClientSize.Height * 3 / 4), browser.Size + " in " + area.ClientSize);
            ((IDisposable)host).Dispose();
        }

        /// <summary>The browser of the web view page the devices' configuration view shows.</summary>
        private static WebView2 Browser()
        {
            var view = (DeviceConfigView)GlobalState.Instance.MainViewConfig.GetConfigView(CM_Resource.Devices);
            var page = view.SelectedPage?.GetControlByCID("/webapp/webapp/webview") as DynWebView2;
            return (page?.Control as Control)?.Controls.OfType<WebView2>().FirstOrDefault();
        }

        private static string ApiKey(IWebAppsHost host, string app)
        {
            IntPtr p = Marshal.SecureStringToGlobalAllocUnicode(host.WebApps[app]);
            try
            {
                string path = Marshal.PtrToStringUni(p);
                return path.Substring(path.IndexOf('?') + 1).Split('&').Select(kv => kv.Split('=')).Single(kv => kv[0] == "apiKey")[1];
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(p);
            }
        }

        /// <summary>Waits (at most 30 s) on the window's thread, which goes on handling its messages meanwhile.</summary>
        private static bool PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            while (!done())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }

        private static T Pump<T>(Task<T> task)
        {
            Pump((Task)task);
            return task.GetAwaiter().GetResult();
        }

        private static void Pump(Task task)
        {
            Assert.True(PumpUntil(() => task.IsCompleted));
        }
    }
}
