using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.Dialogs;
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
using RemoteFsBrowser = Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageAccounts.RemoteFsBrowser;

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

        /// <summary>The device pages of the stand-in at the port (camera1 unless named), showing the page with its values in.</summary>
        private static DevicePages.DevicesView OpenPage(int port, string page, out RcppDevice device, string name = "Camera One")
        {
            var view = DevicePages.Open(port, name, out device);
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

        /// <summary>
        /// Stand-ins whose first device's values are those of the data file (stubs/RcppDeviceStandIn/devices), where given
        /// with the value of one key changed (in a copy).
        /// </summary>
        private static StandIns StandInsWith(string file, string key = null, string value = null)
        {
            if (key != null)
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "ConfigManager.sln")))
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllLines(copy, File.ReadAllLines(Path.Combine(dir, "stubs", "RcppDeviceStandIn", "devices", file))
                    .Select(line => line.StartsWith(key + " =") ? key + " = " + value : line));
                file = copy;
            }
            return new StandIns(StandIns.FreePort(System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp), file);
        }

        /// <summary>The storage accounts page of the stand-ins' first device (encoder1).</summary>
        private static DevicePages.DevicesView OpenAccounts(StandIns standIns, out RcppDevice device) =>
            OpenPage(standIns.RcpPort1, "/StorageAccounts", out device, "Encoder One");

        /// <summary>The device's storage account 1, read past the pages.</summary>
        private static ConfAccountSettings Account(RcppDevice device) =>
            new ConfAccountSettings((byte[])DevicePages.Read(device, OpCode.CONF_ACCOUNT_SETTINGS, 1), 1);

        /// <summary>The device's storage account 1 as tags (firmware 7.00 and later), read past the pages.</summary>
        private static ConfAccountSettings2 TaggedAccount(RcppDevice device) =>
            new ConfAccountSettings2((byte[])DevicePages.Read(device, OpCode.CONF_ACCOUNT_SETTINGS2, 1));

        /// <summary>A control of the storage account page by its CID below the account.</summary>
        private static IDynControl Field(DevicePages.DevicesView view, string cid) => OnGui(() => view.SelectedPage.GetControlByCID("/StorageAccounts/Account/*/" + cid));

        /// <summary>
        /// Clicks the button on the GUI thread without waiting for what the click opens (a dialog's loop runs there), as a
        /// click does (the test window is not shown, so PerformClick would not click).
        /// </summary>
        private static void Click(Control button) => Gui.BeginInvoke((Action)(() => typeof(Control)
            .GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty })));

        /// <summary>
        /// Waits for the dialog of type T the page opens (a message box for Form), gives it the answer on the GUI thread and
        /// returns its message (a message box's text).
        /// </summary>
        private static string Answer<T>(Action<T> answer) where T : Form
        {
            T form = null;
            Assert.True(ProgramHost.WaitFor(() => (form = OnGui(() => Application.OpenForms.OfType<T>()
                .FirstOrDefault(f => f.Visible && (typeof(T) != typeof(Form) || f.GetType().Name.Contains("MessageBox"))))) != null));
            string text = OnGui(() => form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(form) as string);
            Gui.BeginInvoke((Action)(() => answer(form)));
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => !form.Visible)));
            return text;
        }

        private static void Ok(Form form) => form.DialogResult = DialogResult.OK;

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

        /// <summary>An account name longer in UTF-8 than the account's name field is cut to the field: the user name stays.</summary>
        [Fact]
        public void StorageAccountsPageSavesALongJapaneseNameAndKeepsTheUserName()
        {
            using (var standIns = StandInsWith("encoder1.txt"))
            {
                var view = OpenAccounts(standIns, out RcppDevice device);
                Gui.Invoke((Action)(() => ((TextBox)Field(view, "AccountName").Control).Text = "正面玄関カメラの録画アーカイブ"));
                Assert.True(Save(view));
                Assert.Equal("ftpuser", Account(device).UserName);
                DevicePages.Close(view, device);
            }
        }

        /// <summary>
        /// The account login test saves the account, then shows the device's answer to the check: success on encoder1, the
        /// refused login where the device answers 2.
        /// </summary>
        [Theory]
        [InlineData("0", "Connection to FTP server successful.")]
        [InlineData("2", "Authentication on FTP server failed. User name or password may not be valid.")]
        public void StorageAccountsPageTestsTheAccountLogin(string answer, string message)
        {
            using (var standIns = StandInsWith("encoder1.txt", "CONF_ACCOUNT_CHECK/1", answer))
            {
                var view = OpenAccounts(standIns, out RcppDevice device);
                Gui.Invoke((Action)(() => ((TextBox)Field(view, "UserName").Control).Text = "operator"));
                Click(Field(view, "Check").Control);
                Assert.Equal(message, Answer<Form>(Ok));
                Assert.Equal("operator", Account(device).UserName);
                DevicePages.Close(view, device);
            }
        }

        /// <summary>The Path box's browse button runs the login test, then takes the folder the path dialog gives; Save writes it.</summary>
        [Fact]
        public void StorageAccountsPageBrowsesForThePath()
        {
            using (var standIns = StandInsWith("encoder1.txt"))
            {
                var view = OpenAccounts(standIns, out RcppDevice device);
                IDynControl path = Field(view, "Path");
                Click(OnGui(() => path.Control.Controls.OfType<Button>().Single()));
                Answer<RemoteFsBrowser>(browser =>
                {
                    browser.Controls.OfType<TextBox>().Single().Text = "/video/lobby";
                    browser.AcceptButton.PerformClick();
                });
                Assert.Equal("/video/lobby", OnGui(() => path.ValueString));
                Assert.True(Save(view));
                Assert.Equal("/video/lobby", Account(device).Path);
                DevicePages.Close(view, device);
            }
        }

        /// <summary>
        /// Dropbox authentication: the account is saved as a Dropbox account, the token the user enters is written to the
        /// device, and the status the device then reports is shown.
        /// </summary>
        [Theory]
        [InlineData("1", "Connection to Dropbox server successful.")]
        [InlineData("0", "Not authenticated.")]
        public void StorageAccountsPageAuthenticatesADropboxAccount(string status, string message)
        {
            using (var standIns = StandInsWith("encoder1.txt", "CONF_DROPBOX_AUTH_STATUS/1", status))
            {
                var view = OpenAccounts(standIns, out RcppDevice device);
                Gui.Invoke((Action)(() => ((ComboBox)Field(view, "Type").Control).SelectedItem = "Dropbox"));
                Click(Field(view, "Authentication").Control);
                Answer<StringInputDialog>(dialog => { dialog.Value = "token-1"; dialog.DialogResult = DialogResult.OK; });
                Assert.Equal(message, Answer<Form>(Ok));
                Assert.Equal(2u, Account(device).Type);
                // the token's read form
                Assert.Equal("token-1", DevicePages.Read(device, OpCode.CONF_DROPBOX_AUTH_TOKEN - 1, 1));
                DevicePages.Close(view, device);
            }
        }

        /// <summary>
        /// A device of firmware 7.00 or later keeps its account as tags: FTP shows Encryption, Amazon S3 and Kinesis show
        /// their fields, and what is saved is the account's tags, shown again by pages opened anew.
        /// </summary>
        [Fact]
        public void StorageAccountsPageSavesTheTaggedAccountOfALaterFirmware()
        {
            using (var standIns = StandInsWith("encoder2.txt"))
            {
                var view = OpenPage(standIns.RcpPort1, "/StorageAccounts", out RcppDevice device, "Encoder Two");
                var type = (ComboBox)Field(view, "Type").Control;
                Assert.True(OnGui(() => Field(view, "Encryption").Visible && !Field(view, "AccessKey").Visible));
                Gui.Invoke((Action)(() => ((CheckBox)Field(view, "Encryption").Control).Checked = true));
                Assert.True(Save(view));
                Assert.Equal(0x01000000u, TaggedAccount(device).Get(StorageAccounts.TagID.Encryption).GetValue());
                Gui.Invoke((Action)(() => type.SelectedItem = "Amazon Kinesis"));
                Assert.True(OnGui(() => Field(view, "StreamName").Visible && !Field(view, "Encryption").Visible));
                Gui.Invoke((Action)(() =>
                {
                    type.SelectedItem = "Amazon S3";
                    foreach (string cid in new[] { "AccessKey", "AccessKeySecret", "BucketName", "Region" })
                        ((TextBox)Field(view, cid).Control).Text = cid.ToLowerInvariant() + "-1";
                }));
                Assert.True(Save(view));
                var account = TaggedAccount(device);
                Assert.Equal(5u, account.Get(StorageAccounts.TagID.Type).GetValue());
                Assert.Equal("bucketname-1", account.Get(StorageAccounts.TagID.BucketName).GetValue());
                DevicePages.Close(view, device);

                view = OpenPage(standIns.RcpPort1, "/StorageAccounts", out device, "Encoder Two");
                Assert.Equal(new[] { "5", "accesskey-1", "accesskeysecret-1", "bucketname-1", "region-1" },
                    OnGui(() => new[] { "Type", "AccessKey", "AccessKeySecret", "BucketName", "Region" }.Select(cid => Field(view, cid).ValueString).ToArray()));
                DevicePages.Close(view, device);
            }
        }

        /// <summary>An FTP account whose user name has no password is not saved: the page says why.</summary>
        [Fact]
        public void StorageAccountsPageShowsWhyALoginWithoutPasswordIsNotSaved()
        {
            var view = OpenPage(m_standIns.RcpPort1, "/StorageAccounts", out RcppDevice device);
            IDynControl password = Field(view, "Password");
            Gui.Invoke((Action)(() => ((TextBox)password.Control).Text = ""));
            Assert.False(Save(view));
            Assert.Equal("Enter a valid server password for Account 1.", DevicePages.ErrorShown(password));
            DevicePages.Close(view, device);
        }
    }
}
