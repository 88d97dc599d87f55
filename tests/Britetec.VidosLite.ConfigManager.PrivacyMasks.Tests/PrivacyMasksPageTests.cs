using System;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Xunit;
using static Britetec.VidosLite.ConfigManager.Pages.Tests.DevicePages;

namespace Britetec.VidosLite.ConfigManager.PrivacyMasks.Tests
{
    /// <summary>The video encoder stand-in (stubs/RcppDeviceStandIn/devices/encoder1.txt) on a free port.</summary>
    public sealed class EncoderStandIn : IDisposable
    {
        private readonly StandIns m_standIns = new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), "encoder1.txt");

        public int RcpPort => m_standIns.RcpPort1;

        public void Dispose() => m_standIns.Dispose();
    }

    /// <summary>The privacy masks page of the shipped layout (conf/DeviceConfig/Recording.xml) for a device stand-in.</summary>
    public class PrivacyMasksPageTests : IClassFixture<EncoderStandIn>
    {
        private readonly EncoderStandIn m_standIn;

        public PrivacyMasksPageTests(EncoderStandIn standIn)
        {
            m_standIn = standIn;
        }

        private static T OnGui<T>(Func<T> f) => (T)((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke(f);

        private static void Mouse(Control control, string method, int x, int y)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        /// <summary>
        /// A mask drawn with the mouse on the page's grid box and made active is written to the device
        /// (RCPP_PRIVACY_MASK of video input 1: pattern, active masks, the masks' corners less one).
        /// </summary>
        [Fact]
        public void DrawnMaskIsSavedToTheDevice()
        {
            var view = Open(m_standIn.RcpPort, "Encoder One", out RcppDevice device);
            OnGui(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/PrivacyMasks"));

            // the device's mask 1 (10, 20, 60, 80) is shown, active
            FormsPrivacyMasksPage page = null;
            Assert.True(ProgramHost.WaitFor(() => OnGui(() =>
            {
                var masks = view.SelectedPage?.GetControlByCID("/PrivacyMasks/Masks") as PrivacyMasks<FormsPrivacyMasksControl>;
                page = masks != null && masks.Pages.TryGetValue(1, out var p) ? (FormsPrivacyMasksPage)p : null;
                return page != null && page.Enabled && page.GridBox.Logic.Area.Length == 8 && page.GridBox.Logic.Area[0].X2 == 61;
            })));
            bool? saved = null;
            Area drawn = OnGui(() =>
            {
                view.IConfigView.pageValuesSaved += (v, p, success, message) => saved = success;
                var box = (FormsGridBox)page.GridBox;
                Assert.True(page.GetCheckBoxChecked(PageElements.AMCheckBox, 0));
                // select mask 2 by a click on it, draw it anew from the top left corner to the middle, make it active
                Area mask2 = box.Logic.Area[1];
                Mouse(box, "OnMouseDown", (mask2.X1 + mask2.X2) * box.Width / 510, (mask2.Y1 + mask2.Y2) * box.Height / 510);
                Mouse(box, "OnMouseUp", 0, 0);
                Mouse(box, "OnMouseDown", 0, 0);
                Mouse(box, "OnMouseMove", box.Width / 2, box.Height / 2);
                Mouse(box, "OnMouseUp", box.Width / 2, box.Height / 2);
                page.Controls.OfType<FlowLayoutPanel>().SelectMany(f => f.Controls.OfType<Panel>()).SelectMany(f => f.Controls.OfType<CheckBox>())
                    .Single(c => c.Text == "Mask 2").Checked = true;
                view.Save(false);
                return mask2;
            });
            Assert.True(ProgramHost.WaitFor(() => saved.HasValue));
            Assert.True(saved);
            Assert.InRange(drawn.X2, 127, 129);
            Assert.InRange(drawn.Y2, 127, 129);

            byte[] stored = null;
            device.ReadDeviceValue("rcpp:0AB70C30n1", new ValueOptions((id, val, vo) => stored = val as byte[]));
            Assert.True(ProgramHost.WaitFor(() => stored != null));
            Assert.Equal(new byte[] { 1, 3, 0, 0, 10, 20, 60, 80 }, stored.Take(8));
            // the grid's first cell is the device's 0
            Assert.Equal(new[] { 0, 0, drawn.X2 - 1, drawn.Y2 - 1 }, stored.Skip(8).Take(4).Select(b => (int)b));
            Close(view, device);
        }
    }
}
