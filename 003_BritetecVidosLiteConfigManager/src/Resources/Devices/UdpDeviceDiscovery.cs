/*
 * Runs UDP discovery jobs across every local IPv4 address and tracks their progress. Scan disposes
 * the previous jobs and asks the subclass for jobs for each valid address, skipping gateway-less
 * interfaces in unicast mode. It wires each job's done and error events to virtual handlers, then
 * starts the jobs: at once when there are 16 or fewer, otherwise each after a random delay.
 * JobsRunning stays true while delayed starts are pending or any job reports Running.
 * GetClearDevicesList returns and empties the m_devices map under its lock. Shutdown only makes
 * later Scan calls return at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices;

public abstract class UdpDeviceDiscovery
{
    internal const int DefaultTimeout = 5000;

    protected volatile bool m_shutdown;

    protected List<IUdpDeviceDiscoveryJob> m_discoveryJobs = new List<IUdpDeviceDiscoveryJob>();
    protected Dictionary<string, NsDevice> m_devices = new Dictionary<string, NsDevice>();
    /// <summary>
    /// Counts jobs scheduled through Task.Delay whose Discover call has not yet returned, so
    /// JobsRunning does not report idle before those jobs have even started.
    /// </summary>
    private int m_pendingDelayedJobs;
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
            if (m_discoveryJobs.Count == 0)
            {
                return false;
            }
            lock (m_discoveryJobs)
            {
                foreach (var item in m_discoveryJobs)
                {
                    if (item.Running)
                    {
                        return true;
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
                    // Gives the longest timeout of the current jobs, for example 10000 after a
                    // scan that used delayed starts.
                    return m_discoveryJobs.Max(j => j.Timeout);
                }

                // With no jobs, the default of 5000 ms is returned.
                return DefaultTimeout;
            }
        }
    }

    public void Scan()
    {
        if (m_shutdown)
        {
            return;
        }
        // Old jobs are unsubscribed and disposed first, which closes their sockets before new jobs
        // bind to the same addresses.
        ClearDiscoveryJobs();

        var newJobs = new List<IUdpDeviceDiscoveryJob>();
        lock (m_discoveryJobs)
        {
            foreach (var networkInfo in NetUtil.NetworkInfos)
            {
                // Unicast subclasses skip interfaces with no default gateway; multicast scans use
                // all of them.
                if (networkInfo.DefaultGateways.Count == 0 && IsUnicast)
                {
                    continue;
                }

                foreach (var addressV4 in networkInfo.Addresses)
                {
                    if (string.IsNullOrEmpty(addressV4.Address))
                    {
                        continue;
                    }

                    if (!NetUtil.IsValidIpAddressV4(addressV4.Address))
                    {
                        continue;
                    }

                    foreach (var discoveryJob in CreateUdpDeviceDiscoveryJob(addressV4.Address, addressV4.SubnetMask))
                    {
                        discoveryJob.done += OnDiscoveryJobDone;
                        discoveryJob.error += OnDiscoveryJobError;
                        m_discoveryJobs.Add(discoveryJob);
                        newJobs.Add(discoveryJob);
                    }
                }
            }
        }

        // For example, 20 jobs each get a 10000 ms timeout and a start delay from Random.Next(1,
        // 5000), that is 1 to 4999 ms, which spreads their sends over about five seconds.
        if (newJobs.Count > 16)
        {
            var r = new Random();
            foreach (var job in newJobs)
            {
                job.Timeout = 10000;
                var maxMs = r.Next(1, UdpDeviceDiscovery.DefaultTimeout);
                Interlocked.Increment(ref m_pendingDelayedJobs);
                Task.Delay(maxMs).ContinueWith(_ =>
                {
                    try
                    {
                        job.Discover();
                    }
                    finally
                    {
                        // The decrement is in finally, so the pending counter still drops when
                        // Discover throws.
                        Interlocked.Decrement(ref m_pendingDelayedJobs);
                    }
                });
            }
        }
        else
        {
            foreach (var job in newJobs)
            {
                // Small scans start synchronously on the calling thread and keep each job's own
                // timeout.
                job.Discover();
            }
        }
    }

    private void ClearDiscoveryJobs()
    {
        lock (m_discoveryJobs)
        {
            foreach (var discoveryJob in m_discoveryJobs)
            {
                // Unsubscribing matters because Dispose does not stop a job's pending timeout
                // continuation, which still raises done; detached jobs can no longer reach the
                // handlers.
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
            List<NsDevice> list = new List<NsDevice>();
            foreach (KeyValuePair<string, NsDevice> device in m_devices)
            {
                list.Add(device.Value);
            }
            m_devices.Clear();
            return list;
        }
    }

    /// <summary>
    /// Both handlers do nothing by default; subclasses override them to process the replies or
    /// react to errors.
    /// </summary>
    public virtual void OnDiscoveryJobDone(IUdpDeviceDiscoveryJob instance, List<byte[]> data)
    {
    }

    public virtual void OnDiscoveryJobError()
    {
    }
}
