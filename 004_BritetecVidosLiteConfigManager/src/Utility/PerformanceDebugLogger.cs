/*
 * Timing marks of slow
 * jobs (grid view load/save, network scan). Each mark is written to the debug output with the
 * milliseconds since the program's first mark and its source.
 */
using System.Diagnostics;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class PerformanceDebugLogger
    {
        public enum PerformanceLoggerSource
        {
            GridView,
            Other
        }

        private static readonly Stopwatch s_watch = Stopwatch.StartNew();

        public static void Log(string message, PerformanceLoggerSource source)
        {
            Debug.WriteLine(string.Format("{0,8} ms [{1}] {2}", s_watch.ElapsedMilliseconds, source, message));
        }
    }
}
