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
    /// <summary>The multicast page of the shipped layouts (Network.xml, control CmMulticast) for a device stand-in.</summary>
    public class MulticastPageTests : IClassFixture<StandIns>
    {
        private const string Video = "/Multicast/Settings/Multicast/Video/";
        private readonly StandIns m_standIns;
        private static Control Gui => (Control)Settings.Settings.GuiThreadSynchronizingObject;

        public MulticastPageTests(StandIns standIns)
        {
            m_standIns = standIns;
        }

        [Fact]
        public void MulticastPageShowsTheStreamAddressAndSavesAChangedOne()
        {
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/Multicast")));
            Assert.True(ProgramHost.WaitFor(() => Value(view, Video + "Address1") == "239.1.1.1"));
            Assert.Equal("60000", Value(view, Video + "Port1"));
            Assert.Equal("5", Value(view, "/Multicast/Settings/Multicast/PacketTTL"));

            bool? saved = null;
            view.IConfigView.pageValuesSaved += (v, page, success, message) => saved = success;
            Gui.Invoke((Action)(() =>
            {
                ((TextBox)view.SelectedPage.GetControlByCID(Video + "Address1").Control).Text = "239.2.2.2";
                view.Save(false);
            }));
            Assert.True(ProgramHost.WaitFor(() => saved.HasValue));
            Assert.True(saved);

            Assert.Equal("239.2.2.2", Read(device, OpCode.SC_NET_MC_ADDR, 1));
            Close(view, device);
        }
    }
}
