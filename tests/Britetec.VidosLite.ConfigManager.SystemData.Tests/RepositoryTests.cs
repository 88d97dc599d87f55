/*
 * Checks that settings snapshots and backup metadata are written so their plain text cannot be
 * found in the file, and that reading them back returns the original values. The snapshot test
 * uses its own temporary file and deletes it afterwards. The backup test needs the shared program
 * environment so that the repository path is set.
 */
using System;
using System.IO;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.SystemData.Tests
{
    /// <summary>The configuration repository: backups and settings snapshots, kept encrypted and read back.</summary>
    public class RepositoryTests
    {
        [Fact]
        public void SettingsSnapshotIsSavedEncryptedAndReadBack()
        {
            // A fresh GUID in the name keeps repeated or parallel runs from sharing a file.
            string file = Path.Combine(Path.GetTempPath(), "snap_" + Guid.NewGuid().ToString("N") + ".info");
            try
            {
                var snap = new SettingsSnap { ["/config/name"] = "Entrance camera" };
                Assert.True(snap.Save(file));
                Assert.DoesNotContain("Entrance", File.ReadAllText(file));

                Assert.True(SettingsSnap.TryRead(file, out SettingsSnap read));
                Assert.Equal("Entrance camera", read["/config/name"]);
                // A path that does not exist must make TryRead return false rather than throw.
                Assert.False(SettingsSnap.TryRead(file + ".missing", out _));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SavedBackupIsListedInTheRepository()
        {
            StoreEnvironment.Ensure();
            Directory.CreateDirectory(Config.ConfigurationRepositoryPath);
            var backup = new BackupData(Config.ConfigurationRepositoryPath) { Message = "before upgrade" };
            Assert.True(backup.Save());
            Assert.DoesNotContain("before upgrade", File.ReadAllText(Path.Combine(backup.Directory, "meta_data.info")));

            // Single fails if the saved backup's directory is listed zero times or more than once.
            var listed = BackupData.BackupsByFile.Single(b => b.Key == backup.Directory).Value;
            Assert.Equal("before upgrade", listed.Message);
            Assert.Equal(backup.Author, listed.Author);
        }
    }
}
