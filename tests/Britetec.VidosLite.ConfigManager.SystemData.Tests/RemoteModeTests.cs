using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.SystemData.Tests
{
    /// <summary>The system database held by a configuration server (a recorder) and by the cloud service.</summary>
    public class RemoteModeTests
    {
        private static int FreePort()
        {
            using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)s.LocalEndPoint).Port;
            }
        }

        private static SCConnectEventArgs ConnectAsRoot(ISystemConfig config)
        {
            SCConnectEventArgs result = null;
            SystemConfig.SystemConfig.ConnectionStateChangedEvent handler = (id, e) => { if (id == config.ID) result = e; };
            SystemConfigCollection.connectionStateChanged += handler;
            SystemConfigCollection.ReplaceRootServerAndConnect(config);
            Assert.True(ProgramHost.WaitFor(() => result != null, 30000));
            SystemConfigCollection.connectionStateChanged -= handler;
            return result;
        }

        [Fact]
        public void ServerModeOpensOnTheRecorderAndItsChannelQuotaRefuses()
        {
            StoreEnvironment.Ensure();
            ProgramHost.Ensure();
            string dir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "RcppDeviceStandIn"));
            int port = FreePort(), cameraPort = FreePort();
            using (var standIn = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(dir, "bin", "Debug", "net48", "RcppDeviceStandIn.exe")}\" --udp 0 " +
                $"\"{Path.Combine(dir, "devices", "server1.txt")}\" {port} {FreePort()} \"{Path.Combine(dir, "devices", "camera1.txt")}\" {cameraPort} {FreePort()}") { UseShellExecute = false, RedirectStandardOutput = true }))
            try
            {
                while (!standIn.StandardOutput.ReadLine().StartsWith("running")) { }
                string url = $"rcpp://service:service1@127.0.0.1:{port}";
                IDevice device = new RcppDevice(DeviceType.Unknown, url, new Url(url));
                DeviceManager.Add(device);
                var config = new SystemConfigServer(device, true);

                SCConnectEventArgs opened = ConnectAsRoot(config);
                Assert.Equal(Config.DbStatus.Opened, opened.Status);
                Assert.True(config.IsDBOpen);
                Assert.True(SystemConfigCollection.IsRootSystemConfigTypeServer);
                // the recorder holds no licence: no channel passes its quota
                Assert.False(config.VrmLicenseInformation.AddUsedChannels(1));

                // adding a device with a video input: the program's own check refuses it and says so
                string shown = null;
                StoreEnvironment.Answer<Form>(box => { shown = box.Text; box.DialogResult = DialogResult.OK; });
                DCEventArgs created = null;
                DeviceTools.NewDevice(config.ID, string.Empty, -1, DeviceType.Unknown, new Url($"rcpp://service:service1@127.0.0.1:{cameraPort}"), false, true, (dc, e) => created = e);
                Assert.True(ProgramHost.WaitFor(() => created != null, 30000));
                Assert.False(created.Success);
                Assert.Equal("Not enough licensed channels.", created.ErrorMessage);
                Assert.True(ProgramHost.WaitFor(() => shown == "Error", 5000));

                SystemConfigCollection.Remove(config, true);
                DeviceManager.Remove(device);
            }
            finally
            {
                standIn.Kill();
            }
        }

        [Fact]
        public void CloudModeWithoutServiceFailsWithItsMessage()
        {
            StoreEnvironment.Ensure();
            ProgramHost.Ensure();
            Settings.Settings.SetString(Settings.Settings.IxdalinRemotePortalURLPath, "https://127.0.0.1:" + FreePort());
            // no service listens there
            var config = new SystemConfigCBS(new NetworkCredential("user@example.com", "pw"));

            SCConnectEventArgs closed = ConnectAsRoot(config);
            Assert.Equal(Config.DbStatus.OpenError, closed.Status);
            // a request that cannot be sent ends as cancelled: the program's message for it
            Assert.Equal(Net.AdvHttpClient.ErrorCanceled, closed.Message);
            Assert.False(config.IsDBOpen);
            config.Disconnect();
        }
    }
}
