using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Net.KaitaiStructs;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.DeviceServices.Tests
{
    /// <summary>The special device pages of the shipped layouts (conf/DeviceConfig) for a device stand-in.</summary>
    public class DeviceServicePageTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;
        private static Control Gui => (Control)Settings.Settings.GuiThreadSynchronizingObject;

        public DeviceServicePageTests(StandIns standIns)
        {
            m_standIns = standIns;
        }

        /// <summary>The devices' resource view with its device pages, as FormsDeviceResourceView makes it (no tree).</summary>
        private class DevicesView : DeviceResourceView
        {
            public DevicesView()
            {
                m_configView = m_deviceConfigView = new FormsDeviceConfigView(this);
            }
        }

        /// <summary>The device pages of the stand-in at the port, showing the page.</summary>
        private static DevicesView OpenPage(StandIns standIns, int port, string page, out RcppDevice device)
        {
            ProgramHost.Ensure();
            Config.BinPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Britetec.VidosLite.ConfigManager.exe");
            device = new RcppDevice(DeviceType.Unknown, "Camera", new Url($"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{port}"));
            // the details the program's scan gives of the device (its web server ports among them)
            var scan = new RcppUnicastDiscoveryJob("127.0.0.1", 0, "127.0.0.1", (ushort)standIns.UdpPort) { Timeout = 1000 };
            List<byte[]> replies = null;
            scan.done += (j, data) => replies = data;
            scan.Discover();
            Assert.True(ProgramHost.WaitFor(() => replies != null));
            device.XmlDeviceDetails = replies.Select(r => XmlDeviceDetails.ParseXmlDeviceDetails(Encoding.UTF8.GetString(r).TrimEnd('\0'))).Single(d => d.RcpPort == port);
            DeviceManager.Add(device);
            DevicesView view = null;
            bool selected = false;
            var target = new IoTarget(device);
            Gui.Invoke((Action)(() =>
            {
                view = new DevicesView();
                var window = new Form();
                window.Controls.Add(((IFormsConfigView)view.IConfigView).FormsControl);
                Assert.NotEqual(IntPtr.Zero, window.Handle);
                view.selectedTargetChanged += t => selected = true;
                view.Select(target, string.Empty);
            }));
            Assert.True(ProgramHost.WaitFor(() => selected && view.SelectedPage != null));
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage(page)));
            Assert.True(ProgramHost.WaitFor(() => view.SelectedPage?.ConfigXmlPage.AbsoluteCID == page));
            return view;
        }

        private static void Close(DevicesView view, RcppDevice device)
        {
            Gui.Invoke((Action)view.Shutdown);
            DeviceManager.Remove(device);
        }

        private static bool Save(DevicesView view)
        {
            bool? saved = null;
            view.IConfigView.pageValuesSaved += (v, page, success, message) => saved = success;
            Gui.Invoke((Action)(() => view.Save(false)));
            Assert.True(ProgramHost.WaitFor(() => saved.HasValue));
            return saved.Value;
        }

        [Fact]
        public void UserManagementPageListsTheUsersAndAddsOne()
        {
            var view = OpenPage(m_standIns, m_standIns.RcpPort1, "/UserManagement", out RcppDevice device);
            var users = (VRMUserManagement)view.SelectedPage.GetControlByCID("/UserManagement/Accounts/Users");
            Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => users.DControl.UserNames.Contains("service"))) is true));

            Gui.Invoke((Action)(() => users.DControl.AddUser("operator", "secret1", ConfAdvUserSettingsResponse.UserGroupEnum.User)));
            Assert.True(Save(view));

            // the page's next load lists the user the device now holds
            Gui.Invoke((Action)(() => view.SelectedPage.LoadValues(null)));
            Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => users.DControl.UserNames.Count(n => n == "operator") == 1)) is true));
            Close(view, device);
        }

        [Fact]
        public void OpenApiPageShowsTheDeviceApiSettingsAndSavesAChangedOne()
        {
            var view = OpenPage(m_standIns, m_standIns.RcpPort1, "/AudioAnalytics", out RcppDevice device);
            var page = view.SelectedPage;
            IDynControl sensitivity = page.GetControlByCID("/AudioAnalytics/AudioAI/Api/Sensitivity");
            IDynControl detector = page.GetControlByCID("/AudioAnalytics/AudioAI/Api/Detector");
            Assert.True(ProgramHost.WaitFor(() => sensitivity.ValueString == "40" && detector.ValueString == "glassbreak"));
            // the OpenAPI document's enumeration became the choices
            Assert.Equal(new[] { "Glassbreak", "Gunshot", "Scream" }, ((ComboBox)detector.Control).Items.Cast<object>().Select(i => i.ToString()));

            Gui.Invoke((Action)(() => ((TextBox)sensitivity.Control).Text = "75"));
            Assert.True(Save(view));
            using (var web = new System.Net.WebClient { Credentials = new System.Net.NetworkCredential(StandIns.User, StandIns.Password) })
            {
                string json = web.DownloadString(device.HttpUrl.TrimEnd('/') + "/api/audioai/config");
                Assert.Contains("\"sensitivity\": 75", json);
                Assert.Contains("\"detector\": \"glassbreak\"", json);
            }
            Close(view, device);
        }

        [Fact]
        public void StorageAccountsPageShowsAnAccountAndSavesAChangedPath()
        {
            var view = OpenPage(m_standIns, m_standIns.RcpPort1, "/StorageAccounts", out RcppDevice device);
            var page = view.SelectedPage;
            IDynControl name = page.GetControlByCID("/StorageAccounts/Account/*/AccountName");
            IDynControl path = page.GetControlByCID("/StorageAccounts/Account/*/Path");
            Assert.True(ProgramHost.WaitFor(() => name.ValueString == "Archive" && path.ValueString == "/video"));
            Assert.Equal("1", page.GetControlByCID("/StorageAccounts/Account/*/Type").ValueString);

            Gui.Invoke((Action)(() => ((TextBox)path.Control).Text = "/video/entrance"));
            Assert.True(Save(view));
            ValueOptions read = null;
            device.ReadDeviceValue(OpCode.CONF_ACCOUNT_SETTINGS, 1, new ValueOptions((id, val, vo) => read = vo));
            Assert.True(ProgramHost.WaitFor(() => read != null));
            var account = new ConfAccountSettings((byte[])read.Value, 1);
            Assert.Equal("/video/entrance", account.Path);
            Assert.Equal("Archive", account.Name);
            Close(view, device);
        }
    }
}
