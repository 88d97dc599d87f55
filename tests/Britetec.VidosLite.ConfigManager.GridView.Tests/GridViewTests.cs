using System;
using System.Collections.Generic;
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

        /// <summary>Runs the form work on the program's GUI thread (never on the test thread).</summary>
        private static T OnGui<T>(Func<T> work)
        {
            return (T)((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke(work);
        }

        private static void OnGui(Action work)
        {
            OnGui(() => { work(); return true; });
        }

        private static IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        /// <summary>The tool bar's button of the main window with this text.</summary>
        private static ToolStripButton Button(ConfigManagerMainWindow window, string text)
        {
            return window.Controls.OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripButton>()).Single(b => b.Text == text);
        }

        [Fact]
        public void TableViewExportsThePageValuesOfAllDevicesAsCsv()
        {
            ConfigManagerMainWindow window = MainWindow();
            OnGui(() => GlobalState.Instance.MainViewResource.SetActiveView(CM_Resource.Devices, true));
            // "all devices" are the ones the network scan sees: own stand-ins answering on the scan's port
            using (var standIns = new StandIns(1757))
            {
                try
                {
                    NetworkScanRcpPlusDevices.Init();
                    NetworkScanRcpPlusDevices.Scan();
                    Func<IDevice, bool> ours = d => d.URL.Port == standIns.RcpPort1 || d.URL.Port == standIns.RcpPort2;
                    Assert.True(ProgramHost.WaitFor(() => OnGui(() => DeviceManager.Devices.Where(ours)
                        .Select(GlobalState.Instance.MainViewResource.GetFormsIResourceView().Tree.GetNode).Where(n => n != null).Distinct().Count()) == 2, 40000),
                        "the scan's devices in the tree");
                    string csv = Export(window);

                    string[] lines = csv.Split('\n');
                    Assert.StartsWith("DeviceID,CameraID,Name,Device-Device name,", lines[0]);
                    Assert.Contains(lines, l => l.StartsWith("ValueIDs,,,/Identification/Unit/UnitName,"));
                    Assert.Contains(lines, l => l.StartsWith($"rcpp://127.0.0.1:{standIns.RcpPort1},,Camera One,Camera One,"));
                    Assert.Contains(lines, l => l.StartsWith($"rcpp://127.0.0.1:{standIns.RcpPort2},,Camera Two,Camera Two,"));
                }
                finally
                {
                    NetworkScanRcpPlusDevices.Shutdown();
                }
            }
        }

        /// <summary>Table view on, page "Identification", then what the tool bar's "Export devices" does with its settings
        /// dialog's defaults and the choice "All devices" (the dialog itself is modal: read, not shown).</summary>
        private static string Export(ConfigManagerMainWindow window)
        {
            GridViewTree table = null;
            ComboBox pages = null;
            OnGui(() =>
            {
                Button(window, "Table view").PerformClick();
                Assert.True(window.TryGetGridView(out table));
                pages = table.m_gridView.Controls.OfType<ComboBox>().Single();
            });
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => pages.Items.Count > 0)), "the page list");
            OnGui(() => pages.SelectedIndex = pages.Items.IndexOf("Identification"));
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => table.Lines.Count == 2 && table.Lines.All(l => l.State == PageState.Loaded)), 40000),
                OnGui(() => $"page {table.CurrentPage?.Name}, lines {string.Join(",", table.Lines.Select(l => l.State))}"));

            bool finished = false;
            string file = OnGui(() =>
            {
                var resources = GlobalState.Instance.MainViewResource;
                using (var dialog = new ExportSettingsDialog(MainViewResource.PageNames[resources.GetSelectedResource()], Config.GetExportDatabasePath(), false))
                {
                    Controls(dialog).OfType<ComboBox>().Single(c => c.Items.Cast<object>().Any(i => i.ToString() == "All devices")).SelectedIndex = 1;
                    var csv = new GridViewCSV(table.m_gridView, resources.GetFormsIResourceView(), CancellationToken.None, dialog.Encoding, dialog.ColumnDelimiter, dialog.DecimalPointDelimiter);
                    csv.ExportFinished += (s, e) => finished = true;
                    csv.ExportData(dialog.DeviceSelection, dialog.FileName);
                    return dialog.FileName;
                }
            });
            // the file is written after the export reports its end (FileShare.None: readable once closed)
            string text = null;
            Assert.True(ProgramHost.WaitFor(() => finished && (text = Read(file)) != null, 40000), "the export");
            OnGui(() => Button(window, "Table view").PerformClick());
            return text;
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
    }
}
