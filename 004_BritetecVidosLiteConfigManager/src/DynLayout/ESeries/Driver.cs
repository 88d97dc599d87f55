/*
 * Runs a driver for a networked storage array that does all device I/O on one dedicated worker
 * thread, which it feeds from a blocking queue of ValueOptions requests. Reads fill a per-session
 * dictionary cache from the device and answer from it. Writes are held back and sent as one batch
 * once the queue drains, with the simple settings first and the port settings grouped per
 * controller slot and port after them. A failed login blocks retries with the same password for 30
 * seconds. A successful management address change also rewrites the matching saved iSCSI
 * configuration values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Mivotra.StoreManagerUI;
using Britetec.VidosLite.ConfigManager.Components.NetApp;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.ESeries
{
    /// <summary>
    /// Callers put requests in with Execute and get answers through vo.SendResponse, called on the
    /// worker thread. Every field below except the queue is read and written only on that thread,
    /// apart from the public properties, UpdateURL and Dispose.
    /// </summary>
    public class Driver : IDriver, IDisposable
    {
        /// <summary>
        /// Looks up a translated text under the "ESeriesProtocolManager.Driver" context, so all
        /// messages and labels of this driver share one translation section.
        /// </summary>
        static string tr(string val)
        {
            return Translator.Translate("ESeriesProtocolManager.Driver", val);
        }

        /// <summary>
        /// These are the command IDs. The first dot-separated segment picks the handler, for
        /// example "eseries:system.name" goes to "eseries:system". Port commands add controller
        /// slot, port index and field, as in "eseries:port.iscsi.1.0.ip".
        /// </summary>
        public class CMD
        {
            public const string esSystem = "eseries:system";
            public const string esSystemName = esSystem + ".name";
            public const string esSystemSerialNrs = esSystem + ".serialNrs";
            public const string esSystemFreeCapacity = esSystem + ".freeCapacity";
            public const string esSystemAvailableDrives = esSystem + ".availableDrives";
            public const string esPort = "eseries:port";
            public const string esPortManagement = esPort + ".management";
            public const string esPortIscsi = esPort + ".iscsi";
            public const string esPassword = "eseries:password";
            public const string esChapPassword = "eseries:chapPassword";

            /// <summary>
            /// These are the last segments of port command IDs. They are also used as the field
            /// part of cache keys built by GetCommand and GetPortInformation.
            /// </summary>
            public const string Channel = "channel";
            public const string IP = "ip";
            public const string IPBackup = "ipBackup";
            public const string Mask = "mask";
            public const string Gateway = "gateway";
            public const string MaxSpeed = "maxSpeed";
            public const string CurrentSpeed = "currentSpeed";
            public const string SupportedSpeeds = "supportedSpeeds";
            public const string AutoConfig = "autoConfig";
            public const string Status = "status";

            /// <summary>
            /// Terminate is queued only by Dispose and ends the worker loop. Init is a read whose
            /// answer goes to the device's OnDriverInit instead of a normal value response.
            /// </summary>
            public const string Terminate = "terminate";
            public const string Init = "init";
        }

        /// <summary>
        /// Set by Dispose. The worker checks it after every Take, so any item taken after disposal
        /// ends the loop.
        /// </summary>
        bool m_disposed = false;
        IESeriesDevice m_device = null;
        /// <summary>
        /// This is the hand-off point between caller threads and the worker thread. Its Count is
        /// also used to decide when a collected write batch is sent.
        /// </summary>
        BlockingCollection<ValueOptions> m_queue = new BlockingCollection<ValueOptions>();
        /// <summary>
        /// A flags value. Connected means a login on the device succeeded, and Transferring is set
        /// only while one queued item is being handled.
        /// </summary>
        ConnectionState m_connected = ConnectionState.Disconnected;
        // Set by UpdateURL. The worker clears the Connected flag when it sees it.
        volatile bool m_urlChanged = false;

        /// <summary>
        /// Time holds the UTC moment when the retry block ends, not when the failure happened.
        /// Password holds the password that failed, so that a changed password can try again at
        /// once.
        /// </summary>
        class LastAutenticationFailure
        {
            public DateTime Time;
            public System.Security.SecureString Password;
        }
        LastAutenticationFailure m_lastAutenticationFailure = null;

        /// <summary>
        /// Keyed by full command ID, for example "eseries:port.management.1.0.channel". Each entry
        /// stores the session it was read in, and reads accept it only for that same session.
        /// </summary>
        Dictionary<string, CacheEntry> m_cache = new Dictionary<string, CacheEntry>();
        string m_ip = null;
        System.Security.SecureString m_password = null;
        DeviceStatus m_status = DeviceStatus.Unreachable;
        List<IPortResult> m_ports = null;
        /// <summary>
        /// The token comes from m_tokenSource and is passed to m_queue.Take, so cancelling the
        /// source ends a blocking wait on the worker thread.
        /// </summary>
        CancellationToken m_ct;
        CancellationTokenSource m_tokenSource = new CancellationTokenSource();
        /// <summary>
        /// The session of the last handled item. When an item from a different session arrives, the
        /// cache is invalidated first, except in the write case handled below.
        /// </summary>
        uint m_sessionID = 0;

        /// <summary>
        /// Maps the speed keys reported by the device to display labels. It is used to build the
        /// SupportedSpeeds value, and any key not found here falls back to the "speedUnknown"
        /// label.
        /// </summary>
        public static Dictionary<string, string> InterfaceSpeeds = new Dictionary<string, string>
        {
            { "speedUnknown", tr("Unknown") },
            { "speed1gig", "1 Gbps" },
            { "speed2gig", "2 Gbps" },
            { "speed4gig", "4 Gbps" },
            { "speed10gig", "10 Gbps" },
            { "speed15gig", "15 Gbps" },
            { "speed3gig", "3 Gbps" },
            { "speed10meg", "10 Mbps" },
            { "speed100meg", "100 Mbps" },
            { "speed2pt5Gig", "2Pt 5 Gbps" },
            { "speed5gig", "5 Gbps" },
            { "speed20gig", "20 Gbps" },
            { "speed30gig", "30 Gbps" },
            { "speed60gig", "60 Gbps" },
            { "speed8gig", "8 Gbps" },
            { "speed6gig", "6 Gbps" },
            { "speed40gig", "40 Gbps" },
            { "speed16gig", "16 Gbps" },
            { "speed56gig", "56 Gbps" },
            { "speed12gig", "12 Gbps" },
            { "speed25gig", "25 Gbps" },
            { "speed32gig", "32 Gbps" },
            { "speed100gig", "100 Gbps" },
            { "speedAuto", "Auto" },
            { "speed200gig", "200 Gbps" },
            { "speed64gig", "64 Gbps" },
            { "speed22pt5Gig", "22Pt 5 Gbps" },
            { "speed24gig", "24 Gbps" },
            { "__UNDEFINED", "Undefined" },
        };
        /// <summary>
        /// Maps link status codes to labels. ExecuteRead uses it for any command ending in "status"
        /// whose cached value is an int.
        /// </summary>
        public static Dictionary<int, string> InterfaceStatuses = new Dictionary<int, string>
        {
            { 1, tr("Connected") },
            { 2, tr("Disconnected") },
        };

        /// <summary>
        /// Takes the address and password from the Url and starts the worker thread right away. No
        /// connection is made until the first queued item arrives.
        /// </summary>
        public Driver(Url url, ISCSIDeviceType iscsiDeviceType)
        {
            m_ip = url.IpAddress.ToString();
            m_password = url.SecurePassword;
            m_ct = m_tokenSource.Token;
            m_device = new ESeriesDevice();

            // A new Thread is a foreground thread by default, so it keeps running until Start
            // returns, which happens after Dispose queues Terminate.
            Thread executeThread = new Thread(Start);
            executeThread.Start();
        }

        public ConnectionState State => m_connected;

        public DeviceStatus DeviceStatus => m_status;

        static IReadOnlyCollection<IPortResult> s_empty = Enumerable.Empty<IPortResult>().ToList().AsReadOnly();
        /// <summary>
        /// Returns the port list from the last successful GetPortInformation, or a shared empty
        /// collection before any ports are known or when the device reported none.
        /// </summary>
        public IReadOnlyCollection<IPortResult> Ports
        {
            get
            {
                // The field is copied into a local once, so the null check and the AsReadOnly
                // wrapper both use the same list even if the worker replaces m_ports in between.
                var items = m_ports;
                if (items == null || items.Count == 0)
                {
                    return s_empty;
                }
                return items.AsReadOnly();
            }
        }

        /// <summary>
        /// Holds pending port writes. The outer key is the management or iSCSI base command, the
        /// inner key is "slot.port", and the list holds every field write for that port collected
        /// since the last send.
        /// </summary>
        Dictionary<string, Dictionary<string, List<ValueOptions>>> m_writePortItemsCollection = new Dictionary<string, Dictionary<string, List<ValueOptions>>>();
        /// <summary>
        /// Holds pending simple writes keyed by the first command segment, so it keeps one entry
        /// each for the name, password and CHAP password.
        /// </summary>
        Dictionary<string, ValueOptions> m_writeSimpleItemsCollection = new Dictionary<string, ValueOptions>();

        public IESeriesDevice ESeriesDevice => m_device;

        /// <summary>
        /// Returns null when the device is not an IscsiDevice or when its driver is of another
        /// type, so callers must check for null before use.
        /// </summary>
        public static IESeriesDevice GetEseriesDevice(IDevice iscsiDevice)
        {
            if (!(iscsiDevice is IscsiDevice))
            {
                return null;
            }

            Driver drv = (iscsiDevice as IscsiDevice).Driver;
            if (drv == null)
            {
                return null;
            }
            return drv.m_device;
        }

        /// <summary>
        /// Returns null for anything that is not an IscsiDevice, and also when its driver is not
        /// this Driver type, because of the "as" cast.
        /// </summary>
        public static Driver GetEseriesDriver(IDevice iscsiDevice)
        {
            if (!(iscsiDevice is IscsiDevice))
            {
                return null;
            }

            return (iscsiDevice as IscsiDevice).Driver;
        }

        /// <summary>
        /// This is the worker loop. It takes one item at a time, answers at once while a login
        /// block is active, connects when needed, invalidates the cache on a session change, and
        /// then runs a delegate, a read, or collects a write.
        /// </summary>
        void Start()
        {
            try
            {
                Thread.CurrentThread.Name = "ESeries " + m_ip;
                while (!m_ct.IsCancellationRequested)
                {
                    // Blocks until an item arrives. If the token is cancelled, Take throws, the
                    // empty outer catch takes the exception, and the thread ends.
                    ValueOptions vo = m_queue.Take(m_ct);
                    // The Terminate item or disposal stops the loop after logging off the device.
                    // Items still in the queue are never answered.
                    if (m_disposed || vo.CommandID == CMD.Terminate)
                    {
                        Disconnect();
                        break;
                    }

                    if (m_urlChanged)
                    {
                        m_urlChanged = false;
                        m_connected &= ~ConnectionState.Connected;
                    }

                    // While the 30 second block set below is still running and the password has
                    // not changed, requests are refused without calling the device, so repeated
                    // logins cannot count toward the array's lockout.
                    if (m_lastAutenticationFailure != null &&
                        (m_lastAutenticationFailure.Time > DateTime.UtcNow &&
                        SecureStringTools.IsEqual(m_password, m_lastAutenticationFailure.Password)))
                    {
                        RespondAutenticationFailure(vo);
                        continue;
                    }

                    if (!m_connected.HasFlag(ConnectionState.Connected))
                    {
                        // Connects using the clear text of the SecureString, which is exposed only
                        // for the duration of the callback.
                        if (!SecureStringTools.Use(m_password, pass => m_device.connect(m_ip, pass)))
                        {
                            string lastError = m_device.getLastError();
                            if (AuthenticationFailed(lastError) ||
                                IsInLockState(lastError))
                            {
                                // An authentication or lock error blocks the same password until
                                // 30 seconds from now. For example, a failure at 12:00:00 UTC
                                // refuses requests until 12:00:30 UTC.
                                m_lastAutenticationFailure = new LastAutenticationFailure();
                                m_lastAutenticationFailure.Time = DateTime.UtcNow.AddSeconds(30);
                                m_lastAutenticationFailure.Password = m_password;

                                RespondAutenticationFailure(vo);
                                continue;
                            }
                        }
                        else
                        {
                            // A successful login clears any earlier block, including after a newer
                            // password was used.
                            m_lastAutenticationFailure = null;

                            m_connected |= ConnectionState.Connected;
                        }
                    }

                    // A new session normally marks every cache entry stale, so that the following
                    // reads fetch fresh values from the device.
                    if (vo.SessionID != m_sessionID)
                    {
                        var doInvalidate = true;
                        if (!vo.IsReadOperation)
                        {
                            // For writes over the SANtricity API the cache is kept, so cached
                            // channel and address values stay usable for the write batch in a new
                            // session.
                            if (((ESeriesDevice)m_device).APIType == NetAppAPIType.SANtricity)
                            {
                                //write api uses login token which should not expire
                                doInvalidate = false;
                            }
                        }
                        if (doInvalidate)
                        {
                            InvalidateCache();
                        }
                    }
                    // Recorded whatever the outcome, so only the first item of a new session
                    // triggers invalidation.
                    m_sessionID = vo.SessionID;

                    // Transferring is set while the item is handled and cleared after it. State
                    // readers can see it only during this span.
                    m_connected |= ConnectionState.Transferring;

                    // A Func<IESeriesDevice, bool> in Tag lets a caller run its own work against
                    // the connected device on this thread. A false result or an exception turns
                    // the device's last error into the response error.
                    Func<IESeriesDevice, bool> del = vo.Tag as Func<IESeriesDevice, bool>;
                    if (del != null)
                    {
                        try
                        {
                            if (!del(m_device))
                            {
                                vo.ErrorMessage = m_device.getLastError();
                            }
                        }
                        catch (Exception)
                        {
                            vo.ErrorMessage = m_device.getLastError();
                        }

                        // Delegate items always get exactly one response, whether they succeed or
                        // fail.
                        vo.SendResponse();
                    }
                    else
                    {
                        try
                        {
                            if (vo.IsReadOperation)
                            {
                                ExecuteRead(vo);
                            }
                            else
                            {
                                // A write gets no response here. The response comes from
                                // ProssessSuccessWrite once the batch is sent.
                                CollectWriteItems(vo);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log(ex.Message);
                            vo.ErrorMessage = ex.Message;
                            vo.SendResponse();
                        }
                    }

                    m_connected &= ~ConnectionState.Transferring;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Queues Terminate instead of disconnecting directly, so the logoff runs on the worker
        /// thread after any item it is currently handling. Calling Dispose again has no effect.
        /// </summary>
        public void Dispose()
        {
            if (!m_disposed)
            {
                ValueOptions vo = new ValueOptions();
                vo.CommandID = CMD.Terminate;

                m_queue.Add(vo);
                m_disposed = true;
            }
        }

        /// <summary>
        /// Does nothing unless Connected is set. Otherwise it clears Connected, logs off the device
        /// and drops every cache entry, so the next item logs in again and reads fresh values.
        /// </summary>
        void Disconnect()
        {
            if (m_connected.HasFlag(ConnectionState.Connected))
            {
                m_connected &= ~ConnectionState.Connected;
                m_connected |= ConnectionState.Disconnected;

                if (m_device != null)
                {
                    m_device.disconnect();
                }

                // The cache is cleared rather than marked stale, because values from a dropped
                // connection are not reused, even by GetCacheValue.
                m_cache.Clear();
            }
        }

        /// <summary>
        /// Probes the array once and reports the result through IscsiDevice.OnDriverInit instead of
        /// vo.SendResponse. The status starts at Unreachable, becomes Authenticated when system
        /// information is read, and becomes Online when ports are read but login or lock errors
        /// block the system information.
        /// </summary>
        void Init(IDevice device, uint session)
        {
            m_status = DeviceStatus.Unreachable;
            DeviceType devType = DeviceType.Undefined;
            var isInLockState = false;

            // The port query runs first. It also fills m_ports and the port cache entries that
            // OnDriverInit receives.
            if (GetPortInformation(session))
            {
                IESeriesIscsiStorageSystem storageSystem = GetStorageSystem(session);
                if (storageSystem != null)
                {
                    m_status = DeviceStatus.Authenticated;

                    bool dualControllerStorageArray;
                    bool supportsMultipathing;
                    int submodelId;
                    // All three model queries must succeed before a device type is worked out. If
                    // any one fails, the type stays Undefined and the error is logged, but the
                    // status stays Authenticated.
                    if (!m_device.isDualControllerStorageArray(out dualControllerStorageArray) ||
                        !m_device.getSubmodelId(out submodelId) ||
                        !m_device.supportsMultipathing(out supportsMultipathing))
                    {
                        LogNet(LoggingType.UndefinedError, CMD.Init, errorMsg: m_device.getLastError());
                    }
                    else
                    {
                        // The submodel, controller count and multipath support together select an
                        // iSCSI type name, whose DeviceType is then taken from TypeCollection.
                        string isciType = TypeCollection.GetESeriesISCSIDeviceType(submodelId, dualControllerStorageArray, supportsMultipathing);
                        devType = TypeCollection.get(isciType).Devicetype;
                    }

                    (device as Device).SWVersion = storageSystem.FwVersion;
                    (device as Device).SerialNumber = storageSystem.SerialNumber;
                }
                else
                {
                    // The lock state is kept in a variable because OnDriverInit receives it as its
                    // own argument.
                    string lastError = m_device.getLastError();
                    isInLockState = IsInLockState(lastError);
                    if (AuthenticationFailed(lastError) ||
                        isInLockState)
                    {
                        // Online here means the array answered on the network but the credentials
                        // were refused or the account is locked.
                        m_status = DeviceStatus.Online;

                        LogNet(LoggingType.UndefinedError, CMD.Init, errorMsg: m_device.getLastError());
                    }
                }
            }

            (device as IscsiDevice).OnDriverInit(m_status, devType, GetCacheValidValue(CMD.esSystemName, session) as string, m_ports, isInLockState);
        }

        /// <summary>
        /// Returns at once. The item is handled in order on the worker thread, which answers
        /// through vo.SendResponse.
        /// </summary>
        public void Execute(ValueOptions vo)
        {
            Tag(vo);
            m_queue.Add(vo);
        }

        /// <summary>
        /// Answers one read. It uses the cache when the entry is valid for the item's session.
        /// Otherwise the handler chosen by the first command segment fills the cache, and the value
        /// is then looked up again.
        /// </summary>
        void ExecuteRead(ValueOptions vo)
        {
            var tag = Tag(vo);
            var control = tag?.Control;
            // A read whose parent control has moved on to another session gets no response at all.
            if (control != null && control.Info.IDynParentControl != null)
            {
                if (control.Info.IDynParentControl.SessionID != vo.SessionID)
                {
                    // Ignoring outdated read reequest.
                    return;
                }
            }

            // Only cached entries stored as strings are found this way. Ints, bools and other
            // types fall through to the device query and the ToString conversion below.
            string strValue = GetCacheValidValue(vo.CommandID, vo.SessionID) as string;
            if (strValue == null)
            {
                // For "eseries:port.iscsi.1.0.ip" the segment is "eseries:port", so one
                // GetPortInformation call fills the entries of all ports.
                string cmd = vo.CommandID.Split('.')[0];
                switch (cmd)
                {
                    // Init gives its result only through OnDriverInit, so it leaves before the
                    // normal response and the ReadDone flag.
                    case CMD.Init:
                        Init(vo.Device, vo.SessionID);
                        return;
                    case CMD.esSystem:
                        GetStorageSystem(vo.SessionID);
                        break;
                    case CMD.esPort:
                        GetPortInformation(vo.SessionID);
                        break;
                    case CMD.esPassword:
                        GetPassword(out strValue);
                        break;
                    case CMD.esChapPassword:
                        GetChapPassword(out strValue);
                        break;
                }
                // Password and CHAP reads set strValue directly and store nothing in the cache, so
                // they skip this lookup when no entry exists.
                CacheEntry val;
                if (m_cache.TryGetValue(vo.CommandID, out val))
                {
                    // For example, a cached LinkStatus of 1 gives the translated "Connected". A
                    // code missing from InterfaceStatuses leaves strValue null, and the read is
                    // then treated as failed.
                    if (vo.CommandID.EndsWith(CMD.Status) && val.Value is int)
                    {
                        InterfaceStatuses.TryGetValue((int)val.Value, out strValue);
                    }
                    else
                    {
                        strValue = val.Value.ToString();
                    }
                }

                if (strValue == null && vo.CommandID.EndsWith(CMD.Gateway))
                {
                    strValue = "0.0.0.0";   //fallback, only if not present on system.
                }

                // A null value at this point counts as a failed read, and the device's last error
                // becomes the response error.
                if (strValue == null)
                {
                    string lastError = m_device.getLastError();
                    bool isInLockState = IsInLockState(lastError);
                    bool authFailed = AuthenticationFailed(lastError);
                    // Only general errors drop the connection. Login or lock errors keep the
                    // state, so the next item does not start a new login at once.
                    if (!isInLockState && !authFailed)
                    {
                        //on errors disconnect as recommended by netapp
                        Disconnect();
                    }
                    else if (isInLockState)
                    {
                        // The raw device text is replaced with a translated lock message naming
                        // this array's address.
                        lastError = string.Format(tr("The storage array {0} is currently in a locked out mode."), m_ip);
                    }
                    vo.ErrorMessage = lastError;

                    LogNet(LoggingType.UndefinedError, vo.CommandID, errorMsg: lastError);
                }
            }

            if (strValue != null)
            {
                LogNet(LoggingType.DeviceReadResponse, vo.CommandID, value: strValue);
            }

            // Every read that gets here is marked done and answered, with a null value when it
            // failed.
            tag.ReadDone = true;
            vo.SendResponse(strValue);

            // Reading the system name also copies it onto the device object, even when the value
            // is null.
            if (vo.CommandID == CMD.esSystemName)
            {
                vo.Device.Name = strValue;
            }
        }

        /// <summary>
        /// The message gives the seconds left in the block, worked out from the stored end time.
        /// For example, an end time 12.5 seconds away shows 12.5.
        /// </summary>
        void RespondAutenticationFailure(ValueOptions vo)
        {
            vo.ErrorMessage = string.Format(tr("Access with same password blocked for {0} seconds to avoid lock out."), (m_lastAutenticationFailure.Time - DateTime.UtcNow).TotalSeconds);
            vo.SendResponse();
        }

        /// <summary>
        /// Finds the device for this driver by its address first. If that fails, it tries the URL
        /// ID made of the address and the iSCSI port 3260.
        /// </summary>
        IscsiDevice GetIscsiDevice()
        {
            var dev = DeviceManager.GetDeviceByIpAddress(m_ip) as IscsiDevice;
            if (dev == null)
            {
                dev = DeviceManager.GetDeviceByUrlID(m_ip + ":3260") as IscsiDevice;
            }
            return dev;
        }

        // **********************************************
        // Write Item Collecting & Sending
        // **********************************************
        void CollectWriteItems(ValueOptions vo)
        {
            // Stores a write until the queue is empty, so consecutive writes are sent together.
            // For example, the ip, mask and gateway edits of one port become a single device call.
            ESeriesProtocolManager.ValueOptionTag ptag = Tag(vo);
            string strValue = ptag == null || ptag.Value == null ? null : ptag.Value.ToString();

            // For "eseries:port.iscsi.1.0.mask" the split gives five parts: base, "iscsi", slot
            // "1", port "0" and field "mask".
            string[] split = vo.CommandID.Split('.');
            string cmd = split[0];
            switch (cmd)
            {
                case CMD.esSystem:
                case CMD.esPassword:
                case CMD.esChapPassword:
                    lock (m_writeSimpleItemsCollection)
                    {
                        // Simple writes are keyed only by the first segment, so a name write under
                        // "eseries:system.name" is stored as "eseries:system".
                        m_writeSimpleItemsCollection[split[0]] = vo;
                    }
                    break;
                case CMD.esPort:
                    // Port writes are kept only when the command has all five parts and ports have
                    // already been read. Any other port write is dropped and never answered.
                    if (split.Length == 5 && m_ports != null)
                    {
                        string sub = "";
                        if (vo.CommandID.StartsWith(CMD.esPortManagement))
                        {
                            sub = CMD.esPortManagement;
                        }
                        else if (vo.CommandID.StartsWith(CMD.esPortIscsi))
                        {
                            sub = CMD.esPortIscsi;
                        }

                        if (!string.IsNullOrEmpty(sub))
                        {
                            Dictionary<string, List<ValueOptions>> dict;
                            if (!m_writePortItemsCollection.TryGetValue(sub, out dict))
                            {
                                dict = new Dictionary<string, List<ValueOptions>>();
                                m_writePortItemsCollection.Add(sub, dict);
                            }

                            // Writes to the same slot and port share one list. For example, "1.0"
                            // collects every field written to slot 1, port 0.
                            string portKey = split[2] + "." + split[3];
                            List<ValueOptions> voList;
                            if (!dict.TryGetValue(portKey, out voList))
                            {
                                voList = new List<ValueOptions>();
                                dict.Add(portKey, voList);
                            }

                            voList.Add(vo);
                        }
                    }
                    break;
            }

            // Sends only when no other item is waiting. If more items are queued, they are taken
            // first, and a later write triggers the send.
            if (m_queue.Count == 0)
            {
                SendWriteItems();
            }
        }

        /// <summary>
        /// Sends collected writes in a fixed order: all simple items first, then each port group.
        /// The first failure stops the batch, and ProssessSuccessWrite throws away whatever is
        /// still pending.
        /// </summary>
        void SendWriteItems()
        {
            bool success = false;
            ValueOptions lastVo = null;
            string strValue = null;

            // simple items
            while (m_writeSimpleItemsCollection.Count > 0)
            {
                // Takes any entry and removes it before sending, so every pending item is handled
                // at most once.
                KeyValuePair<string, ValueOptions> pair = m_writeSimpleItemsCollection.FirstOrDefault();
                m_writeSimpleItemsCollection.Remove(pair.Key);
                success = false;
                lastVo = pair.Value;
                ESeriesProtocolManager.ValueOptionTag ptag = Tag(lastVo);
                strValue = ptag == null || ptag.Value == null ? null : ptag.Value.ToString();

                switch (pair.Key)
                {
                    case CMD.esSystem:
                        {
                            success = m_device.setStorageArrayName(strValue);
                            if (success)
                            {
                                // After a name change it waits one second before the next device
                                // call.
                                Task.Delay(1000/*ms*/).Wait();
                            }
                            break;
                        }
                    case CMD.esPassword:
                        {
                            // The password change passes the current password and the new value.
                            // The session is then dropped whether the change succeeded or not.
                            success = SecureStringTools.Use(m_password, password =>
                            {
                                return m_device.setStorageArrayPassword(password, strValue);
                            });

                            Disconnect();   // because password changed

                            // After a successful change it waits 1.5 seconds, then logs in again
                            // with the new password. The result of that login becomes the result of the
                            // write.
                            if (success)
                            {
                                Task.Delay(1500/*ms*/).Wait();
                                // reconnect with new password
                                success = m_device.connect(m_ip, strValue);
                            }
                            break;
                        }
                    case CMD.esChapPassword:
                        {
                            success = SecureStringTools.Use(m_password, password =>
                            {
                                return m_device.setChapPassword(password, strValue);
                            });
                            break;
                        }
                }

                // Answers the simple write. When it failed, the remaining simple and port items
                // are cleared and the method returns.
                ProssessSuccessWrite(new List<ValueOptions>() { lastVo }, success, strValue);
                if (!success)
                {
                    return;
                }
            }

            // network items
            while (m_writePortItemsCollection.Count > 0)
            {
                // Handles one base command, management or iSCSI, with every port group collected
                // under it.
                KeyValuePair<string, Dictionary<string, List<ValueOptions>>> pair = m_writePortItemsCollection.FirstOrDefault();
                m_writePortItemsCollection.Remove(pair.Key);
                success = false;

                foreach (var item in pair.Value)
                {
                    // Fields not written in this batch stay empty. The management and iSCSI cases
                    // below fill them from the cache in different ways.
                    string ip = "", mask = "", gateway = "", maxSpeed = "";
                    string[] keys = item.Key.Split('.');

                    foreach (var vo in item.Value)
                    {
                        string[] cmdKeys = vo.CommandID.Split('.');
                        ESeriesProtocolManager.ValueOptionTag ptag = Tag(vo);
                        strValue = ptag == null || ptag.Value == null ? null : ptag.Value.ToString();
                        // The field is the last command segment, for example "gateway" in
                        // "eseries:port.iscsi.1.0.gateway".
                        string posKey = cmdKeys[cmdKeys.Length - 1];
                        switch (posKey)
                        {
                            case CMD.IP:
                                ip = strValue;
                                break;
                            case CMD.Mask:
                                mask = strValue;
                                break;
                            case CMD.Gateway:
                                gateway = strValue;
                                break;
                            case CMD.MaxSpeed:
                                maxSpeed = strValue;
                                break;
                        }
                    }

                    // The "slot.port" key is split back into numbers. A part that does not parse
                    // falls back to slot 1 or port 0.
                    int controllerSlot;
                    if (!int.TryParse(keys[0], out controllerSlot))
                    {
                        controllerSlot = 1;
                    }
                    int port;
                    if (!int.TryParse(keys[1], out port))
                    {
                        port = 0;
                    }
                    // Slot 1 gives primary false and any other slot gives true. The value is
                    // flipped when the device reports connected slot "B", so slot 1 reached
                    // through "B" gives true.
                    bool primary = controllerSlot == 1 ? false : true;
                    if(connectedViaAlternate())
                    {
                        primary = !primary;
                    }

                    switch (pair.Key)
                    {
                        case CMD.esPortManagement:
                            {
                                // When an address is written without a mask, the cached mask of
                                // that port is used. A gateway that was not written is passed
                                // empty.
                                if (!string.IsNullOrEmpty(ip) && string.IsNullOrEmpty(mask))
                                {
                                    mask = GetCacheValue(GetCommand(CMD.esPortManagement, controllerSlot, port, CMD.Mask)) as string;
                                }

                                // The interface is chosen by the channel number cached by
                                // GetPortInformation for this slot and port.
                                int? channel = GetCacheValue(GetCommand(CMD.esPortManagement, controllerSlot, port, CMD.Channel)) as int?;
                                success = channel.HasValue && m_device.setMgmtInterfaceProperties(channel.Value, ip, mask, gateway, primary);

                                if (success)
                                {
                                    // After a successful management change it waits five seconds
                                    // before continuing.
                                    Task.Delay(5000/*ms*/).Wait();
                                }

                                if (success)
                                {
                                    // handle ManagementIP consumers to prevent driver invalidation by driver manager and connection retry to zombie address => must be updated within system config files           
                                    var dev = GetIscsiDevice();
                                    // This is read from the cache, which nothing in this batch has
                                    // refreshed, so it holds the port's address from before the
                                    // write.
                                    string newManagementIp = GetCacheValue(GetCommand(CMD.esPortManagement, controllerSlot, port, CMD.IP)) as string;
                                    // The device records are moved over only when the changed port
                                    // is the address this device is reached through.
                                    if (dev != null && dev.URL.IpAddress == newManagementIp)
                                    {
                                        // Resetting ZombieTTL to MaxTTL comes before the URL
                                        // replacement, matching the comment above about stopping
                                        // the device manager from dropping the driver and retrying
                                        // the old address.
                                        dev.ZombieTTL = dev.MaxTTL;

                                        // update device and driver handles
                                        var newUrl = dev.URL.Clone();
                                        newUrl.IpAddress = ip;
                                        // DeviceManager gets a copy of the URL with the new
                                        // management address in place of the old one.
                                        DeviceManager.ReplaceURL(dev, newUrl);

                                        // 1. adapt userdefined values to consumers
                                        foreach (var drive in dev.Drives)
                                        {
                                            // Each system config that holds iSCSI entries for a
                                            // drive address is checked for references to the old
                                            // management address.
                                            foreach (KeyValuePair<ISystemConfig, List<SCiSCSI>> pair2 in SystemConfigCollection.GetSCiSCSIs(drive.URL.IpAddress))
                                            {
                                                foreach (var iscsi in pair2.Value)
                                                {
                                                    string path = null;
                                                    if (iscsi.ManagementIP == newManagementIp)      // is OS usable as config references device by OS BusID
                                                    {
                                                        path = $"/system/storage/iscsi[@id='{iscsi.ID}']/managementip";
                                                    }
                                                    if (iscsi.ManagementIP2 == newManagementIp)     // is OS usable as config references device by OS BusID
                                                    {
                                                        path = $"/system/storage/iscsi[@id='{iscsi.ID}']/managementip2";
                                                    }

                                                    if (path != null)
                                                    {
                                                        // Writes the new address at the XPath of the
                                                        // matching managementip or managementip2 element of
                                                        // that iSCSI entry.
                                                        pair2.Key.SetValue(path, ip);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Every field write of this port gets the same outcome and the
                                // same logged value.
                                ProssessSuccessWrite(item.Value, success, "Management port settings");
                                break;
                            }
                        case CMD.esPortIscsi:
                            {
                                // Unlike the management case, a missing address, mask or gateway
                                // is each taken from the cache, because the iSCSI call needs all
                                // three.
                                if (string.IsNullOrEmpty(ip))
                                {
                                    ip = GetCacheValue(GetCommand(CMD.esPortIscsi, controllerSlot, port, CMD.IP)) as string;
                                }
                                if (string.IsNullOrEmpty(mask))
                                {
                                    mask = GetCacheValue(GetCommand(CMD.esPortIscsi, controllerSlot, port, CMD.Mask)) as string;
                                }
                                if (string.IsNullOrEmpty(gateway))
                                {
                                    gateway = GetCacheValue(GetCommand(CMD.esPortIscsi, controllerSlot, port, CMD.Gateway)) as string;
                                }

                                success = false;
                                // The device is called only when all three values are known.
                                // Otherwise success stays false for this port.
                                if (!string.IsNullOrEmpty(ip) &&
                                    !string.IsNullOrEmpty(mask) &&
                                    !string.IsNullOrEmpty(gateway))
                                {
                                    int? channel = GetCacheValue(GetCommand(CMD.esPortIscsi, controllerSlot, port, CMD.Channel)) as int?;
                                    success = channel.HasValue && m_device.setIscsiInterfaceProperties(channel.Value, ip, mask, gateway, maxSpeed, primary);
                                    if (success)
                                    {
                                        Task.Delay(4000/*ms*/).Wait();
                                    }

                                    // The cached backup address of this port is dropped after the
                                    // attempt, whether it succeeded or not.
                                    string backupIpKey = GetCommand(CMD.esPortIscsi, controllerSlot, port, CMD.IPBackup);
                                    m_cache.Remove(backupIpKey);
                                }

                                ProssessSuccessWrite(item.Value, success, "iSCSI port settings");
                                break;
                            }
                    }
                }

                // A failed port stops the loop over the remaining base commands.
                if (!success)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Answers a group of writes with one shared outcome. On failure it first drops every
        /// pending write, then attaches the device's last error to each item.
        /// </summary>
        void ProssessSuccessWrite(List<ValueOptions> vos, bool success, string value)
        {
            // Items already cleared here are never answered.
            if (!success)
            {
                // on error discard all remaining items
                m_writeSimpleItemsCollection.Clear();
                m_writePortItemsCollection.Clear();
            }

            bool disonnect = false;
            foreach (ValueOptions vo in vos)
            {
                vo.IsReadOperation = false;
                if (!success)
                {
                    vo.ErrorMessage = m_device.getLastError();
                    // A failure that is not a login failure drops the connection once all items
                    // have been answered.
                    if (!AuthenticationFailed(vo.ErrorMessage))
                    {
                        disonnect = true;
                    }
                }
                LogNet(success ? LoggingType.DeviceWriteResponse : LoggingType.DeviceWriteResponseError, vo.CommandID, value, vo.ErrorMessage);
                vo.SendResponse();
            }
            if (disonnect)
            {
                Disconnect();
            }
        }
        // **********************************************

        public bool SetChapPassword(System.Security.SecureString secure)
        {
            // Unlike the queued writes, this calls the device directly on the caller's thread. It
            // exposes both the new and the current password only inside the nested callbacks.
            bool success = false;

            // Throws if no device object exists.
            if (m_device == null)
                throw new InvalidOperationException($"Device not initialized");

            SecureStringTools.Use(secure, newPass =>
            {
                SecureStringTools.Use(m_password, current =>
                {
                    success = m_device.setChapPassword(current, newPass);
                });
            });

            return success;
        }

        /// <summary>
        /// Returns null without calling the device when not connected. Otherwise it reads the
        /// system information every time and refreshes the system cache entries only when the name
        /// entry is missing or from another session.
        /// </summary>
        IESeriesIscsiStorageSystem GetStorageSystem(uint session)
        {
            if (!m_connected.HasFlag(ConnectionState.Connected))
            {
                return null;
            }

            IESeriesIscsiStorageSystem storageSystem;
            if (!m_device.getSystemInformation(out storageSystem))
            {
                Log("getSystemInformation failed.");
                return null;
            }

            CacheEntry val;
            // The name entry's session stands for all four system entries, which are always
            // written together.
            if (!m_cache.TryGetValue(CMD.esSystemName, out val) ||
                val.SessionID != session)
            {
                m_cache[CMD.esSystemName] = new CacheEntry(storageSystem.Name, session);
                m_cache[CMD.esSystemSerialNrs] = new CacheEntry(String.Join(" ", storageSystem.SerialNrs), session);
                m_cache[CMD.esSystemFreeCapacity] = new CacheEntry(storageSystem.FreeCapacityMB, session);
                m_cache[CMD.esSystemAvailableDrives] = new CacheEntry(storageSystem.NrAvailableDrives, session);
            }

            return storageSystem;
        }

        /// <summary>
        /// Reads the port list every time it is connected and stores it in m_ports. It returns
        /// false when not connected or when the device returns no ports.
        /// </summary>
        bool GetPortInformation(uint session)
        {
            if (!m_connected.HasFlag(ConnectionState.Connected))
            {
                return false;
            }

            List<IPortResult> ports = m_device.getPortInformation();
            if (ports == null || ports.Count == 0)
            {
                Log("getPortInformation failed.");
                return false;
            }
            // m_ports is replaced before the cache check, so Ports reflects the latest query even
            // when the cache is kept.
            m_ports = ports;

            IPortResult p = ports[0];
            // The channel entry of the first controller's management port 0 stands for the whole
            // port cache. For slot 1 the key is "eseries:port.management.1.0.channel".
            string cacheKey = string.Format(".{0}.{1}.", p.ControllerSlot, 0);
            CacheEntry val;
            if (m_cache.TryGetValue(CMD.esPortManagement + cacheKey + CMD.Channel, out val) &&
                val.SessionID == session)
            {
                // cache valid
                return true;
            }

            // Port indexes count from 0 for each controller, separately for management and iSCSI
            // ports.
            foreach (IPortResult port in ports)
            {
                for (int i = 0; i < port.MgmtPort.Count; ++i)
                {
                    IManagementInterface mgmtPort = port.MgmtPort[i];
                    cacheKey = string.Format(".{0}.{1}.", port.ControllerSlot, i);
                    m_cache[CMD.esPortManagement + cacheKey + CMD.Channel] = new CacheEntry(mgmtPort.Channel, session);
                    m_cache[CMD.esPortManagement + cacheKey + CMD.IP] = new CacheEntry(mgmtPort.Ip, session);
                    m_cache[CMD.esPortManagement + cacheKey + CMD.Mask] = new CacheEntry(mgmtPort.SubnetMask, session);
                    m_cache[CMD.esPortManagement + cacheKey + CMD.Gateway] = new CacheEntry(mgmtPort.GatewayIp, session);
                    m_cache[CMD.esPortManagement + cacheKey + CMD.Status] = new CacheEntry(mgmtPort.LinkStatus, session);
                }

                for (int i = 0; i < port.IscsiPort.Count; ++i)
                {
                    IISCSIInterface iport = port.IscsiPort[i];
                    cacheKey = string.Format(".{0}.{1}.", port.ControllerSlot, i);
                    m_cache[CMD.esPortIscsi + cacheKey + CMD.Channel] = new CacheEntry(iport.Channel, session);
                    m_cache[CMD.esPortIscsi + cacheKey + CMD.IP] = new CacheEntry(iport.Ip, session);
                    m_cache[CMD.esPortIscsi + cacheKey + CMD.Status] = new CacheEntry(iport.LinkStatus, session);
                    m_cache[CMD.esPortIscsi + cacheKey + CMD.Mask] = new CacheEntry(iport.SubnetMask, session);
                    m_cache[CMD.esPortIscsi + cacheKey + CMD.Gateway] = new CacheEntry(iport.GatewayIp, session);
                    m_cache[CMD.esPortIscsi + cacheKey + CMD.MaxSpeed] = new CacheEntry(iport.MaximumInterfaceSpeed, session);
                    m_cache[CMD.esPortIscsi + cacheKey + CMD.CurrentSpeed] = new CacheEntry(iport.CurrentInterfaceSpeed, session);
                    // Auto configuration reads true when the interface supports it or when its
                    // link status is 2.
                    m_cache[CMD.esPortIscsi + cacheKey + CMD.AutoConfig] = new CacheEntry(iport.AutoConfigSupport || iport.LinkStatus == 2, session);
                    StringBuilder sb = new StringBuilder();
                    // The list always starts with the unknown entry. For supported speeds
                    // ["speed10gig"] it becomes "speedUnknown=<label>|speed10gig=10 Gbps".
                    sb.Append("speedUnknown=" + InterfaceSpeeds["speedUnknown"]);
                    foreach (string speed in iport.SupportedInterfaceSpeeds)
                    {
                        // The unknown entry is added first, so this is always true here and every
                        // supported speed is preceded by '|'.
                        if (sb.Length > 0)
                        {
                            sb.Append('|');
                        }
                        sb.Append(speed);
                        sb.Append('=');
                        string desc;
                        if (InterfaceSpeeds.TryGetValue(speed, out desc))
                        {
                            sb.Append(desc);
                        }
                        else
                        {
                            sb.Append(InterfaceSpeeds["speedUnknown"]);
                        }
                    }
                    m_cache[CMD.esPortIscsi + cacheKey + CMD.SupportedSpeeds] = new CacheEntry(sb.ToString(), session);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the device's password text only when connected, and false otherwise. LogNet
        /// masks the value when it is logged.
        /// </summary>
        bool GetPassword(out string password)
        {
            password = null;
            if (m_connected.HasFlag(ConnectionState.Connected))
            {
                password = m_device.getPassword();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Never returns the real CHAP secret, only a marker.
        /// </summary>
        bool GetChapPassword(out string password)
        {
            password = string.Empty;
            bool enabled;
            if (m_device.isChapEnabled(out enabled))
            {
                // An enabled CHAP password reads as six asterisks and a disabled one as an empty
                // string.
                password = new string(Enumerable.Repeat('*', enabled ? 6 : 0).ToArray());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the entry is missing or belongs to another session, including entries
        /// set to session 0 by InvalidateCache.
        /// </summary>
        object GetCacheValidValue(string entry, uint session)
        {
            CacheEntry val;
            if (m_cache.TryGetValue(entry, out val) &&
                val.SessionID == session)
            {
                return val.Value;
            }
            return null;
        }

        /// <summary>
        /// Ignores the session. Writes use it so that channel, mask and address values from an
        /// earlier session are still found.
        /// </summary>
        object GetCacheValue(string entry)
        {
            CacheEntry val;
            if (m_cache.TryGetValue(entry, out val))
            {
                return val.Value;
            }
            return null;
        }

        /// <summary>
        /// Builds the same key format as GetPortInformation. For example, (esPortIscsi, 1, 0, IP)
        /// gives "eseries:port.iscsi.1.0.ip".
        /// </summary>
        string GetCommand(string commandBase, int controllerSlot, int port, string cmd)
        {
            return string.Format("{0}.{1}.{2}.{3}", commandBase, controllerSlot, port, cmd);
        }

        /// <summary>
        /// Has the worker clear only the Connected flag without logging off. The next queued item then connects
        /// with the new address and password.
        /// </summary>
        public void UpdateURL(Url url)
        {
            m_ip = url.IpAddress.ToString();
            m_password = url.SecurePassword;

            m_urlChanged = true;
        }

        /// <summary>
        /// Returns null when the item carries no ESeries tag.
        /// </summary>
        ESeriesProtocolManager.ValueOptionTag Tag(ValueOptions vo)
        {
            return vo.ProtocolManagerTag as ESeriesProtocolManager.ValueOptionTag;
        }

        /// <summary>
        /// Marks entries stale by setting their session to 0 instead of removing them, so
        /// GetCacheValue still finds them. It does nothing while disconnected.
        /// </summary>
        void InvalidateCache()
        {
            if (!m_connected.HasFlag(ConnectionState.Connected))
            {
                return;
            }

            foreach (KeyValuePair<string, CacheEntry> p in m_cache)
            {
                p.Value.SessionID = 0;
            }
            // The device object is also told to refresh its own cached data.
            m_device.updateCache();
        }

        /// <summary>
        /// Detects lockout by the text "locked" in the device error. A null error counts as not
        /// locked.
        /// </summary>
        bool IsInLockState(string lastError)
        {
            if (lastError == null)
            {
                return false;
            }
            return lastError.Contains("locked");
        }

        /// <summary>
        /// Checks the device's most recent error for a login failure.
        /// </summary>
        public bool AuthenticationFailed()
        {
            return AuthenticationFailed(m_device.getLastError());
        }

        /// <summary>
        /// A login failure is an error that contains "Authentication failed" or starts with "Error
        /// 30". A null error is never a failure.
        /// </summary>
        bool AuthenticationFailed(string lastError)
        {
            if (lastError == null)
            {
                return false;
            }
            return lastError.Contains("Authentication failed") ||
                    lastError.StartsWith("Error 30");
        }

        /// <summary>
        /// True when the device reports slot "B" as the connected slot. It is used to flip the
        /// primary flag for port writes.
        /// </summary>
        bool connectedViaAlternate()
        {
            return m_device.getConnectedSlot() == "B";
        }

        /// <summary>
        /// Every message is logged as UndefinedException and prefixed with the array address.
        /// </summary>
        void Log(string msg)
        {
            CmLog.Log(LoggingType.UndefinedException, m_ip + "  " + msg);
        }

        /// <summary>
        /// Device I/O logging does nothing unless it is enabled. Values are quoted, and an error
        /// message is added after the value when there is one.
        /// </summary>
        void LogNet(LoggingType type, string command, string value = null, string errorMsg = null)
        {
            if (!CmLog.DeviceIoLoggingEnabled)
            {
                return;
            }

            string appendix = "";
            if (!string.IsNullOrEmpty(value))
            {
                // Values of password and CHAP password commands are always logged as six
                // asterisks. Error messages are logged unchanged.
                if (command == CMD.esPassword || command == CMD.esChapPassword)
                {
                    value = "******";
                }
                appendix = "  Value: \"" + value + "\"";
            }
            if (!string.IsNullOrEmpty(errorMsg))
            {
                appendix += "  Error: \"" + errorMsg + "\"";
            }
            CmLog.Log(type, m_ip + "  CMD: \"" + command + "\"" + appendix);
        }

        /// <summary>
        /// A cached value together with the session it was read in. SessionID 0 is what
        /// InvalidateCache uses to mark an entry stale.
        /// </summary>
        private class CacheEntry
        {
            public CacheEntry(object val, uint session)
            {
                Value = val;
                SessionID = session;
            }

            public object Value;
            public uint SessionID;
        }

        enum WriteItemState
        {
            None,
            Collecting,
            ReadyToSend,
            Executing
        }
    }
}
