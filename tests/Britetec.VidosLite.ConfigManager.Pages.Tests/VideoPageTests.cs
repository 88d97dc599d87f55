using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;
using static Britetec.VidosLite.ConfigManager.Pages.Tests.DevicePages;

namespace Britetec.VidosLite.ConfigManager.Pages.Tests
{
    /// <summary>The video and encoder pages of the shipped layouts (Video.xml) for a device stand-in, and the encoder streams' control manager.</summary>
    public class VideoPageTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;
        private static Control Gui => (Control)Settings.Settings.GuiThreadSynchronizingObject;

        public VideoPageTests(StandIns standIns)
        {
            m_standIns = standIns;
        }

        /// <summary>Opens the page and waits for the control to show the device's value.</summary>
        private static void Show(DevicesView view, string page, string cid, string shown)
        {
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage(page)));
            Assert.True(ProgramHost.WaitFor(() => Value(view, cid) == shown));
        }

        /// <summary>Makes the edit and saves the page; the Save reloads the page from the device, whose value the control then shows.</summary>
        private static void EditAndSave(DevicesView view, string cid, Action edit, string shown)
        {
            DevicePages.EditAndSave(view, edit);
            Assert.True(ProgramHost.WaitFor(() => Value(view, cid) == shown));
        }

        private static object Read(RcppDevice device, OpCode opcode, ushort number)
        {
            ValueOptions read = null;
            device.ReadDeviceValue(opcode, number, new ValueOptions((id, val, vo) => read = vo));
            Assert.True(ProgramHost.WaitFor(() => read != null));
            return read.Value;
        }

        /// <summary>A struct control's field without an ibyte follows the field before it.</summary>
        [Fact]
        public void StructControlPlacesAFieldWithoutAnOffsetAfterThePreviousField()
        {
            ProgramHost.Ensure();
            var control = (DynStructControl)DynStructControl.CreateDynControl(null);
            control.SetAttribute("structinfo", "cid:Resolution,dt:uint8;cid:FrameRate,dt:uint16");
            var device = new RcppDevice(DeviceType.Unknown, "Camera", new Url("rcpp://127.0.0.1:1"));
            control.AddValue("rcpp:0AD50C30n1", new byte[] { 2, 0x61, 0xA8 }, new ValueOptions { Device = device });
            Assert.Equal(new[] { "2", "25000" }, new[] { (string)control.Get("Resolution"), (string)control.Get("FrameRate") });
        }

        /// <summary>The encoder streams' resolution list of a camera whose profile resolutions and input format are not in
        /// is the one its capabilities give.</summary>
        [Fact]
        public void EncoderStreamsResolutionListOfACameraWithoutProfileResolutionsFollowsItsCapabilities()
        {
            ProgramHost.Ensure();
            var device = new RcppDevice(DeviceType.Unknown, "Camera", new Url("rcpp://127.0.0.1:1"));
            device.SetDeviceCapability(new ConfCapabilityList(new[] { new SectionVideo(SectionVideo.TypeEncoder, 1, 0, 1, (ushort)(SectionVideo.ResolutionEnum.CIF | SectionVideo.ResolutionEnum._4CIF)) }, 0, 0, 0, 0, 0));
            var target = new IoTarget(new Camera(1, device));
            Assert.Equal("1=CIF|3=4CIF/D1", EncoderStreamsControlManager.GetResolutionValueMap(EncoderStreamsControlManager.S1, -1, target,
                new Dictionary<Camera, Dictionary<ushort, uint>>(), new Dictionary<Camera, EncoderStreamsControlManager.Resolution[]>(), new Dictionary<Camera, uint>(),
                new Dictionary<IDevice, EncoderStreamsControlManager.BaseOperationModeType>(), new Dictionary<IDevice, bool>()));
        }

        /// <summary>The encoder streams take a stream's mode chosen before the cameras' operation mode capabilities are in;
        /// with them in, a stream limit whose last stream has mode 0 sets each stream's mode.</summary>
        [Fact]
        public void EncoderStreamsTakeAModeChosenBeforeTheCapabilitiesAndAStreamLimitEndingInMode0()
        {
            ProgramHost.Ensure();
            var camera = new Camera(1, new RcppDevice(DeviceType.Unknown, "Camera", new Url("rcpp://127.0.0.1:1")));
            byte[] modes = { 0, 0, 0, 6, 0, 0, 0, 6 };
            Gui.Invoke((Action)(() =>
            {
                var manager = new EncoderStreamsControlManager();
                Func<string, object> field = name => typeof(EncoderStreamsControlManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
                var mainProperty = (DynComboBox)DynComboBox.CreateDynControl(null);
                mainProperty.SetAttribute("id", "cm:1.MainProperty");
                mainProperty.SetAttribute("valuemap", "5=1280 x 720|6=1920 x 1080");
                // stream 1 in mode 5 and stream 2 in mode 0, or both in mode 6
                var streamLimits = (DynComboBox)DynComboBox.CreateDynControl(null);
                streamLimits.SetAttribute("id", "cm:StreamLimits");
                streamLimits.SetAttribute("cid", "StreamLimits");
                streamLimits.SetAttribute("valuemap", $"{new System.Numerics.BigInteger(new byte[] { 0, 0, 0, 5, 0, 0, 0, 0 })}=A|{new System.Numerics.BigInteger(modes)}=B");
                manager.RegisterControl(mainProperty, null, "1.MainProperty");
                manager.RegisterControl(streamLimits, null, "StreamLimits");
                ((ComboBox)mainProperty.Control).SelectedIndex = 1;
                Assert.True(manager.IsValueChanged);
                ((Dictionary<Camera, H264OperationModeCaps>)field("m_h264OperationModeCaps"))[camera] = new H264OperationModeCaps(new byte[] { 0, 0, 0, 2, 0, 0, 0, 5, 0, 0, 0, 0, 0, 0, 0, 6, 0, 0, 0, 6 });
                ((Dictionary<Camera, byte[]>)field("m_baseOperationMode"))[camera] = modes;
                ((ComboBox)streamLimits.Control).SelectedIndex = 0;
            }));
            Assert.Equal(new byte[] { 0, 0, 0, 5, 0, 0, 0, 0 }, modes);
        }

        [Fact]
        public void JpegStreamPageShowsTheSetupAndSavesAChangedFrameRate()
        {
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            const string frameRate = "/JpegStream/Stream/Setup/FrameRate";
            Show(view, "/JpegStream", frameRate, "25000");
            Assert.Equal("2", Value(view, "/JpegStream/Stream/Setup/Resolution"));
            EditAndSave(view, frameRate, () => view.SelectedPage.GetControlByCID(frameRate).Control.Text = "30000", "30000");
            Assert.Equal(new byte[] { 0, 0, 0, 2, 0, 0, 0x75, 0x30 }, Read(device, (OpCode)0x0AD50C30, 1));
            Close(view, device);
        }

        [Fact]
        public void StreamingPageShowsTheStreamingCodersAndSavesAnotherOne()
        {
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device);
            const string coders = "/Streaming/Encoder/Coders";
            Show(view, "/Streaming", coders, "1");
            EditAndSave(view, coders, () => ((CheckBox)view.SelectedPage.GetControlByCID(coders).Control.Controls[1]).Checked = true, "3");
            Assert.Equal(3u, Convert.ToUInt32(Read(device, OpCode.SC_NET_MC_GROUP_MASK, 0)));
            Close(view, device);
        }

        [Fact]
        public void CameraNamePageShowsTheNameLineAndSavesAChangedOne()
        {
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device, camerasKnown: true);
            const string line = "/CameraName/Name/Lines/Rows/Line0";
            Show(view, "/CameraName", line, "Entrance gate 1");
            EditAndSave(view, line, () => view.SelectedPage.GetControlByCID(line).Control.Text = "Garage", "Garage");
            Assert.StartsWith("Garage", Convert.ToString(Read(device, (OpCode)0x0BB11430, 1)));
            Close(view, device);
        }

        /// <summary>The camera name page shows a row per name line: line 2 with its text, the empty line 3 hidden until Add
        /// shows it; a text typed there is saved, and the page read again shows it.</summary>
        [Fact]
        public void CameraNamePageShowsTheFurtherLinesAndAddShowsAnEmptyOneToSave()
        {
            const string lines = "/CameraName/Name/Lines/";
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device, camerasKnown: true);
            Show(view, "/CameraName", lines + "Rows/Line1", "North side");
            Func<bool> line3Shown = () => (bool)Gui.Invoke((Func<bool>)(() => view.SelectedPage.GetControlByCID(lines + "Rows/Line2").Visible));
            Assert.False(line3Shown());
            Click((IDynControl)Gui.Invoke((Func<object>)(() => view.SelectedPage.GetControlByCID(lines + "Add"))));
            Assert.True(ProgramHost.WaitFor(line3Shown));
            EditAndSave(view, lines + "Rows/Line2", () => view.SelectedPage.GetControlByCID(lines + "Rows/Line2").Control.Text = "Lobby", "Lobby");
            // the rows made again by the save's reload take the labels of the rows before away
            Assert.Equal(3, (int)Gui.Invoke((Func<int>)(() => ((FormsDynGroupBox)view.SelectedPage.GetControlByCID(lines + "Rows").Control).Table.Controls.OfType<Label>().Count())));
            Close(view, device);
            view = Open(m_standIns.RcpPort1, "Camera One", out device, camerasKnown: true);
            Show(view, "/CameraName", lines + "Rows/Line2", "Lobby");
            Assert.True(line3Shown());
            Close(view, device);
        }

        /// <summary>The camera name page of a camera that holds fewer name lines than its stamping properties give (one of
        /// three) saves a changed first line.</summary>
        [Fact]
        public void CameraNamePageSavesAChangedLineOfACameraWithFewerLines()
        {
            const string line = "/CameraName/Name/Lines/Rows/Line0";
            using (var standIns = new StandIns())
            {
                var view = Open(standIns.RcpPort1, "Camera One", out RcppDevice device, camerasKnown: true);
                // one line of 16 UTF-16BE characters
                byte[] oneLine = new byte[32];
                System.Text.Encoding.BigEndianUnicode.GetBytes("Garage").CopyTo(oneLine, 0);
                bool written = false;
                device.WriteDeviceValue((OpCode)0x0BB11431, 1, oneLine, new ValueOptions((id, val, vo) => written = true));
                Assert.True(ProgramHost.WaitFor(() => written));
                Show(view, "/CameraName", line, "Garage");
                EditAndSave(view, line, () => view.SelectedPage.GetControlByCID(line).Control.Text = "Gate", "Gate");
                Assert.StartsWith("Gate", Convert.ToString(Read(device, (OpCode)0x0BB11430, 1)));
                Close(view, device);
            }
        }

        [Fact]
        public void VideoInputFormatPageShowsTheBaseFrameRateAndWritesAChangedOneAtOnce()
        {
            var view = Open(m_standIns.RcpPort1, "Camera One", out RcppDevice device, camerasKnown: true);
            const string baseFramerate = "/VideoInputFormat/Format/Input/BaseFramerate";
            Show(view, "/VideoInputFormat", baseFramerate, "11");
            // the control writes a changed format itself, without the Save button
            Gui.Invoke((Action)(() => ((ComboBox)view.SelectedPage.GetControlByCID(baseFramerate).Control).SelectedIndex = 1));
            Assert.True(ProgramHost.WaitFor(() => ((byte[])Read(device, (OpCode)0x0B100C30, 1))[1] == 12));
            Close(view, device);
            view = Open(m_standIns.RcpPort1, "Camera One", out device, camerasKnown: true);
            Show(view, "/VideoInputFormat", baseFramerate, "12");
            Close(view, device);
        }

        /// <summary>The video input format page of a device on firmware 6.30 or later whose only line is virtual (camera5.txt
        /// with line 1 among its virtual lines) loads with no rotation to offer, so its rotation choice is hidden.</summary>
        [Fact]
        public void VideoInputFormatPageOfADeviceWithOnlyAVirtualLineHidesTheRotation()
        {
            const string rotateImage = "/VideoInputFormat/Format/Input/RotateImage", format = "0x0B100C30/1 = 00 0B 00 00 00 00 00 00";
            string data = StandIns.DataFileWith("camera5.txt", format, format + "\n0x0BF40C30 = 00 01");
            using (var standIns = new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), data))
            {
                var view = Open(standIns.RcpPort1, "Camera Five", out RcppDevice device);
                // the device's virtual lines, read, mark its camera 1 as virtual
                Read(device, RcppOpCodes.CONF_VIRTUAL_LINES, 0);
                Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/VideoInputFormat")));
                Func<IDynControl> rotation = () => (IDynControl)Gui.Invoke((Func<IDynControl>)(() => view.SelectedPage.GetControlByCID(rotateImage)));
                Assert.True(ProgramHost.WaitFor(() => rotation().State == ControlState.Loaded && !rotation().Visible));
                Close(view, device);
            }
            File.Delete(data);
        }
    }
}
