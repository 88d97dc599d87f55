using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Pages.Tests;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;

// the pages share the program's window thread and its static state: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Britetec.VidosLite.ConfigManager.Vca.Tests
{
    /// <summary>The analytics page (/Vca, control "vca") of the shipped layouts for a device stand-in of its own per test (the
    /// jobs write the device's analytics).</summary>
    public class VcaPageTests
    {
        private static Control Gui => (Control)Settings.Settings.GuiThreadSynchronizingObject;

        public VcaPageTests()
        {
            // the page's live video, whose VCA host holds the configuration, needs the media playback feature
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\MediaPlayer\Setup").Dispose();
        }

        private static T OnGui<T>(Func<T> f) => (T)Gui.Invoke(f);

        /// <summary>Runs the job on the analytics page of a stand-in camera of its own (camera1, or the IVA camera5 whose
        /// analysis type is an IVA pack), shown, once the page's configuration is in the live video's VCA host and the page
        /// holds the lock of the profile that runs.</summary>
        private static void OnPage(Action<VCA, RcppDevice> job, bool iva = false)
        {
            using (var standIns = iva ? new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), "camera5.txt") : new StandIns())
            {
                var view = DevicePages.Open(standIns.RcpPort1, iva ? "Camera Five" : "Camera One", out RcppDevice device, camerasKnown: true);
                job(Open(view, iva ? "viproc_s_perimeter" : "viproc"), device);
                DevicePages.Close(view, device);
            }
        }

        private static VCA Open(DevicePages.DevicesView view, string analysisType)
        {
            Gui.Invoke((Action)(() => ((IFormsConfigView)view.IConfigView).FormsControl.FindForm().Show()));
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/Vca")));
            Assert.True(ProgramHost.WaitFor(() => view.SelectedPage?.ConfigXmlPage.AbsoluteCID == "/Vca"));
            var vca = OnGui(() => (VCA)view.SelectedPage.GetControlByCID("/Vca/Vca/Analytics"));
            var video = OnGui(() => (DynSnapshotViewControl)vca.GetSlave("Video").Control);
            var type = OnGui(() => (DynComboBox)vca.GetSlave("AnalysisType"));
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => video.LiveVideo?.Vca?.ConnectionState == PhotonFlowLib.VcaConfigStateEnum.VcaConfigurationRdy
                && type.ValueString == analysisType && type.Control.Enabled)));
            return vca;
        }

        /// <summary>Answers the next message box the page asks with Yes.</summary>
        private static void AnswerYes()
        {
            Assert.True(ProgramHost.WaitFor(() => OnGui(() =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
                if (box?.Controls.OfType<Button>().Any(b => b.Text.Replace("&", "") == "Yes") != true) return false;
                box.BeginInvoke((Action)(() => box.DialogResult = DialogResult.Yes));
                return true;
            })));
        }

        /// <summary>Chooses the entry of the value on the combo box as its user does (the page's answer may ask first).</summary>
        private static void Choose(DynComboBox combo, string value)
        {
            Gui.BeginInvoke((Action)(() => combo.DControl.SelectedIndex = combo.ValueMap.FindIndex(i => i.Value == value)));
        }

        [Fact]
        public void AnalysisTypeChosenIsWrittenAndReadBack()
        {
            OnPage((vca, device) =>
            {
                var type = OnGui(() => (DynComboBox)vca.GetSlave("AnalysisType"));
                Choose(type, "viproc_s5");
                AnswerYes();
                Assert.True(ProgramHost.WaitFor(() => (string)DevicePages.Read(device, (OpCode)0x08041030, 1) == "viproc_s5"));
                // the page read again shows the algorithm the device now runs
                Assert.True(ProgramHost.WaitFor(() => OnGui(() => type.ValueString == "viproc_s5")));
            });
        }

        [Fact]
        public void TrackingModeChosenIsWrittenAndReadBack()
        {
            OnPage((vca, device) =>
            {
                var tracking = OnGui(() => (DynComboBox)vca.GetSlave("TrackingParameters"));
                Assert.True(OnGui(() => tracking.Control.Visible && tracking.ValueString == "1"));
                DevicePages.EditAndSave((DevicePages.DevicesView)vca.Info.IDynParentControl.IResourceView,
                    () => tracking.DControl.SelectedIndex = tracking.ValueMap.FindIndex(i => i.Value == "4"));
                // the viproc parameters written hold the tracking settings (tag 70) with the ship tracking mode
                var written = new VcaConfiguration((byte[])DevicePages.Read(device, (OpCode)0x08020C30, 1));
                Assert.Equal(4, ((VcaTrackingSettings)written.GetTag((uint)VcaConfiguration.Tags.TrackingSettings)).TrackingMode);
                Assert.True(ProgramHost.WaitFor(() => OnGui(() => tracking.ValueString == "4")));
            }, iva: true);
        }

        [Fact]
        public void ChosenScenarioIsApplied()
        {
            OnPage((vca, device) =>
            {
                var scenario = OnGui(() => (DynComboBox)vca.GetSlave("VCATemplateScenario"));
                var apply = OnGui(() => vca.GetSlave("ScenarioApply"));
                Assert.True(ProgramHost.WaitFor(() => OnGui(() => scenario.ValueString == "1")));
                Choose(scenario, "2");
                Assert.True(ProgramHost.WaitFor(() => OnGui(() => apply.Control.Visible && apply.Control.Enabled)));
                DevicePages.Click(apply);
                AnswerYes();
                Assert.True(ProgramHost.WaitFor(() => Convert.ToInt32(DevicePages.Read(device, (OpCode)0x0CBB0130, 1)) == 2));
                Assert.True(ProgramHost.WaitFor(() => OnGui(() => scenario.ValueString == "2")));
            });
        }

        [Fact]
        public void SavedConfigurationFileIsLoadedBackIntoThePage()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".iva");
            OnPage((vca, device) =>
            {
                var slider = OnGui(() => (TrackBar)vca.GetSlave("AggregationTime").Control);
                // the file holds the page's configuration with the aggregation time shown (5 s)
                Gui.Invoke((Action)(() => slider.Value = 5));
                DevicePages.Click(vca.GetSlave("Save"));
                DevicePages.ChooseFile(file, "Save");
                Assert.True(ProgramHost.WaitFor(() => File.Exists(file) && new FileInfo(file).Length > 0));
                Assert.Equal(50, new VcaConfiguration(File.ReadAllBytes(file)).GetAggregationTime());

                Gui.Invoke((Action)(() => slider.Value = 1));
                DevicePages.Click(vca.GetSlave("Load"));
                DevicePages.ChooseFile(file, "Open");
                Assert.True(ProgramHost.WaitFor(() => OnGui(() => slider.Value == 5)));
            });
            File.Delete(file);
        }

        [Fact]
        public void ResetAsksAndWritesTheDefaults()
        {
            OnPage((vca, device) =>
            {
                DevicePages.Click(vca.GetSlave("Reset"));
                AnswerYes();
                Assert.True(ProgramHost.WaitFor(() => ((byte[])DevicePages.Read(device, (OpCode)0x08020C30, 1)).SequenceEqual(new byte[10])));
                Assert.Equal(new byte[10], (byte[])DevicePages.Read(device, (OpCode)0x0A1B0C30, 1));
                Assert.Equal(0, Convert.ToInt32(DevicePages.Read(device, (OpCode)0x0ACA0130, 1)));
            });
        }

        [Fact]
        public void AggregationTimeOfTwoCamerasIsSaved()
        {
            using (var standIns1 = new StandIns())
            using (var standIns2 = new StandIns())
            {
                RcppDevice one = Known(standIns1.RcpPort1), two = Known(standIns2.RcpPort1);
                var view = DevicePages.Show(one, two);
                Gui.Invoke((Action)(() => ((IFormsConfigView)view.IConfigView).FormsControl.FindForm().Show()));
                Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/Vca")));
                Assert.True(ProgramHost.WaitFor(() => view.SelectedPage?.ConfigXmlPage.AbsoluteCID == "/Vca"));
                var vca = OnGui(() => (VCA)view.SelectedPage.GetControlByCID("/Vca/Vca/Analytics"));
                var slider = OnGui(() => vca.GetSlave("AggregationTime"));
                Assert.True(ProgramHost.WaitFor(() => OnGui(() => slider.ValueString == "3" && slider.Control.Enabled)));
                DevicePages.EditAndSave(view, () => ((TrackBar)slider.Control).Value = 5);
                Assert.Equal(50, Convert.ToInt32(DevicePages.Read(one, (OpCode)0x0ACA0130, 1)));
                Assert.Equal(50, Convert.ToInt32(DevicePages.Read(two, (OpCode)0x0ACA0130, 1)));
                DevicePages.Close(view, one);
                DeviceManager.Remove(two);
            }
        }

        /// <summary>The stand-in camera at the port, its initial values (its cameras) in.</summary>
        private static RcppDevice Known(int port)
        {
            ProgramHost.Ensure();
            var device = new RcppDevice(Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.Unknown, "Camera",
                new RcppTools.Url($"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{port}"));
            DeviceManager.Add(device);
            device.LoadInitialValues(LoadInitialValuesMode.All, null);
            Assert.True(ProgramHost.WaitFor(() => device.InitialValuesState == InitialValuesState.Complete));
            return device;
        }

        [Fact]
        public void AlarmIndicatorFollowsTheDevicesAlarmState()
        {
            OnPage((vca, device) =>
            {
                var alarm = OnGui(() => (DynPictureBox)vca.GetSlave("AlarmStatus"));
                Assert.Equal("\uE1F5", OnGui(() => alarm.DControl.Icon));
                // the device's analytics alarm goes on (a write of the state, which the device pushes as a message), then off
                device.WriteDeviceValue((OpCode)0xF2150C31, 1, new byte[] { 0x41, 0x00 }, new ValueOptions((id, val, vo) => { }));
                Assert.True(ProgramHost.WaitFor(() => OnGui(() => alarm.DControl.Icon == "\uE1F6")));
                device.WriteDeviceValue((OpCode)0xF2150C31, 1, new byte[] { 0x00, 0x00 }, new ValueOptions((id, val, vo) => { }));
                Assert.True(ProgramHost.WaitFor(() => OnGui(() => alarm.DControl.Icon == "\uE1F5")));
            });
        }
    }
}
