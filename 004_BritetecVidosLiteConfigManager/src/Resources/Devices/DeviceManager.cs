/*
 * Keeps one lock-guarded list of the devices the program knows, and each lookup filters a copied
 * array instead of the live list. Add, Remove and Replace hook or unhook each device's status and
 * property events, which are raised again as this class's static events, and report added or
 * removed devices in batches. While collecting is switched on, added devices wait for
 * SendEventsDeviceAdded. LoadInitialValues counts outstanding loads over all devices and reports
 * one combined result. Devices whose type became known are queued and checked against the database
 * together after a 1 s pause in additions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// The program's list of known devices: lookup by URL, address, MAC or domain name, device
    /// events forwarded to one place, and batch loads of initial values.
    /// </summary>
    public static class DeviceManager
    {
        /// <summary>
        /// Result of a batch load for LoadInitialValues: true when every device's load succeeded.
        /// </summary>
        public delegate void InitialValuesReceivedEvent(bool succeeded);

        /// <summary>
        /// s_devices is also the lock object for every read or write of the list.
        /// s_collectedDevices holds added devices until SendEventsDeviceAdded reports them.
        /// </summary>
        private static readonly List<IDevice> s_devices = new List<IDevice>();
        private static readonly List<IDevice> s_collectedDevices = new List<IDevice>();

        public static event Device.StatusChangedEvent statusChanged;
        public static event Action<IDevice, DBProperty> devicePropertyChanged;
        public static event Action<IDevice> deviceIsOnline;
        public static event Action<IDevice, IDevice> deviceReplaced;
        public static event Action<IEnumerable<IDevice>> deviceAdded;
        public static event Action<IEnumerable<IDevice>> deviceRemoved;

        /// <summary>The GUI thread, on which device answers for the screens are handed on.</summary>
        public static ISynchronizeInvoke SynchronizingObject => Settings.Settings.GuiThreadSynchronizingObject;

        /// <summary>While set, Add collects added devices; SendEventsDeviceAdded raises one event for all of them.</summary>
        public static bool CollectDevicesInsteadOfSendDeviceAddedEvent { get; set; }

        /// <summary>
        /// Each enumeration works on a fresh array, so later Add or Remove calls do not change it
        /// while it is being walked.
        /// </summary>
        public static IEnumerable<IDevice> Devices => GetDevicesArr();

        public static IDevice[] GetDevicesArr()
        {
            lock (s_devices)
            {
                return s_devices.ToArray();
            }
        }

        public static bool ContainsDevice(IDevice device)
        {
            lock (s_devices)
            {
                return s_devices.Contains(device);
            }
        }

        public static void Add(IDevice device)
        {
            Add(new[] { device });
        }

        public static void Add(IEnumerable<IDevice> devices)
        {
            List<IDevice> added = new List<IDevice>();
            lock (s_devices)
            {
                foreach (IDevice device in devices)
                {
                    // Null entries and devices already listed are skipped. A device added twice is
                    // therefore hooked only once; a second subscription would raise each of its
                    // events twice.
                    if (device != null && !s_devices.Contains(device))
                    {
                        s_devices.Add(device);
                        ConnectEvents(device);
                        added.Add(device);
                    }
                }
            }
            // Events are raised outside the lock, and only when at least one device was new.
            if (added.Count == 0)
            {
                return;
            }
            if (CollectDevicesInsteadOfSendDeviceAddedEvent)
            {
                lock (s_collectedDevices)
                {
                    s_collectedDevices.AddRange(added);
                }
            }
            else
            {
                deviceAdded?.Invoke(added);
            }
        }

        public static void SendEventsDeviceAdded()
        {
            IDevice[] added;
            lock (s_collectedDevices)
            {
                // Copying and clearing under one lock puts a device added at the same moment into
                // the next batch, never into two batches.
                added = s_collectedDevices.ToArray();
                s_collectedDevices.Clear();
            }
            if (added.Length > 0)
            {
                deviceAdded?.Invoke(added);
            }
        }

        public static void Remove(IDevice device)
        {
            Remove(new[] { device });
        }

        public static void Remove(IEnumerable<IDevice> devices)
        {
            List<IDevice> removed = new List<IDevice>();
            lock (s_devices)
            {
                // The input is turned into a list before the loop, so a lazy query over the
                // devices is evaluated once, before entries are removed.
                foreach (IDevice device in devices.ToList())
                {
                    // Remove returns false for a device that is not listed. Such a device is
                    // neither unhooked nor reported.
                    if (device != null && s_devices.Remove(device))
                    {
                        DisconnectEvents(device);
                        removed.Add(device);
                    }
                }
            }
            if (removed.Count > 0)
            {
                deviceRemoved?.Invoke(removed);
            }
        }

        /// <summary>Puts newDevice in the place of oldDevice (a device whose real type became known).</summary>
        public static void Replace(IDevice oldDevice, IDevice newDevice)
        {
            lock (s_devices)
            {
                // An oldDevice that is not listed leaves everything unchanged and raises no event.
                // Otherwise newDevice takes the same position in the list, and the forwarded
                // events move with it.
                int ix = s_devices.IndexOf(oldDevice);
                if (ix < 0)
                {
                    return;
                }
                DisconnectEvents(oldDevice);
                s_devices[ix] = newDevice;
                ConnectEvents(newDevice);
            }
            deviceReplaced?.Invoke(oldDevice, newDevice);
        }

        public static void ReplaceURL(IDevice device, Url url)
        {
            url.Use(u => device.URL.ParseUrl(u, true));
        }

        public static void ConnectEvents(IDevice device)
        {
            if (device == null)
            {
                return;
            }
            device.statusChanged += OnStatusChanged;
            device.propertyChanged += OnPropertyChanged;
        }

        public static void DisconnectEvents(IDevice device)
        {
            if (device == null)
            {
                return;
            }
            device.statusChanged -= OnStatusChanged;
            device.propertyChanged -= OnPropertyChanged;
        }

        /// <summary>
        /// Loads the initial values of every device; onTaskFinished gets true when all loads ended
        /// Complete or PartialComplete (on the synchronizing object's thread), onProgress is called after each device.
        /// </summary>
        public static void LoadInitialValues(IEnumerable<IDevice> devices, LoadInitialValuesMode mode, InitialValuesReceivedEvent onTaskFinished = null, Action onProgress = null)
        {
            // Nulls and repeated devices are dropped, so each device is loaded and counted once.
            // An empty input reports true at once.
            List<IDevice> list = devices.Where(d => d != null).Distinct().ToList();
            if (list.Count == 0)
            {
                onTaskFinished?.Invoke(true);
                return;
            }
            int pending = list.Count;
            bool allSucceeded = true;
            foreach (IDevice device in list)
            {
                // The handler is declared before it is assigned so that the lambda can unsubscribe
                // itself. Its first answer removes it, so a later load of the same device is not
                // counted again.
                Device.InitialValuesReceivedEvent handler = null;
                handler = (d, succeeded) =>
                {
                    d.initialValuesReceived -= handler;
                    allSucceeded &= succeeded;
                    onProgress?.Invoke();
                    // Only the answer that takes pending to 0 reports. Example: three devices
                    // answering true, false, true take pending 3→2→1→0, and onTaskFinished gets
                    // false.
                    if (System.Threading.Interlocked.Decrement(ref pending) == 0 && onTaskFinished != null)
                    {
                        // the callers build views with the result (a selection's pages): they get it on the GUI thread
                        if (SynchronizingObject != null && SynchronizingObject.InvokeRequired)
                            SynchronizingObject.BeginInvoke(onTaskFinished, new object[] { allSucceeded });
                        else
                            onTaskFinished(allSucceeded);
                    }
                };
                device.initialValuesReceived += handler;
                // NewDevicesOlny is handed to each device as All.
                device.LoadInitialValues(mode == LoadInitialValuesMode.NewDevicesOlny ? LoadInitialValuesMode.All : mode);
            }
        }

        public static IDevice GetDeviceByUrlID(string urlID)
        {
            return GetDeviceListByUrlID(urlID).FirstOrDefault();
        }

        public static List<IDevice> GetDeviceListByUrlID(string urlID)
        {
            return Find(d => d.URL.Equals(urlID));
        }

        public static IDevice GetDeviceByUrl(string url)
        {
            // The string is parsed into a Url and compared by its ID; a null or empty string gives
            // null.
            return string.IsNullOrEmpty(url) ? null : GetDeviceByUrlID(new Url(url).ID);
        }

        /// <summary>The device at the URL's address under any of its protocols and ports.</summary>
        public static IDevice GetDeviceByAllPossibleUrlID(Url url)
        {
            // Without an exact URL ID match, the first device with the same host (case ignored) is
            // taken, whatever its port or protocol.
            return GetDeviceByUrlID(url.ID) ?? Find(d => string.Equals(d.URL.Host, url.Host, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        public static IDevice GetDeviceByIpAddress(string ipAddress)
        {
            return Find(d => MatchesIp(d, ipAddress)).FirstOrDefault();
        }

        /// <summary>The first device at the IP address that is reached on one of the given ports.</summary>
        public static IDevice GetDeviceByIpAddress(string ipAddress, ushort rcpPort, ushort httpPort, ushort httpsPort)
        {
            return GetDeviceListByIpAddress(ipAddress, rcpPort, httpPort, httpsPort, 0, null).FirstOrDefault();
        }

        /// <summary>Devices at the IP address that are reached on one of the given ports.</summary>
        public static IEnumerable<IDevice> GetDeviceListByIpAddress(string ipAddress, ushort rcpPort, ushort httpPort, ushort httpsPort, ushort port, string protocol)
        {
            return Find(d => MatchesIp(d, ipAddress) && MatchesPort(d, rcpPort, httpPort, httpsPort, port, protocol));
        }

        public static IDevice GetDeviceByMacAddress(string macAddress)
        {
            return Find(d => MatchesMac(d, macAddress)).FirstOrDefault();
        }

        public static IEnumerable<IDevice> GetDeviceListByMacAddress(string macAddress, ushort rcpPort, ushort httpPort, ushort httpsPort, ushort port, string protocol)
        {
            return Find(d => MatchesMac(d, macAddress) && MatchesPort(d, rcpPort, httpPort, httpsPort, port, protocol));
        }

        public static IDevice GetDeviceByIpAndMacAddress(string ipAddress, string macAddress)
        {
            return Find(d => MatchesIp(d, ipAddress) && MatchesMac(d, macAddress)).FirstOrDefault();
        }

        public static IDevice GetDeviceByUrlIDAndMacAddress(string urlID, string macAddress)
        {
            return Find(d => d.URL.Equals(urlID) && MatchesMac(d, macAddress)).FirstOrDefault();
        }

        public static IDevice GetDeviceByDomainName(string domainName)
        {
            return GetDeviceListByDomainName(domainName).FirstOrDefault();
        }

        public static IEnumerable<IDevice> GetDeviceListByDomainName(string domainName)
        {
            // An empty domain name matches no device.
            return Find(d => !string.IsNullOrEmpty(domainName) && string.Equals(d.URL.DomainName, domainName, StringComparison.OrdinalIgnoreCase));
        }

        private static List<IDevice> Find(Func<IDevice, bool> match)
        {
            return GetDevicesArr().Where(match).ToList();
        }

        private static bool MatchesIp(IDevice device, string ipAddress)
        {
            // The address must equal either the device's IpAddress or its Host text exactly; an
            // empty address matches nothing.
            return !string.IsNullOrEmpty(ipAddress) && (device.URL.IpAddress == ipAddress || device.URL.Host == ipAddress);
        }

        private static bool MatchesMac(IDevice device, string macAddress)
        {
            // Both MACs are compared without '-' and ':' and with case ignored, so
            // "00-1A-2B-3C-4D-5E" matches "001a2b3c4d5e". An empty MAC matches nothing.
            return !string.IsNullOrEmpty(macAddress) && string.Equals(Normalize(device.MacAddress), Normalize(macAddress), StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string mac)
        {
            return (mac ?? string.Empty).Replace("-", string.Empty).Replace(":", string.Empty);
        }

        private static bool MatchesPort(IDevice device, ushort rcpPort, ushort httpPort, ushort httpsPort, ushort port, string protocol)
        {
            ushort p = device.URL.Port;
            // Any of the RCP, HTTP or HTTPS ports is enough. The extra port counts only together
            // with an equal protocol; GetDeviceByIpAddress passes 0 and null for it.
            return p == rcpPort || p == httpPort || p == httpsPort || (p == port && device.URL.Protocol == protocol);
        }

        private static readonly List<IDevice> s_devicesToCheck = new List<IDevice>();
        private static System.Threading.Timer s_checkDatabaseTimer;

        /// <summary>
        /// Queues a device whose type became known for SystemConfigCollection.CheckDatabase; the
        /// queue is checked in one call 1 s after the last device was added.
        /// </summary>
        public static void AddDeviceToCheckDatabase(IDevice device)
        {
            lock (s_devicesToCheck)
            {
                if (device == null || s_devicesToCheck.Contains(device))
                    return;
                s_devicesToCheck.Add(device);
                if (s_checkDatabaseTimer == null)
                    s_checkDatabaseTimer = new System.Threading.Timer(_ => CheckQueuedDevices());
                // Each new device restarts the one-shot timer. Devices queued at 0 s, 0.5 s and
                // 0.9 s are all checked in one call at 1.9 s. An already queued device does not
                // restart it.
                s_checkDatabaseTimer.Change(1000, System.Threading.Timeout.Infinite);
            }
        }

        private static void CheckQueuedDevices()
        {
            IDevice[] devices;
            lock (s_devicesToCheck)
            {
                // The queue is emptied under the lock, and CheckDatabase runs outside it, so
                // queueing is not blocked during the check.
                devices = s_devicesToCheck.ToArray();
                s_devicesToCheck.Clear();
            }
            if (devices.Length > 0)
                SystemConfig.SystemConfigCollection.CheckDatabase(devices);
        }

        /// <summary>
        /// After a scan pass: where several devices stand at one address (URL ID) and one of them was
        /// seen in the pass (ZombieTTL &lt;= 0), the others that were not seen are removed, unless they
        /// are kept while unreachable or used in a configuration.
        /// </summary>
        public static void CheckDuplicateAddresses()
        {
            var obsolete = new List<IDevice>();
            // Devices without a URL ID are left out. The rest are grouped by URL ID.
            foreach (var group in GetDevicesArr().Where(d => d.URL != null && !string.IsNullOrEmpty(d.URL.ID)).GroupBy(d => d.URL.ID))
            {
                if (group.Count() < 2 || !group.Any(d => d.ZombieTTL <= 0))
                    continue;
                // Example: three devices share one URL ID with ZombieTTL 0, 2 and 3. The two with
                // TTL above 0 are removed, unless they are kept while unreachable or listed in a
                // configuration. A group where no device was seen stays whole.
                obsolete.AddRange(group.Where(d => d.ZombieTTL > 0 && !d.KeepDeviceInDeviceManagerWhileUnreachable
                    && !SystemConfig.SystemConfigCollection.DeviceIncludedInAnyConfig(d)));
            }
            if (obsolete.Count > 0)
                Remove(obsolete);
        }

        /// <summary>
        /// The change reply of a store that sends none itself (files): confirms the write to the
        /// requester as a server's ChangeReplyO does.
        /// </summary>
        public static void DBChangeReply(string srvID, string xpath, bool success, Utility.ValueOptions vo)
        {
            // Without value options there is no requester to answer.
            if (vo == null)
                return;
            vo = new Utility.ValueOptions(vo);
            vo.IsReadOperation = false;
            // Success sends an empty response; failure sends error -1 with empty text.
            if (success)
                vo.SendResponse(null, null);
            else
                vo.SendError(-1, "");
        }

        private static void OnStatusChanged(IDevice device, DeviceStatus status)
        {
            statusChanged?.Invoke(device, status);
            // Both Online and Authenticated count as online. deviceIsOnline follows statusChanged
            // for the same change.
            if (status == DeviceStatus.Online || status == DeviceStatus.Authenticated)
            {
                deviceIsOnline?.Invoke(device);
            }
        }

        private static void OnPropertyChanged(IDeviceBase device, DBProperty property)
        {
            // A sender that is not an IDevice is passed on as null, along with the property.
            devicePropertyChanged?.Invoke(device as IDevice, property);
        }
    }
}
