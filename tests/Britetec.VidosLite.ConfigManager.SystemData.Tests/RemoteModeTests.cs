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
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.SystemData.Tests
{
    /// <summary>The system database held by a configuration server (a recorder) and by the cloud service.</summary>
    public class RemoteModeTests
    {
        private static int s_port = 20000 + Process.GetCurrentProcess().Id % 10000;

        /// <summary>
        /// A free port of 127.0.0.1 below the system's ephemeral ports (32768 on): no outgoing connection takes it before
        /// the stand-in given it listens there.
        /// </summary>
        internal static int FreePort()
        {
            while (true)
            {
                int port = System.Threading.Interlocked.Increment(ref s_port);
                try
                {
                    using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                    {
                        s.Bind(new IPEndPoint(IPAddress.Loopback, port));
                        return port;
                    }
                }
                catch (SocketException)
                {
                }
            }
        }

        internal static SCConnectEventArgs ConnectAsRoot(ISystemConfig config)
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
        internal static Process StartStandIns(string arguments)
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
            var view = StoreEnvironment.View();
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
                    Assert.True(ProgramHost.WaitFor(() => shown().Contains("Connection refused"), 30000), shown());
                    string error = shown();

                    // the user corrects the password and connects again: the service is still not there
                    logIn.Invoke((Action)(() =>
                    {
                        ((DynInfoLineControl)field("m_infoLine")).Message = "";
                        ((PasswordEdit)field("m_passwordEdit")).Password = "Secret124";
                        ((Button)field("m_buttonConnect")).PerformClick();
                    }));
                    Assert.True(ProgramHost.WaitFor(() => logIn.IsDisposed || !logIn.Visible || shown() == error, 30000));
                    Assert.NotEqual(DialogResult.OK, logIn.DialogResult);
                    logIn.Invoke((Action)(() => logIn.DialogResult = DialogResult.Cancel));
                }
            }
            finally
            {
                Settings.Settings.SetBool("/config/ConfigManager/General/AutoLoginToCBS", false);
            }
        }

        /// <summary>The recorder's database opened as the root, as the System tab connects it.</summary>
        internal static SystemConfigServer OpenServer(int port)
        {
            string url = $"rcpp://service:service1@127.0.0.1:{port}";
            IDevice device = new RcppDevice(DeviceType.Unknown, url, new Url(url));
            DeviceManager.Add(device);
            var config = new SystemConfigServer(device, true);
            Assert.Equal(Config.DbStatus.Opened, ConnectAsRoot(config).Status);
            return config;
        }

        internal static void CloseServer(SystemConfigServer config)
        {
            SystemConfigCollection.Remove(config, true);
            DeviceManager.Remove(config.Device);
        }

        [Fact]
        public void ServerModeStoresADeviceWithinItsLicensedChannelsAndRefusesOneBeyond()
        {
            int port = FreePort(), camera1 = FreePort(), camera2 = FreePort();
            using (var standIn = StartStandIns($"server1.txt {port} {FreePort()} camera1.txt {camera1} {FreePort()} camera2.txt {camera2} {FreePort()}"))
            try
            {
                var config = OpenServer(port);
                Assert.True(config.IsDBOpen);
                Assert.True(SystemConfigCollection.IsRootSystemConfigTypeServer);

                // the recorder's licence has one channel: the first camera takes it and is stored on the recorder
                DCEventArgs created = null;
                DeviceTools.NewDevice(config.ID, string.Empty, -1, DeviceType.Unknown, new Url($"rcpp://service:service1@127.0.0.1:{camera1}"), false, true, (dc, e) => created = e);
                Assert.True(ProgramHost.WaitFor(() => created != null, 30000));
                Assert.True(created.Success, created.ErrorMessage);
                Assert.True(ProgramHost.WaitFor(() => config.GetDeviceByUrlID(StoreEnvironment.Id($"rcpp://127.0.0.1:{camera1}")) != null, 10000));

                // the second is beyond them: the program's own check refuses it and says so
                string shown = null;
                StoreEnvironment.Answer<Form>(box => { shown = box.Text; box.DialogResult = DialogResult.OK; });
                created = null;
                DeviceTools.NewDevice(config.ID, string.Empty, -1, DeviceType.Unknown, new Url($"rcpp://service:service2@127.0.0.1:{camera2}"), false, true, (dc, e) => created = e);
                Assert.True(ProgramHost.WaitFor(() => created != null, 30000));
                Assert.False(created.Success);
                Assert.Equal("Not enough licensed channels.", created.ErrorMessage);
                Assert.True(ProgramHost.WaitFor(() => shown == "Error", 5000));
                Assert.Single(config.SCDeviceCollection.Devices);
                CloseServer(config);
            }
            finally
            {
                standIn.Kill();
            }
        }

        [Fact]
        public void ServerModeSystemTabMakesAndRemovesPools()
        {
            int port = FreePort();
            using (var standIn = StartStandIns($"server1.txt {port} {FreePort()}"))
            using (var view = StoreEnvironment.View())
            try
            {
                var config = OpenServer(port);
                Func<string, ToolStripItem> item = text => view.Tree.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == text);
                // the view's refills run on the program's GUI thread: the tree is read, and its pool row chosen, there
                Func<SCTreeNode> pool = () => (SCTreeNode)DeviceManager.SynchronizingObject.Invoke((Func<SCTreeNode>)(() => view.Tree.Nodes.OfType<SCTreeNode>().FirstOrDefault(n => n.ScElement is SCPool)), null);
                StoreEnvironment.Answer<PoolEditor>(editor => { editor.PoolName = "Archive"; editor.DialogResult = DialogResult.OK; });
                StoreEnvironment.OnGui(() => item("New pool...").PerformClick());
                // the pool reaches the program's copy of the recorder's database when the recorder reports it stored
                StoreEnvironment.WaitFor(() => pool()?.Text == "Archive");
                Assert.Equal("Archive", config.SCPoolCollection.GetPool(0).Name);

                StoreEnvironment.Answer<Form>(box => box.DialogResult = DialogResult.Yes);
                StoreEnvironment.OnGui(() =>
                {
                    view.Tree.SelectedNodes.Add(pool());
                    item("Remove pool").PerformClick();
                });
                StoreEnvironment.WaitFor(() => pool() == null && !config.SCPoolCollection.Elements.Any());
                CloseServer(config);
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
            // a request that cannot be sent ends with the connection's own error
            Assert.Contains("Connection refused", closed.Message);
            Assert.False(config.IsDBOpen);
            config.Disconnect();
        }
    }
}
