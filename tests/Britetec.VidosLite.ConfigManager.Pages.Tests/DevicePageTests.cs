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

        /// <summary>The devices' resource view with its device pages, as FormsDeviceResourceView makes it (no tree).</summary>
        private class DevicesView : DeviceResourceView
        {
            public DevicesView()
            {
                m_configView = m_deviceConfigView = new FormsDeviceConfigView(this);
            }
        }

        /// <summary>The device pages for the stand-in at the port, its identity page loaded.</summary>
        private static DevicesView Open(int port, string name, out RcppDevice device)
        {
            ProgramHost.Ensure();
            var gui = (Control)Settings.Settings.GuiThreadSynchronizingObject;
            // the layouts beside the program's folder (the test host shadow-copies the program)
            Config.BinPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Britetec.VidosLite.ConfigManager.exe");
            device = new RcppDevice(DeviceType.Unknown, "Camera", new Url($"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{port}"));
            DeviceManager.Add(device);
            DevicesView view = null;
            bool selected = false;
            var target = new IoTarget(device);
            gui.Invoke((Action)(() =>
            {
                view = new DevicesView();
                var window = new Form();
                window.Controls.Add(((IFormsConfigView)view.IConfigView).FormsControl);
                Assert.NotEqual(IntPtr.Zero, window.Handle);
                // raised when the device's initial values are in, after the pages were built for it
                view.selectedTargetChanged += t => selected = true;
                view.Select(target, string.Empty);
            }));
            Assert.True(ProgramHost.WaitFor(() => selected && view.SelectedPage?.GetControlByCID("/Identification/Unit/UnitName")?.ValueString == name));
            return view;
        }

        private static void Close(DevicesView view, RcppDevice device)
        {
            ((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Action)view.Shutdown);
            DeviceManager.Remove(device);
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
