/*
 * Keeps a process-wide registry of E-series storage systems found on the network, keyed by serial
 * number, and turns those seen online into NsDevice entries. A timer calls UpdateTimer_Elapsed,
 * which scans only after Start. Scan runs ScanThread on a fresh thread, which creates the
 * discoverer on first use, marks every known storage offline and starts a network scan. The
 * discoverer reports each response to OnStorageDetected, which adds or updates the entry. Shutdown
 * sets a flag that stops further scans and detections and disposes the discoverer. Registry access
 * is serialized by locking the dictionary itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    ///   Scan for MivoTra storage (E-series).
    /// </summary>
    public class NetworkScanESeriesDevice
    {
        /// <summary>
        /// Pairs the latest discovery data of one storage with whether it answered in the current
        /// scan round.
        /// </summary>
        class Discovery
        {
            public DiscoveredStorage Storage;
            public bool Online;

            public Discovery(DiscoveredStorage d)
            {
                Storage = d;
                // New entries start offline; OnStorageDetected decides when they become online.
                Online = false;
            }
        }

        /// <summary>
        /// Created lazily in ScanThread under m_discovererLock and released by Shutdown.
        /// </summary>
        private static ESeriesDiscoverer m_discoverer = null;
        private static object m_discovererLock = new object();
        /// <summary>
        /// Declared volatile so the flag set by Shutdown is seen at once by the scan thread and by
        /// the discoverer callbacks.
        /// </summary>
        private static volatile bool m_shutdown = false;
        private static System.Threading.Thread m_scanThread = null;

        /// <summary>
        /// Gates only the timer path; a direct call to Scan still runs while this is false.
        /// </summary>
        private static bool m_enabled = false;

        /// <summary>
        /// Keyed by serial number so responses from several addresses of one storage merge into a
        /// single entry. The dictionary also serves as the lock object.
        /// </summary>
        private static Dictionary<string, Discovery> m_storages = new Dictionary<string, Discovery>();

        private static Dictionary<string, Discovery> Storages {  get { return m_storages; } }

        /// <summary>
        /// Start scanning for new devices
        /// </summary>
        public static void Start()
        {
            // After Shutdown, Start has no effect, so scanning can't be enabled again.
            if (m_shutdown)
                return;
            m_enabled = true;
        }

        /// <summary>
        /// Stop scanning for new devices
        /// </summary>
        public static void Stop()
        {
            m_enabled = false;
        }

        /// <summary>
        /// Force an immediate scan for new devices
        /// </summary>
        public static void Scan()
        {
            if (m_shutdown)
                return;

            // A scan that is still running is aborted before a new thread starts, so a new scan
            // replaces it instead of running beside it.
            if (m_scanThread != null && m_scanThread.ThreadState == ThreadState.Running)
                m_scanThread.Abort();
            m_scanThread = new System.Threading.Thread(ScanThread);
            m_scanThread.Start();
        }

        public static void Shutdown()
        {
            m_shutdown = true;
            Stop();
            lock (m_discovererLock)
            {
                if (m_discoverer != null)
                {
                    // The discoverer is disposed on a thread-pool task, so Shutdown returns
                    // without waiting for the disposal.
                    Task.Run(() =>
                    {
                        var discoverer = m_discoverer;
                        m_discoverer = null;
                        discoverer.Dispose();
                    });
                }
            }

            if (m_scanThread != null && m_scanThread.ThreadState == ThreadState.Running)
                m_scanThread.Abort();
        }

        /// <summary>
        /// List all discovered devices
        /// </summary>
        public static  List<NsDevice> Devices
        {
            get
            {
                // Under the registry lock, each read builds a new NsDevice for every online
                // storage. Storages not confirmed online are left out.
                lock(Storages)
                {
                    return Storages.Values
                        .Where(v=>v.Online)
                        .Select(s => CreateAddNsDevice(s.Storage)).ToList();
                }
            }
        }

        private static NsDevice CreateAddNsDevice(DiscoveredStorage discoveredStorage)
        {
            var device = new NsDevice(Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.IscsiE_UnknownSeries);
            device.DeviceClassType = DeviceClassType.Iscsi;
            // If both addresses are known, the IPv4 address wins because it is assigned after the
            // bracketed IPv6 one.
            if (!string.IsNullOrEmpty(discoveredStorage.ipv6))
            {
                device.URL.IpAddress = "[" + discoveredStorage.ipv6 + "]";
            }
            if (!string.IsNullOrEmpty(discoveredStorage.ip))
            {
                device.URL.IpAddress = discoveredStorage.ip;
            }
            // The device URL becomes an iSCSI URL on port 3260, the standard iSCSI port, replacing
            // the URL that held only the address.
            var url = new Url("iscsi://" + Net.NetUtil.GetFormattedIPv4IPv6Address(device.URL.IpAddress) + ":3260");
            device.URL = url;
            // The MAC is looked up in the ARP table only when none is set; if the lookup fails, it
            // stays empty.
            if (string.IsNullOrEmpty(device.MacAddress))
            {
                string sMac = "";
                if (ArpTable.GetMAC(device.URL.IpAddress, out sMac))
                    device.MacAddress = sMac;
            }
            device.Name = discoveredStorage.userlabel;
            device.IscsiDeviceType = Mivotra.StoreManagerUI.ISCSIDeviceType.NetApp_UnknownESeries;
            device.SerialNumber = discoveredStorage.serialNumber;
            if (Logging.CmLog.Active.HasFlag(Logging.LoggingCategory.DiscoveryESeries))
                Logging.CmLog.Log(Logging.LoggingCategory.DiscoveryESeries,
                    $"NetworkScanESeriesDevice: Added to DeviceList: " +
                    $"IP=\"{device.URL.IpAddress}\"  " +
                    $"Name=\"{device.Name}\"  " +
                    $"NvsramVersion=\"{discoveredStorage.nvsramVersion}\"  " +
                    $"SerialNumber=\"{discoveredStorage.serialNumber}\""
                    );
            return device;
        }

        /// <summary>
        /// Called by the timer after the interval
        /// </summary>
        public static void UpdateTimer_Elapsed(object source, ElapsedEventArgs e)
        {
            // Timer ticks start a scan only between Start and Stop.
            if (!m_enabled)
                return;
            Scan();
        }

        /// <summary>
        /// Scan for new devices
        /// </summary>
        private static void ScanThread()
        {
            if (m_shutdown)
                return;
            lock (m_discovererLock)
            {
                // Created once and reused for later scans. The detection handler is attached only
                // at creation, so it is never subscribed twice.
                if (m_discoverer == null)
                {
                    m_discoverer = new ESeriesDiscoverer();
                    m_discoverer.ResponseReceived += new NetworkScanDelegate(OnStorageDetected);
                }
                lock (Storages)
                {
                    // Mark all entries as offline for now.
                    // During the scan, each detected device will be marked as online.
                    foreach (var val in Storages.Keys)
                    {
                        // Changing Online on the values while iterating the keys is allowed
                        // because the dictionary itself is not modified.
                        Storages[val].Online = false;
                    }
                }

                // This call runs while m_discovererLock is held, so Shutdown blocks on that lock
                // until it returns.
                m_discoverer.scanNetwork(3);
            }
        }
        private static void OnStorageDetected(DiscoveredStorage storage)
        {
            if (m_shutdown)
                return;
            lock (Storages)
            {
                Discovery d;
                // A storage seen for the first time is added with Online false. Only a later
                // detection of an already known serial number sets Online to true.
                if (!Storages.TryGetValue(storage.serialNumber, out d))
                {
                    d = new Discovery(storage);
                    Storages.Add(storage.serialNumber, d);
                }
                else
                {
                    d.Online = true;
                }
                var storage2 = d?.Storage;
                // The log shows the IPv4 address, or the IPv6 one when there is no IPv4 address.
                string src = storage.ip;
                if (string.IsNullOrEmpty(src))
                    src = storage.ipv6;
                if (Logging.CmLog.Active.HasFlag(Logging.LoggingCategory.DiscoveryESeries))
                    Logging.CmLog.Log(Logging.LoggingCategory.DiscoveryESeries,
                        $"NetworkScanESeriesDevice: Detected: " +
                        $"IP=\"{src}\"  " +
                        $"Name=\"{storage.userlabel}\"  " +
                        $"NvsramVersion=\"{storage.nvsramVersion}\"  " +
                        $"SerialNumber=\"{storage.serialNumber}\""
                        );

                if (storage2 != null)
                {
                    if (!string.IsNullOrEmpty(storage.ip))
                    {
                        if (string.IsNullOrEmpty(storage2.ip) || string.Compare(storage2.ip, storage.ip) > 0)
                            storage2.ip = storage.ip;
                    }

                    if (!string.IsNullOrEmpty(storage.ipv6))
                    {
                        if (string.IsNullOrEmpty(storage2.ipv6) || string.Compare(storage2.ipv6, storage.ipv6) > 0)
                            storage2.ipv6 = storage.ipv6;
                    }
                }
            }
        }
    }

}
