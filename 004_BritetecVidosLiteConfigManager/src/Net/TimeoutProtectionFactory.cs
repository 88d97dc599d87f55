/*
 */
using System;
using System.Threading;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>Creates the timeout guard of a request (see TimeoutProtection).</summary>
    internal static class TimeoutProtectionFactory
    {
        /// <summary>
        /// Each call starts a new guard whose timer begins at once. The caller disposes it when the
        /// request ends, which stops that timer.
        /// </summary>
        public static ITimeoutProtection Create(TimeSpan timeout, CancellationToken token, AdvHttpClient.Response callback, AdvHttpClientResponse response)
        {
            return new TimeoutProtection(timeout, token, callback, response);
        }
    }
}
