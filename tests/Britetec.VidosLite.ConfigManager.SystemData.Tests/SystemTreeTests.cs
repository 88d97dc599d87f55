/*
 * Drives the program's system tab against a small XML store opened as the root system database. It
 * covers the device tree grouped by folder, CSV export of all or selected devices, the check's
 * not-found report, the database viewer and its search, filtering and selection status, selection
 * kept across refills, menu commands, outside file changes, an encrypted store and SQL stores.
 * Tree and form work runs through OnGui, so it shares the one GUI thread that also runs the view's
 * refills. Refills, checks and exports finish later, so results are polled with WaitFor. Dialogs
 * the program will open are answered ahead of time by Answer threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.SystemData.Tests
{
    /// <summary>The system tab's device tree, CSV import and export, the check, the viewer and search.</summary>
    public class SystemTreeTests
    {
        /// <summary>
        /// Three devices in two nested groups: Door A and Door C sit in Floor (id f), Floor sits in
        /// Site (id s), and Hall B sits directly in Site; the tests rely on these names, the ports
        /// 2311 to 2313 and this nesting.
        /// </summary>
        private const string Store = "<system><deviceGroups><group id='s' name='Site'><group id='f' name='Floor' /></group></deviceGroups><devices>"
            + "<device id='1'><url>rcpp://127.0.0.1:2311</url><name>Door A</name><group>f</group></device>"
            + "<device id='2'><url>rcpp://127.0.0.1:2312</url><name>Hall B</name><group>s</group></device>"
            + "<device id='3'><url>rcpp://127.0.0.1:2313</url><name>Door C</name><group>f</group></device></devices></system>";

        /// <summary>A file store that shows its consistency check.</summary>
        private class CheckedStore : SystemConfigFile
        {
            public CheckedStore(string path) : base(path, true) { }
            /// <summary>
            /// Exposes the store's check object, so a test can wait on its running flags, reset it
            /// and read the devices it did not find.
            /// </summary>
            public SCCheck Check => m_scCheck;
        }

        [Fact]
        public void SystemTabTreeListsStoreDevicesByGroup()
        {
            StoreEnvironment.Ensure();
            // The view exists before the store opens, so the wait below can watch it fill with the
            // store's devices.
            using (var view = StoreEnvironment.View())
            {
                var config = StoreEnvironment.Open(Store);
                // The tree fills later on the GUI thread; the poll waits for all three device
                // nodes before the structure is inspected.
                StoreEnvironment.WaitFor(() => view.Tree.GetNodes(null, (uint)SCTreeNodeType.Device).Count == 3);

                // Single asserts that Site is the only top-level node; it holds the Floor group
                // first and then Hall B, and Floor holds Door A and Door C in that order.
                var site = (SCTreeNode)view.Tree.Nodes.Cast<object>().Single();
                Assert.Equal("Site", site.Text);
                Assert.Equal(new[] { "Floor", "Hall B" }, site.Nodes.Cast<SCTreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "Door A", "Door C" }, site.Nodes[0].Nodes.Cast<SCTreeNode>().Select(n => ((SCDevice)n.ScElement).Name));

                string file = Path.Combine(StoreEnvironment.Root, "export.csv");
                // Export finishes later, so the file is polled; four lines are the header plus one
                // row per device.
                new DeviceTreeCSV(view, CancellationToken.None, Encoding.UTF8, ";", ".").ExportDevices(file);
                string[] lines = null;
                // The file may still be open for writing, in which case reading throws IOException
                // and the poll tries again.
                StoreEnvironment.WaitFor(() => { try { lines = File.ReadAllLines(file); return lines.Length == 4; } catch (IOException) { return false; } });
                Assert.Contains(lines, l => l.Contains("Hall B") && l.Contains("127.0.0.1:2312"));

                // "Selected devices" writes the selected rows only
                StoreEnvironment.OnGui(() => view.Tree.SelectedNodes.Add(site.Nodes[1]));
                // The earlier export is removed, so only the new file can satisfy the wait below.
                File.Delete(file);
                // With DeviceSelection set to Selected, only the Hall B node added above is
                // written: the header plus one row.
                new DeviceTreeCSV(view, CancellationToken.None, Encoding.UTF8, ";", ".") { DeviceSelection = ExportSettingsDialog.DeviceSelectionEn.Selected }.ExportDevices(file);
                StoreEnvironment.WaitFor(() => { try { lines = File.ReadAllLines(file); return lines.Length == 2; } catch (IOException) { return false; } });
                Assert.Contains("Hall B", lines[1]);
                config.Disconnect();
            }
        }

        /// <summary>A device name with the separator, quotes and a line break is exported as one cell that the program's
        /// CSV reader reads back (the line break as a space); other cells are written as they are.</summary>
        [Fact]
        public void DeviceListExportKeepsEachNameInItsCell()
        {
            StoreEnvironment.Ensure();
            using (var view = StoreEnvironment.View())
            {
                // The first name holds quotes, the ';' separator and an encoded line break, so the
                // export has to quote it.
                var config = StoreEnvironment.Open("<system><devices><device id='1'><url>rcpp://127.0.0.1:2341</url><name>Door \"A\"; east&#10;side</name></device>"
                    + "<device id='2'><url>rcpp://127.0.0.1:2342</url><name>Hall B</name></device></devices></system>");
                StoreEnvironment.WaitFor(() => view.Tree.GetNodes(null, (uint)SCTreeNodeType.Device).Count == 2);

                string file = Path.Combine(StoreEnvironment.Root, "export.csv");
                File.Delete(file);
                new DeviceTreeCSV(view, CancellationToken.None, Encoding.UTF8, ";", ".").ExportDevices(file);
                string[] lines = null;
                // The file may be missing or still locked; a null or an IOException keeps the poll
                // going until at least the header and two rows exist.
                StoreEnvironment.WaitFor(() => { try { lines = File.Exists(file) ? File.ReadAllLines(file) : null; return lines?.Length >= 3; } catch (IOException) { return false; } });
                // Exactly three lines shows that the name's line break did not split its row in
                // the file.
                Assert.Equal(3, lines.Length);
                // A plain name is written unquoted, followed by the URL as the second cell.
                Assert.Contains(lines, l => l.StartsWith("Hall B;rcpp://127.0.0.1:2342;"));

                // each line as the program's CSV import reads it
                var rows = lines.Select(l =>
                {
                    // Each line is parsed on its own, which works only because the quoted name
                    // stayed on one line.
                    using (var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(new StringReader(l)) { HasFieldsEnclosedInQuotes = true })
                    {
                        parser.SetDelimiters(";");
                        return parser.ReadFields();
                    }
                }).ToList();
                // Equal cell counts show that the ';' inside the quoted name did not split it into
                // extra cells.
                Assert.All(rows, r => Assert.Equal(rows[0].Length, r.Length));
                // The doubled quotes come back as single quotes and the line break as a space, so
                // the whole name survives in the first cell.
                Assert.Contains(rows, r => r[0] == "Door \"A\"; east side" && r[1] == "rcpp://127.0.0.1:2341");
                config.Disconnect();
            }
        }

        [Fact]
        public void SystemTabShowsStoreDevicesTheCheckDidNotFind()
        {
            // Holds the view's status messages by index; this test reads index 0 for the check's
            // result.
            var status = new Dictionary<int, string>();
            using (var view = ShowSystemTab(status, out SystemConfigFile config))
            {
                // Only Door A and Door C are passed as found, so Hall B is the device the check
                // must report as missing.
                var found = new[] { "rcpp://127.0.0.1:2311", "rcpp://127.0.0.1:2313" }.Select(u => DeviceManager.GetDeviceByUrlID(StoreEnvironment.Id(u))).ToList();
                // the check the connect started, before the scan found any device, may report first
                StoreEnvironment.WaitFor(() => { config.CheckDatabase(found); return status.TryGetValue(0, out string shown) && shown == "Not found on the network: Hall B"; });
                config.Disconnect();
            }
        }

        [Fact]
        public void CheckReportsStoreDeviceTheScanDidNotFind()
        {
            StoreEnvironment.Ensure();
            File.WriteAllText(StoreEnvironment.StorePath, Store);
            // The store is built and registered by hand instead of through StoreEnvironment.Open,
            // so its check object can be reached.
            var config = new CheckedStore(StoreEnvironment.StorePath);
            // Removing first drops any store still registered under the same path.
            SystemConfigCollection.Remove(config.ID, true);
            SystemConfigCollection.Add(config);
            config.Connect();
            // Waits until no run of the check started by Connect is still going, so its results do
            // not mix with the run below.
            StoreEnvironment.WaitFor(() => !config.Check.CheckRunning.Any(r => r));
            var found = new[] { "rcpp://127.0.0.1:2311", "rcpp://127.0.0.1:2313" }.Select(u => DeviceManager.GetDeviceByUrlID(StoreEnvironment.Id(u))).ToList();
            // Both URLs must resolve to devices DeviceManager knows; a null here would hand the
            // check an empty entry.
            Assert.DoesNotContain(null, found);

            bool done = false;
            // The handler only sets a flag, which the wait below polls.
            config.scCheckRestoreDone += id => done = true;
            // Reset clears earlier results, so NotFound should hold only this run's outcome.
            config.Check.Reset();
            config.CheckDatabase(found);
            // the check the connect started reports its end too, and may do so after the wait above
            StoreEnvironment.WaitFor(() => done && config.Check.NotFound.Count() == 1);
            // The single not-found device must be Hall B, the only store device that was left out
            // of the found list.
            Assert.Equal(new[] { "Hall B" }, config.Check.NotFound.Select(d => d.Name));
            config.Disconnect();
        }

        [Fact]
        public void DatabaseViewerListsStoreAndSearchFindsDevice()
        {
            // Open reaches Ensure through StorePath, so this test needs no separate setup call.
            var config = StoreEnvironment.Open(Store);
            string shown = null;
            int start = 0, length = 0;
            // The viewer form is shown, searched and hidden on the GUI thread; its text and
            // selection are copied out and asserted afterwards.
            StoreEnvironment.OnGui(() =>
            {
                DatabaseViewer.ShowDatabaseViewer(config);
                var text = Application.OpenForms.OfType<DatabaseViewer>().Single().Controls.OfType<RichTextBox>().Single();
                shown = text.Text;
                // The lower-case pattern must match "Door C", so the search with these options
                // ignores case.
                new SearchTask(text, new SearchOptions { Pattern = "door c" }).Find();
                start = text.SelectionStart;
                length = text.SelectionLength;
                DatabaseViewer.HideDatabaseViewer();
            });
            Assert.Contains("Hall B", shown);
            Assert.Contains("<group id=\"f\" name=\"Floor\"", shown);
            // The match is selected in the text box: it starts at the first occurrence of Door C
            // and is as long as the pattern.
            Assert.Equal(shown.IndexOf("Door C"), start);
            Assert.Equal("Door C".Length, length);
            config.Disconnect();
        }

        /// <summary>A new pattern that stands before the last match is found from the top of the viewer's text.</summary>
        [Fact]
        public void DatabaseViewerSearchFindsANewPatternBeforeTheLastMatch()
        {
            var config = StoreEnvironment.Open(Store);
            string shown = null;
            int start = 0;
            bool notFound = false;
            // a search that finds nothing says so in a message box
            StoreEnvironment.Answer<Form>(box => { notFound = true; box.DialogResult = DialogResult.OK; }, box => box.Text == "Find");
            StoreEnvironment.OnGui(() =>
            {
                DatabaseViewer.ShowDatabaseViewer(config);
                var text = Application.OpenForms.OfType<DatabaseViewer>().Single().Controls.OfType<RichTextBox>().Single();
                shown = text.Text;
                var options = new SearchOptions { Pattern = "door c" };
                var search = new SearchTask(text, options);
                search.Find();
                // The second Find on the same task comes after the Door C match, and Hall B stands
                // earlier in the text, so it is found only if the new pattern starts again from
                // the top.
                options.Pattern = "hall b";
                search.Find();
                start = text.SelectionStart;
                DatabaseViewer.HideDatabaseViewer();
            });
            // No Find box means the search did not report the new pattern as missing.
            Assert.False(notFound);
            Assert.Equal(shown.IndexOf("Hall B"), start);
            config.Disconnect();
        }

        /// <summary>
        /// Walks the control tree depth-first, giving each control followed by all its descendants,
        /// so tests can reach controls at any depth.
        /// </summary>
        private static IEnumerable<Control> AllControls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
        }

        /// <summary>The System tab, active and its status messages kept, over the store opened as the root database.</summary>
        private static FormsSystemDeviceResourceView ShowSystemTab(Dictionary<int, string> status, out SystemConfigFile config)
        {
            // The view is made, its status event hooked and the tab made active before the store
            // opens, so messages from the first fill are recorded.
            StoreEnvironment.Ensure();
            var view = StoreEnvironment.View();
            ((IFormsResourceView)view).sendStatusMsg += (index, message) => status[index] = message;
            StoreEnvironment.OnGui(() => view.ActiveView = true);
            config = StoreEnvironment.Open(Store);
            // Returns as soon as the tree shows any node; device nodes may still be arriving.
            StoreEnvironment.WaitFor(() => view.Tree.Nodes.Count > 0);
            return view;
        }

        private static ToolStripItem MenuItem(FormsSystemDeviceResourceView view, string text)
        {
            // Single fails if no menu item, or more than one, carries the given text.
            return view.Tree.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == text);
        }

        [Fact]
        public void SystemTabSelectAllAndFilterReachTheStatusLine()
        {
            var status = new Dictionary<int, string>();
            using (var view = ShowSystemTab(status, out SystemConfigFile config))
            {

                // The filter control must contain exactly one link label, the select-all link.
                LinkLabel selectAll = AllControls(view.FilterControl).OfType<LinkLabel>().Single();
                // OnClick is protected, so it is invoked through reflection to raise the click as
                // a user would.
                StoreEnvironment.OnGui(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(selectAll, new object[] { EventArgs.Empty }));
                // Index 3 of the status line carries the selection count, which here must cover
                // all three devices.
                StoreEnvironment.WaitFor(() => status.TryGetValue(3, out string selected) && selected == "3 device(s) selected");
                Assert.Equal(3, view.Targets.Devices.Count());

                StoreEnvironment.OnGui(() =>
                {
                    view.Tree.SelectedNodes.Clear();
                    // The selection is cleared first, so only the filter text affects what is
                    // shown.
                    AllControls(view.FilterControl).OfType<ComboBox>().Single().Text = "hall";
                });
                // The count at index 2 is read without waiting, so the filter must update the
                // status during the text change itself.
                Assert.Equal("1 device(s) visible", status[2]);
                StoreEnvironment.OnGui(() => AllControls(view.FilterControl).OfType<ComboBox>().Single().Text = "door");
                // A device counts as shown only when its node and its parent are visible; "door"
                // keeps Door A and Door C.
                Assert.Equal(new[] { "Door A", "Door C" }, view.Tree.GetNodes(null, (uint)SCTreeNodeType.Device).Where(n => n.Visible && n.Parent.Visible).Select(n => n.Text));
                config.Disconnect();
            }
        }

        [Fact]
        public void SystemTabRefillKeepsTheSelectedRowSelectedAndItsPageOpen()
        {
            var status = new Dictionary<int, string>();
            using (var view = ShowSystemTab(status, out SystemConfigFile config))
            {
                // Selecting Hall B on the GUI thread should set the status to one selected device.
                StoreEnvironment.OnGui(() => view.Tree.SelectedNodes.Add(view.Tree.GetNodes(null, (uint)SCTreeNodeType.Device).Single(n => n.Text == "Hall B")));
                StoreEnvironment.WaitFor(() => status.TryGetValue(3, out string selected) && selected == "1 device(s) selected");
                // a change of the store (as a connected device's name written back) refills the tab
                config.SetValue("/system/devices/device[@id='4']", "<url>rcpp://127.0.0.1:2314</url><name>Desk D</name>");
                // Four device nodes show that the refill has taken in Desk D.
                StoreEnvironment.WaitFor(() => view.Tree.GetNodes(null, (uint)SCTreeNodeType.Device).Count == 4);
                // An empty action on the GUI thread returns only after the work queued ahead of it
                // has run, so the selection is read after the refill is complete.
                StoreEnvironment.OnGui(() => { });
                Assert.Equal(new[] { "Hall B" }, view.Tree.SelectedNodes.Cast<SCTreeNode>().Select(n => n.Text));
                // Targets must still hold the Hall B device object, found again by its URL ID.
                Assert.Equal(new[] { DeviceManager.GetDeviceByUrlID(StoreEnvironment.Id("rcpp://127.0.0.1:2312")) }, view.Targets.Devices);
                Assert.Equal("1 device(s) selected", status[3]);
                config.Disconnect();
            }
        }

        [Fact]
        public void SystemTabMenuRemovesDeviceAndOpensViewer()
        {
            StoreEnvironment.Ensure();
            using (var view = StoreEnvironment.View())
            {
                var config = StoreEnvironment.Open(Store);
                StoreEnvironment.WaitFor(() => view.Tree.GetNodes(null, (uint)SCTreeNodeType.Device).Count == 3);
                // Answers Yes to the confirmation box that the remove command shows.
                StoreEnvironment.Answer<Form>(box => box.DialogResult = DialogResult.Yes);
                StoreEnvironment.OnGui(() =>
                {
                    view.Tree.SelectedNodes.Add(view.Tree.GetNodes(null, (uint)SCTreeNodeType.Device).Single(n => n.Text == "Hall B"));
                    // The remove command runs on the GUI thread with Hall B selected.
                    MenuItem(view, "Remove device").PerformClick();
                });
                // The device must be gone from the store first, and then the tree must refill down
                // to two devices.
                StoreEnvironment.WaitFor(() => config.GetDeviceByUrlID(StoreEnvironment.Id("rcpp://127.0.0.1:2312")) == null);
                StoreEnvironment.WaitFor(() => view.Tree.GetNodes(null, (uint)SCTreeNodeType.Device).Count == 2);

                string shown = null;
                StoreEnvironment.OnGui(() =>
                {
                    // The menu command opens the viewer, whose text must no longer contain Hall B.
                    MenuItem(view, "Database viewer...").PerformClick();
                    shown = Application.OpenForms.OfType<DatabaseViewer>().Single().Controls.OfType<RichTextBox>().Single().Text;
                    DatabaseViewer.HideDatabaseViewer();
                });
                Assert.DoesNotContain("Hall B", shown);
                config.Disconnect();
            }
        }

        [Fact]
        public void SystemTabIsRefilledOnOutsideChangeAndBacksItUp()
        {
            StoreEnvironment.Ensure();
            using (var view = StoreEnvironment.View())
            {
                // An old backup is deleted, so the wait below sees only the one this open writes.
                File.Delete(StoreEnvironment.StorePath + ".backup1");
                var config = StoreEnvironment.Open(Store);
                // the version the program opened is kept as its backup
                StoreEnvironment.WaitFor(() => File.Exists(config.ID + ".backup1"));
                // The backup holds exactly the text that was written before the open.
                Assert.Equal(Store, File.ReadAllText(config.ID + ".backup1"));
                // A pause of over a second separates the rewrite's write time from the time of the
                // open.
                Thread.Sleep(1100);
                // Writing the file from outside adds Desk D; the wait passes only once the tab has
                // refilled from the changed file.
                File.WriteAllText(config.ID, Store.Replace("</devices>", "<device id='4'><url>rcpp://127.0.0.1:2314</url><name>Desk D</name></device></devices>"));
                StoreEnvironment.WaitFor(() => view.Tree.GetNodes(null, (uint)SCTreeNodeType.Device).Any(n => n.Text == "Desk D"));
                config.Disconnect();
            }
        }

        [Fact]
        public void EncryptedStoreAsksForItsPasswordAgainSayingAWrongOneWasWrongAndOpens()
        {
            StoreEnvironment.Ensure();
            var password = new SecureString();
            foreach (char c in "secret") password.AppendChar(c);
            // The store is written encrypted with that password, and clearing the client's
            // password makes the program ask for one.
            SystemDataFileClient.writeAes(StoreEnvironment.StorePath, Store, password);
            SystemDataFileClient.Password = null;
            using (var view = StoreEnvironment.View())
            {
                // The first dialog gets a wrong password; the second thread waits for a dialog
                // whose description starts with the invalid-password notice and answers it with
                // the right one.
                StoreEnvironment.Answer<StringInputDialog>(dialog => { dialog.Value = "wrong"; dialog.DialogResult = DialogResult.OK; });
                StoreEnvironment.Answer<StringInputDialog>(dialog => { dialog.Value = "secret"; dialog.DialogResult = DialogResult.OK; },
                    dialog => dialog.ValueDescription.StartsWith("Invalid password\n"));
                // Reconnecting the root database opens the encrypted store, which brings up the
                // password prompts answered above.
                SystemConfigCollection.ReplaceRootServerAndConnect();
                StoreEnvironment.WaitFor(() => view.Tree.GetNodes(null, (uint)SCTreeNodeType.Device).Count == 3);
                SystemConfigCollection.RootSystemConfig.Disconnect();
            }
            // The password is cleared again, so later tests start without one.
            SystemDataFileClient.Password = null;
        }

        [Fact]
        public void SqlStoreAddsADeviceToTheSelectedFolder()
        {
            StoreEnvironment.Ensure();
            // The connection comes from CM_SQL_TEST_CONNECTION when that is set, or from a local
            // default; a random database name keeps each run apart, and the finally block drops
            // it.
            var connection = new MySqlConnector.MySqlConnectionStringBuilder(Environment.GetEnvironmentVariable("CM_SQL_TEST_CONNECTION")
                ?? "Server=127.0.0.1;Port=3306;User ID=cm_test;Password=cm_test;Database=cm_test") { Database = "cm_test_" + Guid.NewGuid().ToString("N").Substring(0, 10) };
            try
            {
                using (var view = StoreEnvironment.View())
                {
                    // the program offers to create the missing database, then its schema
                    Form create = null;
                    // The first box answered is the offer to create the database; the second
                    // thread waits until that box was seen and then accepts a different one, the
                    // schema offer.
                    StoreEnvironment.Answer<Form>(box => { create = box; box.DialogResult = DialogResult.Yes; });
                    StoreEnvironment.Answer<Form>(box => box.DialogResult = DialogResult.Yes, box => create != null && box != create);
                    var config = new SystemConfigSQLServer(Database.MySql, connection.ConnectionString, true);
                    // The connect runs on the GUI thread, so its message boxes open there as in
                    // the program.
                    StoreEnvironment.OnGui(() => SystemConfigCollection.ReplaceRootServerAndConnect(config));
                    StoreEnvironment.WaitFor(() => config.IsDBOpen);
                    // A device whose group path is Site|Floor 1 makes the tree show the nested
                    // folders; the wait looks for Floor 1.
                    config.SetValue("/system/devices/device[@id='d1']", "<url>rcpp://127.0.0.1:2321</url><name>Door A</name><group>Site|Floor 1</group>");
                    StoreEnvironment.WaitFor(() => view.Tree.GetNodes(null, (uint)SCTreeNodeType.Group).Any(n => n.Text == "Floor 1"));
                    // The device editor opened by the menu command gets the new URL typed into its
                    // one text box and is then accepted.
                    StoreEnvironment.Answer<DeviceEditor>(editor => { AllControls(editor).OfType<Design.GalvoBex.TextBox>().Single().Text = "http://127.0.0.1:2322"; editor.AcceptButton.PerformClick(); });
                    StoreEnvironment.OnGui(() =>
                    {
                        view.Tree.SelectedNodes.Add(view.Tree.GetNodes(null, (uint)SCTreeNodeType.Group).Single(n => n.Text == "Floor 1"));
                        MenuItem(view, "Add device...").PerformClick();
                    });
                    // The added device must carry the selected folder's full path as its group.
                    StoreEnvironment.WaitFor(() => config.GetDeviceByUrlID(StoreEnvironment.Id("http://127.0.0.1:2322"))?.Group == "Site|Floor 1");
                    config.Disconnect();
                }
            }
            finally
            {
                // The test database is dropped even when the test fails; its name is quoted with
                // backticks, as MySQL quotes identifiers.
                using (var c = new MySqlConnector.MySqlConnection(connection.ConnectionString))
                {
                    c.Open();
                    new MySqlConnector.MySqlCommand("DROP DATABASE `" + connection.Database + "`", c).ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void SqlStoreWithAWrongPasswordSaysWhy()
        {
            StoreEnvironment.Ensure();
            var connection = new MySqlConnector.MySqlConnectionStringBuilder(Environment.GetEnvironmentVariable("CM_SQL_TEST_CONNECTION")
                ?? "Server=127.0.0.1;Port=3306;User ID=cm_test;Database=cm_test") { Password = "wrong" }.ConnectionString;
            using (var view = StoreEnvironment.View())
            {
                string shown = null;
                // The box's caption is recorded, and the test expects it to be Error.
                StoreEnvironment.Answer<Form>(box => { shown = box.Text; box.DialogResult = DialogResult.OK; });
                var config = new SystemConfigSQLServer(Database.MySql, connection, true);
                StoreEnvironment.OnGui(() => SystemConfigCollection.ReplaceRootServerAndConnect(config));
                StoreEnvironment.WaitFor(() => shown != null);
                Assert.Equal("Error", shown);
                // The failed connect leaves the database closed, and Disconnect is still called
                // afterwards.
                Assert.False(config.IsDBOpen);
                config.Disconnect();
            }
        }
    }
}
