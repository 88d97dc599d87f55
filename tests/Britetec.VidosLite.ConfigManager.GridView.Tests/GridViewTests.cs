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

        /// <summary>The network scan's devices of the stand-ins, once both are in the Devices tab's tree.</summary>
        private static IDevice[] Scan(StandIns standIns)
        {
            // the devices of an earlier test's stand-ins carry the same device GUIDs at other ports: the scan finds these anew,
            // once the main window's scan still running (which would bring them back, and makes Scan a no-op) has ended
            Assert.True(ProgramHost.WaitFor(() => !NetworkScanRcpPlusDevices.Running, 40000), "the earlier scan's end");
            OnGui(() =>
            {
                DeviceManager.Remove(DeviceManager.Devices.ToList());
                ((NSTreeListView)GlobalState.Instance.MainViewResource.GetFormsIResourceView().Tree).GetDevicesFromDeviceManager();
            });
            NetworkScanRcpPlusDevices.Init();
            NetworkScanRcpPlusDevices.Scan();
            // a pass that starts before the relay's job hands over its replies leaves them to the next timer scan's pass
            IDevice[] devices = null;
            Assert.True(ProgramHost.WaitFor(() => (devices = OnGui(() => DeviceManager.Devices
                .Where(d => d.URL.Port == standIns.RcpPort1 || d.URL.Port == standIns.RcpPort2)
                .Where(d => GlobalState.Instance.MainViewResource.GetFormsIResourceView().Tree.GetNode(d) != null).Distinct().ToArray())).Length == 2 && !NetworkScanRcpPlusDevices.Running, 75000),
                "the scan's devices in the tree, the scan ended (a device whose type it learns is replaced)");
            return devices;
        }

        [Fact]
        public void TableViewExportsThePageValuesOfAllDevicesAsCsv()
        {
            ConfigManagerMainWindow window = MainWindow();
            OnGui(() => GlobalState.Instance.MainViewResource.SetActiveView(CM_Resource.Devices, true));
            // "all devices" are the ones the network scan sees: own stand-ins answering on the scan's port
            using (var standIns = new StandIns(1757))
            {
                Scan(standIns);
                string csv = Export(window);

                string[] lines = csv.Split('\n');
                Assert.StartsWith("DeviceID,CameraID,Name,Device-Device name,", lines[0]);
                Assert.Contains(lines, l => l.StartsWith("ValueIDs,,,/Identification/Unit/UnitName,"));
                Assert.Contains(lines, l => l.StartsWith($"rcpp://127.0.0.1:{standIns.RcpPort1},,Camera One,Camera One,"));
                Assert.Contains(lines, l => l.StartsWith($"rcpp://127.0.0.1:{standIns.RcpPort2},,Camera Two,Camera Two,"));
            }
        }

        /// <summary>A column header held until its move starts and let go where it was leaves the table's columns as they were.</summary>
        [Fact]
        public void HeaderHeldAndLetGoInPlaceLeavesNoPlaceholderColumn()
        {
            ConfigManagerMainWindow window = MainWindow();
            OnGui(() => GlobalState.Instance.MainViewResource.SetActiveView(CM_Resource.Devices, true));
            using (var standIns = new StandIns(1757))
            {
                try
                {
                    Scan(standIns);
                    GridViewTree table = ShowPage(window, "Identification", 2);
                    var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
                    DevComponents.AdvTree.ColumnHeader header = null;
                    MouseEventArgs press = null;
                    string[] before = OnGui(() =>
                    {
                        // the tree's handle, which showing the window would create: the move starts through it
                        table.Tree.Handle.ToString();
                        header = table.Tree.Columns[table.Tree.FixColumnsCount];
                        press = new MouseEventArgs(MouseButtons.Left, 1, GridViewTree.GetFixedColumsWidth(table.Tree) + 5, 5, 0);
                        typeof(GridViewTree).GetMethod("Tree_ColumnHeaderMouseDown", flags).Invoke(table, new object[] { header, press });
                        return table.Tree.Columns.Cast<DevComponents.AdvTree.ColumnHeader>().Select(c => c.Text).ToArray();
                    });
                    // the move starts after its delay with the placeholder column at the end
                    Assert.True(ProgramHost.WaitFor(() => OnGui(() => table.Tree.Columns.Count) == before.Length + 1), "the move's start");
                    string[] after = OnGui(() =>
                    {
                        typeof(GridViewTree).GetMethod("Tree_ColumnHeaderMouseUp", flags).Invoke(table, new object[] { header, press });
                        return table.Tree.Columns.Cast<DevComponents.AdvTree.ColumnHeader>().Select(c => c.Text).ToArray();
                    });
                    Assert.Equal(before, after);
                }
                finally
                {
                    OnGui(() => { if (window.TryGetGridView(out _)) Button(window, "Table view").PerformClick(); });
                }
            }
        }

        [Fact]
        public void TableViewCellEditTakesTheTypedTextAndSavesItToTheDevice()
        {
            ConfigManagerMainWindow window = MainWindow();
            OnGui(() => GlobalState.Instance.MainViewResource.SetActiveView(CM_Resource.Devices, true));
            using (var standIns = new StandIns(1757))
            {
                try
                {
                    IDevice device = Scan(standIns).Single(d => d.URL.Port == standIns.RcpPort1);
                    // logged in as with the password typed for it
                    string url = $"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{standIns.RcpPort1}";
                    bool? loaded = null;
                    device.initialValuesReceived += (d, success) => loaded = success;
                    device.SetUrl(new RcppTools.Url(url));
                    device.LoadInitialValues(LoadInitialValuesMode.All, null);
                    Assert.True(ProgramHost.WaitFor(() => loaded == true), "logged in");
                    OnGui(() => window.Show());
                    GridViewTree table = ShowPage(window, "Identification", 2);
                    TextBox editor = null;
                    System.Drawing.Rectangle cell = default;
                    // a click on the cell (again, as a user would, while the row is still being selected or refreshed)
                    Assert.True(ProgramHost.WaitFor(() => OnGui(() =>
                    {
                        Line line = table.Lines.Single(l => l.IResourceView.Targets.Devices.Contains(device));
                        int column = table.Tree.Columns.Cast<DevComponents.AdvTree.ColumnHeader>().ToList()
                            .FindIndex(c => (c.Tag as ColumnsDescriptor)?.AbsoluteCID?.EndsWith("/UnitName") == true);
                        table.Tree.RecalcLayout();
                        cell = line.Node.Cells[column].Bounds;
                        var click = new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5 + table.Tree.AutoScrollPosition.X, cell.Y + 5 + table.Tree.AutoScrollPosition.Y, 0);
                        typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(table.Tree, new object[] { click });
                        return (editor = Controls(table.Tree).OfType<TextBox>().SingleOrDefault(t => t.Visible)) != null;
                    }), 10000), "the cell's editor");
                    OnGui(() =>
                    {
                        Assert.True(editor.Focused, "the editor has the focus");
                        Assert.True(table.Tree.RectangleToScreen(cell).Contains(editor.PointToScreen(new System.Drawing.Point(2, 2))), "the editor over the cell");
                    });
                    // typed into the focused editor, then Return
                    OnGui(() =>
                    {
                        editor.Text = "Camera Renamed";
                        typeof(Control).GetMethod("OnKeyUp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(editor, new object[] { new KeyEventArgs(Keys.Return) });
                    });
                    Assert.True(ProgramHost.WaitFor(() => OnGui(() => Button(window, "Save").Enabled)), "Save enabled");
                    // Save asks whether to save the changed line: Yes
                    ((Control)Settings.Settings.GuiThreadSynchronizingObject).BeginInvoke(new Action(() => Button(window, "Save").PerformClick()));
                    Form question = null;
                    Assert.True(ProgramHost.WaitFor(() => (question = OnGui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal))) != null), "the question");
                    OnGui(() => question.DialogResult = DialogResult.Yes);
                    Assert.True(ProgramHost.WaitFor(() => UnitName(url) == "Camera Renamed", 20000), "the name on the device");
                }
                finally
                {
                    OnGui(() => { if (window.TryGetGridView(out _)) Button(window, "Table view").PerformClick(); });
                }
            }
        }

        [Fact]
        public void TableViewKeepsTheRowsOfCommandLineDevicesTheScanDoesNotFind()
        {
            ConfigManagerMainWindow window = MainWindow();
            OnGui(() => GlobalState.Instance.MainViewResource.SetActiveView(CM_Resource.Devices, true));
            // stand-ins the scan does not find (discovery on a port of their own; the scan passes without the relay)
            using (var standIns = new StandIns())
            {
                try
                {
                    Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/NetworkScan/RcpRelayHost", "");
                    OnGui(() => window.Show());
                    Assert.True(ProgramHost.WaitFor(() => !NetworkScanRcpPlusDevices.Running, 40000), "the earlier scan's end");
                    OnGui(() =>
                    {
                        DeviceManager.Remove(DeviceManager.Devices.ToList());
                        ((NSTreeListView)GlobalState.Instance.MainViewResource.GetFormsIResourceView().Tree).GetDevicesFromDeviceManager();
                    });
                    // the devices named with --device, as the main window adds them when it is shown
                    MainStartup.Options.Devices = new[] { standIns.RcpPort1, standIns.RcpPort2 }.Select(p => $"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{p}").ToList();
                    var devices = OnGui(() => (List<IDevice>)typeof(ConfigManagerMainWindow).GetMethod("AddCommandLineDevices", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(window, null));
                    OnGui(() => GlobalState.Instance.MainViewResource.SetActiveView(CM_Resource.Devices, true));
                    GridViewTree table = ShowPage(window, "Identification", 2);
                    // one row selected, as a click on its cell does, while the scan passes
                    OnGui(() => GlobalState.Instance.MainViewResource.DeviceResourceView.Select(new IoTarget(devices.Take(1)), string.Empty));
                    for (int pass = 0; pass < 5; pass++)
                    {
                        NetworkScanRcpPlusDevices.Scan();
                        Assert.True(ProgramHost.WaitFor(() => !NetworkScanRcpPlusDevices.Running, 40000), "the scan's pass");
                    }
                    Assert.True(OnGui(() => devices.All(d => table.Tree.GetNode(d) != null)), "both rows");
                }
                finally
                {
                    MainStartup.Options.Devices = Enumerable.Empty<string>();
                    Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/NetworkScan/RcpRelayHost", "127.0.0.1");
                    OnGui(() => { if (window.TryGetGridView(out _)) Button(window, "Table view").PerformClick(); });
                }
            }
        }

        /// <summary>Table view on, page "Identification", then what the tool bar's "Export devices" does with its settings
        /// dialog's defaults and the choice "All devices" (the dialog itself is modal: read, not shown).</summary>
        private static string Export(ConfigManagerMainWindow window)
        {
            GridViewTree table = ShowPage(window, "Identification", 2);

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

        /// <summary>The device name the device at the URL answers.</summary>
        private static string UnitName(string url)
        {
            var check = new Net.DeviceDiscoveryRcpp(new RcppTools.Url(url), 2000);
            bool answered = false;
            check.done += (u, success) => answered = true;
            check.Start();
            Assert.True(ProgramHost.WaitFor(() => answered));
            return check.UnitName;
        }

        /// <summary>Table view on with the page shown, once its lines (at least count) are loaded.</summary>
        private static GridViewTree ShowPage(ConfigManagerMainWindow window, string page, int count)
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
            OnGui(() => pages.SelectedIndex = pages.Items.IndexOf(page));
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => table.Lines.Count >= count && table.Lines.All(l => l.State == PageState.Loaded)), 40000),
                OnGui(() => $"page {table.CurrentPage?.Name}, lines {string.Join(",", table.Lines.Select(l => l.State))}"));
            return table;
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
