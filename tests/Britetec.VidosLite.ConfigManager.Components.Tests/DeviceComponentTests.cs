using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.StoreManagerUI;
using Mivotra.StoreManagerUI.Storage;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;

// one program: its static parts (settings, device types, repository path) are set up once, not by test classes at once
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Britetec.VidosLite.ConfigManager.Components.Tests
{
    /// <summary>Settings backups and iSCSI discovery of device stand-ins (stubs/RcppDeviceStandIn) on 127.0.0.1, and the
    /// devices as the web host's device provider hands them on.</summary>
    public class DeviceComponentTests : IClassFixture<StandIns>
    {
        /// <summary>
        /// One fixture instance is shared by every test of this class; each test opens its own
        /// connection on the fixture's ports.
        /// </summary>
        private readonly StandIns m_standIns;

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so this setup runs before every
        /// test.
        /// </summary>
        public DeviceComponentTests(StandIns standIns)
        {
            m_standIns = standIns;
            TestEnvironment.Ensure();
            ProgramHost.Ensure();
        }

        /// <summary>
        /// Reads VideoInputName for input 1. The callback stores the ValueOptions, WaitFor polls
        /// until it is set, and the Value is cast to string, which throws if the device answered
        /// with another type.
        /// </summary>
        private static string Read(IDevice device)
        {
            ValueOptions answer = null;
            device.ReadDeviceValue(OpCode.VideoInputName, 1, new ValueOptions((id, val, vo) => answer = vo));
            Assert.True(ProgramHost.WaitFor(() => answer != null));
            return (string)answer.Value;
        }

        /// <summary>
        /// ConvertOpCodeToWrite turns the read opcode into its write form. The answer is awaited
        /// like a read and must report no error.
        /// </summary>
        private static void Write(IDevice device, string value)
        {
            ValueOptions answer = null;
            device.WriteDeviceValue(RcppDevice.ConvertOpCodeToWrite((uint)OpCode.VideoInputName), 1, value, new ValueOptions((id, val, vo) => answer = vo));
            Assert.True(ProgramHost.WaitFor(() => answer != null));
            Assert.False(answer.Error);
        }

        /// <summary>A backup of the device's settings is written, listed, compared with the changed device and restored.</summary>
        [Fact]
        public void SettingsBackupIsListedComparedAndRestored()
        {
            // Port 2 with Password2 is the device whose input 1 is expected to read "Parking".
            IDevice device = m_standIns.Connect(m_standIns.RcpPort2, StandIns.Password2);
            // A static, process-wide path: backups written here and the BackupsByFile listing
            // below both use it, and later tests still see it.
            Config.ConfigurationRepositoryPath = Path.Combine(TestEnvironment.Root, "backups");
            Directory.CreateDirectory(Config.ConfigurationRepositoryPath);
            // The key combines the value name and the input number, "VideoInputName/1".
            var snap = new SettingsSnap { ["VideoInputName/1"] = Read(device) };
            var backup = new BackupData(Config.ConfigurationRepositoryPath);
            // settings.dat is written into the backup's directory before the entry that names it
            // is added.
            Assert.True(snap.Save(Path.Combine(backup.Directory, "settings.dat")));
            backup.Add(new DeviceBackupData(backup.Directory, device, string.Empty, RtcImageType.Plain, new SettingsBackup { FileName = "settings.dat", Settings = snap }));
            Assert.True(backup.Save());

            // Single fails if no backup, or more than one, has settings for this device. The
            // listing must therefore contain the backup just saved and no other for the device.
            BackupData listed = BackupData.BackupsByFile.Select(b => b.Value).Single(b => b.HasSettingsForDevice(device));
            Assert.True(listed.TryGetByDevice(device, out DeviceBackupData entry));
            Assert.True(entry.TryGetSettings(out SettingsSnap stored));
            // "Parking" is the fixture device's starting value for input 1.
            Assert.Equal("Parking", stored["VideoInputName/1"]);

            Write(device, "Changed");
            // Each stored entry whose value differs from the device gives one ConfigDiffrence, and
            // Read runs again for ValueRevB. With "Parking" stored and "Changed" on the device,
            // the list holds one entry: VideoInputName/1, Parking, Changed.
            var diff = stored.Where(s => s.Value != Read(device)).Select(s => new ConfigDiffrence { Name = s.Key, ValueRevA = s.Value, ValueRevB = Read(device) }).ToList();
            // a window of the GUI thread, as every window of the program
            object[] shown = (object[])((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Func<object[]>)(() =>
            {
                // The view is built and disposed within the invoked delegate; only the cell values
                // are returned to the test thread.
                using (var view = new DiffrencesView(device.URL.ID, diff, listed.DateTime.ToString(), "device"))
                {
                    // Expects exactly one grid with exactly one row, matching the single
                    // difference.
                    DataGridViewRow row = view.Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Single();
                    return row.Cells.Cast<DataGridViewCell>().Select(c => c.Value).ToArray();
                }
            }));
            // The cells come in the order name, stored value, current device value.
            Assert.Equal(new object[] { "VideoInputName/1", "Parking", "Changed" }, shown);

            // Writes the stored value back, so a later test of this class that reads input 1 finds
            // "Parking" again.
            Write(device, stored["VideoInputName/1"]);
            Assert.Equal("Parking", Read(device));
        }

        /// <summary>The discovery over RCP+ lists the targets the device reports at the storage address, with their LUNs, format and span.</summary>
        [Fact]
        public void IscsiDiscoveryListsTheTargetsAndLuns()
        {
            // Port 1 with Password is the device whose discovery report lists the iSCSI targets.
            IDevice device = m_standIns.Connect(m_standIns.RcpPort1, StandIns.Password);
            IscsiNode found = null;
            // Set to Error first, so Success below can only come from the handler.
            var status = IscsiDiscovery.Status.Error;
            IscsiDiscovery.ReceivedDataEvent done = (node, s) => { status = s; found = node; };
            // ReceivedData is static, so this handler would see any discovery of the process until
            // the finally block removes it.
            IscsiDiscovery.ReceivedData += done;
            try
            {
                new IscsiDiscovery(true, new SystemConfigServer(device, false)).DoDiscovery(new IscsiNode("127.0.0.1"));
                Assert.True(ProgramHost.WaitFor(() => found != null));
            }
            finally
            {
                IscsiDiscovery.ReceivedData -= done;
            }

            Assert.Equal(IscsiDiscovery.Status.Success, status);
            // Expects one target at that address, with LUNs 0 and 1 of 2048 and 4096 MB and a span
            // of 4 each.
            List<DiskNode> disks = Assert.Single(found.TargetNodes).GetDisks();
            Assert.Equal(new[] { "0", "1" }, disks.Select(d => d.Lun));
            Assert.Equal(new[] { 2048, 4096 }, disks.Select(d => d.SizeMB));
            Assert.All(disks, d => Assert.Equal(4u, d.Span));
        }

        /// <summary>A target the report gives at another address that begins with the storage address (127.0.0.10) is
        /// not listed for the storage.</summary>
        [Fact]
        public void IscsiDiscoveryLeavesOutTargetsOfALongerAddress()
        {
            string data = StandIns.DataFileWith("encoder1.txt", "</Target></IscsiDiscovery>",
                "</Target><Target><TargetName>iqn.2026-01.standin:target1</TargetName><TargetAddress>127.0.0.10:3260,1</TargetAddress>" +
                "<ReportLun><Volume><Lun>7</Lun><SizeMB>1024</SizeMB><LockStatus>0</LockStatus><FileSystem>0</FileSystem></Volume></ReportLun></Target></IscsiDiscovery>");
            // A separate StandIns on a free UDP port serves the changed data file, so the shared
            // fixture's data stays as it is.
            using (var standIns = new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), data))
            {
                IDevice device = standIns.Connect(standIns.RcpPort1, StandIns.Password);
                IscsiNode found = null;
                IscsiDiscovery.ReceivedDataEvent done = (node, s) => found = node;
                IscsiDiscovery.ReceivedData += done;
                try
                {
                    new IscsiDiscovery(false, new SystemConfigServer(device, false)).DoDiscovery(new IscsiNode("127.0.0.1"));
                    Assert.True(ProgramHost.WaitFor(() => found != null));
                }
                finally
                {
                    IscsiDiscovery.ReceivedData -= done;
                }

                Assert.Equal(new[] { "0", "1" }, Assert.Single(found.TargetNodes).GetDisks().Select(d => d.Lun));
            }
            // Deleted after the using block has disposed the separate StandIns.
            File.Delete(data);
        }

        /// <summary>A device added by its address (no details of a scan, so no GUID of its own) is found again in the
        /// network scan by the MAC address and the Id that the device provider gives it.</summary>
        [Fact]
        public void ADeviceWithoutScanDetailsIsIdentifiedByItsMacAddressAndId()
        {
            // A free TCP port; the device is never connected, since the test only reads its
            // identifiers.
            string url = "rcpp://127.0.0.1:" + StandIns.FreePort(SocketType.Stream, ProtocolType.Tcp);
            IDevice device = new RcppDevice(DeviceType.Unknown, url, new Url(url)) { MacAddress = "00-07-5F-00-00-01" };
            // Guid.Empty as the scan GUID stands for a device added by address with no scan
            // details.
            var model = (IDeviceModel)Activator.CreateInstance(typeof(DeviceProvider).GetNestedType("Device", BindingFlags.NonPublic), device, Guid.Empty);

            INetworkScanIdentifiers identifiers = model.NetworkScanIdentifiers;

            // The dash-separated MAC text becomes six bytes in the same order.
            Assert.Equal(new byte[] { 0x00, 0x07, 0x5F, 0x00, 0x00, 0x01 }, identifiers.MacAddress);
            Assert.Equal(model.Id, identifiers.Guid);
            // The provider's Id is not the empty GUID, so the device can still be told apart from
            // others in the scan.
            Assert.NotEqual(Guid.Empty, identifiers.Guid);
        }

        /// <summary>A discovery without a system config ends with Error, so the queue goes on with the next one.</summary>
        [Fact]
        public void IscsiDiscoveryWithoutAConfigEndsWithAnError()
        {
            // Starts at Success, so the Error assertion proves the handler ran with the
            // discovery's own status.
            IscsiNode found = null;
            var status = IscsiDiscovery.Status.Success;
            IscsiDiscovery.ReceivedDataEvent done = (node, s) => { status = s; found = node; };
            IscsiDiscovery.ReceivedData += done;
            try
            {
                // A null system config; the handler must still be called, or the WaitFor below
                // times out.
                new IscsiDiscovery(true, null).DoDiscovery(new IscsiNode("127.0.0.1"));
                Assert.True(ProgramHost.WaitFor(() => found != null));
            }
            finally
            {
                IscsiDiscovery.ReceivedData -= done;
            }

            Assert.Equal(IscsiDiscovery.Status.Error, status);
        }
    }
}
