using System;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;
using static Britetec.VidosLite.ConfigManager.Pages.Tests.DevicePages;

namespace Britetec.VidosLite.ConfigManager.Pages.Tests
{
    /// <summary>The multicast page of the shipped layouts (Network.xml, control CmMulticast) for a device stand-in.</summary>
    public class MulticastPageTests : IClassFixture<StandIns>
    {
        private const string Group = "/Multicast/Settings/Multicast/", Video = Group + "Video/";
        private readonly StandIns m_standIns;
        private static Control Gui => (Control)Settings.Settings.GuiThreadSynchronizingObject;

        public MulticastPageTests(StandIns standIns)
        {
            m_standIns = standIns;
        }

        /// <summary>
        /// The multicast page of the stand-in at the port, once its values are in: on the GUI thread, as the rows the
        /// control makes then are windows.
        /// </summary>
        private static DevicesView OpenMulticast(int port, string name, out RcppDevice device)
        {
            var view = Open(port, name, out device);
            bool? onGui = null;
            Gui.Invoke((Action)(() =>
            {
                ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/Multicast");
                view.SelectedPage.GetControlByCID(Group.TrimEnd('/')).valueReceived += c => onGui = !Gui.InvokeRequired;
            }));
            Assert.True(ProgramHost.WaitFor(() => onGui.HasValue));
            Assert.True(onGui);
            return view;
        }

        /// <summary>camera1 has one coder: the page shows its stream 1, no row of a stream 2, and saves a changed address.</summary>
        [Fact]
        public void MulticastPageShowsTheStreamAddressAndSavesAChangedOne()
        {
            var view = OpenMulticast(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            Assert.Equal("239.1.1.1", Value(view, Video + "Address1.1"));
            Assert.Equal("60000", Value(view, Video + "Port1.1"));
            Assert.Equal("5", Value(view, Group + "PacketTTL"));
            Assert.Null(Value(view, Video + "Address1.2"));

            EditAndSave(view, () => ((TextBox)view.SelectedPage.GetControlByCID(Video + "Address1.1").Control).Text = "239.2.2.2");
            Assert.Equal("239.2.2.2", Read(device, OpCode.SC_NET_MC_ADDR, 1));

            // read again once the Save's own reload has ended (a load over another mixes their stages): the row made anew
            // shows the value saved; the labels of the row taken out went with it
            Assert.True(ProgramHost.WaitFor(() => (PageState)Gui.Invoke((Func<PageState>)(() => view.SelectedPage.State)) == PageState.Loaded));
            bool loaded = false;
            Gui.Invoke((Action)(() => view.SelectedPage.LoadValues(p => loaded = true)));
            Assert.True(ProgramHost.WaitFor(() => loaded));
            Assert.Equal("239.2.2.2", Value(view, Video + "Address1.1"));
            Assert.Equal(4, (int)Gui.Invoke((Func<int>)(() => ((FormsDynGroupBox)view.SelectedPage.GetControlByCID(Group + "Video").Control).Table.Controls.OfType<Label>().Count())));
            Close(view, device);
        }

        /// <summary>
        /// camera4 (two video inputs of three streams, metadata, audio coders G.711, L16 and AAC, firmware 7.10): the page
        /// shows a row per stream, input metadata and audio coder, and saves a third stream's address and an audio port.
        /// </summary>
        [Fact]
        public void MulticastPageShowsARowPerStreamInputAndAudioCoder()
        {
            using (var standIns = new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), "camera4.txt"))
            {
                var view = OpenMulticast(standIns.RcpPort1, "Camera Four", out RcppDevice device);
                Assert.Equal("239.4.2.3", Value(view, Video + "Address2.3"));
                Assert.Equal("0.0.0.0", Value(view, Video + "Address1.3"));
                Assert.Null(Value(view, Video + "Address1.4"));
                Assert.Equal("239.4.1.7", Value(view, Group + "Metadata/Address1"));
                Assert.Equal("60026", Value(view, Group + "Metadata/Port2"));
                Assert.Equal("239.4.3.2", Value(view, Group + "Audio/AddressL16"));

                EditAndSave(view, () =>
                {
                    ((TextBox)view.SelectedPage.GetControlByCID(Video + "Address2.3").Control).Text = "239.5.2.3";
                    ((TextBox)view.SelectedPage.GetControlByCID(Group + "Audio/PortL16").Control).Text = "60042";
                });
                Assert.Equal("239.5.2.3", Read(device, OpCode.SC_NET_MC_ADDR, 6));
                Assert.Equal("60042", Read(device, OpCode.SC_AUDIO_NET_MC_PORT, 2).ToString());
                Close(view, device);
            }
        }

        /// <summary>An address whose error mark was cleared turns grey when its stream is unticked (read-only).</summary>
        [Fact]
        public void ClearedMarkLeavesTheAddressOfAnUntickedStreamGrey()
        {
            var view = OpenMulticast(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            var box = (TextBox)Gui.Invoke((Func<TextBox>)(() =>
            {
                var address = view.SelectedPage.GetControlByCID(Video + "Address1.1");
                address.SetStatus(Design.GalvoBex.ControlStatus.Error, "refused");
                address.SetStatus(Design.GalvoBex.ControlStatus.None);
                ((CheckBox)view.SelectedPage.GetControlByCID(Video + "Enable1.1").Control).Checked = false;
                return (TextBox)address.Control;
            }));
            Assert.True(box.ReadOnly);
            Assert.Equal(SystemColors.Control.ToArgb(), ((Color)Gui.Invoke((Func<Color>)(() => box.BackColor))).ToArgb());
            Close(view, device);
        }
    }
}
