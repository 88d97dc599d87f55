using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.SystemData.Tests
{
    /// <summary>Devices from a CSV file into the root system database, as the import dialog runs it.</summary>
    public class CsvImportTests
    {
        private const string Csv = "Site;Level;DeviceName;Protocol;IpAddress;User;Password\n"
            + "Site;Floor 1;Door A;rcpp;127.0.0.1:2321;service;pw\n"
            + "Site;;Hall B;rcpp;127.0.0.1:2322;service;pw\n";

        /// <summary>The import dialog with its messages kept instead of shown.</summary>
        private class Import : ImportCsvToDatabaseDialog
        {
            public readonly List<string> Errors = new List<string>();
            public int Completed;

            internal override void InitializeDeviceCreator(CsvDevice device, bool connectToDevice)
            {
                base.InitializeDeviceCreator(device, connectToDevice);
                device.DeviceCreator.completed += (dc, e) => { lock (Errors) { if (!e.Success) Errors.Add(e.ErrorMessage); Completed++; } };
            }

            internal override void ShowImportMessages(StringCollection messages, bool errors)
            {
                if (errors)
                    Errors.AddRange(messages.Cast<string>());
            }
        }

        /// <summary>Parses the file as the parse dialog does; null with the message when it refuses the file.</summary>
        private static List<CsvItem> Parse(string csv, out CsvHeader header, out string error)
        {
            string file = Path.Combine(StoreEnvironment.Root, "import.csv");
            File.WriteAllText(file, csv);
            string separator = "auto";
            header = null;
            var items = new List<CsvItem>();
            object[] args = { file, separator, header, items, null };
            using (var dialog = new ParseCsvFileDialog(file))
            {
                bool ok = (bool)typeof(ParseCsvFileDialog).GetMethod("ParseFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, args);
                header = (CsvHeader)args[2];
                error = (string)args[4];
                return ok ? items : null;
            }
        }

        /// <summary>An import whose database refuses the write.</summary>
        private class FailingImport : Import
        {
            internal override void WriteDevicesToDatabase(ISystemConfig systemConfig)
            {
                throw new InvalidOperationException("the database refused the write");
            }
        }

        private static Import Run(string csv, Import import = null, bool start = true)
        {
            var items = Parse(csv, out CsvHeader header, out string error);
            Assert.True(items != null, error);
            import = import ?? new Import();
            typeof(ImportCsvToDatabaseDialog).GetField("m_csvHeader", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(import, header);
            typeof(ImportCsvToDatabaseDialog).GetField("m_csvItems", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(import, items);
            typeof(ImportCsvToDatabaseDialog).GetField("m_deviceProtocol", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(import, "https");
            if (!start)
                return import;
            var started = import.Start();
            StoreEnvironment.WaitFor(() => started.IsCompleted);
            return import;
        }

        [Fact]
        public void AFailedWriteIsShownByTheOkButton()
        {
            var config = StoreEnvironment.Open("<system><devices></devices></system>");
            Import import = Run(Csv, new FailingImport(), false);
            string shown = null;
            StoreEnvironment.Answer<Form>(box => { shown = box.Text; box.DialogResult = DialogResult.OK; });
            typeof(ImportCsvToDatabaseDialog).GetMethod("m_buttonOK_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(import, new object[] { null, EventArgs.Empty });
            StoreEnvironment.WaitFor(() => shown != null);
            Assert.Equal("Error", shown);
            import.Dispose();
            config.Disconnect();
        }

        [Fact]
        public void ImportedDevicesLandInTheirFolders()
        {
            var config = StoreEnvironment.Open("<system><devices></devices></system>");
            Import import = Run(Csv);
            StoreEnvironment.WaitFor(() => import.Completed == 2);

            Assert.Empty(import.Errors);
            SCDevice door = config.GetDeviceByUrlID(StoreEnvironment.Id("rcpp://127.0.0.1:2321"));
            Assert.Equal("Door A", door.Name);
            config.Flush(true);
            Assert.Contains("rcpp://service:pw@127.0.0.1:2321", File.ReadAllText(config.ID));
            Assert.Equal("Floor 1", config.SCDeviceGroupCollection.GetGroup(door.Group).Name);
            Assert.Equal("Site", config.SCDeviceGroupCollection.GetGroup(config.GetDeviceByUrlID(StoreEnvironment.Id("rcpp://127.0.0.1:2322")).Group).Name);
            Assert.Single(config.SCDeviceGroupCollection.GetGroupsAsCNodes());
            import.Dispose();
            config.Disconnect();
        }

        [Fact]
        public void ALevelNamedLikeASiteLandsUnderItsOwnSite()
        {
            var config = StoreEnvironment.Open("<system><devices></devices></system>");
            Import import = Run("Site;Level;DeviceName;Protocol;IpAddress;User;Password\n"
                + "North;;Door A;rcpp;127.0.0.1:2321;service;pw\n"
                + "Berlin;North;Hall B;rcpp;127.0.0.1:2322;service;pw\n");
            StoreEnvironment.WaitFor(() => import.Completed == 2);

            Assert.Empty(import.Errors);
            var berlin = config.SCDeviceGroupCollection.GetGroupsAsCNodes().Single(n => n.Name == "Berlin");
            Assert.Equal("North", berlin.ChildNodes.Single().Name);
            Assert.Equal(berlin.ChildNodes.Single().ID, config.GetDeviceByUrlID(StoreEnvironment.Id("rcpp://127.0.0.1:2322")).Group);
            import.Dispose();
            config.Disconnect();
        }

        [Fact]
        public void ServerModeImportStoresDevicesWithinItsLicensedChannelsAndRefusesTheRest()
        {
            int port = RemoteModeTests.FreePort(), camera1 = RemoteModeTests.FreePort(), camera2 = RemoteModeTests.FreePort();
            using (var standIn = RemoteModeTests.StartStandIns($"server1.txt {port} {RemoteModeTests.FreePort()} camera1.txt {camera1} {RemoteModeTests.FreePort()} camera2.txt {camera2} {RemoteModeTests.FreePort()}"))
            using (var view = StoreEnvironment.View())
            try
            {
                var config = RemoteModeTests.OpenServer(port);
                string shown = null;
                StoreEnvironment.Answer<Form>(box => { shown = box.Text; box.DialogResult = DialogResult.OK; });
                // the recorder's licence has one channel: one camera is stored on it and listed, the other refused
                Import import = Run($"DeviceName;Protocol;IpAddress;User;Password\nOne;rcpp;127.0.0.1:{camera1};service;service1\nTwo;rcpp;127.0.0.1:{camera2};service;service2\n");
                StoreEnvironment.WaitFor(() => import.Completed == 2 && view.Tree.GetNodes(null, (uint)SCTreeNodeType.Device).Count == 1);
                Assert.Equal(new[] { "Not enough licensed channels." }, import.Errors);
                Assert.Equal("Error", shown);
                Assert.Single(config.SCDeviceCollection.Devices);
                import.Dispose();
                RemoteModeTests.CloseServer(config);
            }
            finally
            {
                standIn.Kill();
            }
        }

        [Fact]
        public void BadLinesAreReportedAndNothingIsImported()
        {
            Assert.Null(Parse(Csv + "Site;Floor 2;Gate;rcpp;127.0.0.1:2323\n", out _, out string error));
            Assert.Contains("line 4", error);

            var config = StoreEnvironment.Open("<system><devices></devices></system>");
            Import import = Run(Csv + "Site;Floor 2;Gate;rcpp;127.0.0.1:2321;service;pw\n");
            Assert.Contains(import.Errors, e => e.Contains("lines 2 and 4"));
            Assert.Empty(config.SCDeviceCollection.Devices);
            import.Dispose();
            config.Disconnect();
        }
    }
}
