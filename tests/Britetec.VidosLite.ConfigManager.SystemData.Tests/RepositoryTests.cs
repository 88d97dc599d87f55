using System;
using System.IO;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.SystemData.Tests
{
    /// <summary>Settings snapshots of the configuration repository are kept encrypted and read back.</summary>
    public class RepositoryTests
    {
        [Fact]
        public void SettingsSnapshotIsSavedEncryptedAndReadBack()
        {
            string file = Path.Combine(Path.GetTempPath(), "snap_" + Guid.NewGuid().ToString("N") + ".info");
            try
            {
                var snap = new SettingsSnap { ["/config/name"] = "Entrance camera" };
                Assert.True(snap.Save(file));
                Assert.DoesNotContain("Entrance", File.ReadAllText(file));

                Assert.True(SettingsSnap.TryRead(file, out SettingsSnap read));
                Assert.Equal("Entrance camera", read["/config/name"]);
                Assert.False(SettingsSnap.TryRead(file + ".missing", out _));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
