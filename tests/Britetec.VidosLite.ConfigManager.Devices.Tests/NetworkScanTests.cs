using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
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
                    // the relay's replies are handed over when its 5 s job ends, and the scan's pass starts 5 s after the
                    // scan too: a pass that starts first leaves them to the next timer scan's pass, 30 s after Init
                    Assert.True(ProgramHost.WaitFor(() => view.Devices != null
                        && view.Devices.Distinct().Count(d => d.URL.Port == standIns.RcpPort1 || d.URL.Port == standIns.RcpPort2) == 2, 75000));
                }
                finally
                {
                    NetworkScanRcpPlusDevices.Shutdown();
                }
                Assert.Contains(view.Devices, d => d.URL.Port == standIns.RcpPort1 && d.MacAddress == "00-07-5F-00-00-01" && d.Name == "Camera One");
            }
        }

        [Fact]
        public void ScanKeepsTheFixedRootsCommandLineDevicesInTheDevicesView()
        {
            ConfigManagerMainWindow window = MainWindowHost.Ensure();
            var gui = (System.Windows.Forms.Control)Settings.Settings.GuiThreadSynchronizingObject;
            FormsDeviceResourceView view = GlobalState.Instance.MainViewResource.DeviceResourceView;
            // stand-ins the scan does not find (discovery on a port of their own), named with --device
            using (var standIns = new StandIns())
            {
                var devices = new List<IDevice>();
                try
                {
                    MainStartup.Options.Devices = new[] { $"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{standIns.RcpPort1}", $"rcpp://{StandIns.User}:{StandIns.Password2}@127.0.0.1:{standIns.RcpPort2}" };
                    // what the main window does when it is first shown: the --device devices, then the root (the fixed one)
                    devices = (List<IDevice>)gui.Invoke(new Func<object>(() => typeof(ConfigManagerMainWindow).GetMethod("AddCommandLineDevices", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(window, null)));
                    SystemConfigCollection.ReplaceRootServerAndConnect();
                    gui.Invoke(new Action(() => GlobalState.Instance.MainViewResource.SetActiveView(Resources.CM_Resource.Devices, true)));
                    Assert.True(ProgramHost.WaitFor(() => SystemConfigCollection.RootSystemConfig?.GetDeviceByUrlID(devices[1].URL.ID) != null));
                    // one selected while the scan passes (four passes age an unseen device out)
                    gui.Invoke(new Action(() => view.Select(new DynLayout.IoTarget(devices.Take(1)), string.Empty)));
                    NetworkScanRcpPlusDevices.Init();
                    for (int pass = 0; pass < 4; pass++)
                    {
                        NetworkScanRcpPlusDevices.Scan();
                        Assert.True(ProgramHost.WaitFor(() => !NetworkScanRcpPlusDevices.Running, 40000), "the scan's pass");
                    }
                    Assert.True((bool)gui.Invoke(new Func<bool>(() => devices.All(d => view.Tree.GetNode(d) != null))), "both devices listed");
                }
                finally
                {
                    NetworkScanRcpPlusDevices.Shutdown();
                    MainStartup.Options.Devices = Enumerable.Empty<string>();
                    DeviceManager.Remove(devices);
                    // no root, as before the window is shown (a test that opens one finds none open)
                    if (SystemConfigCollection.RootSystemConfig is FixedRootSystemConfig root)
                        SystemConfigCollection.Remove(root.ID);
                }
            }
        }
    }
}
