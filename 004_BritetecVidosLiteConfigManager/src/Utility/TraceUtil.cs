/*
 * Writes
 * warnings and caught exceptions to the .NET trace listeners.
 */
using System;
using System.Diagnostics;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class TraceUtil
    {
        public static void TraceWarning(string message)
        {
            Trace.TraceWarning(message);
        }

        public static void TraceException(Exception e)
        {
            Trace.TraceError(e?.ToString());
        }
    }
}
