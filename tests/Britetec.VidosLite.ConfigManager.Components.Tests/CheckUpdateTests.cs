/*
 * Tests of the online update check and of the local firmware folder choice. The first two tests
 * point the OnlineUpdate ServerUrl setting at a LoopbackHttpServer that serves index.php with a
 * version list. They write the setting to AppConfig and to the settings cache, then wait up to ten
 * seconds for the static CheckUpdate.result callback to signal a ManualResetEventSlim. The third
 * test gives DeviceTools.FirmwareUpdateAvailable a set of folder names and an installed version
 * and checks which folder it picks.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Britetec.VidosLite.ConfigManager.OnlineUpdate;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using RemoteServiceStandIns;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Components.Tests
{
    /// <summary>
    /// The first two tests each assign the static CheckUpdate.result callback and the process-wide
    /// ServerUrl setting, so they depend on the assembly-wide ban on parallel tests.
    /// </summary>
    public class CheckUpdateTests
    {
        /// <summary>The update check asks the download server of the settings and reports a newer released version.</summary>
        [Fact]
        public void NewerVersionOnTheServerIsReported()
        {
            TestEnvironment.Ensure();
            using (var server = new LoopbackHttpServer())
            {
                // The listed version 99.1.0 must be above the running program's version for the
                // expected UpdateAvailable status.
                server.AddFile("/index.php", Encoding.UTF8.GetBytes(
                    "<CM><version1><file><name>ConfigManager</name><version>99.1.0</version><URL>u</URL></file></version1></CM>"), "text/xml");
                // as a preferences page saves it: into the file and the settings cache
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/ServerUrl", server.BaseUri.ToString());
                Settings.Settings.SendMessage("/config/ConfigManager/OnlineUpdate/ServerUrl", server.BaseUri.ToString());
                // Stays null if the callback never fires; the Wait timeout then fails the test
                // before status is compared.
                CheckUpdateStatus? status = null;
                var done = new ManualResetEventSlim();
                // The status is stored before Set, so once Wait returns the assignment has already
                // happened.
                CheckUpdate.result = s => { status = s; done.Set(); };

                // CheckTimeEn.Now asks the server at once, whatever the schedule settings hold,
                // and ShowDialogEn.None keeps any window from opening.
                CheckUpdate.Check(CheckUpdate.CheckTimeEn.Now, CheckUpdate.ShowDialogEn.None);

                Assert.True(done.Wait(10000));
                Assert.Equal(CheckUpdateStatus.UpdateAvailable, status);
            }
        }

        /// <summary>With the check at a set hour, a start in that hour checks when the last check was in the same hour of
        /// the day before.</summary>
        [Fact]
        public void ScheduledHourChecksAgainOnTheNextDay()
        {
            TestEnvironment.Ensure();
            using (var server = new LoopbackHttpServer())
            {
                server.AddFile("/index.php", Encoding.UTF8.GetBytes(
                    "<CM><version1><file><name>ConfigManager</name><version>99.1.0</version><URL>u</URL></file></version1></CM>"), "text/xml");
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/ServerUrl", server.BaseUri.ToString());
                Settings.Settings.SendMessage("/config/ConfigManager/OnlineUpdate/ServerUrl", server.BaseUri.ToString());
                // Read once, so the hour and the tick count come from the same instant. At 14:20,
                // for example, CheckTime is "14" and LastCheckTime holds the ticks of 14:20 the
                // day before.
                DateTime now = DateTime.Now;
                // CheckMode "1" selects the check at a set hour, which DependOnSettings then
                // evaluates.
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/CheckMode", "1");
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/CheckTime", now.Hour.ToString());
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/LastCheckTime", now.AddDays(-1).Ticks.ToString());
                var done = new ManualResetEventSlim();
                // Only the signal matters here: the test passes if a check runs and reports,
                // whatever its status.
                CheckUpdate.result = s => done.Set();
                try
                {
                    CheckUpdate.Check(CheckUpdate.CheckTimeEn.DependOnSettings, CheckUpdate.ShowDialogEn.None);

                    Assert.True(done.Wait(10000));
                }
                finally
                {
                    // Puts CheckMode back to "0" in AppConfig, so the scheduled mode set above
                    // does not carry into later starts and tests.
                    Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/CheckMode", "0");
                }
            }
        }

        /// <summary>Of the firmware folders newer than the installed version, the highest is offered, by its path and its version.</summary>
        [Fact]
        public void FirmwareUpdateNamesTheHighestNewerFolder()
        {
            // The folders are not created here; DirectoryInfo only holds the paths under the temp
            // drive's root.
            string folder = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "firmware");
            // Folder "7.10" comes first and "6.40" second. Both are newer than the installed
            // "05.0x", and the expected pick is the higher one, 7.10, at index 0.
            DirectoryInfo[] dirs = { new DirectoryInfo(Path.Combine(folder, "7.10")), new DirectoryInfo(Path.Combine(folder, "6.40")) };
            string newVersion = "", updatePath = "";

            Assert.True(DeviceTools.FirmwareUpdateAvailable(dirs, "05.0x", ref newVersion, ref updatePath));
            Assert.Equal(dirs[0].FullName, updatePath);
            // Only the ending ".7.10" is checked; whatever comes before it in newVersion is not
            // asserted.
            Assert.EndsWith(".7.10", newVersion);
        }
    }
}
