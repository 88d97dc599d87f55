using System.Net.Sockets;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Devices.Tests
{
    /// <summary>A reboot reaches the device (own stand-ins: the device is away for a while).</summary>
    public class RebootTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;

        public RebootTests(StandIns standIns)
        {
            m_standIns = standIns;
            ProgramHost.Ensure();
        }

        internal static bool Listening(int port)
        {
            try
            {
                using (var tcp = new TcpClient())
                {
                    tcp.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void ResetDeviceRebootsTheDevice()
        {
            IDevice device = DeviceJobTests.Add(m_standIns, StandIns.Password, m_standIns.RcpPort1);
            DeviceTools.ResetDevice(new[] { device });
            Assert.True(ProgramHost.WaitFor(() => !Listening(m_standIns.RcpPort1)));
            Assert.True(ProgramHost.WaitFor(() => Listening(m_standIns.RcpPort1)));
        }
    }
}
