using System;
using System.IO;
using System.Linq;
using System.Security;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Xunit;

// The store file, its password and the system configuration collection are statics of the program:
// the tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Britetec.VidosLite.ConfigManager.SystemData.Tests
{
    /// <summary>The system database in the file vdb.xml, opened as the program opens it.</summary>
    public class FileStoreTests : IDisposable
    {
        private const string Skeleton = "<system><devices></devices></system>";
        private const string Folders = "<group id='g1' name='Site'><group id='g2' name='Floor 1' /></group>";

        public void Dispose()
        {
            SystemDataFileClient.Password = null;
        }

        private static void AddDeviceInFolder(SystemConfigFile config)
        {
            Assert.True(config.SetValue("/system/deviceGroups", Folders));
            var creator = new DeviceCreator(config.ID, DeviceTypes.GetType(""), new Url("rcpp://service:pw@127.0.0.1:2301"), "g2", false, false, true);
            DCEventArgs result = null;
            creator.completed += (dc, e) => result = e;
            creator.Start();
            StoreEnvironment.WaitFor(() => result != null);
            Assert.True(result.Success, result.ErrorMessage);
            config.Flush(true);
            config.Disconnect();
        }

        private static void AssertDeviceInFolder(SystemConfigFile config)
        {
            SCDevice device = config.GetDeviceByUrlID(StoreEnvironment.Id("rcpp://127.0.0.1:2301"));
            Assert.NotNull(device);
            Assert.Equal("g2", device.Group);
            Assert.Equal("Floor 1", config.SCDeviceGroupCollection.GetGroup(device.Group).Name);
            Assert.Equal("Site", config.SCDeviceGroupCollection.GetGroupsAsCNodes().Single().Name);
        }

        [Fact]
        public void DeviceAddedInFolderIsFoundAfterReopen()
        {
            AddDeviceInFolder(StoreEnvironment.Open(Skeleton));

            var reopened = StoreEnvironment.OpenExisting(StoreEnvironment.StorePath);
            Assert.Equal(SCDBEncryption.None, reopened.Encryption);
            AssertDeviceInFolder(reopened);
            reopened.Disconnect();
        }

        [Fact]
        public void FolderTakesANewName()
        {
            var config = StoreEnvironment.Open(Skeleton);
            Assert.True(config.SetValue("/system/deviceGroups", Folders));
            SCDeviceGroup folder = config.SCDeviceGroupCollection.GetGroup("g2");
            folder.Name = "Floor 2";
            Assert.Equal("Floor 2", folder.Name);
            config.Disconnect();
        }

        [Fact]
        public void EncryptedStoreKeepsDeviceAndHidesIt()
        {
            SecureString password = new SecureString();
            foreach (char c in "secret") password.AppendChar(c);
            SystemDataFileClient.Password = password;
            SystemDataFileClient.writeAes(StoreEnvironment.StorePath, Skeleton, password);
            AddDeviceInFolder(StoreEnvironment.Open(null));

            Assert.DoesNotContain("Floor 1", File.ReadAllText(StoreEnvironment.StorePath));
            var reopened = StoreEnvironment.OpenExisting(StoreEnvironment.StorePath);
            Assert.Equal(SCDBEncryption.AES, reopened.Encryption);
            AssertDeviceInFolder(reopened);
            reopened.Disconnect();
        }

        [Fact]
        public void WrongPasswordDoesNotOpenEncryptedStore()
        {
            SecureString password = new SecureString();
            foreach (char c in "secret") password.AppendChar(c);
            SystemDataFileClient.writeAes(StoreEnvironment.StorePath, Skeleton, password);
            SystemDataFileClient.Password = new SecureString();

            var config = (SystemConfigFile)SystemConfigCollection.CreateInstanceOfDefaultDatabase(true);
            config.Connect();
            Assert.False(config.IsDBOpen);
        }

        [Fact]
        public void OutsideChangeIsPickedUp()
        {
            var config = StoreEnvironment.Open(Skeleton);
            bool external = false;
            config.scDBChanged += (id, e) => external |= e.Action == SCDBChangedEventArgs.ActionEn.ChangedByExternal;
            System.Threading.Thread.Sleep(1100);
            File.WriteAllText(config.ID, "<system><devices><device id='x'><url>rcpp://127.0.0.1:2302</url><name>Outside</name></device></devices></system>");

            StoreEnvironment.WaitFor(() => external && config.GetDeviceByUrlID(StoreEnvironment.Id("rcpp://127.0.0.1:2302")) != null);
            Assert.Equal("Outside", config.GetDeviceByUrlID(StoreEnvironment.Id("rcpp://127.0.0.1:2302")).Name);
            // the device reaches the program's devices, as the store's devices do when it opens
            Assert.NotNull(DeviceManager.GetDeviceByUrlID(StoreEnvironment.Id("rcpp://127.0.0.1:2302")));
            config.Disconnect();
        }

        [Fact]
        public void BackupsRotateAndRestore()
        {
            var config = StoreEnvironment.Open(Skeleton);
            string first = File.ReadAllText(config.ID);
            Assert.True(config.MakeBackup());
            config.SetValue("/system/devices/device[@id='b']/name", "Second");
            config.Flush(true);
            File.SetLastWriteTime(config.ID, DateTime.Now.AddMinutes(1));
            Assert.True(config.MakeBackup());
            config.Disconnect();

            Assert.Equal(first, File.ReadAllText(config.ID + ".backup2"));
            Assert.Contains("Second", File.ReadAllText(config.ID + ".backup1"));
            Assert.True(SystemConfigFile.RestoreBackup(config.ID + ".backup2"));
            Assert.Equal(first, File.ReadAllText(config.ID));
            Assert.False(SystemConfigFile.RestoreBackup(config.ID + ".backup9"));
        }
    }
}
