using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Pages.Tests;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Tags.CalibCameraTags;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Vca.Tests
{
    /// <summary>The VCA pages of the shipped layouts (conf/DeviceConfig/VCA.xml) for a device stand-in.</summary>
    public class VcaProfilePageTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;
        private static Control Gui => (Control)Settings.Settings.GuiThreadSynchronizingObject;

        public VcaProfilePageTests(StandIns standIns)
        {
            m_standIns = standIns;
            // the program shows live video (the analytics page's VCA host) where the machine has the media playback
            // feature (under Mono: the per-user registry); it checks once, before any page is shown
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\MediaPlayer\Setup").Dispose();
        }

        /// <summary>The device pages for the first stand-in, opened on the given page; the device's cameras are known (the
        /// profile is the first camera's) as for a device the scan has loaded; shown, its window is on the screen (a page
        /// whose live video hands it replies, or whose control takes its replies on the window's thread, needs its window).</summary>
        private DevicePages.DevicesView Open(string page, out RcppDevice device, bool shown = false, StandIns standIns = null, string name = "Camera One", bool expert = false)
        {
            // the program's start reads the expert mode (off) from its settings
            ProgramHost.Ensure();
            Settings.Settings.SetExpertModeForRuntime(expert);
            var view = DevicePages.Open((standIns ?? m_standIns).RcpPort1, name, out device, camerasKnown: true);
            if (shown)
                Gui.Invoke((Action)(() => ((IFormsConfigView)view.IConfigView).FormsControl.FindForm().Show()));
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage(page)));
            Assert.True(ProgramHost.WaitFor(() => view.SelectedPage?.ConfigXmlPage.AbsoluteCID == page));
            return view;
        }

        [Fact]
        public void ProfilePageShowsTheDevicesProfileAndSavesAChangedCheck()
        {
            var view = Open("/VcaProfile", out RcppDevice device);
            Assert.IsType<VcaProfile>(view.SelectedPage.GetControlByCID("/VcaProfile/Vca/Profile"));

            // the profile's name and alarm mask (0x20: too bright) come from the device's tagged profile
            IDynControl name = view.SelectedPage.GetControlByCID("/VcaProfile/Vca/Profile/Name");
            var tooBright = (CheckBox)view.SelectedPage.GetControlByCID("/VcaProfile/Vca/Profile/TooBright").Control;
            var tooDark = (CheckBox)view.SelectedPage.GetControlByCID("/VcaProfile/Vca/Profile/TooDark").Control;
            Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => name.ValueString == "Day")) is true));
            Assert.True(Gui.Invoke((Func<bool>)(() => tooBright.Checked && !tooDark.Checked)) is true);

            DevicePages.EditAndSave(view, () => tooDark.Checked = true);

            ValueOptions read = null;
            device.ReadDeviceValue((OpCode)((uint)OpCode.IP_VIDEO_INPUT_VCA_ALARM_MASK & ~1u), 1, new ValueOptions((id, val, vo) => read = vo));
            Assert.True(ProgramHost.WaitFor(() => read != null));
            Assert.Equal(new byte[] { 0x30, 0, 0, 0 }, (byte[])read.Value);
            // the stored profile, whose mask (tag 2) the page reads on its next load, holds the saved mask
            read = null;
            device.ReadDeviceValue((OpCode)0x0A420C30, 1, new ValueOptions((id, val, vo) => read = vo));
            Assert.True(ProgramHost.WaitFor(() => read != null));
            Assert.Equal(0x30, new ViprocTaggedConfig((byte[])read.Value).GetItem(2).Payload[0]);
            DevicePages.Close(view, device);
        }

        /// <summary>The camera position page's control and, with a slave's key, its slave.</summary>
        private const string PositionControl = "/Positioning/Vca/Positioning/";

        /// <summary>The device's tagged calibration configuration of its video input 1.</summary>
        private static VcaConfiguration Calibration(RcppDevice device)
        {
            return new VcaConfiguration((byte[])DevicePages.Read(device, (OpCode)0x0C340C30, 1));
        }

        /// <summary>Clicks the button as the user does (posted: a button that opens a dialog returns when it closes).</summary>
        [Fact]
        public void ProfilePageSavesARenamedProfileAndItsAggregationTimeWhichItReadsBack()
        {
            // a stand-in of its own: the other profile tests read the profile's name
            using (var standIns = new StandIns())
            {
                var view = Open("/VcaProfile", out RcppDevice device, standIns: standIns);
                IDynControl name = view.SelectedPage.GetControlByCID("/VcaProfile/Vca/Profile/Name");
                var time = (NumericUpDown)view.SelectedPage.GetControlByCID("/VcaProfile/Vca/Profile/AggregationTime").Control;
                Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => name.ValueString == "Day" && time.Value == 5)) is true));

                DevicePages.EditAndSave(view, () => { name.Control.Text = "Night"; time.Value = 12; });
                // the stored profile holds both (tag 1 name, tag 5 aggregation time), which the page, opened again, shows
                var profile = new ViprocTaggedConfig((byte[])DevicePages.Read(device, (OpCode)0x0A420C30, 1));
                Assert.Equal(new byte[] { 0, 12 }, profile.GetItem(5).Payload);
                DevicePages.Close(view, device);
                view = Open("/VcaProfile", out device, standIns: standIns);
                Assert.True(ProgramHost.WaitFor(() => DevicePages.Value(view, "/VcaProfile/Vca/Profile/Name") == "Night"));
                DevicePages.Close(view, device);
            }
        }

        [Fact]
        public void ProfilePageSetsTheCurrentImageAsTheReference()
        {
            var view = Open("/VcaProfile", out RcppDevice device);
            IDynControl setReference = view.SelectedPage.GetControlByCID("/VcaProfile/Vca/Profile/SetReference");
            Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => view.SelectedPage.GetControlByCID("/VcaProfile/Vca/Profile/Name").ValueString != "")) is true));

            DevicePages.Click(setReference);
            DevicePages.EditAndSave(view, () => { });
            Assert.Equal(true, DevicePages.Read(device, (OpCode)0xF1B80030, 1));
            DevicePages.Close(view, device);
        }

        [Fact]
        public void ProfilePageSavesACheckedAlgorithmWhichTheDeviceThenRuns()
        {
            var view = Open("/VcaProfile", out RcppDevice device);
            // the profile runs the motion plug-in (its custom parameters' id)
            var motion = (CheckBox)view.SelectedPage.GetControlByCID("/VcaProfile/Vca/Profile/Motion").Control;
            var iva = (CheckBox)view.SelectedPage.GetControlByCID("/VcaProfile/Vca/Profile/Iva").Control;
            Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => motion.Checked && !iva.Checked)) is true));

            DevicePages.EditAndSave(view, () => iva.Checked = true);
            // the page reloaded after the save: the profile runs the IVA plug-in in place of the motion one
            Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => iva.Checked && !motion.Checked)) is true));
            DevicePages.Close(view, device);
        }

        [Fact]
        public void AnalyticsPageShowsTheAggregationTimeAndSavesAChangedOne()
        {
            var view = Open("/Vca", out RcppDevice device, shown: true);
            var vca = (VCA)Gui.Invoke((Func<IDynControl>)(() => view.SelectedPage.GetControlByCID("/Vca/Vca/Analytics")));
            var slider = (TrackBar)Gui.Invoke((Func<Control>)(() => vca.GetSlave("AggregationTime").Control));
            var video = (DynSnapshotViewControl)Gui.Invoke((Func<Control>)(() => vca.GetSlave("Video").Control));
            // the aggregation time (30 = 3 s) shows once the page holds the lock of the profile that runs, and the
            // profile's configuration is in the live video's VCA host
            Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => slider.Value == 3 && slider.Enabled
                && video.LiveVideo?.Vca?.ConnectionState == PhotonFlowLib.VcaConfigStateEnum.VcaConfigurationRdy)) is true));
            // the control shows its slaves in its group on the page
            Assert.True(Gui.Invoke((Func<bool>)(() => slider.FindForm() != null && video.FindForm() != null)) is true);

            DevicePages.EditAndSave(view, () => slider.Value = 5);
            Assert.Equal((byte)50, Convert.ToByte(DevicePages.Read(device, (OpCode)0x0ACA0130, 1)));
            DevicePages.Close(view, device);
        }

        [Fact]
        public void ProfileMaskPageShowsTheProfilesMaskAndSavesItIntoTheProfile()
        {
            // a stand-in of its own: the profile page's test changes the same mask
            using (var standIns = new StandIns())
            {
                var view = Open("/VcaProfileMask", out RcppDevice device, standIns: standIns);
                const string mask = "/VcaProfileMask/Vca/Profile/AlarmMask";
                Func<string> shown = () => (string)Gui.Invoke((Func<string>)(() => view.SelectedPage.GetControlByCID(mask).ValueString));
                Assert.True(ProgramHost.WaitFor(() => shown() == "32"));

                DevicePages.EditAndSave(view, () => view.SelectedPage.GetControlByCID(mask).Control.Text = "48");
                // the profile's tagged config (u32 profile, u16 tag) answers the mask written while the profile was edited,
                // and the whole profile, which the profile page reads, holds it as its mask (tag 2)
                ValueOptions read = null;
                device.ReadDeviceValue((OpCode)0x0A420C30, 1, "000000010A23000000000000", RcppDataType.POctet, new ValueOptions((id, val, vo) => read = vo));
                Assert.True(ProgramHost.WaitFor(() => read != null));
                Assert.Equal(0x30, ((byte[])read.Value)[8]);
                Assert.Equal(0x30, new ViprocTaggedConfig((byte[])DevicePages.Read(device, (OpCode)0x0A420C30, 1)).GetItem(2).Payload[0]);
                DevicePages.Close(view, device);
            }
        }

        /// <summary>The profile struct control with a target of its own (a page's load sets it from the page's targets).</summary>
        private sealed class ProfileStructControl : DynProfileStructControl
        {
            public IoTarget Target { set => m_target = value; }
        }

        /// <summary>A profile struct control holding a profile's block (the reply's 8-byte head, then the mask and the
        /// aggregation time) of a device that is not among its targets.</summary>
        private static ProfileStructControl ProfileBlock()
        {
            ProgramHost.Ensure();
            var control = new ProfileStructControl { Target = new IoTarget(new List<IDevice>()) };
            control.SetAttribute("structinfo", "cid:Mask,dt:uint8,ibyte:0;cid:Time,dt:uint16");
            var device = new RcppDevice(DeviceType.Unknown, "Camera", new Url("rcpp://127.0.0.1:1"));
            control.AddValue("rcpp:0A420C30n1", new byte[] { 0, 0, 0, 1, 0x0A, 0x23, 0, 0, 0x20, 0, 5 }, new ValueOptions { Device = device });
            return control;
        }

        /// <summary>A field without an ibyte follows the field before it.</summary>
        [Fact]
        public void ProfileStructControlPlacesAFieldWithoutAnOffsetAfterThePreviousField()
        {
            var control = ProfileBlock();
            Assert.Equal(new[] { "32", "5" }, new[] { (string)control.Get("Mask"), (string)control.Get("Time") });
        }

        /// <summary>A save whose device is not among the targets sends it nothing and ends.</summary>
        [Fact]
        public void ProfileStructControlEndsASaveOfADeviceThatIsNotATarget()
        {
            var control = ProfileBlock();
            control.SaveValues();
            Assert.Equal(ControlState.Loaded, control.State);
        }

        /// <summary>The composite ID (the profile's tagged config with the command's tag and register) is the same whether the
        /// profile attribute comes after the command or before it.</summary>
        [Fact]
        public void ProfileStructControlBuildsTheSameIdInEitherAttributeOrder()
        {
            ProgramHost.Ensure();
            var ids = new[] { new[] { "cmd", "profile" }, new[] { "profile", "cmd" } }.Select(order =>
            {
                var control = new ProfileStructControl();
                foreach (string key in order)
                    control.SetAttribute(key, key == "cmd" ? "rcpp:0A230C30n1p2" : "1");
                return control.Info.ID;
            }).ToArray();
            Assert.Equal(new[] { "rcpp:0A420C30n0p000000010A232000000000000", "rcpp:0A420C30n0p000000010A232000000000000" }, ids);
        }

        [Fact]
        public void PositioningPageShowsTheCalibrationAndSavesAChangedHeight()
        {
            var view = Open("/Positioning", out RcppDevice device, shown: true);
            Assert.IsType<Positioning>(view.SelectedPage.GetControlByCID("/Positioning/Vca/Positioning"));
            // the height (3.5 m) and tilt (30°) come from the device's tagged calibration configuration
            var height = (NumericUpDown)view.SelectedPage.GetControlByCID("/Positioning/Vca/Positioning/Elevation").Control;
            var tilt = (NumericUpDown)view.SelectedPage.GetControlByCID("/Positioning/Vca/Positioning/Tilt").Control;
            Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => height.Value == 3.5m && tilt.Value == 30m)) is true));

            DevicePages.EditAndSave(view, () => height.Value = 5.25m);
            // the device holds the written configuration, which the page shows again after its reload
            var calibration = Calibration(device);
            Assert.Equal(5.25f, ((CalibCameraSurrounding)calibration.GetTag(CalibCameraTag.FullID.Surrounding)).Elevation);
            Assert.Equal(30f, ((CalibCameraOrientation)calibration.GetTag(CalibCameraTag.FullID.Orientation)).TiltAngle);
            Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => height.Value == 5.25m)) is true));
            DevicePages.Close(view, device);
        }

        [Fact]
        public void PositioningPageLabelsTheLocationRowsByTheChosenCoordinateSystem()
        {
            var view = Open("/Positioning", out RcppDevice device, shown: true);
            var system = (ComboBox)view.SelectedPage.GetControlByCID(PositionControl + "CoordinateSystem").Control;
            // the label in the row of the slave's control
            string[] Labels() => (string[])Gui.Invoke((Func<string[]>)(() => new[] { "X", "Y", "Z" }.Select(key =>
            {
                var control = view.SelectedPage.GetControlByCID(PositionControl + key).Control;
                var table = (TableLayoutPanel)control.Parent;
                return table.GetControlFromPosition(0, table.GetRow(control))?.Text;
            }).ToArray()));
            // the device's calibration: Cartesian, X 10 m
            var x = (NumericUpDown)view.SelectedPage.GetControlByCID(PositionControl + "X").Control;
            Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => system.SelectedIndex == 1 && x.Value == 10m)) is true));

            Gui.Invoke((Action)(() => system.SelectedIndex = 2));
            Assert.Equal(new[] { "Latitude", "Longitude", "Ground level [m]" }, Labels());
            Gui.Invoke((Action)(() => system.SelectedIndex = 1));
            Assert.Equal(new[] { "X [m]", "Y [m]", "Z [m]" }, Labels());
            DevicePages.Close(view, device);
        }

        [Fact]
        public void PositioningPageSavesTheCalibrationToAFileWhichItLoadsBack()
        {
            // Load and Save are the expert's; a stand-in of its own: the page's other tests read the device's calibration
            using (var standIns = new StandIns())
            {
                var view = Open("/Positioning", out RcppDevice device, shown: true, standIns: standIns, expert: true);
                var height = (NumericUpDown)view.SelectedPage.GetControlByCID(PositionControl + "Elevation").Control;
                Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => height.Value == 3.5m)) is true));
                string file = Path.Combine(Path.GetTempPath(), "calib_" + Guid.NewGuid().ToString("N") + ".clb");

                DevicePages.Click(view.SelectedPage.GetControlByCID(PositionControl + "Save"));
                DevicePages.ChooseFile(file, "Save");
                Assert.True(ProgramHost.WaitFor(() => File.Exists(file) && new FileInfo(file).Length > 0));
                DevicePages.EditAndSave(view, () => height.Value = 5.25m);
                DevicePages.Click(view.SelectedPage.GetControlByCID(PositionControl + "Load"));
                DevicePages.ChooseFile(file, "Open");
                // the page shows the file's calibration, which a save writes to the device
                Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => height.Value == 3.5m)) is true));
                DevicePages.EditAndSave(view, () => { });
                var calibration = Calibration(device);
                Assert.Equal(3.5f, ((CalibCameraSurrounding)calibration.GetTag(CalibCameraTag.FullID.Surrounding)).Elevation);
                File.Delete(file);
                DevicePages.Close(view, device);
                Settings.Settings.SetExpertModeForRuntime(false);
            }
        }

        [Fact]
        public void PositioningPageTakesTheMeasuredValuesAfterAReset()
        {
            // Reset is the expert's
            using (var standIns = new StandIns())
            {
                var view = Open("/Positioning", out RcppDevice device, shown: true, standIns: standIns, expert: true);
                var tilt = (NumericUpDown)view.SelectedPage.GetControlByCID(PositionControl + "Tilt").Control;
                var roll = (NumericUpDown)view.SelectedPage.GetControlByCID(PositionControl + "Roll").Control;
                var focal = (NumericUpDown)view.SelectedPage.GetControlByCID(PositionControl + "Focal").Control;
                Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => tilt.Value == 30m && roll.Value == 1.5m && focal.Value == 4m)) is true));

                // the reset calibration takes the camera's own measurements: its sensor's tilt and roll, its focal length
                foreach (string button in new[] { "Reset", "ReloadTilt", "ReloadRoll", "ReloadFocal" })
                    DevicePages.Click(view.SelectedPage.GetControlByCID(PositionControl + button));
                Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => tilt.Value == 32.5m && roll.Value == 2m && focal.Value == 4.5m)) is true));
                DevicePages.EditAndSave(view, () => { });
                var calibration = Calibration(device);
                var orientation = (CalibCameraOrientation)calibration.GetTag(CalibCameraTag.FullID.Orientation);
                Assert.Equal((32.5f, 2f), (orientation.TiltAngle, orientation.RollAngle));
                Assert.Equal(4.5f, ((CalibCameraFocalLength)calibration.GetTag(CalibCameraTag.FullID.FocalLength)).FocalLength);
                Assert.Equal(CalibCameraTag.SourceInfo.Reset, ((CalibCameraSurrounding)calibration.GetTag(CalibCameraTag.FullID.Surrounding)).ElevationInfo);
                DevicePages.Close(view, device);
                Settings.Settings.SetExpertModeForRuntime(false);
            }
        }

        [Fact]
        public void PositioningPageOfADomeOffersItsProfilesWithTheGlobalSwitch()
        {
            using (var standIns = new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), "dome1.txt"))
            {
                var view = Open("/Positioning", out RcppDevice device, shown: true, standIns: standIns, name: "Dome One");
                var profiles = (ComboBox)view.SelectedPage.GetControlByCID(PositionControl + "DomeVcaProfiles").Control;
                var useGlobal = (CheckBox)view.SelectedPage.GetControlByCID(PositionControl + "UseGlobal").Control;
                // the global calibration, then the dome's object based profiles
                Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => profiles.Visible && profiles.Items.Count == 2
                    && (string)profiles.Items[1] == "Entrance" && profiles.SelectedIndex == 0 && !useGlobal.Visible)) is true));

                // a profile's calibration may take the global one's
                Gui.Invoke((Action)(() => profiles.SelectedIndex = 1));
                Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => useGlobal.Visible && !useGlobal.Checked)) is true));
                DevicePages.Close(view, device);
            }
        }

        [Fact]
        public void ProfileAndPositioningPagesOpenForADeviceThatCannotBeReached()
        {
            // nothing answers on the port, so the device has no camera for the controls that take the first one
            var device = new RcppDevice(DeviceType.Unknown, "Camera", new Url($"rcpp://127.0.0.1:{StandIns.FreePort(SocketType.Stream, ProtocolType.Tcp)}"));
            DeviceManager.Add(device);
            var view = DevicePages.Show(device);
            foreach (string page in new[] { "/VcaProfile", "/Positioning" })
            {
                Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage(page)));
                Assert.True(ProgramHost.WaitFor(() => view.SelectedPage?.ConfigXmlPage.AbsoluteCID == page));
            }
            DevicePages.Close(view, device);
        }

        /// <summary>Reads of the analytics configuration (vca:) that the camera refuses (its reply: an error status, no
        /// payload) are answered with the error, and each later read asks the camera again; for the active configuration
        /// and for a numbered profile.</summary>
        [Fact]
        public void VcaReadsOfAConfigurationTheCameraRefusesAreAnsweredWithTheError()
        {
            ProgramHost.Ensure();
            var device = new RcppDevice(DeviceType.Unknown, "Camera", new Url($"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{m_standIns.RcpPort1}"));
            DeviceManager.Add(device);
            device.LoadInitialValues(LoadInitialValuesMode.All, null);
            Assert.True(ProgramHost.WaitFor(() => device.InitialValuesState == InitialValuesState.Complete));
            var vca = new VcaTools.VcaProtocolManager(null);
            foreach (string id in new[] { "vca:C0008", "vca:C0008", "vca:C0008c0a/3p1" })
            {
                ValueOptions answer = null;
                vca.LoadValue(id, new ValueOptions((i, v, vo) => answer = vo), new IoTarget(device));
                Assert.True(ProgramHost.WaitFor(() => answer != null), id);
                Assert.True(answer.Error);
            }
            DeviceManager.Remove(device);
        }

        /// <summary>The line of camera1's data file after which a test's copy adds the analytics configuration of video input
        /// 1 (CG: u32 plug-in id; tag 8 of 11 bytes: motion sensitivity 1216 at bytes 5 and 6, 22 cells across at byte 9,
        /// 0x01 at byte 10; end) and a value for the configuration written (VC).</summary>
        private const string VcaParametersLine = "0x08020C30/1 = 00 01 00 01 00 00 00 00";

        /// <summary>Runs the job with a stand-in of its own that holds the analytics configuration above, on the device's first
        /// camera (the device's initial values in) with a manager of the vca: paths.</summary>
        private static void WithVcaConfiguration(Action<VcaTools.VcaProtocolManager, Camera, RcppDevice> job)
        {
            string file = StandIns.DataFileWith("camera1.txt", VcaParametersLine, VcaParametersLine
                + "\n0xF1600C30/1 = 00 01 00 01 00 08 00 0B 00 00 00 00 00 04 C0 00 00 16 01 00 00 00 00\n0xF1FB0C30/1 = 00");
            using (var standIns = new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), file))
            {
                ProgramHost.Ensure();
                var device = new RcppDevice(DeviceType.Unknown, "Camera", new Url($"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{standIns.RcpPort1}"));
                DeviceManager.Add(device);
                device.LoadInitialValues(LoadInitialValuesMode.All, null);
                Assert.True(ProgramHost.WaitFor(() => device.InitialValuesState == InitialValuesState.Complete));
                job(new VcaTools.VcaProtocolManager(null), (Camera)new IoTarget(device).FirstCamera(), device);
                DeviceManager.Remove(device);
            }
            File.Delete(file);
        }

        /// <summary>A read of a profile that waits while the camera loads another one is answered from its own profile (profile
        /// 1, which the camera refuses: the error), not with the values of the one loaded; a read of bits that names its
        /// profile tests only the bits it lists.</summary>
        [Fact]
        public void VcaReadsAreAnsweredFromTheProfileTheyName()
        {
            WithVcaConfiguration((vca, camera, device) =>
            {
                ValueOptions active = null, profile1 = null, bits = null;
                // both reads are asked before the camera's answer is taken in
                lock (camera.VcaSyncRoot)
                {
                    vca.LoadValue("vca:C0008c09", new ValueOptions((i, v, vo) => active = vo), new IoTarget(camera));
                    vca.LoadValue("vca:C0008c09/0p1", new ValueOptions((i, v, vo) => profile1 = vo), new IoTarget(camera));
                }
                Assert.True(ProgramHost.WaitFor(() => active != null && profile1 != null));
                Assert.Equal("22", active.Value);
                Assert.True(profile1.Error);
                // byte 10 (0x01) of the active configuration, named as profile 0: bit 1 is clear
                vca.LoadValue("vca:C0008b0a/1p0", new ValueOptions((i, v, vo) => bits = vo), new IoTarget(camera));
                Assert.True(ProgramHost.WaitFor(() => bits != null));
                Assert.Equal("False", bits.Value);
            });
        }

        /// <summary>A save of bits that names its profile changes only the bits it lists; a 16-bit value whose text is no such
        /// number is answered with an error and changes nothing.</summary>
        [Fact]
        public void VcaSavesChangeOnlyTheBitsTheyNameAndRefuseTextThatIsNoNumber()
        {
            WithVcaConfiguration((vca, camera, device) =>
            {
                ValueOptions loaded = null, sensitivity = null, bits = null;
                vca.LoadValue("vca:C0008c09", new ValueOptions((i, v, vo) => loaded = vo), new IoTarget(camera));
                Assert.True(ProgramHost.WaitFor(() => loaded != null));

                vca.SaveValue("-5", "vca:C0008s05", new ValueOptions((i, v, vo) => sensitivity = vo), new IoTarget(camera));
                vca.SaveValue("False", "vca:C0008b0a/2p0", new ValueOptions((i, v, vo) => bits = vo), new IoTarget(camera));
                Assert.True(ProgramHost.WaitFor(() => sensitivity != null && bits != null));
                Assert.True(sensitivity.Error);
                Assert.False(bits.Error);
                // the configuration written: the sensitivity as it was, bit 0 of byte 10 still set
                var written = new VcaConfiguration((byte[])DevicePages.Read(device, (OpCode)0xF1FB0C30, 1));
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0x04, 0xC0, 0, 0, 0x16, 0x01 }, written.TagList.First(t => t.ID == 8).Data);
            });
        }

        [Fact]
        public void ReferenceImagePageShowsTheImageTheDeviceServes()
        {
            var view = Open("/VcaReferenceImage", out RcppDevice device);
            // the stand-in draws a 320 x 240 picture in place of the 352 x 288 logo the control shows until it arrives
            var picture = (PictureBox)view.SelectedPage.GetControlByCID("/VcaReferenceImage/Vca/Image").Control.Controls[0];
            Assert.True(ProgramHost.WaitFor(() => Gui.Invoke((Func<bool>)(() => picture.Image?.Width == 320)) is true));
            DevicePages.Close(view, device);
        }
    }
}
