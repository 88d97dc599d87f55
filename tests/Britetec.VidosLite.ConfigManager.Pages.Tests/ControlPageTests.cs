using System;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.GuiInterface;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Microsoft.Web.WebView2.Core;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;
using static Britetec.VidosLite.ConfigManager.Pages.Tests.DevicePages;

namespace Britetec.VidosLite.ConfigManager.Pages.Tests
{
    /// <summary>The audio, audio alarm, time server, linked device, WLAN and web pages of the shipped layouts for a device stand-in.</summary>
    public class ControlPageTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;
        private static Control Gui => (Control)Settings.Settings.GuiThreadSynchronizingObject;

        public ControlPageTests(StandIns standIns)
        {
            m_standIns = standIns;
        }

        /// <summary>Edits the control and saves the page; the Save button reloads the page from the device.</summary>
        private static void SaveAndReload(DevicesView view, string cid, Action<Control> edit)
        {
            DevicePages.EditAndSave(view, () => edit(view.SelectedPage.GetControlByCID(cid).Control));
        }

        [Fact]
        public void AudioPageShowsTheAudioSwitchLevelsAndRecordingFormatAndSavesAChangedFormat()
        {
            const string Audio = "/Audio/Settings/Audio/";
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/Audio")));
            Assert.True(ProgramHost.WaitFor(() => Value(view, Audio + "RecordingFormat") == "1"));
            Assert.Equal("true", Value(view, Audio + "Enabled"));
            // the input and the levels the device's capabilities (its line in and line out) open
            Assert.True(ProgramHost.WaitFor(() => Value(view, Audio + "InputLevel") == "12" && Value(view, Audio + "OutputLevel") == "40"));

            SaveAndReload(view, Audio + "RecordingFormat", c => ((ComboBox)c).SelectedIndex = 2);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Audio + "RecordingFormat") == "2"));
            Assert.Equal(2, Convert.ToInt32(Read(device, (OpCode)0x0AE90130, 1)));
            Close(view, device);
        }

        /// <summary>
        /// The Audio page writes an edited input volume and line-out level to the device; read again, it shows the levels
        /// the device holds, also ones set since by another client.
        /// </summary>
        [Fact]
        public void AudioPageSavesTheInputAndLineOutLevelsAndShowsTheDevicesLevelsWhenReadAgain()
        {
            const string Audio = "/Audio/Settings/Audio/";
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/Audio")));
            Assert.True(ProgramHost.WaitFor(() => Value(view, Audio + "InputLevel") == "12" && Value(view, Audio + "OutputLevel") == "40"));

            EditAndSave(view, () =>
            {
                ((NumericUpDown)view.SelectedPage.GetControlByCID(Audio + "InputLevel").Control).Value = 20;
                ((NumericUpDown)view.SelectedPage.GetControlByCID(Audio + "OutputLevel").Control).Value = 50;
            });
            Assert.Equal(20, Convert.ToInt32(Read(device, RcppTagCode.AudioAud1InputGainValue.ToOpCode(), 1)));
            Assert.Equal(50, Convert.ToInt32(Read(device, RcppTagCode.AudioAud2OutputGainValue.ToOpCode(), 1)));
            // the page read back after the save; then the former levels set again past the page and the page read again
            Assert.True(ProgramHost.WaitFor(() => (PageState)Gui.Invoke((Func<PageState>)(() => view.SelectedPage.State)) == PageState.Loaded));
            int written = 0;
            device.WriteDeviceValue(RcppDevice.ConvertOpCodeToWrite((uint)RcppTagCode.AudioAud1InputGainValue.ToOpCode()), 1, 12u, new ValueOptions((id, val, vo) => written++));
            device.WriteDeviceValue(RcppDevice.ConvertOpCodeToWrite((uint)RcppTagCode.AudioAud2OutputGainValue.ToOpCode()), 1, 40u, new ValueOptions((id, val, vo) => written++));
            Assert.True(ProgramHost.WaitFor(() => written == 2));
            Gui.Invoke((Action)(() => view.SelectedPage.LoadValues()));
            Assert.True(ProgramHost.WaitFor(() => Value(view, Audio + "InputLevel") == "12" && Value(view, Audio + "OutputLevel") == "40"));
            Close(view, device);
        }

        [Fact]
        public void AudioAlarmPageShowsTheBandsOfTheAudioLineAndSavesAChangedTriggerLevel()
        {
            const string Alarm = "/AudioAlarm/Settings/AudioAlarm";
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/AudioAlarm")));
            string bands = "Trigger level: 0;0;64;{0};64;0;0;0;0;0;0;0;0;0, Sensitivity: 128;128;128;128;128;128;128;128;128;128;128;128;128;128";
            Assert.True(ProgramHost.WaitFor(() => Value(view, Alarm + "/Name") == "Audio 1"));
            Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<string>)(() => ((AudioAlarm)view.SelectedPage.GetControlByCID(Alarm)).GuiValue)) as string == string.Format(bands, 64)));

            // the trigger row: check boxes, sliders and the live levels the page polls
            Func<Control, int, Control> trigger = (c, row) => ((GuiControl)c).EqualizerTrigger.Controls.OfType<TableLayoutPanel>().Single().GetControlFromPosition(3, row);
            Assert.True(ProgramHost.WaitFor(() => (int)Gui.Invoke((Func<int>)(() => ((ProgressBar)trigger(view.SelectedPage.GetControlByCID(Alarm).Control, 2)).Value)) == 0x40));

            SaveAndReload(view, Alarm, c => ((TrackBar)trigger(c, 1)).Value = 200);
            Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<string>)(() => ((AudioAlarm)view.SelectedPage.GetControlByCID(Alarm)).GuiValue)) as string == string.Format(bands, 200)));
            Assert.Equal(200, ((byte[])Read(device, OpCode.CONF_AUPROC_CONFIG, 1))[5]);
            Close(view, device);
        }

        /// <summary>Live levels that the page polls and that come in while it is read again are no answers to its reads.</summary>
        [Fact]
        public void AudioAlarmPageReadAgainWhileLiveLevelsComeInShowsTheBandsOfTheAudioLine()
        {
            const string Alarm = "/AudioAlarm/Settings/AudioAlarm";
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/AudioAlarm")));
            Func<ControlState> state = () => (ControlState)Gui.Invoke((Func<ControlState>)(() => view.SelectedPage.GetControlByCID(Alarm).State));
            Func<string> shown = () => Gui.Invoke((Func<string>)(() => ((AudioAlarm)view.SelectedPage.GetControlByCID(Alarm)).GuiValue)) as string;
            Assert.True(ProgramHost.WaitFor(() => Value(view, Alarm + "/Name") == "Audio 1" && state() == ControlState.Loaded));
            string bands = shown();

            // the page read again, and two level replies in before the device answers the reads
            Gui.Invoke((Action)(() =>
            {
                view.SelectedPage.LoadValues();
                var alarm = (AudioAlarm)view.SelectedPage.GetControlByCID(Alarm);
                for (int i = 0; i < 2; i++)
                    alarm.AddValue("rcpp:F17E0C30n1", new byte[AudioAlarm.BandsCount], new ValueOptions { Device = device });
            }));
            Assert.True(ProgramHost.WaitFor(() => state() == ControlState.Loaded));
            Assert.Equal(bands, shown());
            Close(view, device);
        }

        [Fact]
        public void WebPageShowsTheDevicesSettingsPageAndSavesTheWebInterfaceSwitch()
        {
            const string Web = "/WebPage/Web/";
            // the start's options and the web host settings the main window makes of them (the web view reads them)
            if (MainStartup.Options == null)
            {
                MainStartup.Options = new CommandLineOptions();
                MainStartup.Options.ConfigureWebAppHost();
            }
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/WebPage")));
            Func<CoreWebView2> browser = () => (CoreWebView2)Gui.Invoke((Func<CoreWebView2>)(() => view.SelectedPage?.GetControlByCID(Web + "WebView")?.Control
                .Controls.OfType<Microsoft.Web.WebView2.WinForms.WebView2>().SingleOrDefault()?.CoreWebView2));
            Func<string> title = () => browser()?.DocumentTitle;
            Assert.True(ProgramHost.WaitFor(() => title() == "Camera One settings", 40000), browser()?.Source + " " + browser()?.Status + " " + title());
            Assert.Equal("true", Value(view, Web + "WebInterface"));

            SaveAndReload(view, Web + "WebInterface", c => ((CheckBox)c).Checked = false);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Web + "WebInterface") == "false"));
            Assert.Equal(false, Read(device, OpCode.CONF_WEBGUI_ENABLED, 0));
            Close(view, device);
        }

        [Fact]
        public void TimeServerPageShowsTheZoneAndServerAndKeepsTheZoneWhenTheServerIsSaved()
        {
            const string Time = "/TimeServer/Settings/TimeServer/";
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/TimeServer")));
            Assert.True(ProgramHost.WaitFor(() => Value(view, Time + "IpAddress") == "127.0.0.1"));
            Assert.Equal("3600", Value(view, Time + "TimeZone"));

            SaveAndReload(view, Time + "IpAddress", c => c.Text = "127.0.0.2");
            Assert.True(ProgramHost.WaitFor(() => Value(view, Time + "IpAddress") == "127.0.0.2"));
            Assert.Equal("127.0.0.2", Read(device, (OpCode)0x024F1030, 0));
            Assert.Equal(3600, Convert.ToInt32(Read(device, (OpCode)0x024E0430, 0)));
            Close(view, device);
        }

        /// <summary>
        /// The daylight saving box shows the device's flag; checked and saved, the device holds the flag and the zone one
        /// hour later, which the page shows again as the zone without the hour.
        /// </summary>
        [Fact]
        public void TimeServerPageSavesTheDaylightSavingFlagAndShowsItWithTheZoneWhenReadAgain()
        {
            const string Time = "/TimeServer/Settings/TimeServer/";
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/TimeServer")));
            Assert.True(ProgramHost.WaitFor(() => Value(view, Time + "TimeZone") == "3600" && Value(view, Time + "TimeSettings") == "false"), Value(view, Time + "TimeZone") + "/" + Value(view, Time + "TimeSettings"));

            SaveAndReload(view, Time + "TimeSettings", c => ((CheckBox)c).Checked = true);
            Assert.Equal(true, Read(device, (OpCode)0x094D0030, 0));
            Assert.Equal(7200, Convert.ToInt32(Read(device, (OpCode)0x024E0430, 0)));
            Assert.True(ProgramHost.WaitFor(() => Value(view, Time + "TimeSettings") == "true" && Value(view, Time + "TimeZone") == "3600"));

            SaveAndReload(view, Time + "TimeSettings", c => ((CheckBox)c).Checked = false);
            Assert.Equal(false, Read(device, (OpCode)0x094D0030, 0));
            Assert.Equal(3600, Convert.ToInt32(Read(device, (OpCode)0x024E0430, 0)));
            Close(view, device);
        }

        private static IDynControl Control(DevicesView view, string cid) => (IDynControl)Gui.Invoke((Func<object>)(() => view.SelectedPage.GetControlByCID(cid)));

        /// <summary>Opens the connect dialog with the page's Connect button, edits its fields and closes it: OK with the
        /// dialog's Connect button, Cancel as its Cancel button does.</summary>
        private static void ConnectDialog(DevicesView view, string path, Action<DevicesView> edit, DialogResult result)
        {
            var dialog = (DynDialog)Control(view, path + "EditDialog");
            Click(Control(view, path + "Connect"));
            Assert.True(ProgramHost.WaitFor(() => (bool)Gui.Invoke((Func<bool>)(() => dialog.DControl.Visible))));
            Gui.Invoke((Action)(() =>
            {
                edit(view);
                if (result != DialogResult.OK) dialog.DControl.DialogResult = result;
            }));
            if (result == DialogResult.OK) Click(Control(view, path + "EditDialog/EditConnect"));
        }

        /// <summary>Closes the table the page opened (TreeViewDialog) once it is shown with the title.</summary>
        private static void CloseTable(string title)
        {
            Assert.True(ProgramHost.WaitFor(() => (bool)Gui.Invoke((Func<bool>)(() =>
            {
                var table = Application.OpenForms.OfType<TreeViewDialog>().FirstOrDefault(f => f.Text == title && f.Visible);
                table?.BeginInvoke((Action)(() => table.DialogResult = DialogResult.OK));
                return table != null;
            }))));
        }

        [Fact]
        public void LinkedDevicePageShowsTheLinkAddressAndSavesAConnectInTwoStages()
        {
            const string Linked = "/LinkedDevice/Settings/LinkedDevice/";
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/LinkedDevice")));
            Assert.True(ProgramHost.WaitFor(() => Value(view, Linked + "LinkInfo") == "Currently no device connected"));
            int reloads = 0;
            Gui.Invoke((Action)(() => view.SelectedPage.GetControlByCID(Linked.TrimEnd('/')).valueReceived += c => reloads++));

            ConnectDialog(view, Linked, v =>
            {
                Assert.Equal("127.0.0.1", v.SelectedPage.GetControlByCID(Linked + "EditDialog/EditIpAddress").ValueString);
                // Connect is held back while the address is none
                v.SelectedPage.GetControlByCID(Linked + "EditDialog/EditIpAddress").Control.Text = "0.0.0.0";
                Assert.False(v.SelectedPage.GetControlByCID(Linked + "EditDialog/EditConnect").Control.Enabled);
                v.SelectedPage.GetControlByCID(Linked + "EditDialog/EditIpAddress").Control.Text = "127.0.0.2";
                Assert.True(v.SelectedPage.GetControlByCID(Linked + "EditDialog/EditConnect").Control.Enabled);
            }, DialogResult.OK);
            Assert.True(ProgramHost.WaitFor(() => ((byte[])Read(device, (OpCode)0x0D510C30, 0)).Length > 8));
            Assert.Equal("127.0.0.2", Read(device, (OpCode)0x0D4A1030, 0));
            // the save reloads the page once the bind record is written
            Assert.True(ProgramHost.WaitFor(() => reloads > 0 && Value(view, Linked + "LinkInfo") == "Currently no device connected"));
            ConnectDialog(view, Linked, v => Assert.Equal("127.0.0.2", v.SelectedPage.GetControlByCID(Linked + "EditDialog/EditIpAddress").ValueString), DialogResult.Cancel);
            Close(view, device);
        }

        /// <summary>A device with a linked device shows it, and its info line is clickable: the click opens the overview of the
        /// linked devices.</summary>
        [Fact]
        public void LinkedDevicePageOfAConnectedDeviceOpensTheOverviewFromItsInfoLine()
        {
            const string Linked = "/LinkedDevice/Settings/LinkedDevice/";
            var view = Open(m_standIns.RcpPort2, "Camera Two", out RcppDevice device, password: StandIns.Password2);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/LinkedDevice")));
            Assert.True(ProgramHost.WaitFor(() => Value(view, Linked + "LinkInfo") == "Connected device" && Value(view, Linked + "DeviceName") == "Link One"));
            Click(Control(view, Linked + "LinkInfo"));
            CloseTable("Connected devices overview");
            Close(view, device);
        }

        /// <summary>A connect whose bind record the device refuses (a device without it) shows the error in the info line,
        /// whose click opens the error table.</summary>
        [Fact]
        public void LinkedDevicePageShowsARefusedConnectInTheInfoLineWhoseClickOpensTheErrorTable()
        {
            const string Linked = "/LinkedDevice/Settings/LinkedDevice/";
            string file = StandIns.DataFileWith("camera1.txt", "0x0D510C30 = 00 01 00 00 00 02 00 00", "");
            using (var standIns = new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), file))
            {
                var view = Open(standIns.RcpPort1, "Camera One", out RcppDevice device);
                Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/LinkedDevice")));
                Assert.True(ProgramHost.WaitFor(() => Value(view, Linked + "LinkInfo") == "Currently no device connected"));
                ConnectDialog(view, Linked, v => { }, DialogResult.OK);
                Assert.True(ProgramHost.WaitFor(() => Value(view, Linked + "LinkInfo")?.StartsWith("Error:") == true));
                Click(Control(view, Linked + "LinkInfo"));
                CloseTable("Error overview");
                Close(view, device);
            }
            System.IO.File.Delete(file);
        }

        [Fact]
        public void WlanPageShowsTheWlanValuesInItsGroupAndSavesAChangedOperatingMode()
        {
            const string Wlan = "/WLAN/Settings/Wlan/";
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/WLAN")));
            Func<bool> loaded = () => (bool)Gui.Invoke((Func<bool>)(() => view.SelectedPage?.ConfigXmlPage.AbsoluteCID == "/WLAN" && view.SelectedPage.State == PageState.Loaded));
            Assert.True(ProgramHost.WaitFor(() => loaded() && Value(view, Wlan + "OperatingMode") == "1"));
            Assert.Equal("80", Value(view, Wlan + "LinkQuality"));
            // the wlan control's elements stand in the group around it
            Assert.True((bool)Gui.Invoke((Func<bool>)(() => view.SelectedPage.GetControlByCID("/WLAN/Settings").Control.Contains(view.SelectedPage.GetControlByCID(Wlan + "OperatingMode").Control))));

            SaveAndReload(view, Wlan + "OperatingMode", c => ((NumericUpDown)c).Value = 2);
            Assert.True(ProgramHost.WaitFor(() => loaded() && Value(view, Wlan + "OperatingMode") == "2"));
            Assert.Equal(2, Convert.ToInt32(Read(device, (OpCode)0x0AC70130, 0)));
            Close(view, device);
        }
    }
}
