using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.GridView.Tests
{
    /// <summary>The main window's table view of the Devices tab and its CSV export, on two device stand-ins.</summary>
    public class GridViewTests
    {

        /// <summary>The main window with the shipped device layouts in its conf folder.</summary>
        internal static ConfigManagerMainWindow MainWindow()
        {
            ConfigManager.Tests.TestEnvironment.Ensure();
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "conf", "DeviceConfig");
            string target = Path.Combine(ConfigManager.Tests.TestEnvironment.Root, "app", "conf", "DeviceConfig");
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source, "*.xml"))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            return MainWindowHost.Ensure();
        }

        /// <summary>The file's text once the export has written and closed it, else null.</summary>
        private static string Read(string file)
        {
            try
            {
                return File.Exists(file) ? File.ReadAllText(file) : null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        [Fact]
        public void TableViewExportsThePageValuesOfAllDevicesAsCsv()
        {
            ConfigManagerMainWindow window = MainWindow();
            window.Invoke(new Action(() => GlobalState.Instance.MainViewResource.SetActiveView(CM_Resource.Devices, true)));
            // "all devices" are the ones the network scan sees: own stand-ins answering on the scan's port
            using (var standIns = new StandIns(1757))
            {
                try
                {
                    NetworkScanRcpPlusDevices.Init();
                    NetworkScanRcpPlusDevices.Scan();
                    Assert.True(ProgramHost.WaitFor(() => DeviceManager.Devices.Count(d => (d.URL.Port == standIns.RcpPort1 || d.URL.Port == standIns.RcpPort2)
                        && d.ZombieTTL < d.MaxTTL && d.Name.StartsWith("Camera")) == 2, 40000));
                    // their initial values, as the table's lines load them for the devices the tree shows
                    var seen = DeviceManager.Devices.Where(d => d.URL.Port == standIns.RcpPort1 || d.URL.Port == standIns.RcpPort2).Distinct().ToList();
                    seen.ForEach(d => d.LoadInitialValues(LoadInitialValuesMode.All));
                    Assert.True(ProgramHost.WaitFor(() => seen.All(d => d.InitialValuesState >= InitialValuesState.FullComplete)), string.Join(",", seen.Select(d => d.InitialValuesState)));
                    Export(window);
                }
                finally
                {
                    NetworkScanRcpPlusDevices.Shutdown();
                }
            }
        }

        private static void Export(ConfigManagerMainWindow window)
        {
            string file = Path.Combine(ConfigManager.Tests.TestEnvironment.Root, "table.csv");
            DynLayout.GridView.GridView grid = null;
            window.Invoke(new Action(() =>
            {
                window.ShowTableView(true);
                Assert.True(window.TryGetGridView(out GridViewTree tree));
                grid = tree.m_gridView;
            }));
            ComboBox pages = grid.Controls.OfType<ComboBox>().Single();
            Assert.True(ProgramHost.WaitFor(() => pages.Items.Count > 0));
            GridViewTree table = null;
            window.Invoke(new Action(() =>
            {
                pages.SelectedIndex = pages.Items.IndexOf("Identification");
                window.TryGetGridView(out table);
                table.Tree.Size = new System.Drawing.Size(1200, 400);
            }));
            // the rows as the shown window paints them (each painted row gets its line); the page's columns stand once
            // the lines are loaded
            Assert.True(ProgramHost.WaitFor(() =>
            {
                window.Invoke(new Action(() =>
                {
                    using (var bitmap = new System.Drawing.Bitmap(1200, 400))
                        table.Tree.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, 1200, 400));
                }));
                return table.Lines.Count == 2 && table.Lines.All(l => l.State == PageState.Loaded)
                    && table.Tree.Columns.Cast<DevComponents.AdvTree.ColumnHeader>().Any(c => c.Text == "Device name");
            }));
            window.Invoke(new Action(() =>
            {
                // what the tool bar's export does with the settings dialog's choice "All devices"
                new GridViewCSV(grid, GlobalState.Instance.MainViewResource.GetFormsIResourceView(), CancellationToken.None, Encoding.UTF8, ";", ".")
                    .ExportData(ExportSettingsDialog.DeviceSelectionEn.All, file);
            }));
            string csv = null;
            Assert.True(ProgramHost.WaitFor(() => (csv = Read(file)) != null, 40000));
            window.Invoke(new Action(() => window.ShowTableView(false)));

            Assert.Contains("Device name", csv);
            Assert.Contains("/Identification/Unit/UnitName", csv);
            Assert.Contains("Camera One;", csv);
            Assert.Contains("Camera Two;", csv);
        }
    }
}
