using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;
using static Britetec.VidosLite.ConfigManager.Pages.Tests.DevicePages;

namespace Britetec.VidosLite.ConfigManager.Pages.Tests
{
    /// <summary>The video and encoder pages of the shipped layouts (Video.xml) for a device stand-in.</summary>
    public class VideoPageTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;
        private static Control Gui => (Control)Settings.Settings.GuiThreadSynchronizingObject;

        public VideoPageTests(StandIns standIns)
        {
            m_standIns = standIns;
        }

        private static string Value(DevicesView view, string cid)
        {
            return (string)Gui.Invoke((Func<string>)(() => view.SelectedPage?.GetControlByCID(cid)?.ValueString));
        }

        /// <summary>Opens the page, waits for the control to show the device's value, types the edit and saves the page.</summary>
        private static void EditAndSave(DevicesView view, string page, string cid, string shown, string edit)
        {
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage(page)));
            Assert.True(ProgramHost.WaitFor(() => Value(view, cid) == shown));
            bool? saved = null;
            view.IConfigView.pageValuesSaved += (v, p, success, message) => saved = success;
            Gui.Invoke((Action)(() =>
            {
                view.SelectedPage.GetControlByCID(cid).Control.Text = edit;
                view.Save(false);
            }));
            Assert.True(ProgramHost.WaitFor(() => saved.HasValue));
            Assert.True(saved);
            // the Save reloads the page from the device
            Assert.True(ProgramHost.WaitFor(() => Value(view, cid) == edit));
        }

        private static byte[] Read(RcppDevice device, OpCode opcode, ushort number)
        {
            ValueOptions read = null;
            device.ReadDeviceValue(opcode, number, new ValueOptions((id, val, vo) => read = vo));
            Assert.True(ProgramHost.WaitFor(() => read != null));
            return (byte[])read.Value;
        }

        [Fact]
        public void JpegStreamPageShowsTheSetupAndSavesAChangedFrameRate()
        {
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            EditAndSave(view, "/JpegStream", "/JpegStream/Stream/Setup/FrameRate", "25000", "30000");
            Assert.Equal("2", Value(view, "/JpegStream/Stream/Setup/Resolution"));
            Assert.Equal(new byte[] { 0, 0, 0, 2, 0, 0, 0x75, 0x30 }, Read(device, (OpCode)0x0AD50C30, 1));
            Close(view, device);
        }
    }
}
