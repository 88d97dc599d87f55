using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;
using static Britetec.VidosLite.ConfigManager.Pages.Tests.DevicePages;

namespace Britetec.VidosLite.ConfigManager.Pages.Tests
{
    /// <summary>The video decoder stand-in (stubs/RcppDeviceStandIn/devices/decoder1.txt) on a free port.</summary>
    public sealed class DecoderStandIn : IDisposable
    {
        private readonly StandIns m_standIns = new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), "decoder1.txt");

        public int RcpPort => m_standIns.RcpPort1;

        public void Dispose() => m_standIns.Dispose();
    }

    /// <summary>The decoder pages of the shipped layouts (conf/DeviceConfig/VideoDecoder.xml) for the decoder stand-in.</summary>
    public class DecoderPageTests : IClassFixture<DecoderStandIn>
    {
        private readonly DecoderStandIn m_standIn;
        private static Control Gui => (Control)Settings.Settings.GuiThreadSynchronizingObject;

        public DecoderPageTests(DecoderStandIn standIn)
        {
            m_standIn = standIn;
        }

        private static T OnGui<T>(Func<T> f) => (T)Gui.Invoke(f);

        private static DevicesView OpenPage(int port, string page, out RcppDevice device)
        {
            var view = Open(port, "Decoder One", out device);
            OnGui(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage(page));
            return view;
        }

        private static IDynControl Control(DevicesView view, string cid) => OnGui(() => view.SelectedPage?.GetControlByCID(cid));

        private static string Value(DevicesView view, string cid) => OnGui(() => view.SelectedPage?.GetControlByCID(cid)?.ValueString);

        /// <summary>Answers the next message box the page asks with Yes.</summary>
        private static void AnswerYes()
        {
            Assert.True(ProgramHost.WaitFor(() => OnGui(() =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
                Button yes = box?.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Yes");
                if (yes == null) return false;
                box.BeginInvoke((Action)(() => box.DialogResult = DialogResult.Yes));
                return true;
            })));
        }

        /// <summary>Whether the device at the address answers the program's device check.</summary>
        private static bool Answers(Url url)
        {
            var check = new DeviceDiscoveryRcpp(url, 1000);
            bool? answered = null;
            check.done += (u, success) => answered = success;
            check.Start();
            return ProgramHost.WaitFor(() => answered.HasValue, 5000) && answered == true;
        }

        /// <summary>
        /// The USB mode switched on the Extended configuration page (CmMWExtConf) is written, the device restarts, and the
        /// page read again after the restart shows it.
        /// </summary>
        [Fact]
        public void ExtendedConfigurationPageSavesTheUsbModeAndReadsItBackAfterTheRestart()
        {
            const string Usb = "/ExtendedConfiguration/Settings/Modes/USBMode";
            var view = OpenPage(m_standIn.RcpPort, "/ExtendedConfiguration", out RcppDevice device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Usb) == "true"));
            Assert.Equal("true", Value(view, "/ExtendedConfiguration/Settings/Modes/SSDWriteProtectionMode"));
            Assert.Equal("false", Value(view, "/ExtendedConfiguration/Settings/Modes/SSDEncryptionMode"));

            Gui.BeginInvoke((Action)(() => ((CheckBox)Control(view, Usb).Control).Checked = false));
            AnswerYes();
            const string Status = "/ExtendedConfiguration/Settings/Modes/StatusLabel";
            Assert.True(ProgramHost.WaitFor(() => Value(view, Status) == "Device(s) rebooting..."));
            // the device restarts: away, then back
            Assert.True(ProgramHost.WaitFor(() => !Answers(device.URL)));
            Assert.True(ProgramHost.WaitFor(() => Answers(device.URL), 30000));
            Close(view, device);
            // the closed page's boot check polls no more: within two polls (5 s each) it would see the device back and use
            // the page's disposed controls
            System.Threading.Thread.Sleep(11000);
            Assert.True(Gui.BeginInvoke((Action)(() => { })).AsyncWaitHandle.WaitOne(5000));

            view = OpenPage(m_standIn.RcpPort, "/ExtendedConfiguration", out device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Usb) == "false"));
            Close(view, device);
        }

        /// <summary>
        /// Makes the edit on the GUI thread and saves the page, then waits until the device's value has changed (pages
        /// whose control reloads the device pages once it has written do not report their save).
        /// </summary>
        private static void Save(DevicesView view, Action edit, OpCode opCode, RcppDevice device, ushort num = 0)
        {
            byte[] before = Read(device, opCode, num);
            Gui.Invoke((Action)(() =>
            {
                edit();
                view.Save(false);
            }));
            Assert.True(ProgramHost.WaitFor(() => !Read(device, opCode, num).SequenceEqual(before)));
        }

        private static byte[] Read(RcppDevice device, OpCode opCode, ushort num)
        {
            ValueOptions read = null;
            device.ReadDeviceValue(opCode, num, new ValueOptions((id, val, vo) => read = vo));
            Assert.True(ProgramHost.WaitFor(() => read != null));
            return (byte[])read.Value;
        }

        /// <summary>
        /// The Banner sequences page (cmbannersalvo) has a row for each of the device's sequences (IDs 1, 5, 9). Add gives a
        /// row of the first free ID, Remove answered Yes takes a row away, the banner editor lists the device's banners and
        /// the sequence's steps, the text editor's OK changes a sequence's banners; the save writes them, and the page read
        /// again shows the rows and a changed cycle time.
        /// </summary>
        [Fact]
        public void BannerSequencesPageAddsRemovesAndEditsSequencesAndSavesThem()
        {
            const string Rows = "/BannerSalvo/Sequences/List/Rows/";
            var view = OpenPage(m_standIn.RcpPort, "/BannerSalvo", out RcppDevice device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Rows + "Sequence9/Duration") == "20"));
            Assert.Equal(new[] { "1", "5", "9" }, new[] { 1, 5, 9 }.Select(id => Value(view, Rows + "Sequence" + id + "/ID")));
            Assert.Equal("10", Value(view, Rows + "Sequence1/Duration"));

            Gui.Invoke((Action)(() => Raise(Control(view, "/BannerSalvo/Sequences/List/Add").Control, "OnClick", EventArgs.Empty)));
            Assert.Equal("2", Value(view, Rows + "Sequence2/ID"));
            Gui.BeginInvoke((Action)(() => Raise(Control(view, Rows + "Sequence5/Remove").Control, "OnClick", EventArgs.Empty)));
            AnswerYes();
            Assert.True(ProgramHost.WaitFor(() => Control(view, Rows + "Sequence5/ID") == null));

            // the banner editor opens after the banners' download
            Gui.BeginInvoke((Action)(() => Raise(Control(view, Rows + "Sequence9/Salvos").Control, "OnClick", EventArgs.Empty)));
            DoubleTreeEditorDialog editor = null;
            Assert.True(ProgramHost.WaitFor(() => (editor = OnGui(() => Application.OpenForms.OfType<DoubleTreeEditorDialog>().FirstOrDefault())) != null));
            byte[] banners = Read(device, OpCode.B_BannerIDArray, 0);
            Assert.Equal(Enumerable.Range(0, banners.Length / 2).Select(i => (banners[2 * i] << 8 | banners[2 * i + 1]).ToString()),
                OnGui(() => editor.Editor.TreeControlLeft.GetNodes().Select(n => n.ID).ToList()));
            Assert.Equal(new[] { "3", "2", "1" }, OnGui(() => editor.Editor.TreeControlRight.GetNodes().Select(n => n.ID).ToList()));
            Gui.Invoke((Action)editor.ButtonCancel.PerformClick);

            Gui.BeginInvoke((Action)(() => Raise(Control(view, Rows + "Sequence2/Edit").Control, "OnClick", EventArgs.Empty)));
            TextViewer text = null;
            Assert.True(ProgramHost.WaitFor(() => (text = OnGui(() => Application.OpenForms.OfType<TextViewer>().FirstOrDefault())) != null));
            Assert.Equal("1", OnGui(() => text.Value));
            Gui.Invoke((Action)(() => { text.Controls.OfType<TextBox>().Single().Text = "3,1"; ((Button)text.AcceptButton).PerformClick(); }));

            Save(view, () => ((TextBox)Control(view, Rows + "Sequence9/Duration").Control).Text = "30", OpCode.ConfBannerSalvo, device);
            Assert.Equal(new ushort[] { 3, 1 }, new ConfBannerSalvos(Read(device, OpCode.ConfBannerSalvo, 0)).GetSalvo(2).BannerIDs);
            Close(view, device);

            view = OpenPage(m_standIn.RcpPort, "/BannerSalvo", out device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Rows + "Sequence9/Duration") == "30"));
            Assert.Equal("2", Value(view, Rows + "Sequence2/ID"));
            Assert.Null(Control(view, Rows + "Sequence5/ID"));
            Close(view, device);
        }

        /// <summary>
        /// The Banner sequence assignment page (cmbannersalvoassignment) has a row for each of the device's line and position
        /// entries (4) with its sequence and saves a sequence chosen for line 1 bottom; the page read again shows it.
        /// </summary>
        [Fact]
        public void BannerSequenceAssignmentPageSavesTheChosenSequence()
        {
            const string Rows = "/BannerSalvoAssignment/Assignment/Lines/Rows/";
            var view = OpenPage(m_standIn.RcpPort, "/BannerSalvoAssignment", out RcppDevice device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Rows + "Entry3/Sequence") == "9"));
            Assert.Equal("1", Value(view, Rows + "Entry0/Sequence"));
            Assert.Equal("Bottom", Value(view, Rows + "Entry1/Position"));
            Assert.Equal("0", Value(view, Rows + "Entry1/Sequence"));
            Assert.Equal("2", Value(view, Rows + "Entry3/Line"));
            Assert.Equal("Center", Value(view, Rows + "Entry3/Position"));

            Save(view, () =>
            {
                var sequence = (ComboBox)Control(view, Rows + "Entry1/Sequence").Control;
                sequence.SelectedIndex = sequence.FindStringExact("9");
            }, OpCode.ConnectBannerSalvo, device);
            Close(view, device);

            view = OpenPage(m_standIn.RcpPort, "/BannerSalvoAssignment", out device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Rows + "Entry1/Sequence") == "9"));
            Close(view, device);
        }

        /// <summary>
        /// The IP matrix decoders page (cmipmatrixdecoder) shows a row for each decoder of the group, this device as master
        /// with its two screens (screens 3 and 4 are a 4-output decoder's, not shown), and saves a changed monitor count of
        /// its first screen.
        /// </summary>
        [Fact]
        public void IpMatrixDecoderPageSavesTheMonitorCountOfAScreen()
        {
            const string Rows = "/IpMatrixDecoder/Group/Decoders/Rows/", Master = Rows + "Decoder0/";
            var view = OpenPage(m_standIn.RcpPort, "/IpMatrixDecoder", out RcppDevice device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Master + "IP") == "127.0.0.2" && Value(view, Master + "MonitorMaxNumber1") == "4"),
                Value(view, Master + "IP"));
            Assert.Equal("Master", Value(view, Master + "Info"));
            Assert.Equal("10", Value(view, Master + "MonitorStartkey2"));
            Assert.Equal("0.0.0.0", Value(view, Rows + "Decoder3/IP"));
            Assert.False(OnGui(() => Control(view, Master + "MonitorStartkey3").Visible || Control(view, Master + "MonitorMaxNumber4").Visible));

            Save(view, () => ((TextBox)Control(view, Master + "MonitorMaxNumber1").Control).Text = "8", OpCode.ConfDecoderGroup, device);
            Close(view, device);

            view = OpenPage(m_standIn.RcpPort, "/IpMatrixDecoder", out device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Master + "MonitorMaxNumber1") == "8"));
            Close(view, device);
        }

        /// <summary>
        /// The IP matrix initialization page (cmipmatrixinitialization) shows display 1 in its 2x2 layout with camera 2 on
        /// monitor 1; with the 3x3 layout chosen it has a row for each of the nine monitors and saves the layout and camera
        /// sequence 1 chosen for monitor 9; the page read again after the save shows them, and monitor 1 still with camera 2.
        /// </summary>
        [Fact]
        public void IpMatrixInitializationPageSavesASequenceForAMonitor()
        {
            const string Monitors = "/IpMatrixInitialization/Displays/Monitors/", Monitor9 = Monitors + "Rows/Monitor8/";
            var view = OpenPage(m_standIn.RcpPort, "/IpMatrixInitialization", out RcppDevice device);
            // the monitors' values come in one by one
            Assert.True(ProgramHost.WaitFor(() => Value(view, Monitors + "Rows/Monitor0/Source") == "2" && Value(view, Monitors + "Rows/Monitor3/Monitor") != ""));
            Assert.Equal("2", Value(view, Monitors + "Layout"));
            Assert.Equal("4", Value(view, Monitors + "Rows/Monitor3/Monitor"));

            Save(view, () =>
            {
                ((ComboBox)Control(view, Monitors + "Layout").Control).SelectedIndex = 2;
                ((CheckBox)Control(view, Monitor9 + "IsSequence").Control).Checked = true;
                ((ComboBox)Control(view, Monitor9 + "Source").Control).SelectedIndex = 0;
            }, OpCode.ConfKbdConnectSalvo, device, 1);
            Close(view, device);

            view = OpenPage(m_standIn.RcpPort, "/IpMatrixInitialization", out device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Monitor9 + "Source") == "1"));
            Assert.Equal("3", Value(view, Monitors + "Layout"));
            Assert.Equal("9", Value(view, Monitor9 + "Monitor"));
            Assert.Equal("true", Value(view, Monitor9 + "IsSequence"));
            // monitor 1 keeps its camera
            Assert.Equal("2", Value(view, Monitors + "Rows/Monitor0/Source"));
            Close(view, device);
        }

        /// <summary>
        /// The camera sequences page (cmipmatrixsalvo) has a row for each sequence of the keyboard configuration; Add gives
        /// a new row each time, Remove takes its row away, and the camera keys edited in a row's editor and a changed dwell
        /// time are saved; the page read again after the save shows them.
        /// </summary>
        [Fact]
        public void CameraSequencesPageSavesAChangedDwellTime()
        {
            const string List = "/IpMatrixSalvo/Sequences/List/";
            const string Rows = List + "Rows/";
            var view = OpenPage(m_standIn.RcpPort, "/IpMatrixSalvo", out RcppDevice device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Rows + "Sequence2/Duration") == "15"));
            Assert.Equal("10", Value(view, Rows + "Sequence0/Duration"));
            Assert.Equal("3", Value(view, Rows + "Sequence2/Key"));

            // sequences 4 and 5 added, then sequence 4 removed
            Gui.Invoke((Action)(() => Raise(Control(view, List + "Add").Control, "OnClick", EventArgs.Empty)));
            Gui.Invoke((Action)(() => Raise(Control(view, List + "Add").Control, "OnClick", EventArgs.Empty)));
            Assert.Equal("5", Value(view, Rows + "Sequence4/Key"));
            Gui.BeginInvoke((Action)(() => Raise(Control(view, Rows + "Sequence3/Remove").Control, "OnClick", EventArgs.Empty)));
            AnswerYes();
            Assert.True(ProgramHost.WaitFor(() => Value(view, Rows + "Sequence3/Key") == "5"));
            Assert.Null(Control(view, Rows + "Sequence4/Key"));

            // the camera keys of sequence 2 edited
            Gui.BeginInvoke((Action)(() => Raise(Control(view, Rows + "Sequence1/EditCameras").Control, "OnClick", EventArgs.Empty)));
            TextViewer editor = null;
            Assert.True(ProgramHost.WaitFor(() => (editor = OnGui(() => Application.OpenForms.OfType<TextViewer>().FirstOrDefault())) != null));
            Assert.Equal("2,3", OnGui(() => editor.Value));
            Gui.Invoke((Action)(() =>
            {
                editor.Controls.OfType<TextBox>().Single().Text = "3,1";
                ((Button)editor.AcceptButton).PerformClick();
            }));

            Save(view, () => ((TextBox)Control(view, Rows + "Sequence0/Duration").Control).Text = "20", OpCode.ConfKbdConfig, device, 5);
            Close(view, device);

            view = OpenPage(m_standIn.RcpPort, "/IpMatrixSalvo", out device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Rows + "Sequence0/Duration") == "20"));
            Assert.Equal("5", Value(view, Rows + "Sequence3/Key"));
            Assert.Equal(new ushort[] { 3, 1 }, new ConfKbdConfig(Read(device, OpCode.ConfKbdConfig, 4)).GetSalvoByKey(2).CameraTableKeys);
            Close(view, device);
        }

        /// <summary>
        /// The cameras page (cmipmatrixcamera) has a row for each camera of the keyboard configuration, the camera at the
        /// address of a device the program knows showing the device's name; camera 3 taken out in the camera list editor
        /// loses its row, and the page saves that and a changed preset of camera 1; the page read again after the save
        /// shows them.
        /// </summary>
        [Fact]
        public void IpMatrixCameraPageSavesAChangedPreset()
        {
            const string List = "/IpMatrixCamera/Cameras/List/";
            const string Rows = List + "Rows/";
            ProgramHost.Ensure();
            var known = new RcppDevice(DeviceType.Unknown, "Camera Three", new Url("rcpp://127.0.0.1:1786"));
            DeviceManager.Add(known);
            var view = OpenPage(m_standIn.RcpPort, "/IpMatrixCamera", out RcppDevice device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Rows + "Camera2/Key") == "3"));
            Assert.Equal("Camera Three", Value(view, Rows + "Camera2/Name"));
            Assert.Equal("udp", Value(view, Rows + "Camera0/Protocol"));
            Assert.Equal("0", Value(view, Rows + "Camera0/Preset"));

            // the Delete key released on camera 3 in the allocated cameras
            Gui.BeginInvoke((Action)(() => Raise(Control(view, List + "Edit").Control, "OnClick", EventArgs.Empty)));
            DoubleTreeEditorDialog editor = null;
            Assert.True(ProgramHost.WaitFor(() => (editor = OnGui(() => Application.OpenForms.OfType<DoubleTreeEditorDialog>().FirstOrDefault())) != null));
            Assert.Equal(new[] { "1", "2", "3" }, OnGui(() => editor.Editor.TreeControlRight.Nodes.Cast<DevComponents.AdvTree.Node>().Select(n => ((CNode)n.Tag).ID).Take(3).ToArray()));
            Gui.Invoke((Action)(() =>
            {
                DynTreeControl cameras = editor.Editor.TreeControlRight;
                cameras.SelectedNode = cameras.Nodes.Cast<DevComponents.AdvTree.Node>().ElementAt(2);
                Raise(cameras, "OnKeyUp", new KeyEventArgs(Keys.Delete));
                editor.ButtonOK.PerformClick();
            }));
            Assert.True(ProgramHost.WaitFor(() => Control(view, Rows + "Camera2/Key") == null));

            Save(view, () => ((TextBox)Control(view, Rows + "Camera0/Preset").Control).Text = "3", OpCode.ConfKbdConfig, device, 1);
            Close(view, device);
            DeviceManager.Remove(known);

            view = OpenPage(m_standIn.RcpPort, "/IpMatrixCamera", out device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Rows + "Camera0/Preset") == "3"));
            Assert.Equal("2", Value(view, Rows + "Camera1/Key"));
            Assert.Null(Control(view, Rows + "Camera2/Key"));
            Close(view, device);
        }

        private static void Raise(object control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
                .Invoke(control, new object[] { e });
        }

        /// <summary>Whether the screen shows the picture box's picture: the colour at its middle is its picture's.</summary>
        private static bool ShowsPicture(DevicesView view, string cid) => OnGui(() =>
        {
            var box = (PictureBox)Control(view, cid).Control;
            if (box.Image == null) return false;
            using (var screen = new Bitmap(1, 1))
            using (var graphics = Graphics.FromImage(screen))
            {
                graphics.CopyFromScreen(box.PointToScreen(new Point(box.Width / 2, box.Height / 2)), Point.Empty, new Size(1, 1));
                return screen.GetPixel(0, 0) == ((Bitmap)box.Image).GetPixel(box.Image.Width / 2, box.Image.Height / 2);
            }
        });

        /// <summary>
        /// The Banners page (cmbannerbanners) has rows for the device's banners alone, and a click on a banner's picture
        /// shows that banner.
        /// </summary>
        [Fact]
        public void BannersPageHasRowsOfTheDevicesBannersAndShowsABannerClicked()
        {
            const string Slots = "/Banners/Banners/Slots/";
            var view = OpenPage(m_standIn.RcpPort, "/Banners", out RcppDevice device);
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => ((PictureBox)Control(view, Slots + "1/Image").Control).Image != null)));
            Assert.True(OnGui(() => Control(view, Slots + "ID1").Visible && Control(view, Slots + "1/Image").Visible));
            Assert.False(OnGui(() => Control(view, Slots + "ID10").Visible || Control(view, Slots + "10/Image").Visible));

            Gui.BeginInvoke((Action)(() => Raise(Control(view, Slots + "1/Image").Control, "OnClick", EventArgs.Empty)));
            ImageViewer viewer = null;
            Assert.True(ProgramHost.WaitFor(() => (viewer = OnGui(() => Application.OpenForms.OfType<ImageViewer>().FirstOrDefault())) != null));
            Assert.Equal("Banner 1", OnGui(() => viewer.Text));
            Gui.Invoke((Action)viewer.Close);
            Close(view, device);
        }

        /// <summary>
        /// The Banners page (cmbannerbanners) shows each banner with its picture from the device's web server, drawn on the
        /// screen; banner 3 removed in the banner editor is gone after the save (the other pictures uploaded again, then
        /// the banner IDs written) and the page read again.
        /// </summary>
        [Fact]
        public void BannersPageSavesTheBannersLeftAfterARemoval()
        {
            const string Slots = "/Banners/Banners/Slots/";
            var view = OpenPage(m_standIn.RcpPort, "/Banners", out RcppDevice device);
            Form window = OnGui(() => ((IFormsConfigView)view.IConfigView).FormsControl.FindForm());
            try
            {
                // the window as large as the screen, so that the page's pictures lie on it
                Gui.Invoke((Action)(() => { window.StartPosition = FormStartPosition.Manual; window.Bounds = Screen.PrimaryScreen.Bounds; window.Show(); }));
                // the pictures come in together, after the last download
                Assert.True(ProgramHost.WaitFor(() => ShowsPicture(view, Slots + "1/Image")));
            }
            finally
            {
                Gui.Invoke((Action)window.Hide);
            }
            Assert.NotNull(OnGui(() => ((PictureBox)Control(view, Slots + "3/Image").Control).Image));
            Assert.Equal("3", Value(view, Slots + "ID3"));

            // the button clicked and the Delete key released in the allocated banners, as the user does (the test window is not shown)
            Gui.BeginInvoke((Action)(() => Raise(Control(view, Slots + "Edit").Control, "OnClick", EventArgs.Empty)));
            DoubleTreeEditorDialog editor = null;
            Assert.True(ProgramHost.WaitFor(() => (editor = OnGui(() => Application.OpenForms.OfType<DoubleTreeEditorDialog>().FirstOrDefault())) != null));
            byte[] before = Read(device, OpCode.B_BannerIDArray, 0);
            Gui.Invoke((Action)(() =>
            {
                DynTreeControl slots = editor.Editor.TreeControlRight;
                slots.SelectedNode = slots.Nodes.Cast<DevComponents.AdvTree.Node>().First(n => ((CNode)n.Tag).ID == "3");
                Raise(slots, "OnKeyUp", new KeyEventArgs(Keys.Delete));
                editor.ButtonOK.PerformClick();
            }));
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => Control(view, "/Banners/Banners/Slots").IsValueChanged)));
            Gui.Invoke((Action)(() => view.Save(false)));
            Assert.True(ProgramHost.WaitFor(() => !Read(device, OpCode.B_BannerIDArray, 0).SequenceEqual(before)));
            Close(view, device);

            view = OpenPage(m_standIn.RcpPort, "/Banners", out device);
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => ((PictureBox)Control(view, Slots + "2/Image").Control).Image != null)));
            Assert.True(string.IsNullOrEmpty(Value(view, Slots + "ID3")));
            Close(view, device);
        }

        /// <summary>
        /// The cameras page's camera list editor (cmipmatrixcamera) offers the decoder group's licensed keys 1-16, the free
        /// ones empty; a known camera (camera1) double-clicked goes on the first free key and gets a row showing its device
        /// ID, and the page read again after the save shows the row with it.
        /// </summary>
        [Fact]
        public void IpMatrixCameraPagePutsAKnownCameraOnAFreeKey()
        {
            const string List = "/IpMatrixCamera/Cameras/List/", Rows = List + "Rows/";
            ProgramHost.Ensure();
            using (var cameras = new StandIns())
            {
                var known = new RcppDevice(DeviceType.Unknown, "Camera", new Url($"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{cameras.RcpPort1}"));
                DeviceManager.Add(known);
                known.LoadInitialValues(LoadInitialValuesMode.All, null);
                Assert.True(ProgramHost.WaitFor(() => known.InitialValuesState == InitialValuesState.Complete));
                var view = OpenPage(m_standIn.RcpPort, "/IpMatrixCamera", out RcppDevice device);
                byte[] before = Read(device, OpCode.ConfKbdConfig, 1);
                Assert.True(ProgramHost.WaitFor(() => Value(view, Rows + "Camera1/Key") == "2"));
                string row = Rows + "Camera" + Enumerable.Range(2, 2).First(i => Control(view, Rows + "Camera" + i + "/Key") == null) + "/";

                Gui.BeginInvoke((Action)(() => Raise(Control(view, List + "Edit").Control, "OnClick", EventArgs.Empty)));
                DoubleTreeEditorDialog editor = null;
                Assert.True(ProgramHost.WaitFor(() => (editor = OnGui(() => Application.OpenForms.OfType<DoubleTreeEditorDialog>().FirstOrDefault())) != null));
                var keys = OnGui(() => editor.Editor.TreeControlRight.GetNodes());
                Assert.Equal(Enumerable.Range(1, 16).Select(k => k.ToString()), keys.Select(n => n.ID));
                Assert.All(keys.Skip(3), n => Assert.Equal("", n.ColText[1]));
                Gui.Invoke((Action)(() =>
                {
                    DynTreeControl devices = editor.Editor.TreeControlLeft;
                    devices.SelectedNode = devices.Nodes.Cast<DevComponents.AdvTree.Node>().First(n => ((CNode)n.Tag).ID == known.URL.ID + "|1");
                    Raise(devices, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
                    editor.ButtonOK.PerformClick();
                }));
                Assert.True(ProgramHost.WaitFor(() => Value(view, row + "DeviceID") == "CAM-ONE-0001"));
                Save(view, () => { }, OpCode.ConfKbdConfig, device, 1);
                Close(view, device);

                view = OpenPage(m_standIn.RcpPort, "/IpMatrixCamera", out device);
                Assert.True(ProgramHost.WaitFor(() => Value(view, row + "DeviceID") == "CAM-ONE-0001"));
                Assert.Equal("Camera One", Value(view, row + "Name"));
                // the decoder's cameras as they were, for the other tests
                device.WriteDeviceValue(OpCode.KeyboardConfigurationNSStrWrite, 1, before, new ValueOptions());
                Assert.True(ProgramHost.WaitFor(() => Read(device, OpCode.ConfKbdConfig, 1).SequenceEqual(before)));
                Close(view, device);
                DeviceManager.Remove(known);
            }
        }

        /// <summary>
        /// The camera sequences page (cmipmatrixsalvo) with a row's camera list editor (Arrange cameras) cancelled has
        /// nothing to save: Save stays off and a page change asks nothing; a changed dwell time turns Save on.
        /// </summary>
        [Fact]
        public void CameraSequencesPageHasNothingToSaveAfterACancelledEditor()
        {
            const string Rows = "/IpMatrixSalvo/Sequences/List/Rows/";
            var view = OpenPage(m_standIn.RcpPort, "/IpMatrixSalvo", out RcppDevice device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Rows + "Sequence0/Duration") == "10"));
            Func<bool> saveOn = () => OnGui(() => view.SelectedPage.ButtonSetEnabled), asks = () => OnGui(() => view.SelectedPage.CheckChangedValues(false));

            Gui.BeginInvoke((Action)(() => Raise(Control(view, Rows + "Sequence1/Cameras").Control, "OnClick", EventArgs.Empty)));
            DoubleTreeEditorDialog editor = null;
            Assert.True(ProgramHost.WaitFor(() => (editor = OnGui(() => Application.OpenForms.OfType<DoubleTreeEditorDialog>().FirstOrDefault())) != null));
            Gui.Invoke((Action)editor.ButtonCancel.PerformClick);
            Assert.False(saveOn() || asks());

            Gui.Invoke((Action)(() => ((TextBox)Control(view, Rows + "Sequence0/Duration").Control).Text = "20"));
            Assert.True(saveOn() && asks());
            Close(view, device);
        }

        /// <summary>
        /// The IP matrix initialization page (cmipmatrixinitialization) in its 3x3 layout saves camera 1 for monitor 1 and
        /// sequence 1 for monitor 9; the page read again shows both (the link a monitor does not use is written as none).
        /// </summary>
        [Fact]
        public void IpMatrixInitializationPageReadsBackACameraAndASequence()
        {
            const string Rows = "/IpMatrixInitialization/Displays/Monitors/Rows/";
            using (var standIn = new DecoderStandIn())
            {
                var view = OpenPage(standIn.RcpPort, "/IpMatrixInitialization", out RcppDevice device);
                Assert.True(ProgramHost.WaitFor(() => Value(view, Rows + "Monitor0/Source") == "2" && Value(view, Rows + "Monitor3/Monitor") != ""));
                Save(view, () =>
                {
                    ((ComboBox)Control(view, "/IpMatrixInitialization/Displays/Monitors/Layout").Control).SelectedIndex = 2;
                    ((ComboBox)Control(view, Rows + "Monitor0/Source").Control).SelectedIndex = 0;
                    ((CheckBox)Control(view, Rows + "Monitor8/IsSequence").Control).Checked = true;
                    ((ComboBox)Control(view, Rows + "Monitor8/Source").Control).SelectedIndex = 0;
                }, OpCode.ConfKbdConnectSalvo, device, 1);
                Close(view, device);

                view = OpenPage(standIn.RcpPort, "/IpMatrixInitialization", out device);
                Assert.True(ProgramHost.WaitFor(() => Value(view, Rows + "Monitor8/Source") == "1"));
                Assert.Equal(new[] { "false", "1", "true", "1" },
                    new[] { "Monitor0/IsSequence", "Monitor0/Source", "Monitor8/IsSequence", "Monitor8/Source" }.Select(c => Value(view, Rows + c)));
                Close(view, device);
            }
        }

        /// <summary>
        /// The IP matrix initialization page of a decoder whose reconnect on restart is off says so in a clickable info line:
        /// its click writes reconnect on, and the line goes.
        /// </summary>
        [Fact]
        public void IpMatrixInitializationPageInfoLineClickSwitchesReconnectOn()
        {
            const string Info = "/IpMatrixInitialization/Displays/Monitors/Info";
            using (var standIn = new DecoderStandIn())
            {
                var view = OpenPage(standIn.RcpPort, "/IpMatrixInitialization", out RcppDevice device);
                Func<bool> shown = () => OnGui(() => view.SelectedPage?.GetControlByCID(Info)?.Visible == true);
                Assert.True(ProgramHost.WaitFor(() => shown() && Value(view, Info).StartsWith("Reconnect on restart is disabled")));
                Click(Control(view, Info));
                Assert.True(ProgramHost.WaitFor(() => !shown()));
                Assert.Equal(1, Convert.ToInt32(DevicePages.Read(device, (OpCode)0xE20A0430, 0)));
                Close(view, device);
            }
        }

        /// <summary>
        /// Another display chosen on the IP matrix initialization page while display 1 holds a changed layout asks to save
        /// it: Yes writes the layout to display 1, and the page shows display 2 with its own layout and camera; a display
        /// chosen then with nothing changed asks nothing and leaves Save off.
        /// </summary>
        [Fact]
        public void IpMatrixInitializationPageSavesAChangedLayoutToItsDisplayWhenAnotherIsChosen()
        {
            const string Monitors = "/IpMatrixInitialization/Displays/Monitors/";
            using (var standIn = new DecoderStandIn())
            {
                var view = OpenPage(standIn.RcpPort, "/IpMatrixInitialization", out RcppDevice device);
                Assert.True(ProgramHost.WaitFor(() => Value(view, Monitors + "Rows/Monitor0/Source") == "2" && Value(view, Monitors + "Rows/Monitor3/Monitor") != ""));
                Action<int> display = i => Gui.BeginInvoke((Action)(() => ((ComboBox)Control(view, Monitors + "Display").Control).SelectedIndex = i));
                Gui.Invoke((Action)(() => ((ComboBox)Control(view, Monitors + "Layout").Control).SelectedIndex = 2));
                display(1);
                AnswerYes();
                Assert.True(ProgramHost.WaitFor(() => Read(device, OpCode.ConfDecoderLayout, 1)[1] == 3));
                Assert.Equal(new byte[] { 0, 1 }, Read(device, OpCode.ConfDecoderLayout, 2));
                Assert.True(ProgramHost.WaitFor(() => Value(view, Monitors + "Layout") == "1" && Value(view, Monitors + "Rows/Monitor0/Source") == "1"));
                Assert.Equal("2", Value(view, Monitors + "Display"));

                display(0);
                Assert.True(ProgramHost.WaitFor(() => Value(view, Monitors + "Layout") == "3"));
                Assert.False(OnGui(() => view.SelectedPage.ButtonSetEnabled || Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name.Contains("MessageBox"))));
                Close(view, device);
            }
        }

        /// <summary>
        /// A decoder whose display 1 offers no layouts: the IP matrix initialization page still reads the monitors of display
        /// 2, which it shows once display 2 is chosen.
        /// </summary>
        [Fact]
        public void IpMatrixInitializationPageShowsADisplayAfterOneWithoutLayouts()
        {
            const string Monitors = "/IpMatrixInitialization/Displays/Monitors/";
            string data = StandIns.DataFileWith("decoder1.txt", "ConfDecoderLayoutList/1 = 00 01 00 02 00 03", "");
            using (var standIns = new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), data))
            {
                var view = OpenPage(standIns.RcpPort1, "/IpMatrixInitialization", out RcppDevice device);
                var display = (ComboBox)OnGui(() => Control(view, Monitors + "Display")?.Control);
                Assert.True(ProgramHost.WaitFor(() => OnGui(() => display.Items.Count == 2)));
                Gui.Invoke((Action)(() => display.SelectedIndex = 1));
                Assert.True(ProgramHost.WaitFor(() => Value(view, Monitors + "Layout") == "1" && Value(view, Monitors + "Rows/Monitor0/Source") == "1"));
                Close(view, device);
            }
            File.Delete(data);
        }

        /// <summary>The IP matrix decoders page of the stand-in's decoder with an empty group (and the given address of its own,
        /// when one is given), once it shows the master's row.</summary>
        private static DevicesView OpenWithEmptyGroup(DecoderStandIn standIn, byte[] ipAddress, out RcppDevice device)
        {
            var view = Open(standIn.RcpPort, "Decoder One", out device);
            int written = 0;
            device.WriteDeviceValue((OpCode)0xE21D0C31, 0, new byte[88], new ValueOptions((id, val, vo) => written++));
            if (ipAddress != null)
                device.WriteDeviceValue((OpCode)0xD0520C31, 0, ipAddress, new ValueOptions((id, val, vo) => written++));
            Assert.True(ProgramHost.WaitFor(() => written == (ipAddress == null ? 1 : 2)));
            OnGui(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/IpMatrixDecoder"));
            Assert.True(ProgramHost.WaitFor(() => Value(view, "/IpMatrixDecoder/Group/Decoders/Rows/Decoder0/Info") == "Master"));
            return view;
        }

        /// <summary>
        /// The IP matrix decoders page of a decoder with an empty group offers Set as master, which writes the device's own
        /// address as the master's; the page read again shows it, and its Show writes the text overlays value.
        /// </summary>
        [Fact]
        public void IpMatrixDecoderPageSetsTheDeviceAsMasterAndShowsTextOverlays()
        {
            const string Decoders = "/IpMatrixDecoder/Group/Decoders/";
            using (var standIn = new DecoderStandIn())
            {
                var view = OpenWithEmptyGroup(standIn, null, out RcppDevice device);
                Assert.True(OnGui(() => Control(view, Decoders + "SetMaster").Visible));
                Gui.Invoke((Action)(() => Raise(Control(view, Decoders + "SetMaster").Control, "OnClick", EventArgs.Empty)));
                Assert.True(ProgramHost.WaitFor(() => Read(device, OpCode.ConfDecoderGroup, 0).Take(4).SequenceEqual(new byte[] { 127, 0, 0, 2 })));
                Close(view, device);

                view = OpenPage(standIn.RcpPort, "/IpMatrixDecoder", out device);
                Assert.True(ProgramHost.WaitFor(() => Value(view, Decoders + "Rows/Decoder0/IP") == "127.0.0.2"));
                Gui.Invoke((Action)(() => Raise(Control(view, Decoders + "ShowTextOverlays").Control, "OnClick", EventArgs.Empty)));
                Assert.True(ProgramHost.WaitFor(() => Convert.ToInt32(DevicePages.Read(device, (OpCode)0xE2190430, 0)) == 3));
                Close(view, device);
            }
        }

        /// <summary>
        /// Set as master on a decoder that knows itself under the address of a device of another type (itself, at
        /// 127.0.0.1) is refused: nothing is written, and the button shows why.
        /// </summary>
        [Fact]
        public void IpMatrixDecoderPageShowsWhySetAsMasterIsRefused()
        {
            const string Decoders = "/IpMatrixDecoder/Group/Decoders/";
            using (var standIn = new DecoderStandIn())
            {
                var view = OpenWithEmptyGroup(standIn, new byte[] { 127, 0, 0, 1 }, out RcppDevice device);
                IDynControl setMaster = Control(view, Decoders + "SetMaster");
                Gui.Invoke((Action)(() => Raise(setMaster.Control, "OnClick", EventArgs.Empty)));
                Assert.True(ProgramHost.WaitFor(() => ErrorShown(setMaster) != null));
                Assert.StartsWith("Invalid device type under ip address ", ErrorShown(setMaster));
                Assert.Equal(new byte[88], Read(device, OpCode.ConfDecoderGroup, 0));
                Close(view, device);
            }
        }

        /// <summary>
        /// A save of the IP matrix decoders page with overlapping monitor ranges (screen 2 from monitor 3 beside monitors
        /// 1-4) writes nothing, and the page's fields and buttons show why; the mark goes with the range mended and saved.
        /// </summary>
        [Fact]
        public void IpMatrixDecoderPageShowsOverlappingMonitors()
        {
            const string Decoders = "/IpMatrixDecoder/Group/Decoders/";
            var view = OpenPage(m_standIn.RcpPort, "/IpMatrixDecoder", out RcppDevice device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, Decoders + "Rows/Decoder0/MonitorStartkey2") == "10"));
            byte[] before = Read(device, OpCode.ConfDecoderGroup, 0);
            Gui.Invoke((Action)(() =>
            {
                ((TextBox)Control(view, Decoders + "Rows/Decoder0/MonitorStartkey2").Control).Text = "3";
                view.Save(false);
            }));
            IDynControl show = Control(view, Decoders + "ShowTextOverlays"), field = Control(view, Decoders + "Rows/Decoder0/MonitorStartkey2");
            Assert.Equal(new[] { "Display overlapping.", "Display overlapping." }, new[] { ErrorShown(show), ErrorShown(field) });
            Assert.Equal(before, Read(device, OpCode.ConfDecoderGroup, 0));
            EditAndSave(view, () => ((TextBox)field.Control).Text = "10");
            Assert.Equal(new string[] { null, null }, new[] { ErrorShown(show), ErrorShown(field) });
            Close(view, device);
        }
    }
}
