/*
 * A static registry keeps every open system configuration keyed by its ID, with at most one marked
 * as root, and most lookups try the root first before scanning the other entries under a lock on
 * the registry dictionary. Configurations enter through Add, which subscribes to their connection
 * and change events and re-raises them to static listeners, marshalled onto the synchronizing
 * object's thread when Init supplied one. Change notifications flagged as collective are not
 * relayed one by one; they are merged per server into a pending map that a 200 ms timer drains
 * into one aggregated event. Shutdown removes closed entries at once, disconnects open ones and
 * removes each when it reports Closed, and the stored continuation is invoked once through
 * ContinueShutdown, when a removal empties the registry or at the end of Shutdown when none was
 * registered.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Concurrent;
using System.Timers;
using System.Threading.Tasks;
using System.Linq;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Settings;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class SystemConfigCollection
    {
        /// <summary>
        /// Raised for every registered configuration whose connection state changes, after Add has
        /// subscribed to it; suppressed once m_shutdown is set.
        /// </summary>
        public static event SystemConfig.ConnectionStateChangedEvent connectionStateChanged = null;
        /// <summary>
        /// Raised for single database changes of any registered configuration; collective changes
        /// never reach this event and go to dbChangedAggregated instead.
        /// </summary>
        public static event SystemConfig.SCDBChangedEvent scDBChanged = null;
        /// <summary>
        /// Raised from the timer with a map of server ID to the collection types reported for it,
        /// where true marks a collection that changed in at least one merged report.
        /// </summary>
        public static event DBChangedAggregatedEvent dbChangedAggregated = null;
        public delegate void DBChangedAggregatedEvent(Dictionary<string, Dictionary<SCNodeType, bool>> changes);

        /// <summary>
        /// Registry of configurations by ID; the dictionary itself is the lock object for
        /// enumeration and mutation, though single-key reads such as Get and RootSystemConfig read
        /// it without taking the lock.
        /// </summary>
        private static Dictionary<string, ISystemConfig> m_systemConfigByID = new Dictionary<string, ISystemConfig>();
        /// <summary>
        /// Empty string means no root is set; every root property checks the length first, so a
        /// stale ID that is no longer registered also yields null or false.
        /// </summary>
        private static string m_rootConfigID = "";
        /// <summary>
        /// Set only by Shutdown; relayed events and network scan results are dropped once it is
        /// true.
        /// </summary>
        private static bool m_shutdown = false;
        /// <summary>
        /// When set and InvokeRequired is true, events and the shutdown continuation are posted
        /// with BeginInvoke rather than run on the calling thread.
        /// </summary>
        public static ISynchronizeInvoke s_synchronizingObject = null;
        /// <summary>
        /// Configured and started in Init; before Init runs, collective changes only pile up in
        /// m_collectiveCollection and no aggregated event is raised.
        /// </summary>
        private static System.Timers.Timer m_collectiveChangeTimer = new System.Timers.Timer();
        /// <summary>
        /// Pending collective changes per server ID, guarded by locking on itself; filled by
        /// OnDBCollectiveChanged and emptied by CollectiveChangeTimeout.
        /// </summary>
        private static Dictionary<String, Dictionary<SCNodeType, bool>> m_collectiveCollection = new Dictionary<string, Dictionary<SCNodeType, bool>>();
        /// <summary>
        /// Device GUID strings listed here are never reused as IDs; GetCreateDeviceGuid hands out a
        /// fresh one instead.
        /// </summary>
        public static List<string> InvalidGUIDs = new List<string>() { "0000000000000000000000000000000000000000000000000000000000000000", "00000000-0000-0000-0000-000000000000" };

        /// <summary>
        /// Remembers the last root configuration that was not a SystemConfigCBS, so
        /// LastNonCbsConfig can switch back to it.
        /// </summary>
        private static ISystemConfig m_lastNonCbsConfig  = null;

        /// <summary>
        /// Template marking all four collection types as changed; OnDBCollectiveChanged(List)
        /// copies it for each listed server.
        /// </summary>
        public static Dictionary<SCNodeType, bool> AllCollections =
                new Dictionary<SCNodeType, bool>() 
                {
                    {SCNodeType.devices, true},
                    {SCNodeType.pools, true},
                    {SCNodeType.site, true},
                    {SCNodeType.storage, true},
                };

        public static Dictionary<string,ISystemConfig> SystemDataServerDictionary
        {
            // Returns a copy taken under the lock, so callers may iterate it while configurations
            // are added or removed, and changes to the copy do not touch the registry.
            get
            {
                Dictionary<string, ISystemConfig> retVal = new Dictionary<string, ISystemConfig>();
                lock (m_systemConfigByID)
                {
                    foreach (KeyValuePair<string, ISystemConfig> kvp in m_systemConfigByID)
                    {
                        retVal.Add(kvp.Key, kvp.Value);
                    }
                }
                return retVal;
            }
        }

        public static ISystemConfig RootSystemConfig
        {
            get
            {
                // Because the ID check comes first, a missing root and a root ID left over after
                // removal both return null.
                if (m_rootConfigID.Length == 0)
                {
                    return null;
                }
                ISystemConfig retVal = null;
                if (m_systemConfigByID.TryGetValue(m_rootConfigID, out retVal))
                {
                    return retVal;
                }

                // never should happen, could be if root server generation failed
                return null;
            }
        }

        /// <summary>
        /// True only when a root is registered and reports its database as open.
        /// </summary>
        public static bool IsRootSystemConfigOpen
        {
            get
            {
                if (m_rootConfigID.Length == 0)
                {
                    return false;
                }

                ISystemConfig retVal = null;
                if (m_systemConfigByID.TryGetValue(m_rootConfigID, out retVal))
                {
                    return retVal.IsDBOpen;
                }
                else
                {
                    // never should happen, could be if root server generation failed
                    return false;
                }
            }
        }

        /// <summary>
        /// Same lookup as RootSystemConfig, but compares the root's type; false when there is no
        /// root.
        /// </summary>
        public static bool IsRootSystemConfigTypeServer
        {
            get
            {
                if (m_rootConfigID.Length == 0)
                {
                    return false;
                }

                ISystemConfig retVal = null;
                if (m_systemConfigByID.TryGetValue(m_rootConfigID, out retVal))
                {
                    return retVal.Type == SCDBType.Server;
                }
                else
                {
                    // never should happen, could be if root server generation failed
                    return false;
                }
            }
        }

        public static bool IsRootSystemConfigTypeFile
        {
            get
            {
                if (m_rootConfigID.Length == 0)
                {
                    return false;
                }

                ISystemConfig retVal = null;
                if (m_systemConfigByID.TryGetValue(m_rootConfigID, out retVal))
                {
                    return retVal.Type == SCDBType.File;
                }
                else
                {
                    // never should happen, could be if root server generation failed
                    return false;
                }
            }
        }

        /// <summary>
        /// if database can be edited
        /// </summary>
        public static bool IsPossibleEditRootSystemConfig
        {
            // Expert mode overrides the read-only flag: with SystemDatabaseReadOnly true and
            // ExpertMode false the result is false, with both true it is true, provided the root
            // exists and its database is open.
            get
            {
                ISystemConfig systemConfig = RootSystemConfig;
                if (systemConfig == null)
                {
                    return false;
                }

                if ((GlobalState.Instance.SystemDatabaseReadOnly && !Settings.Settings.ExpertMode) ||
                        systemConfig.IsDBOpen == false)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Must run before relayed events can be marshalled or aggregated changes delivered, since
        /// it stores the synchronizing object and starts the timer.
        /// </summary>
        public static void Init(ISynchronizeInvoke synchronizingObject)
        {
            s_synchronizingObject = synchronizingObject;
            m_collectiveChangeTimer.Interval = 200;
            m_collectiveChangeTimer.Elapsed += CollectiveChangeTimeout;
            // With SynchronizingObject set, System.Timers.Timer raises Elapsed on that object's
            // thread, so the aggregated event normally reaches handlers on the UI thread.
            m_collectiveChangeTimer.SynchronizingObject = synchronizingObject;
            m_collectiveChangeTimer.Start();
            // Each completed network scan triggers CheckDatabase on every open, initialized
            // configuration.
            NetworkScanRcpPlusDevices.networkScanDone +=
                new NetworkScanRcpPlusDevices.NetworkScanDoneEvent(NetworkScanRcpPlusDevices_networkScanDone);
        }

        /// <summary>
        /// Returns the already registered configuration for the device's URL ID, or creates a
        /// non-root server configuration for that device and registers it without connecting it.
        /// </summary>
        public static SystemConfigServer GetCreateConfigServer(IDevice device)
        {
            if (m_systemConfigByID.ContainsKey(device.URL.ID))
            {
                // The as cast yields null if the entry registered under this ID is not a
                // SystemConfigServer.
                return m_systemConfigByID[device.URL.ID] as SystemConfigServer;
            }

            // The config server is a serverSystemConfig using an absolut uri ex: "rcps://[admin:1234@]192.168.1.1" 
            // it is NOT the root server, normaly all serverSystemConfig 's instance are the same
            // but root server : rcps://localhost (while device server using directly the device)  
            SystemConfigServer systemConfigServer = new SystemConfigServer(device, false);
            Add(systemConfigServer);
            return systemConfigServer;
        }

        /// <summary>
        /// Registers a configuration and subscribes to its events; null is ignored, and a second
        /// call with an already registered ID neither replaces the entry nor subscribes again.
        /// </summary>
        public static void Add(ISystemConfig systemConfig)
        {
            if (systemConfig == null)
            {
                return;
            }
            // Runs before the duplicate check, so passing an already registered config with
            // IsRootConfig true still makes it the root and clears the flag on the previous root.
            SetRootConfigFlag(systemConfig);
            lock (m_systemConfigByID)
            {
                if (m_systemConfigByID.ContainsKey(systemConfig.ID))
                {
                    return;
                }
                m_systemConfigByID.Add(systemConfig.ID, systemConfig);
            }

            // These subscriptions are undone only by DisconnectEvents, which both Remove overloads
            // call before dropping the entry.
            systemConfig.connectionStateChanged += OnConnectionStateChanged;
            systemConfig.scDBChanged += new SystemConfig.SCDBChangedEvent(OnSCDBChanged);
        }

        /// <summary>
        /// Removes by ID under the lock, unsubscribes, clears the root ID when this entry was the
        /// root, and optionally disposes it; an unknown ID does nothing.
        /// </summary>
        public static void Remove(string srvID, bool dispose = true)
        {
            ISystemConfig systemConfig = null;
            lock (m_systemConfigByID)
            {
                if (m_systemConfigByID.TryGetValue(srvID, out systemConfig))
                {
                    DisconnectEvents(systemConfig);
                    m_systemConfigByID.Remove(srvID);
                    if (systemConfig.IsRootConfig && m_rootConfigID == systemConfig.ID)
                    {
                        m_rootConfigID = "";
                    }
                    if (dispose)
                    {
                        systemConfig.Dispose();
                    }
                    // When the last entry goes, the shutdown continuation is triggered; outside
                    // shutdown s_continueShutdown is null and nothing happens.
                    if (m_systemConfigByID.Count == 0)
                    {
                        ContinueShutdown();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the ID overload, this one does not clear m_rootConfigID;
        /// ReplaceRootServerAndConnect relies on that, having already pointed the root ID at the
        /// new configuration.
        /// </summary>
        public static void Remove(ISystemConfig systemConfig, bool dispose = true)
        {
            lock (m_systemConfigByID)
            {
                if (m_systemConfigByID.ContainsValue(systemConfig))
                {
                    DisconnectEvents(systemConfig);
                    if (m_systemConfigByID.ContainsKey(systemConfig.ID))
                    {
                        m_systemConfigByID.Remove(systemConfig.ID);
                    }
                    if (dispose)
                    {
                        systemConfig.Dispose();
                    }
                    if (m_systemConfigByID.Count == 0)
                    {
                        ContinueShutdown();
                    }
                }
            }
        }

        /// <summary>
        /// Both handlers must be removed so a removed configuration stops feeding events into the
        /// static ones.
        /// </summary>
        private static void DisconnectEvents(ISystemConfig systemConfig)
        {
            systemConfig.connectionStateChanged -= OnConnectionStateChanged;
            systemConfig.scDBChanged -= new SystemConfig.SCDBChangedEvent(OnSCDBChanged);
        }

        /// <summary>
        /// Get the SystemConfigServer or if the DB is in File-Mode a SystemConfigFile created from last SystemConfigCBS object
        /// </summary>
        public static ISystemConfig LastNonCbsConfig  
        {  
            // Created lazily as a default root database when no non-CBS root has been seen yet.
            get  
            {
                if (m_lastNonCbsConfig == null)
                {
                    m_lastNonCbsConfig = CreateInstanceOfDefaultDatabase(true);
                }

                return m_lastNonCbsConfig;  
            }  
        }

        /// <summary>
        /// Switches the root back to the last non-CBS configuration, creating the default database
        /// if none was recorded.
        /// </summary>
        public static void ReplaceRootServerAndConnectLastNonCbs(bool disconnect = true)
        {
            ReplaceRootServerAndConnect(LastNonCbsConfig, disconnect);
        }

        /// <summary>
        /// Builds a fresh default root database and makes it the root.
        /// </summary>
        public static void ReplaceRootServerAndConnect(bool disconnect = true)
        {
            ReplaceRootServerAndConnect(CreateInstanceOfDefaultDatabase(true), disconnect);
        }

        /// <summary>
        /// Records non-CBS configurations, then swaps roots on a thread-pool task: the previous
        /// root is disconnected when requested, unflagged and removed (disposed only when
        /// disconnect is true), and the new one is flagged, registered and connected.
        /// </summary>
        public static void ReplaceRootServerAndConnect(ISystemConfig systemConfig, bool disconnect = true)
        {
            if (systemConfig == null)
            {
                return;
            }

            if (!(systemConfig is SystemConfigCBS))
            {
                m_lastNonCbsConfig = systemConfig;
            }

            // Do this in background because at this time
            // the disconnect is causing deadlock in CloseSystemDataAsync at handleDocument
            // using a callback afterwards would not set the systemconfig back to normal configuration
            Task.Factory.StartNew(() =>
            {
                // get previous rootConfig to switch between servers
                ISystemConfig rootSystemConfig = RootSystemConfig;
                // Set before the old root is removed, so Remove(ISystemConfig) leaves it alone;
                // until Add runs, RootSystemConfig returns null because this ID is not yet
                // registered.
                m_rootConfigID = systemConfig.ID;

                if (rootSystemConfig != null)
                {
                    if (disconnect)
                    {
                        // this disconnect can cause deadlock in handledocument
                        rootSystemConfig.Disconnect();
                    }
                    rootSystemConfig.IsRootConfig = false;
                    Remove(rootSystemConfig, disconnect);
                }

                // Must be set before Add so SetRootConfigFlag records this configuration as root.
                systemConfig.IsRootConfig = true;
                Add(systemConfig);
                systemConfig.Connect();
            });
        }

        /// <summary>
        /// External devices mode with rootConfig true yields a fixed device collection; otherwise
        /// Config.DatabaseType selects a file database at Config.SCPath or an SQL Server database
        /// using the configured connection string.
        /// </summary>
        internal static ISystemConfig CreateInstanceOfDefaultDatabase(bool rootConfig = true)
        {
            if(MainStartup.ExternalDevicesMode && rootConfig)
            {
                // no database but a fixed scdevice Collection
                return new FixedRootSystemConfig();
            }

            Britetec.SystemData.Database dbType = Config.DatabaseType;

            switch (dbType)
            {
                case Britetec.SystemData.Database.File:
                    return new SystemConfigFile(Config.SCPath, true);
                case Britetec.SystemData.Database.MsSql:
                case Britetec.SystemData.Database.MySql:
                    return new SystemConfigSQLServer(dbType,
                                                    Settings.Settings.DatabaseConnectString,
                                                    true);

                // Any database type other than File, MsSql or MySql throws NotSupportedException, which
                // propagates to callers such as LastNonCbsConfig.
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// With no root, or a file root, a new default database replaces it; a server root is
        /// replaced by a new server configuration for the same device, and nothing happens when
        /// that device is null or the type is another one.
        /// </summary>
        public static void ReconnectRootServer()
        {
            if (RootSystemConfig == null)
            {
                // recreate rootserver. . .
                ReplaceRootServerAndConnect(true);
                return;
            }
            ISystemConfig systemConfig = RootSystemConfig;
            switch (systemConfig.Type)
            {
                case SCDBType.File:
                    // recreate rootserver. . .
                    ReplaceRootServerAndConnect(true);
                    break;

                case SCDBType.Server:
                    IDevice device = systemConfig.Device;
                    if (device != null)
                    {
                        ReplaceRootServerAndConnect(new SystemConfigServer(device, true), true);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Reconnect the ChildServer to the Rootserver
        /// </summary>
        public static void ReconnectChildServer()
        {
            // Drops and reopens the root's child server connections; without a root nothing
            // happens.
            ISystemConfig systemConfig = RootSystemConfig;
            if (systemConfig == null)
            {
                return;
            }
            systemConfig.DisconnectChildServer();
            systemConfig.CheckOpenChildServer();
        }

        /// <summary>
        /// Clears the root flag and ID before disconnecting, so the later Remove(string) does not
        /// treat it as root; the ID is captured first because Remove needs it after disconnection.
        /// </summary>
        public static void DisconnectRemoveRootConfig()
        {
            ISystemConfig systemConfig = RootSystemConfig;
            if (systemConfig == null)
            {
                return;
            }

            string systemConfigID = systemConfig.ID;

            systemConfig.IsRootConfig = false;
            m_rootConfigID = string.Empty;
            systemConfig.Disconnect();
            Remove(systemConfigID);
        }

        /// <summary>
        /// Received after the Database-Server is shutdown. 
        /// For safty other SystemConfig are disconnect and removed too
        /// </summary>
        private static void systemConfig_connectionStateChanged(string srvID, SCConnectEventArgs e)
        {
            // Subscribed only by Shutdown to configurations that were connected; only the Closed
            // status completes their removal.
            if (e.Status == Config.DbStatus.Closed)
            {
                OnDBClosedCausedByShutdown(srvID);
            }

        }

        /// <summary>
        /// Unsubscribes this shutdown handler and removes the entry without disposing it; removing
        /// the last entry triggers the continuation.
        /// </summary>
        private static void OnDBClosedCausedByShutdown(string srvid)
        {
            lock (m_systemConfigByID)
            {
                if (m_systemConfigByID.ContainsKey(srvid))
                {
                    m_systemConfigByID[srvid].connectionStateChanged -= systemConfig_connectionStateChanged;
                }
            }

            Remove(srvid, false);
        }

        /// <summary>
        /// Set by Shutdown and taken by the first ContinueShutdown; null at all other times, so
        /// ContinueShutdown does nothing outside a shutdown and runs the continuation once.
        /// </summary>
        private static Action s_continueShutdown = null;

        /// <summary>
        /// When called off the synchronizing object's thread, the continuation is posted
        /// asynchronously with BeginInvoke and runs later; otherwise it runs inline on the caller's
        /// thread.
        /// </summary>
        private static void ContinueShutdown()
        {
            Action continueWith = System.Threading.Interlocked.Exchange(ref s_continueShutdown, null);
            if (continueWith == null)
            {
                return;
            }
            if (s_synchronizingObject != null)
            {
                if (s_synchronizingObject.InvokeRequired)
                {
                    s_synchronizingObject.BeginInvoke(continueWith, null);
                }
                else
                {
                    continueWith();
                }
            }
            else
            {
                continueWith();
            }
        }

        /// <summary>
        /// Stores the continuation, stops the timer so no aggregated event fires afterwards, then
        /// splits the registry into connected and other entries under the lock.
        /// </summary>
        public static void Shutdown(Action continueWith)
        {
            m_shutdown = true;
            s_continueShutdown = continueWith;
            m_collectiveChangeTimer.Stop();
            m_collectiveChangeTimer.Elapsed -= CollectiveChangeTimeout;
            List<ISystemConfig> opened = new List<ISystemConfig>();
            List<ISystemConfig> closed = new List<ISystemConfig>();
            lock (m_systemConfigByID)
            {
                foreach (KeyValuePair<string, ISystemConfig> kvp in m_systemConfigByID)
                {
                    if (kvp.Value.ConnectionStatus == SCDBConnectionStatus.Connected)
                    {
                        opened.Add(kvp.Value);
                    }
                    else
                    {
                        closed.Add(kvp.Value);
                    }
                }
            }
            // Entries that are not connected are removed and disposed at once.
            foreach (ISystemConfig c in closed)
            {
                Remove(c, true);
            }

            // Connected entries are only disconnected here; they are removed later when
            // systemConfig_connectionStateChanged sees their Closed status, and Shutdown is set on
            // each before Disconnect.
            foreach (ISystemConfig c in opened)
            {
                c.connectionStateChanged += systemConfig_connectionStateChanged;
                c.Shutdown = true;
                c.Disconnect();
            }
            bool noneRegistered = opened.Count == 0 && closed.Count == 0;
            opened.Clear();

            if (noneRegistered)
            {
                ContinueShutdown();
            }
        }

        /// <summary>
        /// Calls Flush(false) on every registered configuration while holding the registry lock.
        /// </summary>
        public static void Flush()
        {
            lock (m_systemConfigByID)
            {
                foreach (KeyValuePair<string, ISystemConfig> SystemConfigPair in m_systemConfigByID)
                {
                    SystemConfigPair.Value.Flush(false);
                }
            }
        }

        /// <summary>
        /// Returns true when every device of the target is either found in config by URL ID, is
        /// an iSCSI device with a drive whose IP is in config's storage collection, or is skipped
        /// (a null entry or a sub-device of a device of parentTarget).
        /// </summary>
        public static bool AllDevicesInDatabase(IIoTarget target, IIoTarget parentTarget, ISystemConfig config)
        {
            int savedDevices = 0;
            int savedIscsiDevices = 0;

            foreach (var device in target.Devices)
            {
                if (device != null)
                {
                    // Devices that are sub-devices of any device of parentTarget are not looked
                    // up; they count as saved, as null entries do.
                    if (parentTarget == null || !parentTarget
                            .Devices
                            .Any(d =>
                            {
                                var isSubDevice = false;
                                foreach (var subDevice in d.SubDevices)
                                {
                                    if (subDevice.Value == device)
                                    {
                                        isSubDevice = true;
                                        break;
                                    }
                                }

                                return isSubDevice;
                            }))
                    {

                        if (config.GetDeviceByUrlID(device.URL.ID) == null)
                        {
                            // An iSCSI device missing from the device list still counts when any
                            // of its drives with data has its IP registered in the storage
                            // collection.
                            if (device is IscsiDevice &&
                                (device as IscsiDevice)
                                    .Drives
                                    .Any(drive => 
                                            drive.Data != null &&
                                            config.SCStorageCollection.GetById(drive.Data.IscsiDbInfo.ip) != null ))
                            {
                                ++savedIscsiDevices;
                            }
                        }
                        else
                        {
                            ++savedDevices;
                        }
                    }
                    else
                    {
                        ++savedDevices;
                    }
                }
                else
                {
                    ++savedDevices;
                }
            }

            // Only counted devices add to the sum compared with the full device count: with 3
            // devices, 2 found by URL ID and 1 iSCSI device with a stored drive, 2 + 1 == 3 gives
            // true.
            return savedIscsiDevices + savedDevices == target.Devices.Count();
        }

        /// <summary>
        /// Checks the root first; the locked scan runs only when more than one configuration is
        /// registered, so with a single entry only the root check applies.
        /// </summary>
        public static ISystemConfig Get(uint runtimeID)
        {
            ISystemConfig retVal = RootSystemConfig;
            if (retVal != null && retVal.RuntimeID == runtimeID)
            {
                return retVal;
            }
            // fast size enough, only every when more childservers are in use
            if (m_systemConfigByID.Count > 1)
            {
                lock (m_systemConfigByID)
                {
                    foreach (KeyValuePair<string, ISystemConfig> kvp in m_systemConfigByID)
                    {
                        if (kvp.Value == null) { continue; }
                        if (kvp.Value.RuntimeID == runtimeID)
                        {
                            return kvp.Value;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Null or empty IDs return null before the lookup, since Dictionary.TryGetValue throws on
        /// a null key.
        /// </summary>
        public static ISystemConfig Get(string srvID)
        {
            if (String.IsNullOrEmpty(srvID))
                return null;

            ISystemConfig retVal = null;
            if (m_systemConfigByID.TryGetValue(srvID, out retVal))
            {
                return retVal;
            }

            return null;
        }

        /// <summary>
        /// Compares the URL string of each configuration's device; configurations without a device
        /// are skipped and the first match in enumeration order is returned.
        /// </summary>
        public static ISystemConfig GetByURL(RcppTools.Url url)
        {
            lock (m_systemConfigByID)
            {
                foreach (KeyValuePair<string, ISystemConfig> kvp in m_systemConfigByID)
                {
                    if (kvp.Value.Device != null && 
                        kvp.Value.Device.URL.URL == url.URL)
                    {
                        return kvp.Value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The root wins when it holds the device; otherwise the first configuration in enumeration
        /// order that holds it is returned, or null.
        /// </summary>
        public static ISystemConfig GetSystemConfigBySCDeviceUrlID(string urlID)
        {
            ISystemConfig retVal = RootSystemConfig;
            if (retVal != null && retVal.GetDeviceByUrlID(urlID) != null)
            {
                return retVal;
            }

            // fast size enough, only every when more childservers are in use
            if (m_systemConfigByID.Count > 1)
            {
                lock (m_systemConfigByID)
                {
                    foreach (KeyValuePair<string, ISystemConfig> kvp in m_systemConfigByID)
                    {
                        if (kvp.Value.GetDeviceByUrlID(urlID) != null)
                        {
                            return kvp.Value;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the single-result lookups, collects every configuration that holds the device; an
        /// empty registry gives an empty list.
        /// </summary>
        public static List<ISystemConfig> GetSystemConfigListBySCDeviceUrlID(string deviceUrlID)
        {
            List<ISystemConfig> foundConfigs = new List<ISystemConfig>();

            if (m_systemConfigByID.Count > 0)
            {
                lock (m_systemConfigByID)
                {
                    foreach (KeyValuePair<string, ISystemConfig> kvp in m_systemConfigByID)
                    {
                        if (kvp.Value.GetDeviceByUrlID(deviceUrlID) != null)
                        {
                            foundConfigs.Add(kvp.Value);
                        }
                    }
                }
            }

            return foundConfigs;
        }

        /// <summary>
        /// Returns the first configuration holding every listed device, trying the root first; one
        /// missing device disqualifies a configuration, so with devices A and B and a root holding
        /// only A, the scan decides.
        /// </summary>
        public static ISystemConfig GetSystemConfigBySCDevice(ArrayList devices)
        {
            if (devices == null || devices.Count == 0) { return null; }
            ISystemConfig systemConfig = RootSystemConfig;
            if (systemConfig != null)
            {
                bool fail = false;
                foreach (IDevice dev in devices)
                {
                    if (systemConfig.GetDeviceByUrlID(dev.URL.ID) == null)
                    {
                        fail = true;
                        break;
                    }
                }
                if (fail == false) { return systemConfig; }
            }

            // fast size enough, only every when more childservers are in use
            if (m_systemConfigByID.Count > 1)
            {
                lock (m_systemConfigByID)
                {
                    foreach (KeyValuePair<string, ISystemConfig> kvp in m_systemConfigByID)
                    {
                        bool fail = false;
                        foreach (IDevice dev in devices)
                        {
                            if (kvp.Value.GetDeviceByUrlID(dev.URL.ID) == null)
                            {
                                fail = true;
                                break;
                            }
                        }
                        if (fail == false) { return kvp.Value; }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Looks up the device entry in the root, then in the other configurations, returning the
        /// first match or null.
        /// </summary>
        public static SCDevice GetSCDevice(string urlID)
        {
            SCDevice scDevice = null;
            ISystemConfig systemConfig = RootSystemConfig;
            if (systemConfig != null)
            {
                scDevice = systemConfig.GetDeviceByUrlID(urlID);
            }
            if (scDevice == null)
            {
                // fast size enough, only every when more childservers are in use
                if (m_systemConfigByID.Count > 1)
                {
                    lock (m_systemConfigByID)
                    {
                        foreach (KeyValuePair<string, ISystemConfig> kvp in m_systemConfigByID)
                        {
                            scDevice = kvp.Value.GetDeviceByUrlID(urlID);
                            if (scDevice != null)
                            {
                                return scDevice;
                            }
                        }
                    }
                }
            }
            return scDevice;
        }

        /// <summary>
        /// The as cast treats a storage entry with this ID that is not an SCiSCSI as absent.
        /// </summary>
        public static SCiSCSI GetSCiSCSI(string ip)
        {
            SCiSCSI retVal = null;
            ISystemConfig systemConfig = RootSystemConfig;
            if (systemConfig != null)
            {
                retVal = systemConfig.SCStorageCollection.GetById(ip) as SCiSCSI;
            }
            if (retVal == null)
            {
                // fast size enough, only every when more childservers are in use
                if (m_systemConfigByID.Count > 1)
                {
                    lock (m_systemConfigByID)
                    {
                        foreach (KeyValuePair<string, ISystemConfig> kvp in m_systemConfigByID)
                        {
                            retVal = kvp.Value.SCStorageCollection.GetById(ip) as SCiSCSI;
                            if (retVal != null)
                            {
                                return retVal;
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Each configuration calls GetById once, so every list in the result holds at most one
        /// entry, and configurations without a match are left out.
        /// </summary>
        public static Dictionary<ISystemConfig, List<SCiSCSI>> GetSCiSCSIs(string ip)
        {
            Dictionary<ISystemConfig, List<SCiSCSI>> retVal = new Dictionary<ISystemConfig, List<SCiSCSI>>();

            lock (m_systemConfigByID)
            {
                foreach (KeyValuePair<string, ISystemConfig> kvp in m_systemConfigByID)
                {
                    SCiSCSI iscsi = kvp.Value.SCStorageCollection.GetById(ip) as SCiSCSI;
                    if (iscsi != null)
                    {
                        if (!retVal.ContainsKey(kvp.Value))
                        {
                            retVal.Add(kvp.Value, new List<SCiSCSI>());
                        }
                        retVal[kvp.Value].Add(iscsi);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Maps a database device ID to its URL ID through each SCDeviceCollection indexer, root
        /// first; returns an empty string when no configuration knows the ID.
        /// </summary>
        public static string GetUrlIdFromDbId(string deviceID)
        {
            ISystemConfig systemConfig = RootSystemConfig;
            SCDevice scDevice = null;
            if (systemConfig != null && systemConfig.SCDeviceCollection != null)
            {
                scDevice = systemConfig.SCDeviceCollection[deviceID];
                if (scDevice != null)
                {
                    return scDevice.URL.ID;
                }
            }
            if (scDevice == null)
            {
                // fast size enough, only every when more childservers are in use
                if (m_systemConfigByID.Count > 1)
                {
                    lock (m_systemConfigByID)
                    {
                        foreach (KeyValuePair<string, ISystemConfig> kvp in m_systemConfigByID)
                        {
                            if (kvp.Value.SCDeviceCollection != null)
                            {
                                scDevice = kvp.Value.SCDeviceCollection[deviceID];
                                if (scDevice != null)
                                {
                                    return scDevice.URL.ID;
                                }
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// On success both ref parameters name the match; on failure systemConfig is left as the
        /// root or null and scDevice as the last lookup result, so callers must check the return
        /// value.
        /// </summary>
        public static bool GetSystemConfigAndSCDevice(string urlID, ref ISystemConfig systemConfig, ref SCDevice scDevice)
        {
            systemConfig = RootSystemConfig;
            if (systemConfig != null)
            {
                scDevice = systemConfig.GetDeviceByUrlID(urlID);
                if (scDevice != null)
                {
                    return true;
                }
            }

            // fast size enough, only every when more childservers are in use
            if (m_systemConfigByID.Count > 1)
            {
                lock (m_systemConfigByID)
                {
                    foreach (KeyValuePair<string, ISystemConfig> kvp in m_systemConfigByID)
                    {
                        scDevice = kvp.Value.GetDeviceByUrlID(urlID);
                        if (scDevice != null)
                        {
                            systemConfig = kvp.Value;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Collects every matching device per configuration, since GetDevicesByUrlID can return
        /// several entries.
        /// </summary>
        public static Dictionary<ISystemConfig, List<SCDevice>> GetSystemConfigAndSCDeviceDict(string urlID)
        {
            Dictionary<ISystemConfig, List<SCDevice>> retVal = new Dictionary<ISystemConfig, List<SCDevice>>();

            if (RootSystemConfig != null)
            {
                List<SCDevice> foundDevices = RootSystemConfig.SCDeviceCollection.GetDevicesByUrlID(urlID);
                if (foundDevices.Count > 0)
                {
                    retVal.Add(RootSystemConfig, foundDevices);
                }
            }

            // fast size enough, only every when more childservers are in use
            if (m_systemConfigByID.Count > 1)
            {
                lock (m_systemConfigByID)
                {
                    foreach (KeyValuePair<string, ISystemConfig> kvp in m_systemConfigByID)
                    {
                        // The root is skipped in the scan because it was handled above and
                        // Dictionary.Add would throw on the repeated key.
                        if (kvp.Value != RootSystemConfig)
                        {
                            List<SCDevice> foundDevices = kvp.Value.SCDeviceCollection.GetDevicesByUrlID(urlID);
                            if (foundDevices.Count > 0)
                            {
                                retVal.Add(kvp.Value, foundDevices);
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        public static List<GenericContainer2<ISystemConfig, SCDevice>> GetSystemConfigAndSCDevice(string deviceUrlID)
        {
            // Passes every SCDBType value, so no configuration is filtered out by type.
            return GetSystemConfigAndSCDevice(deviceUrlID, Enum.GetValues(typeof(SCDBType)).Cast<SCDBType>().ToArray());
        }

        /// <summary>
        /// Only configurations whose Type is in types are searched; each contributes at most one
        /// pair.
        /// </summary>
        public static List<GenericContainer2<ISystemConfig, SCDevice>> GetSystemConfigAndSCDevice(string deviceUrlID, SCDBType[] types)
        {
            List<GenericContainer2<ISystemConfig, SCDevice>> retVal = new List<GenericContainer2<ISystemConfig, SCDevice>>();

            SCDevice scDevice = null;

            if (m_systemConfigByID.Count > 0)
            {
                lock (m_systemConfigByID)
                {
                    foreach (KeyValuePair<string, ISystemConfig> kvp in m_systemConfigByID)
                    {
                        if (types.Contains(kvp.Value.Type))
                        {
                            scDevice = kvp.Value.GetDeviceByUrlID(deviceUrlID);
                            if (scDevice != null)
                            {
                                GenericContainer2<ISystemConfig, SCDevice> systemConfigAndScDevice = new GenericContainer2<ISystemConfig, SCDevice>(kvp.Value, scDevice);
                                retVal.Add(systemConfigAndScDevice);
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        public static SCDeviceCollection FetchRootSystemConfigDevices()
        {
            ISystemConfig systemConfig = RootSystemConfig;
            // Callers get an empty collection rather than null when no root exists, so they can
            // enumerate the result directly.
            if (systemConfig == null) { return new SCDeviceCollection(); }
            return systemConfig.SCDeviceCollection;
        }

        /// <summary>
        /// True as soon as one device is found in a server-type configuration; an empty sequence
        /// returns false.
        /// </summary>
        public static bool DeviceIncludedInServerConfig(IEnumerable<IDevice> devices)
        {
            foreach (IDevice dev in devices)
            {
                List<GenericContainer2<ISystemConfig, SCDevice>> scDevices = GetSystemConfigAndSCDevice(dev.URL.ID);
                if (scDevices.Count > 0)
                {
                    foreach (GenericContainer2<ISystemConfig, SCDevice> pair in scDevices)
                    {
                        ISystemConfig config = pair.Value1;
                        if (config != null && config.Type == SCDBType.Server)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the root holds the device and every registered child server listed by the root
        /// holds it too; child IDs not found in the registry are skipped.
        /// </summary>
        public static bool DeviceIncludedInAllConfigs(IDevice device)
        {
            if (device == null) { return false; }
            ISystemConfig rootConfig = RootSystemConfig;
            if (rootConfig == null) { return false; }
            if (rootConfig.SCDeviceCollection.GetDeviceByUrlID(device.URL.ID) != null)
            {
                if (rootConfig.ChildServers.Count == 0)
                {
                    return true;
                }
                int foundCount = 0;
                foreach (string childSrvID in rootConfig.ChildServers)
                {
                    ISystemConfig childConfig = Get(childSrvID);
                    if (childConfig == null) { continue; }
                    if (childConfig.SCDeviceCollection.GetDeviceByUrlID(device.URL.ID) == null)
                    {
                        // Counts children missing the device: with children X and Y and Y lacking
                        // it, the count is 1 and the result is false.
                        foundCount++;
                    }
                }
                if (foundCount == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the device hosts any configuration by reference, then whether any
        /// configuration lists it, then for iSCSI devices whether any drive's IP is stored; false
        /// whenever there is no root.
        /// </summary>
        public static bool DeviceIncludedInAnyConfig(IDevice device)
        {
            if (RootSystemConfig == null) { return false; }
            bool found = m_systemConfigByID.Values.Any(c => c.Device == device);
            if (found == false)
            {
                found = GetSCDevice(device.URL.ID) != null;
                if (found == false && device is IscsiDevice)
                {
                    foreach (IscsiDevice drive in (device as IscsiDevice).Drives)
                    {
                        if (drive.Data != null && GetSCiSCSI(drive.Data.IscsiDbInfo.ip) != null)
                        {
                            return true;
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Runs CheckDatabase on every configuration not currently connecting to a child server,
        /// and returns true if any was skipped for that reason.
        /// </summary>
        public static bool CheckDatabase(IEnumerable<IDevice> devices)
        {
            bool isConnectingToChildServer = false;

            lock (m_systemConfigByID)
            {
                foreach (var kvp in m_systemConfigByID)
                {
                    if (kvp.Value.IsConnectingToChildServer)
                    {
                        isConnectingToChildServer = true;
                    }
                    else
                    {
                        kvp.Value.CheckDatabase(devices);
                    }
                }
            }
            return isConnectingToChildServer;
        }

        /// <summary>
        /// Every device ID handed out by GetCreateDeviceGuid or CreateDeviceGuid is recorded here,
        /// so the same ID is not issued twice in this process; the shown code only adds to it.
        /// </summary>
        private static ConcurrentDictionary<string, bool> s_usedGUIDs = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// Reuses the device's own GUID when it parses, is not listed in InvalidGUIDs, is absent
        /// from systemConfig, is not flagged deleted and was not issued before; otherwise a new ID
        /// is created.
        /// </summary>
        public static string GetCreateDeviceGuid(IDevice device, ISystemConfig systemConfig)
        {
            Guid g = Guid.Empty;
            if (device == null ||
                Guid.TryParse(device.GUID, out g) == false ||
                InvalidGUIDs.Contains(device.GUID))
            {
                return CreateDeviceGuid(systemConfig);
            }

            bool deviceDeleted = false;
            // Guid.ToString uses the hyphenated lowercase form, so a GUID given as 32 plain hex
            // digits is returned with hyphens.
            string id = g.ToString();
            // A non-empty value for the device path, or GetValue setting deviceDeleted, means the
            // ID is already taken in this database.
            if (string.IsNullOrEmpty(systemConfig.GetValue(
                            string.Format("/system/devices/device[@id='{0}']", id), ref deviceDeleted)) == false ||
                deviceDeleted ||
                s_usedGUIDs.ContainsKey(id))
            {
                return CreateDeviceGuid(systemConfig);
            }
            s_usedGUIDs.AddOrUpdate(id, true, (k, v) => true);
            return id;
        }

        /// <summary>
        /// Generates random GUIDs until one passes the same database, deleted and already-issued
        /// checks, then records and returns it; the registry lock serializes concurrent callers.
        /// </summary>
        public static string CreateDeviceGuid(ISystemConfig systemConfig)
        {
            lock (m_systemConfigByID)
            {
                 string id = string.Empty;

                 while (id.Length == 0)
                 {
                     id = Guid.NewGuid().ToString();

                     bool deviceDeleted = false;
                     if (string.IsNullOrEmpty(systemConfig.GetValue(
                                            string.Format("/system/devices/device[@id='{0}']", id), ref deviceDeleted)) == false ||
                                        deviceDeleted ||
                                        s_usedGUIDs.ContainsKey(id))
                     {
                          id = string.Empty;
                     }
                     if (id.Length > 0)
                     {
                          s_usedGUIDs.AddOrUpdate(id, true, (k, v) => true);
                          return id;
                     }
                 }

                 s_usedGUIDs.AddOrUpdate(id, true, (k, v) => true);
                 return id;
            }
        }

        /// <summary>
        /// Forwards the suspend flag to every registered configuration.
        /// </summary>
        public static void SuspendDbChangedEvent(bool suspend)
        {
            lock (m_systemConfigByID)
            {
                foreach (var kvp in m_systemConfigByID)
                {
                    kvp.Value.SuspendDbChangedEvent(suspend);
                }
            }
        }


        /// <summary>
        /// Tries every configuration without stopping at a failure; returns false if any backup
        /// failed and true when none are registered.
        /// </summary>
        public static bool MakeBackup()
        {
            bool retVal = true;
            lock (m_systemConfigByID)
            {
                foreach (var kvp in m_systemConfigByID)
                {
                    if (kvp.Value.MakeBackup() == false)
                    {
                        retVal = false;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Keeps a single root: when a different, still registered configuration holds the root ID,
        /// its flag is cleared before the new ID is recorded; configurations without the root flag
        /// change nothing.
        /// </summary>
        private static void SetRootConfigFlag(ISystemConfig systemConfigRoot)
        {
            if (systemConfigRoot.IsRootConfig == false)
            {
                return;
            }

            if (m_rootConfigID.Length > 0 &&
                    m_rootConfigID != systemConfigRoot.ID &&
                    m_systemConfigByID.ContainsKey(m_rootConfigID) == true)
            {
                m_systemConfigByID[m_rootConfigID].IsRootConfig = false;
            }

            // store last rootserver
            m_rootConfigID = systemConfigRoot.ID;
        }

        public delegate void SCCheckRestoreDoneEvent(string srvID);

        /// <summary>
        /// Iterates the snapshot from SystemDataServerDictionary, so the registry lock is not held
        /// while each open and initialized configuration checks the scanned devices.
        /// </summary>
        private static void NetworkScanRcpPlusDevices_networkScanDone(IEnumerable<IDevice> devices)
        {
            if (m_shutdown)
            {
                return;
            }
            // Materialized once, so every configuration checks the same device list without
            // enumerating the source again.
            List<IDevice> list = new List<IDevice>(devices);
            foreach (KeyValuePair<string, ISystemConfig> pair in SystemDataServerDictionary)
            {
                ISystemConfig config = pair.Value;
                if (config.IsDBOpen && config.IsDBInitialized)
                {
                    config.CheckDatabase(list);
                }
            }
        }

        /// <summary>
        /// The shutdown check sits inside the action, so an event posted before Shutdown but run
        /// afterwards is still dropped.
        /// </summary>
        private static void OnConnectionStateChanged(string srvID, SCConnectEventArgs e)
        {
            Action action = delegate()
            {
                if (m_shutdown)
                {
                    return;
                }
                if (connectionStateChanged != null)
                {
                    connectionStateChanged(srvID, e);
                }
            };
            if ((s_synchronizingObject != null) && s_synchronizingObject.InvokeRequired)
            {
                s_synchronizingObject.BeginInvoke(action, null);
            }
            else
            {
                action();
            }
        }

        private static void OnSCDBChanged(string srvID, SCDBChangedEventArgs e)
        {
            // Collective changes are merged into the pending map and reach listeners only through
            // the timer's aggregated event.
            if (e.Action == SCDBChangedEventArgs.ActionEn.CollectiveChanged)
            {
                OnDBCollectiveChanged(srvID, e.CollectionsChanged);
                return;
            }
            Action action = delegate()
            {
                if (m_shutdown)
                {
                    return;
                }
                if (scDBChanged != null)
                {
                    scDBChanged(srvID, e);
                }
            };
            if ((s_synchronizingObject != null) && s_synchronizingObject.InvokeRequired)
            {
                s_synchronizingObject.BeginInvoke(action, null);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// only the collection of the servers we got an change event are reported
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ars"></param>
        protected static void CollectiveChangeTimeout(Object sender,
                System.Timers.ElapsedEventArgs ars)
        {
            // The pending map is copied under its lock and cleared, and the event is raised
            // outside the lock, so handlers cannot block new reports; with no subscriber the
            // drained changes are lost.
            Dictionary<string, Dictionary<SCNodeType, bool>> changes = new Dictionary<string, Dictionary<SCNodeType, bool>>();
            lock (m_collectiveCollection)
            {
                if (m_collectiveCollection.Count == 0)
                {
                    return;
                }

                foreach (KeyValuePair<string, Dictionary<SCNodeType, bool>> kvp in m_collectiveCollection)
                {
                    // Inner dictionaries are copied so that handlers receive maps that later
                    // merges cannot change.
                    changes.Add(kvp.Key, new Dictionary<SCNodeType, bool>(kvp.Value));
                }
                m_collectiveCollection.Clear();
            }

            if (dbChangedAggregated == null)
            {
                return;
            }

            if (s_synchronizingObject != null && s_synchronizingObject.InvokeRequired)
            {
                s_synchronizingObject.BeginInvoke((MethodInvoker)delegate()
                {
                    dbChangedAggregated(changes);
                }, null);
            }
            else
            {
                dbChangedAggregated(changes);
            }
        }

        /// <summary>
        /// Marks every listed server as having all four collection types changed.
        /// </summary>
        public static void OnDBCollectiveChanged(List<string> srvIDs)
        {
            Dictionary<SCNodeType, bool> allCollections = new Dictionary<SCNodeType, bool>(AllCollections);
            foreach (string srvID in srvIDs)
            {
                OnDBCollectiveChanged(srvID, allCollections);
            }
        }

        /// <summary>
        /// Merges a report into the pending map: a true flag always wins and a false never
        /// overwrites a true, so pending {devices: true} plus {devices: false, pools: false} gives
        /// {devices: true, pools: false}; a null map throws.
        /// </summary>
        public static void OnDBCollectiveChanged(string srvID, Dictionary<SCNodeType, bool> collections)
        {
            if (collections == null) { throw new ArgumentNullException(); }

            lock (m_collectiveCollection)
            {
                // The first report for a server is stored as a copy, so later merges never change
                // the caller's dictionary.
                if (!m_collectiveCollection.ContainsKey(srvID))
                {
                    m_collectiveCollection.Add(srvID, new Dictionary<SCNodeType, bool>(collections));
                    return;
                }

                foreach (KeyValuePair<SCNodeType, bool>  kvp in collections)
                {
                    if (!m_collectiveCollection[srvID].ContainsKey(kvp.Key))
                    {
                        m_collectiveCollection[srvID].Add(kvp.Key, kvp.Value);
                    }

                    if (kvp.Value)
                    {
                        m_collectiveCollection[srvID][kvp.Key] = kvp.Value;
                    }
                }
            }
        }

        public class AddConnectTask
        {
            public ISystemConfig SystemConfig = null;
        }
    }
}
