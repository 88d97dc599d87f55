using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Devices.Tests
{
    public sealed partial class StandIns
    {
        /// <summary>Adds the device at the port as the scan finds it (its details tell its web server) and loads its initial values.</summary>
        public IDevice Connect(int port, string password)
        {
            var job = new RcppUnicastDiscoveryJob("127.0.0.1", 0, "127.0.0.1", (ushort)UdpPort) { Timeout = 1000 };
            List<byte[]> replies = null;
            job.done += (j, data) => replies = data;
            job.Discover();
            Assert.True(ProgramHost.WaitFor(() => replies != null));
            string url = $"rcpp://{User}:{password}@127.0.0.1:{port}";
            IDevice device = new RcppDevice(DeviceType.Unknown, url, new Url(url));
            device.XmlDeviceDetails = replies.Select(r => XmlDeviceDetails.ParseXmlDeviceDetails(Encoding.UTF8.GetString(r).TrimEnd('\0'))).Single(d => d.RcpPort == port);
            // a device another test class left in the program carries the same device GUID
            DeviceManager.Remove(DeviceManager.Devices.Where(held => held.GetGuid() == device.GetGuid()).ToList());
            DeviceManager.Add(device);
            bool? loaded = null;
            device.initialValuesReceived += (d, s) => loaded = s;
            device.LoadInitialValues(LoadInitialValuesMode.All, null);
            Assert.True(ProgramHost.WaitFor(() => loaded == true), "not logged in " + port);
            return device;
        }
    }
}
