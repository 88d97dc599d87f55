using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;
using static Britetec.VidosLite.ConfigManager.Pages.Tests.DevicePages;

namespace Britetec.VidosLite.ConfigManager.Pages.Tests
{
    /// <summary>The audio and time server pages of the shipped layouts for a device stand-in.</summary>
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
            bool? saved = null;
            view.IConfigView.pageValuesSaved += (v, page, success, message) => saved = success;
            Gui.Invoke((Action)(() =>
            {
                edit(view.SelectedPage.GetControlByCID(cid).Control);
                view.Save(false);
            }));
            Assert.True(ProgramHost.WaitFor(() => saved.HasValue));
            Assert.True(saved);
        }

        [Fact]
        public void AudioPageShowsTheAudioSwitchAndRecordingFormatAndSavesAChangedFormat()
        {
            const string Audio = "/Audio/Settings/Audio/";
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/Audio")));
            Assert.True(ProgramHost.WaitFor(() => Value(view, Audio + "RecordingFormat") == "1"));
            Assert.Equal("true", Value(view, Audio + "Enabled"));

            SaveAndReload(view, Audio + "RecordingFormat", c => ((ComboBox)c).SelectedIndex = 2);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Audio + "RecordingFormat") == "2"));
            Assert.Equal(2, Convert.ToInt32(Read(device, (OpCode)0x0AE90130, 1)));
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

    }
}
