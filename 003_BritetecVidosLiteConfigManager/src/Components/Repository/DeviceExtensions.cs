using System;
using System.Threading;
using System.Threading.Tasks;

using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Controls;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public static class DeviceExtensions
    {
        /// <summary>
        /// Attempts to discover a device within the specified timeout.
        /// </summary>
        /// <param name="device">The device to discover.</param>
        /// <param name="timeoutMs">Maximum time to wait for discovery in milliseconds. Default: 200,000 ms (200 seconds).</param>
        /// <param name="ct">Optional cancellation token for external cancellation.</param>
        /// <returns>True if device is discovered, false if timeout expires or cancellation is requested.</returns>
        public static async Task<bool> DiscoverAsync(this IDevice device, int timeoutMs = 200000, int pingIntervalMs = 5000, CancellationToken ct = default(CancellationToken))
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            // Create a linked CTS: cancel if external ct cancels OR timeout expires
            using (var timeoutCts = new CancellationTokenSource(timeoutMs))
            using (var combinedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token))
            {
                var combinedToken = combinedCts.Token;
                device.KeepDeviceInDeviceManagerWhileUnreachable = true;
                try {
                    return await PerformDiscoveryLoopAsync(device, pingIntervalMs, combinedToken)
                                .ConfigureAwait(false);
                } catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested && !ct.IsCancellationRequested) {
                    // Timeout - return false
                    return false;
                } finally {
                    device.KeepDeviceInDeviceManagerWhileUnreachable = false;
                }

            }

        }

        /// <summary>
        /// Core discovery loop that pings the device periodically.
        /// </summary>
        private static async Task<bool> PerformDiscoveryLoopAsync(
            IDevice device,
            int pingIntervalMs,
            CancellationToken ct)
        {
            // Initial delay to let device manager discover the device
            await Task.Delay(pingIntervalMs * 2, ct); // Use same token - propagates cancellation immediately
            
            while (!ct.IsCancellationRequested)
            {
                if (await PingDeviceAsync(device, ct)) {
                    return true; // Device is responsive
                }
                device.ZombieTTL = 99;
                // Wait before next ping attempt
                try {
                    await Task.Delay(pingIntervalMs, ct);
                } catch (OperationCanceledException) {
                    // Cancellation requested
                    break;
                }
            }
            
            return false; // Cancelled or timeout
        }

        /// <summary>
        /// Pings the device with a 2-second timeout.
        /// </summary>
        private static async Task<bool> PingDeviceAsync(IDevice device, CancellationToken ct)
        {
            var pingTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            
            using (ct.Register(() => pingTcs.TrySetCanceled()))
            // Create a 2-second timeout for this specific ping
            using (var pingTimeout = new Timer(_ => pingTcs.TrySetResult(false),
                                            null, 2000, Timeout.Infinite)) {
                try
                {
                    var options = new ValueOptions((id, value, responseOptions) =>
                    {
                        try
                        {
                            bool isResponsive =
                                !responseOptions.Error &&
                                value is bool isDeviceReachable &&
                                isDeviceReachable;
                            
                            pingTcs.TrySetResult(isResponsive);
                        }
                        catch (Exception ex)
                        {
                            pingTcs.TrySetException(ex);
                        }
                    }, null)
                    {
                        ReadTimeout = 2000
                    };
                    
                    device.Ping(PingProtocolEn.Default, options);
                }
                catch (Exception ex)
                {
                    pingTcs.TrySetException(ex);
                }
                
                // Wait for ping response or 2-second timeout
                return await pingTcs.Task.ConfigureAwait(false);
            }
        }

    }
}
