using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using PhotonFlowLib;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.LiveVideo.Tests
{
    /// <summary>The live video window of a device stand-in and its camera control.</summary>
    public class LiveVideoTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;

        public LiveVideoTests(StandIns standIns)
        {
            m_standIns = standIns;
        }

        private static Control Gui => (Control)Settings.Settings.GuiThreadSynchronizingObject;

        private static T OnGui<T>(Func<T> f) => (T)Gui.Invoke(f);

        private static IDevice Connect(int port)
        {
            ProgramHost.Ensure();
            string url = $"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{port}";
            IDevice device = new RcppDevice(DeviceType.Unknown, url, new Url(url));
            DeviceManager.Add(device);
            bool? loaded = null;
            device.initialValuesReceived += (d, s) => loaded = s;
            device.LoadInitialValues(LoadInitialValuesMode.All, null);
            Assert.True(ProgramHost.WaitFor(() => loaded == true));
            return device;
        }

        private static byte[] Read(IDevice device, OpCode opCode, ushort num)
        {
            ValueOptions answer = null;
            device.ReadDeviceValue(opCode, num, new ValueOptions((id, val, vo) => answer = vo));
            Assert.True(ProgramHost.WaitFor(() => answer != null));
            return answer.Value as byte[];
        }

        /// <summary>
        /// The snapshot list's live video opens the camera's video with its menu, whose camera control item
        /// hands the camera control dialog the camera controller; a pan to the right (the dialog's middle
        /// speed, normalized) reaches the device, which holds the command.
        /// </summary>
        [Fact]
        public void CameraControlOfTheLiveVideoPansTheCamera()
        {
            IDevice device = Connect(m_standIns.RcpPort1);
            // the program shows video where the machine has the media playback feature (under Mono: the per-user registry)
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\MediaPlayer\Setup").Dispose();
            Gui.Invoke((Action)(() => DeviceTools.ShowLiveVideoDialog(device, 1, false)));
            Controls.LiveVideo video = null;
            Assert.True(ProgramHost.WaitFor(() => OnGui(() =>
            {
                video = Application.OpenForms.OfType<LiveVideoDialog>().SelectMany(f => f.Controls.OfType<Controls.LiveVideo>()).FirstOrDefault();
                return video?.CurrentCameraController != null;
            })));
            // a right click on the video opens its menu, which holds the camera control
            Gui.Invoke((Action)(() => typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(video.AxCameo, new object[] { new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0) })));
            var menu = (ContextMenuStrip)typeof(Controls.LiveVideo).GetField("m_menu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(video);
            Assert.True(OnGui(() => menu.Visible && menu.Items.Cast<ToolStripItem>().Any(i => i.Text == LiveVideoDialog.CameraControl && i.Enabled)));
            Gui.Invoke((Action)menu.Close);
            ICameraController controller = OnGui(() => video.CurrentCameraController);
            Assert.True(controller.IsControllable);
            controller.PTZ(50, 0, 0, PTZModeEnum.Normalized);
            // command 1 (pan/tilt/zoom), normalized, pan at the dialog's middle speed 50, no tilt or zoom
            byte[] expected = { 1, 1, 0, 50, 0, 0, 0, 0 };
            Assert.True(ProgramHost.WaitFor(() => Read(device, OpCode.CAMERA_CONTROL, 1)?.SequenceEqual(expected) == true));
            Gui.Invoke((Action)(() =>
            {
                foreach (var f in Application.OpenForms.OfType<LiveVideoDialog>().ToList()) f.Close();
            }));
            DeviceManager.Remove(device);
        }

        /// <summary>
        /// A camera that keeps 8 presets: the camera control's "Set" offers its slots, and the last one is stored on the
        /// camera and shown as the chosen preset.
        /// </summary>
        [Fact]
        public void PresetSetStoresTheLastSlotOfACameraWithFewPresets()
        {
            ProgramHost.Ensure();
            var camera = new PresetCamera(8);
            // the slot choice takes the last slot offered
            new System.Threading.Thread(() =>
            {
                for (int i = 0; i < 100; i++, System.Threading.Thread.Sleep(100))
                {
                    ComboBoxDialog choice = OnGui(() => Application.OpenForms.OfType<ComboBoxDialog>().FirstOrDefault(f => f.Visible));
                    if (choice != null)
                    {
                        choice.BeginInvoke((Action)(() => { choice.ComboBox.SelectedIndex = choice.ComboBox.Items.Count - 1; choice.DialogResult = DialogResult.OK; }));
                        return;
                    }
                }
            }) { IsBackground = true }.Start();
            string shown = null;
            Exception error = null;
            Gui.Invoke((Action)(() =>
            {
                using (var dialog = new CameraControlDialog(camera))
                {
                    try
                    {
                        typeof(CameraControlDialog).GetMethod("m_buttonPresetSet_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, EventArgs.Empty });
                    }
                    catch (TargetInvocationException x)
                    {
                        error = x.InnerException;
                    }
                    shown = (string)dialog.Controls.Find("m_comboBoxPreset", true).OfType<ComboBox>().Single().SelectedItem;
                }
            }));
            Assert.Null(error);
            Assert.Equal(8, camera.StoredPreset);
            Assert.Equal("8", shown);
        }

        /// <summary>A camera controller with a preset limit that keeps the preset last stored.</summary>
        private class PresetCamera : ICameraController
        {
            private class Parameter : INameValuePair
            {
                public string Name { get; set; }
                public string Value { get; set; }
            }

            private readonly int m_maximumNumberOfPresets;

            public PresetCamera(int maximumNumberOfPresets)
            {
                m_maximumNumberOfPresets = maximumNumberOfPresets;
            }

            public int? StoredPreset { get; private set; }
            public bool IsControllable => true;
            public IEnumerable<INameValuePair> Parameters => new[] { new Parameter { Name = "MaximumNumberOfPresets", Value = m_maximumNumberOfPresets.ToString() } };
            public void PTZ(int pan, int tilt, int zoom, PTZModeEnum mode) { }
            public void Focus(int speed) { }
            public void Iris(int speed) { }
            public void GotoPreset(int preset) { }
            public void SetPreset(int preset) { StoredPreset = preset; }
        }
    }
}
