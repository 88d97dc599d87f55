using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Devices.Tests
{
    public class DiscoveryTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;

        public DiscoveryTests(StandIns standIns)
        {
            m_standIns = standIns;
            ProgramHost.Ensure();
        }

        [Fact]
        public void RcpUnicastScanFindsBothStandIns()
        {
            RcppUnicastDiscoveryJob job = new RcppUnicastDiscoveryJob("127.0.0.1", 0, "127.0.0.1", (ushort)m_standIns.UdpPort) { Timeout = 2000 };
            List<byte[]> replies = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                job.done += (j, data) => { replies = data; done.Set(); };
                job.Discover();
                Assert.True(done.WaitOne(10000));
            }
            string[] xml = replies.Select(r => Encoding.UTF8.GetString(r)).ToArray();
            Assert.Equal(2, xml.Length);
            Assert.Contains(xml, x => x.Contains("<RCPPort>" + m_standIns.RcpPort1 + "<"));
            Assert.Contains(xml, x => x.Contains("<RCPPort>" + m_standIns.RcpPort2 + "<"));
        }

        [Theory]
        [InlineData(StandIns.Password, true)]
        [InlineData("wrong", false)]
        public void AddressDiscoveryLogsInOnlyWithTheRightPassword(string password, bool authenticated)
        {
            DeviceDiscoveryRcpp discovery = new DeviceDiscoveryRcpp(new Url($"rcpp://{StandIns.User}:{password}@127.0.0.1:{m_standIns.RcpPort1}"), 2000);
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                discovery.done += (url, success) => done.Set();
                discovery.Start();
                Assert.True(done.WaitOne(15000));
            }
            Assert.Equal(authenticated, discovery.AuthenticationValid);
            Assert.Equal("Camera One", discovery.UnitName);
            Assert.Equal(authenticated ? "00-07-5F-00-00-01" : string.Empty, discovery.MacAddress);
        }
    }
}
