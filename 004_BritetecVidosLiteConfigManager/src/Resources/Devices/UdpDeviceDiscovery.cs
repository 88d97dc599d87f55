/*
 * Base for UDP discovery. Scan asks the subclass for jobs for each IPv4 address of the local
 * networks, hooks their done and error events, and starts them either at once or spread over
 * random delays. Subclasses parse results in OnDiscoveryJobDone and fill m_devices, and callers
 * drain that map with GetClearDevicesList. Callers poll JobsRunning and MaxJobTimeout to wait for
 * completion, and after Shutdown, Scan does nothing. m_discoveryJobs and m_devices each serve as
 * their own lock.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public abstract class UdpDeviceDiscovery
    {
        /// <summary>
        /// Serves both as each job's default timeout and as the upper bound of the random start
        /// delay.
        /// </summary>
        internal const int DefaultTimeout = 5000;

        protected List<IUdpDeviceDiscoveryJob> m_discoveryJobs = new List<IUdpDeviceDiscoveryJob>();
        protected Dictionary<string, NsDevice> m_devices = new Dictionary<string, NsDevice>();

        // Jobs whose delayed start has not run yet; they count as running.
        private int m_pendingDelayedJobs;

        protected volatile bool m_shutdown = false;

        public abstract IEnumerable<IUdpDeviceDiscoveryJob> CreateUdpDeviceDiscoveryJob(string ipAddressSrc, string mask);

        protected virtual bool IsUnicast => false;

        public bool JobsRunning
        {
            get
            {
                if (Volatile.Read(ref m_pendingDelayedJobs) > 0)
                {
                    return true;
                }

                // The list is scanned under its lock. A job counts as running only while its
                // socket is open, from Discover until CloseClient.
                if (m_discoveryJobs.Count > 0)
                {
                    lock (m_discoveryJobs)
                    {
                        foreach (IUdpDeviceDiscoveryJob job in m_discoveryJobs)
                        {
                            if (job.Running == true)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        public int MaxJobTimeout
        {
            get
            {
                lock (m_discoveryJobs)
                {
                    if (m_discoveryJobs.Count > 0)
                    {
                        // Gives the longest job timeout: for example 10000 after a large scan
                        // doubled them, or 5000 when there are no jobs.
                        return m_discoveryJobs.Max(j => j.Timeout);
                    }
                }

                return DefaultTimeout;
            }
        }

        public void Scan()
        {
            if (m_shutdown)
            {
                return;
            }

            // Jobs from the previous scan are unhooked and disposed first, so their late results
            // no longer reach this instance.
            ClearDiscoveryJobs();

            List<IUdpDeviceDiscoveryJob> createdDiscoveryJobs = [];

            lock (m_discoveryJobs)
            {
                // driver & resources targets
                foreach (NetUtil.NetworkInfo networkInfo in NetUtil.NetworkInfos)
                {
                    // Unicast subclasses skip interfaces with no default gateway, and only
                    // addresses that are valid IPv4 get jobs.
                    if (networkInfo.DefaultGateways.Count == 0 && IsUnicast == true)
                    {
                        continue;
                    }

                    foreach (NetUtil.NIAddress adresssInfo in networkInfo.Addresses)
                    {
                        if (string.IsNullOrEmpty(adresssInfo.Address))
                        {
                            continue;
                        }

                        if (NetUtil.IsValidIpAddressV4(adresssInfo.Address))
                        {
                            foreach (IUdpDeviceDiscoveryJob discoveryJob in CreateUdpDeviceDiscoveryJob(adresssInfo.Address, adresssInfo.SubnetMask))
                            {
                                discoveryJob.done += OnDiscoveryJobDone;
                                discoveryJob.error += OnDiscoveryJobError;
                                m_discoveryJobs.Add(discoveryJob);
                                createdDiscoveryJobs.Add(discoveryJob);
                            }
                        }
                    }
                }
            }

            // With more than 16 jobs, each gets a doubled timeout and starts after a random delay
            // of 1 to 4999 ms. For example, 20 jobs may start up to about 5 seconds apart and each
            // stays open for 10000 ms, so results arrive in several batches.
            if (createdDiscoveryJobs.Count > 16)
            {
                // Few updates in small chunks instead of one update after timeout.
                Random chunkDelay = new Random();

                foreach (var job in createdDiscoveryJobs)
                {
                    job.Timeout = DefaultTimeout * 2;
                    // The counter rises before the delay is scheduled and falls in finally, so a
                    // Discover call that throws still releases it.
                    Interlocked.Increment(ref m_pendingDelayedJobs);
                    Task.Delay(chunkDelay.Next(1, DefaultTimeout)).ContinueWith(_ =>
                    {
                        try
                        {
                            job.Discover();
                        }
                        finally
                        {
                            Interlocked.Decrement(ref m_pendingDelayedJobs);
                        }
                    });
                }

                return;
            }

            // Small scans start every job immediately on the calling thread.
            foreach (var job in createdDiscoveryJobs)
            {
                job.Discover();
            }
        }

        void ClearDiscoveryJobs()
        {
            lock (m_discoveryJobs)
            {
                foreach (IUdpDeviceDiscoveryJob discoveryJob in m_discoveryJobs)
                {
                    discoveryJob.done -= OnDiscoveryJobDone;
                    discoveryJob.error -= OnDiscoveryJobError;
                    discoveryJob.Dispose();
                }

                m_discoveryJobs.Clear();
            }
        }

        public virtual void Shutdown()
        {
            m_shutdown = true;
        }

        public List<NsDevice> GetClearDevicesList()
        {
            lock (m_devices)
            {
                List<NsDevice> newList = new List<NsDevice>();
                foreach (var item in m_devices)
                {
                    newList.Add(item.Value);
                }

                // Draining empties the map, so each stored device is returned by only one call.
                m_devices.Clear();
                return newList;
            }
        }

        /// <summary>
        /// Both handlers do nothing here, and subclasses override them to consume results.
        /// </summary>
        public virtual void OnDiscoveryJobDone(IUdpDeviceDiscoveryJob instance, List<byte[]> data)
        {
        }

        public virtual void OnDiscoveryJobError()
        {
        }
    }
}
