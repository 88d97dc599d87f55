using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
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

        /// <summary>The device stand-in with its data files and ports (not found by the scan), once it runs.</summary>
        private static Process StartStandIns(string arguments)
        {
            StoreEnvironment.Ensure();
            ProgramHost.Ensure();
            string dir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "RcppDeviceStandIn"));
            var standIn = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(dir, "bin", "Debug", "net48", "RcppDeviceStandIn.exe")}\" --udp 0 {arguments}")
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Path.Combine(dir, "devices") });
            while (!standIn.StandardOutput.ReadLine().StartsWith("running")) { }
            return standIn;
        }

        /// <summary>The System tab after the program's first network scan: it connects the database the settings name.</summary>
        private static FormsSystemDeviceResourceView SystemTabAfterFirstScan()
        {
            var view = new FormsSystemDeviceResourceView();
            typeof(SystemDeviceResourceView).GetMethod("NetworkScanDone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { new IDevice[0] });
            return view;
        }

        [Fact]
        public void ServerModeAsksThroughServerLogInAndOpensTheServersDatabase()
        {
            int port = FreePort();
            using (var standIn = StartStandIns($"server1.txt {port} {FreePort()}"))
            try
            {
                // the program finds the configured server by its address, which no other device holds
                for (IDevice other; (other = DeviceManager.GetDeviceByIpAddress("127.0.0.1")) != null;)
                    DeviceManager.Remove(other);
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/server/connectToServer", "True");
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/server/serverUrl", $"rcpp://service@127.0.0.1:{port}");
                StoreEnvironment.Answer<ServerLogIn>(logIn =>
                {
                    logIn.Controls.Find("m_textBoxPassword", false)[0].Text = "service1";
                    logIn.DialogResult = DialogResult.OK;
                });
                using (SystemTabAfterFirstScan())
                {
                    Assert.True(ProgramHost.WaitFor(() => SystemConfigCollection.RootSystemConfig is SystemConfigServer server && server.IsDBOpen, 30000));
                    SystemConfigCollection.Remove(SystemConfigCollection.RootSystemConfig, true);
                }
            }
            finally
            {
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/server/connectToServer", "False");
                standIn.Kill();
            }
        }

        [Fact]
        public void CloudModeAsksThroughItsLoginDialogAndFailsWithItsMessage()
        {
            StoreEnvironment.Ensure();
            ProgramHost.Ensure();
            Settings.Settings.SetString(Settings.Settings.IxdalinRemotePortalURLPath, "https://127.0.0.1:" + FreePort());
            Settings.Settings.SetBool("/config/ConfigManager/General/AutoLoginToCBS", true);
            try
            {
                using (SystemTabAfterFirstScan())
                {
                    RemotePortalLoginDialog logIn = null;
                    Assert.True(ProgramHost.WaitFor(() => (logIn = Application.OpenForms.OfType<RemotePortalLoginDialog>().FirstOrDefault(f => f.IsHandleCreated)) != null, 30000));
                    Func<string, object> field = name => typeof(RemotePortalLoginDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(logIn);
                    logIn.Invoke((Action)(() =>
                    {
                        ((Control)field("m_dropDownListUser")).Text = "user@example.com";
                        ((PasswordEdit)field("m_passwordEdit")).Password = "Secret123";
                        ((Button)field("m_buttonConnect")).PerformClick();
                    }));
                    // no service: the dialog's info line says why
                    Func<string> shown = () => (string)logIn.Invoke((Func<string>)(() => ((DynInfoLineControl)field("m_infoLine")).Message));
                    Assert.True(ProgramHost.WaitFor(() => shown() == Net.AdvHttpClient.ErrorCanceled, 30000), shown());
                    logIn.Invoke((Action)(() => logIn.DialogResult = DialogResult.Cancel));
                }
            }
            finally
            {
                Settings.Settings.SetBool("/config/ConfigManager/General/AutoLoginToCBS", false);
            }
        }

        [Fact]
        public void ServerModeOpensOnTheRecorderAndItsChannelQuotaRefuses()
        {
            int port = FreePort(), cameraPort = FreePort();
            using (var standIn = StartStandIns($"server1.txt {port} {FreePort()} camera1.txt {cameraPort} {FreePort()}"))
            try
            {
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
