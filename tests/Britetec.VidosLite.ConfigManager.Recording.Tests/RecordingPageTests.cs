using System;
using System.Net.Sockets;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Recording.Tests
{
    /// <summary>The device stand-in of the recording pages (stubs/RcppDeviceStandIn/devices/camera3.txt) on a free port.</summary>
    public sealed class RecordingStandIn : IDisposable
    {
        /// <summary>The tests of the recording pages run one after another (the program's icon list is built on first use without a lock).</summary>
        public const string Collection = "Recording pages";

        private readonly StandIns m_standIns = new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), "camera3.txt");

        public int RcpPort => m_standIns.RcpPort1;

        public void Dispose() => m_standIns.Dispose();
    }

    [Collection(RecordingStandIn.Collection)]
    public class RecordingPageTests : IClassFixture<RecordingStandIn>
    {
        private readonly RecordingStandIn m_standIn;

        public RecordingPageTests(RecordingStandIn standIn)
        {
            m_standIn = standIn;
        }

        /// <summary>
        /// The scheduler (RecordingScheduler3.LoadValues) opens only for VIP X devices with firmware 4.00 or later,
        /// NBC or VRM proxy devices: the device type comes from the type table by the hardware version.
        /// </summary>
        [Fact]
        public void DeviceTypeFromTheTypeTableLetsTheSchedulerOpen()
        {
            ProgramHost.Ensure();
            var device = new RcppDevice(DeviceType.Unknown, "Camera", new Url($"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{m_standIn.RcpPort}"));
            DeviceManager.Add(device);
            try
            {
                device.LoadInitialValues(LoadInitialValuesMode.All, null);
                Assert.True(ProgramHost.WaitFor(() => device.InitialValuesState == InitialValuesState.Complete));
                Assert.Equal("VIP X1 XF", device.TypeInfo.Name);
                Assert.True(RcppUtil.AllDeviceFamilyMatch(device, "vipx_v4", "nbc", "vrm_proxy"));
                Assert.Single(device.Camera);
            }
            finally
            {
                DeviceManager.Remove(device);
            }
        }
    }
}
