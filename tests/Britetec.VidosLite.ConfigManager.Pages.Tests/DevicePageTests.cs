using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Xunit;
using static Britetec.VidosLite.ConfigManager.Pages.Tests.DevicePages;

namespace Britetec.VidosLite.ConfigManager.Pages.Tests
{
    /// <summary>The device pages of the shipped layouts (conf/DeviceConfig) for a device stand-in.</summary>
    public class DevicePageTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;

        public DevicePageTests(StandIns standIns)
        {
            m_standIns = standIns;
        }

        [Fact]
        public void IdentityPageShowsTheDeviceNameAndSavesAChangedOne()
        {
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            bool? saved = null;
            view.IConfigView.pageValuesSaved += (v, page, success, message) => saved = success;
            ((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Action)(() =>
            {
                ((TextBox)view.SelectedPage.GetControlByCID("/Identification/Unit/UnitName").Control).Text = "Renamed";
                view.Save(false);
            }));
            Assert.True(ProgramHost.WaitFor(() => saved.HasValue));
            Assert.True(saved);

            var check = new DeviceDiscoveryRcpp(device.URL, 2000);
            bool answered = false;
            check.done += (url, success) => answered = true;
            check.Start();
            Assert.True(ProgramHost.WaitFor(() => answered));
            Assert.Equal("Renamed", check.UnitName);
            Close(view, device);
        }

        /// <summary>
        /// The Identification page of an ONVIF device (as the CSV import adds it: http:// with the password) shows its
        /// device information (the page's onvif: elements) and not the RCP+ device name, which it cannot answer.
        /// </summary>
        [Fact]
        public void IdentityPageOfAnOnvifDeviceShowsItsDeviceInformation()
        {
            IDevice device = Device.Create(DeviceType.ONVIF, "onvif", new RcppTools.Url($"http://{StandIns.User}:{StandIns.Password}@127.0.0.1:{m_standIns.HttpPort1}"));
            DeviceManager.Add(device);
            var view = Show(device);
            // each ONVIF value comes in with its own answer
            Assert.True(ProgramHost.WaitFor(() => Value(view, "/Identification/Unit/SerialNumber") == "044012345601"
                && Value(view, "/Identification/Unit/Manufacturer") != "" && Value(view, "/Identification/Versions/HardwareVersion") != ""));
            Assert.Equal("Stand-in", Value(view, "/Identification/Unit/Manufacturer"));
            Assert.Equal("F0000102", Value(view, "/Identification/Versions/HardwareVersion"));
            Assert.Null(Value(view, "/Identification/Unit/UnitName"));
            Close(view, device);
        }

        [Fact]
        public void NavigationButtonShowsThePagesOfItsGroup()
        {
            var view = Open(m_standIns.RcpPort2, "Camera Two", out RcppDevice device);
            var navigation = ((IFormsConfigView)view.IConfigView).FormsControl.Controls.OfType<DynToolStrip>().Single();
            ((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Action)(() => navigation.Items["Network"].PerformClick()));
            Assert.True(ProgramHost.WaitFor(() => view.SelectedPage?.ConfigXmlPage.AbsoluteCID == "/NetworkAccess"));
            Assert.Equal("Network", navigation.SelectedID);
            Close(view, device);
        }

        [Fact]
        public void PageOfAnotherGroupStaysOpenWhenTheTargetsAreSentAgain()
        {
            // as when the device's initial values come in after --page opened its page
            var view = Open(m_standIns.RcpPort2, "Camera Two", out RcppDevice device);
            var config = (DeviceConfigView)view.IConfigView;
            ((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Action)(() =>
            {
                Assert.True(config.TryNavigateToPage("/Multicast"));
                config.SelectedTargetsChanged(view.Targets);
            }));
            Assert.Equal("/Multicast", view.SelectedPage.ConfigXmlPage.AbsoluteCID);
            Close(view, device);
        }

        [Fact]
        public void ValueTheDeviceRefusesShowsTheDevicesErrorOnItsElement()
        {
            // the test's account is not the second stand-in's: it reads the unit's name, but not its network values
            var view = Open(m_standIns.RcpPort2, "Camera Two", out RcppDevice device);
            ((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/NetworkAccess")));
            IDynControl address = null;
            Assert.True(ProgramHost.WaitFor(() => (address = view.SelectedPage?.GetControlByCID("/NetworkAccess/Ipv4/IpAddress")) != null && address.ReadWriteError));
            Assert.Contains("Invalid auth level", address.StatusMessages.Single().Message);
            Close(view, device);
        }

        [Fact]
        public void RecordingPagesOpenTheSchedulerAndThePrivacyMasks()
        {
            var view = Open(m_standIns.RcpPort2, "Camera Two", out RcppDevice device);
            var navigation = ((IFormsConfigView)view.IConfigView).FormsControl.Controls.OfType<DynToolStrip>().Single();
            var gui = (Control)Settings.Settings.GuiThreadSynchronizingObject;
            // the layouts' control names reach a class that only hands the ClassInfo, and a generic control
            gui.Invoke((Action)(() => navigation.Items["Recording"].PerformClick()));
            Assert.True(ProgramHost.WaitFor(() => view.SelectedPage?.GetControlByCID("/RecordingSchedule/Schedule/Scheduler")
                is DynLayout.SpecialControls.RecordingScheduler3<DynLayout.SpecialControls.FormsRecordingScheduler>));
            gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/PrivacyMasks")));
            Assert.True(ProgramHost.WaitFor(() => view.SelectedPage?.GetControlByCID("/PrivacyMasks/Masks")
                is DynLayout.SpecialControls.PrivacyMasks<DynLayout.SpecialControls.FormsPrivacyMasksControl>));
            Close(view, device);
        }
    }
}
