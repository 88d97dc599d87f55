/*
 * Resets a device's hardware and waits until it reports any status other than Unreachable.
 * CreateTask subscribes to statusChanged, starts the reset and a network scan, then waits on a
 * semaphore that the status handler releases once. On timeout it throws TimeoutException, on
 * cancellation WaitAsync throws, and either way the handler is unsubscribed before the exception
 * leaves.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public class DeviceReset : IDisposable
    {
        private CancellationToken m_ct;
        private IDevice m_device;
        private SemaphoreSlim m_semaphore = new SemaphoreSlim(0, 1);

        public DeviceReset(IDevice device, CancellationToken ct) {
            m_ct     = ct;
            m_device = device;
            // Cancelling the token unsubscribes the handler even while CreateTask is still
            // waiting.
            m_ct.Register(Dispose); // cleanup
        }

        public void Dispose() {
            // cancelled, cleanup
            m_device.statusChanged -= Device_statusChanged;
        }

        private void Cleanup() {
            m_device.statusChanged -= Device_statusChanged;
        }

        public async Task<DeviceReset> CreateTask(int timeoutMS = 60_000) {
            try {
                m_device.statusChanged += Device_statusChanged;
                m_device.ResetHardware(true);
                NetworkScanRcpPlusDevices.Scan();
                if (!await m_semaphore.WaitAsync(timeoutMS, m_ct)) {
                    throw new TimeoutException();
                }
            }
            catch (Exception) { 
                Cleanup();
                throw;
            }
            return this;
        }

        private void Device_statusChanged(IDevice device, DeviceStatus status) {
            if (status != DeviceStatus.Unreachable) {
                Cleanup();
                // The semaphore allows a single release; this check avoids a
                // SemaphoreFullException when several statuses arrive.
                if (m_semaphore.CurrentCount == 0) {
                    m_semaphore.Release();
                }
            }
        }
    }
}
