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
using Britetec.VidosLite.ConfigManager.Pages.Tests;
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

        /// <summary>The device pages of the stand-in at the port (camera1), showing the page with its values in.</summary>
        private static DevicePages.DevicesView OpenPage(int port, string page, out RcppDevice device)
        {
            var view = DevicePages.Open(port, "Camera One", out device);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage(page)));
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => view.SelectedPage?.ConfigXmlPage.AbsoluteCID == page && view.SelectedPage.State == PageState.Loaded)));
            return view;
        }

        private static bool Save(DevicePages.DevicesView view)
        {
            bool? saved = null;
            view.IConfigView.pageValuesSaved += (v, page, success, message) => saved = success;
            Gui.Invoke((Action)(() => view.Save(false)));
            Assert.True(ProgramHost.WaitFor(() => saved.HasValue));
            return saved.Value;
        }

        /// <summary>Runs the function on the program's GUI thread, where the pages' controls live.</summary>
        private static T OnGui<T>(Func<T> f) => (T)Gui.Invoke(f);

        [Fact]
        public void UserManagementPageListsTheUsersAndAddsOne()
        {
            var view = OpenPage(m_standIns.RcpPort1, "/UserManagement", out RcppDevice device);
            var users = OnGui(() => (VRMUserManagement)view.SelectedPage.GetControlByCID("/UserManagement/Accounts/Users"));
            Assert.Contains("service", OnGui(() => users.DControl.UserNames.ToList()));

            Gui.Invoke((Action)(() => users.DControl.AddUser("operator", "secret1", ConfAdvUserSettingsResponse.UserGroupEnum.User)));
            Assert.True(Save(view));
            // the device's user list now holds the user
            ValueOptions read = null;
            device.ReadDeviceValue((OpCode)0x0BDC0C30 /* CONF_ADV_USER_SETTINGS_LIST */, 0, new ValueOptions((id, val, vo) => read = vo));
            Assert.True(ProgramHost.WaitFor(() => read != null));
            var list = new ConfAdvUserSettingsListResponse(new Kaitai.KaitaiStream((byte[])read.Value));
            Assert.Single(list.Items, u => u.UserName == "operator" && u.UserGroup == ConfAdvUserSettingsResponse.UserGroupEnum.User);
            DevicePages.Close(view, device);
        }

        [Fact]
        public void OpenApiPageShowsTheDeviceApiSettingsAndSavesAChangedOne()
        {
            var view = OpenPage(m_standIns.RcpPort1, "/AudioAnalytics", out RcppDevice device);
            IDynControl sensitivity = OnGui(() => view.SelectedPage.GetControlByCID("/AudioAnalytics/AudioAI/Api/Sensitivity"));
            IDynControl detector = OnGui(() => view.SelectedPage.GetControlByCID("/AudioAnalytics/AudioAI/Api/Detector"));
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => sensitivity.ValueString == "40" && detector.ValueString == "glassbreak")));
            // the OpenAPI document's description and enumeration became the label and the choices
            Assert.Equal("Detected sound", OnGui(() => detector.Info.Label));
            Assert.Equal(new[] { "Glassbreak", "Gunshot", "Scream" }, OnGui(() => ((ComboBox)detector.Control).Items.Cast<object>().Select(i => i.ToString()).ToArray()));

            Gui.Invoke((Action)(() => ((TextBox)sensitivity.Control).Text = "75"));
            Assert.True(Save(view));
            // the manager's save takes its slaves' changes with it
            Assert.False(OnGui(() => view.SelectedPage.ValuesChanged()));
            using (var web = new System.Net.WebClient { Credentials = new System.Net.NetworkCredential(StandIns.User, StandIns.Password) })
            {
                string json = web.DownloadString(device.HttpUrl.TrimEnd('/') + "/api/audioai/config");
                Assert.Contains("\"sensitivity\": 75", json);
                Assert.Contains("\"detector\": \"glassbreak\"", json);
            }
            // another client chooses another detector: the page's reload (as a Save does) shows it, not a mixed value
            using (var web = new System.Net.WebClient { Credentials = new System.Net.NetworkCredential(StandIns.User, StandIns.Password) })
                web.UploadString(device.HttpUrl.TrimEnd('/') + "/api/audioai/config", "PUT", web.DownloadString(device.HttpUrl.TrimEnd('/') + "/api/audioai/config").Replace("glassbreak", "scream"));
            bool reloaded = false;
            Gui.Invoke((Action)(() => view.SelectedPage.LoadValues(p => reloaded = true)));
            Assert.True(ProgramHost.WaitFor(() => reloaded));
            // a reload still on its way from the Save may end first: the page comes to the other client's value
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => detector.MultipleValue ? "(mixed)" : detector.ValueString) == "scream"));
            DevicePages.Close(view, device);
        }

        [Fact]
        public void StorageAccountsPageShowsAnAccountAndSavesAChangedPath()
        {
            var view = OpenPage(m_standIns.RcpPort1, "/StorageAccounts", out RcppDevice device);
            IDynControl name = OnGui(() => view.SelectedPage.GetControlByCID("/StorageAccounts/Account/*/AccountName"));
            IDynControl path = OnGui(() => view.SelectedPage.GetControlByCID("/StorageAccounts/Account/*/Path"));
            IDynControl type = OnGui(() => view.SelectedPage.GetControlByCID("/StorageAccounts/Account/*/Type"));
            Assert.Equal(new[] { "Archive", "/video", "1" }, OnGui(() => new[] { name.ValueString, path.ValueString, type.ValueString }));

            Gui.Invoke((Action)(() => ((TextBox)path.Control).Text = "/video/entrance"));
            Assert.True(Save(view));
            ValueOptions read = null;
            device.ReadDeviceValue(OpCode.CONF_ACCOUNT_SETTINGS, 1, new ValueOptions((id, val, vo) => read = vo));
            Assert.True(ProgramHost.WaitFor(() => read != null));
            var account = new ConfAccountSettings((byte[])read.Value, 1);
            Assert.Equal("/video/entrance", account.Path);
            Assert.Equal("Archive", account.Name);
            DevicePages.Close(view, device);
        }

        /// <summary>
        /// A save of an account whose name was emptied is refused: the account's fields show why, and the mark goes with the
        /// name given again and saved.
        /// </summary>
        [Fact]
        public void StorageAccountsPageShowsWhyAnAccountWithoutANameIsNotSaved()
        {
            var view = OpenPage(m_standIns.RcpPort1, "/StorageAccounts", out RcppDevice device);
            IDynControl name = OnGui(() => view.SelectedPage.GetControlByCID("/StorageAccounts/Account/*/AccountName"));
            Gui.Invoke((Action)(() => ((TextBox)name.Control).Text = ""));
            Assert.False(Save(view));
            Assert.Equal("Enter a name for Account 1.", DevicePages.ErrorShown(name));
            Gui.Invoke((Action)(() => ((TextBox)name.Control).Text = "Archive"));
            Assert.True(Save(view));
            Assert.Null(DevicePages.ErrorShown(name));
            DevicePages.Close(view, device);
        }
    }
}
