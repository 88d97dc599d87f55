using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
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
        private const string Store = "<system><deviceGroups><group id='s' name='Site'><group id='f' name='Floor' /></group></deviceGroups><devices>"
            + "<device id='1'><url>rcpp://127.0.0.1:2311</url><name>Door A</name><group>f</group></device>"
            + "<device id='2'><url>rcpp://127.0.0.1:2312</url><name>Hall B</name><group>s</group></device>"
            + "<device id='3'><url>rcpp://127.0.0.1:2313</url><name>Door C</name><group>f</group></device></devices></system>";

        /// <summary>A file store that shows its consistency check.</summary>
        private class CheckedStore : SystemConfigFile
        {
            public CheckedStore(string path) : base(path, true) { }
            public SCCheck Check => m_scCheck;
        }

        [Fact]
        public void SystemTabTreeListsStoreDevicesByGroup()
        {
            StoreEnvironment.Ensure();
            using (var view = new FormsSystemDeviceResourceView())
            {
                var config = StoreEnvironment.Open(Store);
                StoreEnvironment.WaitFor(() => view.Tree.Nodes.Count > 0);

                var site = (SCTreeNode)view.Tree.Nodes.Cast<object>().Single();
                Assert.Equal("Site", site.Text);
                Assert.Equal(new[] { "Floor", "Hall B" }, site.Nodes.Cast<SCTreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "Door A", "Door C" }, site.Nodes[0].Nodes.Cast<SCTreeNode>().Select(n => ((SCDevice)n.ScElement).Name));

                string file = Path.Combine(StoreEnvironment.Root, "export.csv");
                new DeviceTreeCSV(view, CancellationToken.None, Encoding.UTF8, ";", ".").ExportDevices(file);
                string[] lines = null;
                StoreEnvironment.WaitFor(() => { try { lines = File.ReadAllLines(file); return lines.Length == 4; } catch (IOException) { return false; } });
                Assert.Contains(lines, l => l.Contains("Hall B") && l.Contains("127.0.0.1:2312"));
                config.Disconnect();
            }
        }

        [Fact]
        public void CheckReportsStoreDeviceTheScanDidNotFind()
        {
            StoreEnvironment.Ensure();
            File.WriteAllText(StoreEnvironment.StorePath, Store);
            var config = new CheckedStore(StoreEnvironment.StorePath);
            SystemConfigCollection.Remove(config.ID, true);
            SystemConfigCollection.Add(config);
            config.Connect();
            StoreEnvironment.WaitFor(() => !config.Check.CheckRunning.Any(r => r));
            var found = new[] { "rcpp://127.0.0.1:2311", "rcpp://127.0.0.1:2313" }.Select(u => DeviceManager.GetDeviceByUrlID(StoreEnvironment.Id(u))).ToList();
            Assert.DoesNotContain(null, found);

            bool done = false;
            config.scCheckRestoreDone += id => done = true;
            config.Check.Reset();
            config.CheckDatabase(found);
            // the check the connect started reports its end too, and may do so after the wait above
            StoreEnvironment.WaitFor(() => done && config.Check.NotFound.Count() == 1);
            Assert.Equal(new[] { "Hall B" }, config.Check.NotFound.Select(d => d.Name));
            config.Disconnect();
        }

        [Fact]
        public void DatabaseViewerListsStoreAndSearchFindsDevice()
        {
            var config = StoreEnvironment.Open(Store);
            DatabaseViewer.ShowDatabaseViewer(config);
            var viewer = Application.OpenForms.OfType<DatabaseViewer>().Single();
            var text = viewer.Controls.OfType<RichTextBox>().Single();
            Assert.Contains("Hall B", text.Text);
            Assert.Contains("<group id=\"f\" name=\"Floor\"", text.Text);

            new SearchTask(text, new SearchOptions { Pattern = "door c" }).Find();
            Assert.Equal(text.Text.IndexOf("Door C"), text.SelectionStart);
            Assert.Equal("Door C".Length, text.SelectionLength);
            DatabaseViewer.HideDatabaseViewer();
            config.Disconnect();
        }
    }
}
