using System.Linq;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Devices.Tests
{
    /// <summary>The network scan as the main window starts it feeds the Devices view (relay scan: setting RcpRelayHost, UDP 1757).</summary>
    public class NetworkScanTests
    {
        [Fact]
        public void ScanShowsBothStandInsInTheDevicesView()
        {
            ConfigManagerMainWindow window = MainWindowHost.Ensure();
            // as the shown window does: the Devices view is the active one
            window.Invoke(new System.Action(() => GlobalState.Instance.MainViewResource.SetActiveView(Resources.CM_Resource.Devices, true)));
            DeviceResourceView view = GlobalState.Instance.MainViewResource.DeviceResourceView;
            // own stand-ins, whose discovery answers on the port the program's code fixes, only while this test runs
            using (var standIns = new StandIns(1757))
            {
                try
                {
                    NetworkScanRcpPlusDevices.Init();
                    NetworkScanRcpPlusDevices.Scan();
                    Assert.True(ProgramHost.WaitFor(() => view.Devices != null
                        && view.Devices.Distinct().Count(d => d.URL.Port == standIns.RcpPort1 || d.URL.Port == standIns.RcpPort2) == 2, 40000));
                }
                finally
                {
                    NetworkScanRcpPlusDevices.Shutdown();
                }
                Assert.Contains(view.Devices, d => d.URL.Port == standIns.RcpPort1 && d.MacAddress == "00-07-5F-00-00-01" && d.Name == "Camera One");
            }
        }
    }
}
