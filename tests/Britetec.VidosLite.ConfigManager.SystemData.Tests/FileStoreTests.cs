using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Xml;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Xunit;

// The store password is one static of SystemDataFileClient: tests that set it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Britetec.VidosLite.ConfigManager.SystemData.Tests
{
    /// <summary>The system database in the file vdb.xml: add, save, reopen, outside changes.</summary>
    public class FileStoreTests : IDisposable
    {
        private const string Skeleton = "<system><devices></devices></system>";
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "sdtest_" + Guid.NewGuid().ToString("N"));
        private readonly string m_file;

        public FileStoreTests()
        {
            Directory.CreateDirectory(m_dir);
            m_file = Path.Combine(m_dir, "vdb.xml");
        }

        public void Dispose()
        {
            SystemDataFileClient.Password = null;
            try { Directory.Delete(m_dir, true); } catch (IOException) { }
        }

        private SystemDataFileClient Open()
        {
            return new SystemDataFileClient(m_file, new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion), true, null);
        }

        private static void AddDeviceInGroup(SystemDataFileClient store)
        {
            store.SetElement("/system/deviceGroups", "<group id='g1' name='Site'><group id='g2' name='Floor 1' /></group>");
            store.SetElement("/system/devices/device[@id='d1']", "<url>rcpp://service:pw@127.0.0.1:1756</url><name>Entrance</name><group>g2</group><camera id='1'><name>Door</name></camera>");
            Assert.True(store.TryWriteSync());
            store.Disconnect();
        }

        private static void AssertDeviceInGroup(SystemDataFileClient store)
        {
            var devices = new SCDeviceCollection();
            devices.Create(store.GetElementAsNode("/system/devices"), null, false);
            var groups = new SCDeviceGroupCollection();
            groups.Create(store.GetElementAsNode("/system/deviceGroups"), null, false);

            SCDevice device = devices["d1"];
            Assert.NotNull(device);
            Assert.Equal("Entrance", device.Name);
            Assert.Equal("Door", device.GetCamera(1).Name);
            Assert.Equal("Floor 1", groups.GetGroup(device.Group).Name);
        }

        [Fact]
        public void AddedDeviceWithGroupIsFoundAfterReopen()
        {
            File.WriteAllText(m_file, Skeleton);
            AddDeviceInGroup(Open());

            var reopened = Open();
            Assert.False(reopened.IsEncrypted);
            AssertDeviceInGroup(reopened);
            reopened.Disconnect();
        }

        [Fact]
        public void EncryptedStoreKeepsDeviceAndHidesIt()
        {
            SecureString password = new SecureString();
            foreach (char c in "secret") password.AppendChar(c);
            SystemDataFileClient.Password = password;
            SystemDataFileClient.writeAes(m_file, Skeleton, password);
            AddDeviceInGroup(Open());

            Assert.DoesNotContain("Entrance", File.ReadAllText(m_file));
            var reopened = Open();
            Assert.True(reopened.IsEncrypted);
            AssertDeviceInGroup(reopened);
            reopened.Disconnect();
        }

        [Fact]
        public void StoreDevicesAreListedUnderTheirGroups()
        {
            File.WriteAllText(m_file, "<system><deviceGroups><group id='s' name='Site'><group id='f' name='Floor' /></group></deviceGroups>"
                + "<devices><device id='1'><name>A</name><group>f</group></device><device id='2'><name>B</name><group>s</group></device><device id='3'><name>C</name><group>f</group></device></devices></system>");
            var store = Open();
            var devices = new SCDeviceCollection();
            devices.Create(store.GetElementAsNode("/system/devices"), null, false);
            var groups = new SCDeviceGroupCollection();
            groups.Create(store.GetElementAsNode("/system/deviceGroups"), null, false);

            var site = groups.GetGroupsAsCNodes().Single();
            Assert.Equal("Site", site.Name);
            Assert.Equal("Floor", site.ChildNodes.Single().Name);
            Assert.Equal(new[] { "A", "C" }, devices.Elements.Where(d => d.Group == site.ChildNodes[0].ID).Select(d => d.Name));
            Assert.Equal(new[] { "B" }, devices.Elements.Where(d => d.Group == site.ID).Select(d => d.Name));
            store.Disconnect();
        }

        [Fact]
        public void WrongPasswordDoesNotOpenEncryptedStore()
        {
            SecureString password = new SecureString();
            foreach (char c in "secret") password.AppendChar(c);
            SystemDataFileClient.writeAes(m_file, Skeleton, password);
            SystemDataFileClient.Password = new SecureString();

            Assert.ThrowsAny<Exception>(() => Open());
        }

        [Fact]
        public void OutsideChangeIsPickedUp()
        {
            File.WriteAllText(m_file, Skeleton);
            var store = Open();
            var devices = new SCDeviceCollection();
            devices.Create(store.GetElementAsNode("/system/devices"), null, false);
            using (var changed = new ManualResetEventSlim())
            {
                store.ExternalDatabaseChanged += _ => changed.Set();
                Thread.Sleep(1100);
                File.WriteAllText(m_file, "<system><devices><device id='x'><name>Outside</name></device></devices></system>");

                Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
            }
            bool ok = false;
            Assert.Equal("Outside", store.GetElement("devices/device[@id='x']/name", ref ok));
            Assert.True(ok);
            Assert.True(devices.Update(store.GetElementAsNode("/system/devices"), true));
            Assert.Equal("Outside", devices["x"].Name);
            store.Disconnect();
        }
    }
}
