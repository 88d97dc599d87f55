using System;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Devices.Tests
{
    /// <summary>The main window started with --device: its first showing (OnShown) adds the device and selects it.</summary>
    public class CommandLineDeviceTests
    {
        /// <summary>
        /// The --device decoder's row in the Devices tab is selected as a click selects it (the device selected once), so
        /// the Banner sequences page, whose save reloads the view from the selected rows, stays with the device after the
        /// tool bar's Save and shows the saved cycle time; the tool bar's Save is off again.
        /// </summary>
        [Fact]
        public void SaveOnTheBannerSequencesPageOfACommandLineDeviceKeepsTheDevice()
        {
            ConfigManagerMainWindow window = MainWindowHost.Ensure();
            var gui = (Control)Settings.Settings.GuiThreadSynchronizingObject;
            FormsDeviceResourceView view = GlobalState.Instance.MainViewResource.DeviceResourceView;
            const string Duration = "/BannerSalvo/Sequences/List/Rows/Sequence5/Duration";
            Func<IDynControl> control = () => (IDynControl)gui.Invoke(new Func<IDynControl>(() => view.SelectedPage?.GetControlByCID(Duration)));
            using (var standIn = new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), "decoder1.txt"))
            {
                int started = 0, completed = 0;
                SelectedTargetChangedEvent start = t => started += t.Devices.Count(d => d.URL.Port == standIn.RcpPort1);
                SelectedTargetChangedEvent complete = t => completed += t.Devices.Count(d => d.URL.Port == standIn.RcpPort1);
                view.selectionStarted += start;
                view.selectedTargetChanged += complete;
                try
                {
                    MainStartup.Options.Devices = new[] { $"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{standIn.RcpPort1}" };
                    gui.Invoke(new Action(() => window.Show()));
                    Assert.True(ProgramHost.WaitFor(() => completed > 0), "the device's pages");
                    IDevice device = DeviceManager.Devices.Single(d => d.URL.Port == standIn.RcpPort1);
                    Assert.Equal(new[] { device }, (IDevice[])gui.Invoke(new Func<IDevice[]>(() => view.Tree.GetSelectedDevicesList().ToArray())));
                    // the decoder's layout may come with its values after the selection
                    Assert.True(ProgramHost.WaitFor(() => (bool)gui.Invoke(new Func<bool>(() => view.IConfigView.TryNavigateToPage("/BannerSalvo")))), "the decoder's pages");
                    Assert.True(ProgramHost.WaitFor(() => control()?.ValueString == "5"), "the page");
                    Assert.Equal(1, started);

                    IDynControl before = control();
                    ToolStripButton save = window.Controls.OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripButton>()).Single(b => b.Text == "Save");
                    gui.Invoke(new Action(() =>
                    {
                        ((TextBox)before.Control).Text = "30";
                        save.PerformClick();
                    }));
                    // the page built again for the device after the save, with the value read from it, nothing left to save
                    Assert.True(ProgramHost.WaitFor(() => { IDynControl c = control(); return c != null && c != before && c.ValueString == "30"; }), "the page after the save");
                    Assert.Equal(new[] { device }, view.Targets.Devices);
                    Assert.False((bool)gui.Invoke(new Func<bool>(() => save.Enabled)));
                }
                finally
                {
                    view.selectionStarted -= start;
                    view.selectedTargetChanged -= complete;
                    gui.Invoke(new Action(window.Hide));
                    // the scan the showing started ends first: a pass that ends after Shutdown keeps the scan's slot,
                    // and no later Scan runs (suspended, a timer's scan ends without its pass)
                    NetworkScanRcpPlusDevices.Suspend();
                    ProgramHost.WaitFor(() => !NetworkScanRcpPlusDevices.Running, 40000);
                    NetworkScanRcpPlusDevices.Shutdown();
                    NetworkScanRcpPlusDevices.Resume();
                    MainStartup.Options.Devices = Enumerable.Empty<string>();
                    DeviceManager.Remove(DeviceManager.Devices.Where(d => d.URL.Port == standIn.RcpPort1).ToList());
                    // no root, as before the window is shown (a test that opens one finds none open)
                    if (SystemConfigCollection.RootSystemConfig is FixedRootSystemConfig root)
                        SystemConfigCollection.Remove(root.ID);
                }
            }
        }
    }
}
