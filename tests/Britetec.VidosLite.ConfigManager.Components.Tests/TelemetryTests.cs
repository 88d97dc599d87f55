using System.Diagnostics;
using System.IO;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;
using Ixdalin.StoreManagerUI;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Components.Tests
{
    public class TelemetryTests
    {
        /// <summary>With no collector reachable, telemetry still opens, keeps the event in its local log and returns at once.</summary>
        [Fact]
        public void AuditEventIsKeptLocallyWithoutBlockingWhenNoCollectorRuns()
        {
            TestEnvironment.Ensure();
            Stopwatch watch = Stopwatch.StartNew();
            TelemetryLogger telemetry = TelemetryLogger.Instance;
            telemetry.Open();
            telemetry.Log(new AuditTrailEventArgs(new IAuditTrailTarget[0],
                new AuditTrailEventArgs.Event("scan_continuous", "Preferences", "General", "Scan", "checkbox", "Scan continuously", "1", "on")));
            telemetry.Close();

            Assert.True(watch.ElapsedMilliseconds < 5000, watch.ElapsedMilliseconds + " ms");
            Assert.Contains("scan_continuous", File.ReadAllText(TelemetryLogger.LogfilePathName));
        }
    }
}
