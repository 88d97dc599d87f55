using System;
using System.IO;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Components.Tests
{
    public class SealCheckTests
    {
        /// <summary>A device with firmware that reports its seal (only the version and MAC the check reads are fixed here).</summary>
        private sealed class SealingDevice : RcppDevice
        {
            public SealingDevice() : base(DeviceType.Unknown, "camera", new Url("http://127.0.0.1:2701"))
            {
            }

            public override uint SWVersionInt => 0x0700;
            /// <summary>
            /// Must equal the MAC of the backup entry saved below, so the check can pair this
            /// device with the stored seal.
            /// </summary>
            public override string MacAddress => "00-07-5F-00-00-01";
        }

        /// <summary>A device whose seal is no longer set while a backup in the repository holds one is flagged broken.</summary>
        [Fact]
        public void SealStoredInBackupButGoneOnDeviceIsBroken()
        {
            TestEnvironment.Ensure();
            string repository = Path.Combine(TestEnvironment.Root, "repository");
            Directory.CreateDirectory(repository);
            // Points the program's repository setting at the same folder the backup is saved to.
            Config.ConfigurationRepositoryPath = repository;
            var backup = new BackupData(repository);
            backup.Add(new DeviceBackupData { MAC = "00-07-5F-00-00-01", SealStatus = 1, SealSetTimestamp = new DateTime(2026, 1, 2) });
            Assert.True(backup.Save());

            // Initialises the device type table only if another test has not filled it already.
            if (DeviceTypes.DeviceTypeInfo.Count == 0) DeviceTypes.Init();
            CMSecurity.SealIntegrity? result = null;
            string error = null;
            // The callback may run after CheckSealIntegrity returns, so the test blocks on this
            // event instead of reading result at once.
            var done = new ManualResetEventSlim();
            CMSecurity.CheckSealIntegrity(new SealingDevice(), (s, e) => { result = s; error = e; done.Set(); }, false);

            // A false return means the callback did not fire within 10000 ms, which fails the test
            // before result is checked.
            Assert.True(done.Wait(10000));
            Assert.Equal(CMSecurity.SealIntegrity.Broken, result);
            Assert.Contains("no more set", error);
        }
    }
}
