using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Xunit;

// one program: its static parts are set up the way the program's single start sets them up, not by test classes at once
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Britetec.VidosLite.ConfigManager.Devices.Tests
{
    /// <summary>Connect, initial values, values and ping of devices added by address, as DeviceTools adds them from a file of URLs.</summary>
    public class DeviceJobTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;

        public DeviceJobTests(StandIns standIns)
        {
            m_standIns = standIns;
            ProgramHost.Ensure();
        }

        /// <summary>The details the stand-in's discovery reply gives of the device on the RCP+ port.</summary>
        internal static XmlDeviceDetails Discover(StandIns standIns, int port)
        {
            var job = new RcppUnicastDiscoveryJob("127.0.0.1", 0, "127.0.0.1", (ushort)standIns.UdpPort) { Timeout = 1000 };
            List<byte[]> replies = null;
            job.done += (j, data) => replies = data;
            job.Discover();
            Assert.True(ProgramHost.WaitFor(() => replies != null));
            return replies.Select(r => XmlDeviceDetails.ParseXmlDeviceDetails(Encoding.UTF8.GetString(r).TrimEnd('\0'))).Single(d => d.RcpPort == port);
        }

        /// <summary>Adds a device by its URL with the details the scan gives of it, and loads its initial values.</summary>
        internal static IDevice Add(StandIns standIns, string password, int port)
        {
            string url = password == null ? $"rcpp://127.0.0.1:{port}" : $"rcpp://{StandIns.User}:{password}@127.0.0.1:{port}";
            IDevice device = new RcppDevice(DeviceType.Unknown, url, new Url(url));
            device.XmlDeviceDetails = Discover(standIns, port);
            DeviceManager.Add(device);
            bool? succeeded = null;
            device.initialValuesReceived += (d, s) => succeeded = s;
            device.LoadInitialValues(LoadInitialValuesMode.All, null);
            Assert.True(ProgramHost.WaitFor(() => succeeded.HasValue));
            return device;
        }

        /// <summary>Sends the request and waits for its answer.</summary>
        internal static ValueOptions Answer(System.Action<ValueOptions> request)
        {
            ValueOptions answer = null;
            request(new ValueOptions((id, val, vo) => answer = vo));
            Assert.True(ProgramHost.WaitFor(() => answer != null));
            return answer;
        }

        [Theory]
        [InlineData(StandIns.Password, DeviceStatus.Authenticated)]
        [InlineData("wrong", DeviceStatus.Online)]
        [InlineData(null, DeviceStatus.Online)]
        public void ConnectLoadsTheInitialValuesOnlyWithTheRightPassword(string password, DeviceStatus status)
        {
            IDevice device = Add(m_standIns, password, m_standIns.RcpPort1);
            Assert.Equal(status, device.Status);
            if (status == DeviceStatus.Authenticated)
            {
                Assert.Equal("Camera One", device.Name);
                Assert.Equal("09500453", device.SWVersion);
                Assert.Equal(InitialValuesState.Complete, device.InitialValuesState);
                Assert.NotEqual(DeviceType.Unknown, device.Type);
            }
        }

        /// <summary>camera4 (firmware 7.10) answers its seal status, read from firmware 6.50 on, among its initial values.</summary>
        [Fact]
        public void ADeviceAnsweringItsSealStatusCompletesItsInitialValues()
        {
            using (var standIns = new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), "camera4.txt"))
            {
                IDevice device = Add(standIns, StandIns.Password, standIns.RcpPort1);
                Assert.Equal(InitialValuesState.Complete, device.InitialValuesState);
            }
        }

        [Fact]
        public void AWrittenValueIsHeldByTheDevice()
        {
            IDevice device = Add(m_standIns, StandIns.Password2, m_standIns.RcpPort2);
            ValueOptions written = Answer(vo => device.WriteDeviceValue(RcppDevice.ConvertOpCodeToWrite((uint)OpCode.VideoInputName), 1, "Gate", vo));
            Assert.False(written.Error);

            IDevice other = Add(m_standIns, StandIns.Password2, m_standIns.RcpPort2);
            ValueOptions read = Answer(vo => other.ReadDeviceValue(OpCode.VideoInputName, 1, vo));
            Assert.Equal("Gate", read.Value);
        }

        [Fact]
        public void TheCertificateListShowsTheDevicesCertificates()
        {
            IDevice device = Add(m_standIns, StandIns.Password, m_standIns.RcpPort1);
            ValueOptions read = Answer(vo => device.ReadDeviceValue((OpCode)0x0BEB0C30, 0, vo));
            var entry = Assert.Single(ConfCertificateList.GetValueViewItems((byte[])read.Value));
            Assert.Contains(entry.Nodes, n => n.Name == "SubjectCommonName" && (string)n.Value == "127.0.0.1");
        }

        [Fact]
        public void PingFindsTheDeviceOnline()
        {
            IDevice device = Add(m_standIns, StandIns.Password, m_standIns.RcpPort1);
            ValueOptions pinged = Answer(vo => device.Ping(PingProtocolEn.Default, vo));
            Assert.False(pinged.Error);
            Assert.Equal(DeviceStatus.Authenticated, device.Status);
        }

        /// <summary>An AutoDomePlus camera's snapshot address asks for the camera and the medium size as two query values.</summary>
        [Fact]
        public void AnAutoDomePlusSnapshotAddressNamesTheCameraAndTheSize()
        {
            string url = $"rcpp://127.0.0.1:{m_standIns.RcpPort1}";
            IDevice device = new RcppDevice(DeviceType.AutoDomePlus, url, new Url(url));
            Assert.EndsWith("/snap_any.jpg?JpegCam=2&JpegSize=M", device.GetSnapshotURL(2));
        }
    }
}
