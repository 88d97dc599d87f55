using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.IO;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data.Common;
using System.Timers;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DatabaseDirectAccess;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.CommunicationRcpp;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.Interfaces;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.SystemConfig.Extensions;


namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    /// <summary>
    /// Contains all system data server configurations.
    /// </summary>
    public class SystemConfigCollection
    {
        #region Classes

        /// <summary>
        /// Structure used for the AddConnectDelayedQueue, used to store information
        /// about servers to connect.
        /// </summary>
        public class AddConnectTask
        {
            /// <summary>
            /// The server we wish to add and connect to after some milliseconds.
            /// </summary>
            public ISystemConfig SystemConfig;
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Event handler for aggregate event of when the database has changed.
        /// </summary>
        public delegate void DBChangedAggregatedEvent(Dictionary<string, Dictionary<SCNodeType, bool>> changes);

        /// <summary>
        /// Event handler for when a device restore is done.
        /// </summary>
        /// <param name="srvID">Indicates the ID of the retrore database.</param>
        public delegate void SCCheckRestoreDoneEvent(string srvID);

        #endregion

        #region Static members
        private static Dictionary<string, ISystemConfig> m_systemConfigByID = new Dictionary<string, ISystemConfig>();

        /// <summary>
        /// Current root config ID.
        /// </summary>
        private static string m_rootConfigID = "";

        private static bool m_shutdown = false;

        /// <summary>
        /// This is the DispatcherObject that is needed to call the controls for our thread. For example: m_configTreeView.InvokeRequired.
        /// </summary>
        public static ISynchronizeInvoke s_synchronizingObject = null;

        private static System.Timers.Timer m_collectiveChangeTimer = new System.Timers.Timer();
        /// <summary>
        /// Container that temporarily collects all the collective database changes
        /// that need to be made and start a rebuild of everything at once instead of
        /// doing it multiple times. For example: 256 sc changed events for IP module changes.
        /// The key is the server ID.
        /// The value contains dictionary of SCNodeTypes
        /// </summary>
        private static Dictionary<string, Dictionary<SCNodeType, bool>> m_collectiveCollection = new Dictionary<string, Dictionary<SCNodeType, bool>>();
         
        #endregion

        #region Events / Delegates

        /// <summary>
        /// Gets or sets the method handler that has subscribed to connection state changed event.
        /// </summary>
        public static event SystemConfig.ConnectionStateChangedEvent connectionStateChanged;

        /// <summary>
        /// Gets or sets the method handler that has subscribed to database changed event.
        /// </summary>
        public static event SystemConfig.SCDBChangedEvent scDBChanged;

        /// <summary>
        /// Gets or sets the method handler that has subscribed to aggregated db changes.
        /// </summary>
        public static event DBChangedAggregatedEvent dbChangedAggregated;
        #endregion

        #region Properties

        /// <summary>
        /// List of invalid GUIDs where we cannot use them as our unique device table GUID.
        /// </summary>
        public static List<string> InvalidGUIDs = new List<string>() { "0000000000000000000000000000000000000000000000000000000000000000", "00000000-0000-0000-0000-000000000000" };

        public static Dictionary<string, ISystemConfig> SystemDataServerDictionary
        {
            get
            {
                var temp = new Dictionary<string, ISystemConfig>();
                lock (m_systemConfigByID)
                {
                    foreach (var kVal in m_systemConfigByID)
                    {
                        temp.Add(kVal.Key, kVal.Value);
                    }
                }
                return temp;
            }
        }

        /// <summary>
        /// Gets the root system config.
        /// </summary>
        public static ISystemConfig RootSystemConfig
        {
            get
            {
                if (m_rootConfigID.Length == 0) return null;
                ISystemConfig sc = null;
                if (m_systemConfigByID.TryGetValue(m_rootConfigID, out sc)) return sc;
                return null;
            }
        }

        public static bool IsRootSystemConfigOpen
        {
            get
            {
                if (m_rootConfigID.Length == 0) return false;
                ISystemConfig sc = null;
                if (m_systemConfigByID.TryGetValue(m_rootConfigID, out sc)) return sc.IsDBOpen;
                return false;
            }
        }

        public static bool IsRootSystemConfigTypeServer
        {
            get
            {
                if (m_rootConfigID.Length == 0) return false;
                ISystemConfig sc = null;
                if (m_systemConfigByID.TryGetValue(m_rootConfigID, out sc))
                {
                    return (sc.Type == SCDBType.Server);
                }
                return false;
            }
        }

        public static bool IsRootSystemConfigTypeFile
        {
            get
            {
                if (m_rootConfigID.Length == 0) return false;
                ISystemConfig sc = null;
                if (m_systemConfigByID.TryGetValue(m_rootConfigID, out sc))
                {
                    return (sc.Type == SCDBType.File);
                }
                return false;
            }
        }


        /// <summary>
        /// Checks if it is possible to edit the root system config.
        /// </summary>
        public static bool IsPossibleEditRootSystemConfig
        {
            get
            {
                ISystemConfig systemConfig = RootSystemConfig;
                if (systemConfig == null) return false;

                //cannot edit when user data (files and database) is read only unless the expert mode is on
                if ((GlobalState.Instance.SystemDatabaseReadOnly && !VidosLite.ConfigManager.Settings.Settings.ExpertMode) || !systemConfig.IsDBOpen) return false;

                return true;
            }
        }

        #endregion

        /// <summary>
        /// Inits the system config collection with a dispatcher object.
        /// The dispatcher object is needed to call controls from our thread.
        /// For example: m_configTreeView.InvokeRequired
        /// </summary>
        /// <param name="synchronizingObject"></param>
        public static void Init( ISynchronizeInvoke synchronizingObject )
        {
            s_synchronizingObject = synchronizingObject;
            m_collectiveChangeTimer.Interval = 200;
            m_collectiveChangeTimer.Elapsed += new ElapsedEventHandler( CollectiveChangeTimeout );
            m_collectiveChangeTimer.SynchronizingObject = synchronizingObject;
            m_collectiveChangeTimer.Start();

            Resources.Devices.NetworkScanRcpPlusDevices.networkScanDone += new Resources.Devices.NetworkScanRcpPlusDevices.NetworkScanDoneEvent( NetworkScanRcpPlusDevices_networkScanDone );
        }


        /// <summary>
        /// Gets or creates a SystemConfigServer
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static SystemConfigServer GetCreateConfigServer( IDevice device )
        {
            if ( m_systemConfigByID.ContainsKey( device.URL.ID ) ) return m_systemConfigByID[device.URL.ID] as SystemConfigServer;

            SystemConfigServer sysConfig = new SystemConfigServer( device, false );
            Add( sysConfig );
            return sysConfig;
        }


        /// <summary>
        /// Adds a new system config to the collection.
        /// </summary>
        /// <param name="systemConfig">The system config.</param>
        public static void Add( ISystemConfig systemConfig )
        {
            if ( systemConfig == null ) return;

            SetRootConfigFlag( systemConfig );

            lock ( m_systemConfigByID )
            {
                if ( m_systemConfigByID.ContainsKey( systemConfig.ID ) ) return;
                m_systemConfigByID.Add( systemConfig.ID, systemConfig );
            }

            systemConfig.connectionStateChanged += new SystemConfig.ConnectionStateChangedEvent( OnConnectionStateChanged );
            systemConfig.scDBChanged += new SystemConfig.SCDBChangedEvent( OnSCDBChanged );
        }


        /// <summary>
        /// Removes and disconnects a system config from the collection.
        /// </summary>
        /// <param name="srvID">The system config ID.</param>
        /// <param name="dispose">Indicates whether even to dispose the connection, or just remove it.</param>
        public static void Remove( string srvID, bool dispose = true )
        {
            ISystemConfig sysConfig = null;
            lock ( m_systemConfigByID )
            {
                if ( m_systemConfigByID.TryGetValue( srvID, out sysConfig ) )
                {
                    DisconnectEvents( sysConfig );

                    var isRootConfig = !m_shutdown && srvID == m_rootConfigID;

                    m_systemConfigByID.Remove( srvID );

                    if ( sysConfig.IsRootConfig && m_rootConfigID == sysConfig.ID ) m_rootConfigID = "";
                    if ( dispose ) sysConfig.Dispose();
                    if ( m_systemConfigByID.Count == 0 ) ContinueShutdown();
                }
            }
        }

        public static void Remove( ISystemConfig systemConfig, bool dispose = true )
        {
            lock ( m_systemConfigByID )
            {
                if ( m_systemConfigByID.ContainsValue( systemConfig ) )
                {
                    DisconnectEvents( systemConfig );

                    if ( m_systemConfigByID.ContainsKey( systemConfig.ID ) )
                    {
                        var isRootConfig = !m_shutdown && systemConfig == RootSystemConfig;

                        m_systemConfigByID.Remove( systemConfig.ID );
                    }
                    if ( dispose ) systemConfig.Dispose();
                    if ( m_systemConfigByID.Count == 0 ) ContinueShutdown();
                }
            }
        }

        private static void DisconnectEvents( ISystemConfig systemConfig )
        {
            systemConfig.connectionStateChanged -= new SystemConfig.ConnectionStateChangedEvent( OnConnectionStateChanged );
            systemConfig.scDBChanged -= new SystemConfig.SCDBChangedEvent( OnSCDBChanged );
        }

        private static ISystemConfig m_lastNonCbsConfig = null;

        public static ISystemConfig LastNonCbsConfig
        {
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
        /// Replaces a possibly existing root server configuration with a new one and the last non CBS server will be loaded
        /// </summary>
        public static void ReplaceRootServerAndConnectLastNonCbs(bool disconnect = true)
        {
            ReplaceRootServerAndConnect(LastNonCbsConfig, disconnect);
        }

        /// <summary>
        /// Replaces a possibly existing root server configuration with a new one.
        /// This call is done asynchronously - in the current thread.
        /// </summary>
        public static void ReplaceRootServerAndConnect( bool disconnect = true )
        {
            var systemConfig = CreateInstanceOfDefaultDatabase(rootConfig: true);
            ReplaceRootServerAndConnect(systemConfig, disconnect);
        }

        /// <summary>
        /// Replaces a possibly existing root server configuration with a new one.
        /// This call is done asynchronously - in the current thread.
        /// </summary>
        /// <param name="systemConfig"></param>
        public static void ReplaceRootServerAndConnect( ISystemConfig systemConfig, bool disconnect = true )
        {
            if ( systemConfig == null ) return;
            if (!(systemConfig is SystemConfigCBS))
            {
                m_lastNonCbsConfig = systemConfig;
            }
            Task.Factory.StartNew( () =>
            {
                ISystemConfig oldSystemConfig = RootSystemConfig;
                m_rootConfigID = systemConfig.ID;
                if ( oldSystemConfig != null )
                {
                    if ( disconnect ) oldSystemConfig.Disconnect();
                    oldSystemConfig.IsRootConfig = false;
                    Remove( oldSystemConfig, disconnect );
                }

                systemConfig.IsRootConfig = true;
                Add( systemConfig );
                systemConfig.Connect();
            } );
        }


        internal static ISystemConfig CreateInstanceOfDefaultDatabase(bool rootConfig)
        {
            if (MainStartup.ExternalDevicesMode & rootConfig)
            {
                return new FixedRootSystemConfig();
            }
            var systemDataServerType = Config.DatabaseType;
            switch (systemDataServerType)
            {
                case Database.File:
                    return new SystemConfigFile(Config.SCPath, isRootConfig: true);

                case Database.MsSql:
                    return new SystemConfigSQLServer(systemDataServerType, Settings.Settings.DatabaseConnectString, isRootConfig: true);
            }
            throw new NotSupportedException();
        }


        /// <summary>
        /// Reconnects the system config server, it will close down all possible open connections
        /// and finally reopen them.
        /// This method should be called when the database has changed in a way that cannot be
        /// handled by the handle collective database changed event, for example when restore is done.
        /// </summary>
        public static void ReconnectRootServer()
        {
            if (RootSystemConfig == null)
            {
                ReplaceRootServerAndConnect(true);
            }
            else
            {
                ISystemConfig sc = RootSystemConfig;
                switch (sc.Type)
                {
                    case SCDBType.File:
                        ReplaceRootServerAndConnect(true);
                        break;
                    case SCDBType.Server:

                        IDevice device = sc.Device;
                        if (device != null) ReplaceRootServerAndConnect(new SystemConfigServer(device, true), true);
                        break;
                }
            }
        }


        /// <summary>
        /// Reconnects the child system configuration server, it will close down any open connections to child servers
        /// and finally reopen them.
        /// This method should be called when the database has changed so that any open child connection subscription
        /// events need to be updated, for example when a restore is done.
        /// </summary>
        public static void ReconnectChildServer()
        {
            ISystemConfig sc = RootSystemConfig;
            if (sc == null) return;
            sc.DisconnectChildServer();
            sc.CheckOpenChildServer();
        }

        /// <summary>
        /// Disconnects and removes the root configuration.
        /// </summary>
        public static void DisconnectRemoveRootConfig()
        {
            ISystemConfig rootConfig = RootSystemConfig;
            //no config to disconnect
            if (rootConfig == null) return;
            var id = rootConfig.ID;
            rootConfig.IsRootConfig = false;
            //root config id is not exist anymore
            m_rootConfigID = string.Empty;

            rootConfig.Disconnect();
            Remove(id);
        }

        private static void systemConfig_connectionStateChanged(string srvID, SCConnectEventArgs e)
        {
            Config.DbStatus status = e.Status;
            if (status == Config.DbStatus.Closed) //This check ist to be sure that we close al properly
            {
                OnDBClosedCausedByShutdown(srvID);
            }
        }

        private static void OnDBClosedCausedByShutdown(string srvid)
        {
            lock (m_systemConfigByID)
            {
                if (m_systemConfigByID.ContainsKey(srvid))
                {
                    m_systemConfigByID[srvid].connectionStateChanged -= new SystemConfig.ConnectionStateChangedEvent(systemConfig_connectionStateChanged); // We have to do this as close will create an event that will be lost if we dont do this
                }
            }
            Remove(srvid, false);
        }

        private static System.Action s_continueShutdown = null;

        private static void ContinueShutdown()
        {
            if (s_continueShutdown == null) return;
            if ( s_synchronizingObject != null )
            {
                if ( s_synchronizingObject.InvokeRequired )
                {
                    s_synchronizingObject.BeginInvoke( s_continueShutdown, null );
                    return;
                }
                s_continueShutdown();
            }
            else
            {
                s_continueShutdown();
            }
        }

        public static void Shutdown( System.Action continueWith )
        {
            m_shutdown = true;
            s_continueShutdown = continueWith;
            m_collectiveChangeTimer.Stop();
            m_collectiveChangeTimer.Elapsed -= new ElapsedEventHandler( CollectiveChangeTimeout );

            List<ISystemConfig> connectedConfigurations = new List<ISystemConfig>();
            List<ISystemConfig> dispossableConfigurations = new List<ISystemConfig>();
            lock ( m_systemConfigByID )
            {
                foreach ( var sysConfig in m_systemConfigByID )
                {
                    if ( sysConfig.Value.ConnectionStatus == SCDBConnectionStatus.Connected )
                        connectedConfigurations.Add( sysConfig.Value );
                    else
                        dispossableConfigurations.Add( sysConfig.Value );
                }
            }

            foreach ( var sysConfig in dispossableConfigurations )
            {
                Remove( sysConfig );
            }

            foreach ( var sysConfig in connectedConfigurations )
            {
                sysConfig.connectionStateChanged += new SystemConfig.ConnectionStateChangedEvent( systemConfig_connectionStateChanged );
                sysConfig.Shutdown = true;
                sysConfig.Disconnect();
            }

            if ( connectedConfigurations.Count == 0 && dispossableConfigurations.Count == 0 ) ContinueShutdown();
            connectedConfigurations.Clear();
        }

        /// <summary>
        /// Flushes all pending system configurations
        /// </summary>
        public static void Flush()
        {
            lock ( m_systemConfigByID )
            {
                foreach ( var systemConfig in m_systemConfigByID )
                {
                    systemConfig.Value.Flush( false );
                }
            }
        }

        /// <summary>
        /// Checkes if all devices in the specified IIoTarget exists in the specified system config.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public static bool AllDevicesInDatabase( IIoTarget target, IIoTarget parentTarget, ISystemConfig config )
        {
            int found = 0;
            int foundUsingIscsiDbInfo = 0;
            foreach ( IDevice device in target.Devices )
            {
                if ( device == null ) { found++; continue; }

                if ( parentTarget == null || !parentTarget.Devices.Any( d => d.SubDevices.Any( s => s.Value == device ) ) )
                {
                    if ( config.GetDeviceByUrlID( device.URL.ID ) == null )
                    {
                        if (device is IscsiDevice)
                        {
                            if ((device as IscsiDevice).Drives.Any(drive => { return drive.Data != null && config.SCStorageCollection.GetById(drive.Data.IscsiDbInfo.ip) != null; }))
                            {
                                foundUsingIscsiDbInfo++;
                            }
                        }
                    }
                    else
                    {
                        found++;
                    }
                }
                else
                {
                    found++;
                }
            }
            return ((foundUsingIscsiDbInfo + found) == target.Devices.Count());
        }


        /// <summary>
        /// Gets a System data server by configuration counter runtime ID.
        /// </summary>
        /// <param name="runtimeID">The configuration runtime identifier.</param>
        /// <returns>Returns a system config with the ID, or null if no such system config.</returns>
        public static ISystemConfig Get( UInt32 runtimeID )
        {
            // Optimalisation, check the root config first, that is the one most often used.
            //
            ISystemConfig sysConfig = RootSystemConfig;
            if ( sysConfig != null && sysConfig.RuntimeID == runtimeID )
                return sysConfig;

            // The root config did not match, let's check the remaining configs.
            //
            if ( m_systemConfigByID.Count > 1 )
            {
                lock ( m_systemConfigByID )
                {
                    foreach ( var kVal in m_systemConfigByID )
                    {
                        if ( kVal.Value != null && kVal.Value.RuntimeID == runtimeID )
                            return kVal.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a System data server by ID.
        /// </summary>
        /// <param name="srvID">The system data server ID.</param>
        /// <returns>Returns a system config with the ID, or null if no such system config.</returns>
        public static ISystemConfig Get( string srvID )
        {
            if ( string.IsNullOrEmpty( srvID ) ) return null;

            ISystemConfig sc = null;
            if ( m_systemConfigByID.TryGetValue( srvID, out sc ) ) return sc;
            return null;
        }


        /// <summary>
        /// Gets a system config by URL.
        /// </summary>
        /// <param name="url">The URL to find.</param>
        /// <returns></returns>
        public static ISystemConfig GetByURL( Url url )
        {
            lock ( m_systemConfigByID )
            {
                foreach ( var kVal in m_systemConfigByID )
                {
                    if ( kVal.Value.Device != null && kVal.Value.Device.URL.URL == url.URL ) return kVal.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the system data server that holds data for the specified system data server device.
        /// </summary>
        /// <param name="urlID">The IP address that identifies what type of data base it is.</param>
        /// <returns>Returns the system data server identifier number, that corresponds to the rootserver number in devices.xml file.</returns>
        public static ISystemConfig GetSystemConfigBySCDeviceUrlID( string urlID )
        {
            // Optimalisation, check the root config first, that is the one most often used.
            //
            ISystemConfig sysConfig = RootSystemConfig;
            if ( sysConfig != null && sysConfig.GetDeviceByUrlID( urlID ) != null )
                return sysConfig;


            // The root config did not match, let's check the remaining configs.
            //
            if ( m_systemConfigByID.Count > 1 )
            {
                lock ( m_systemConfigByID )
                {
                    foreach ( var kVal in m_systemConfigByID )
                    {
                        if ( kVal.Value.GetDeviceByUrlID( urlID ) != null )
                            return kVal.Value;
                    }
                }
            }
            return null;
        }


        public static List<ISystemConfig> GetSystemConfigListBySCDeviceUrlID( string deviceUrlID )
        {
            List<ISystemConfig> configs = new List<ISystemConfig>();

            if ( m_systemConfigByID.Count > 0 )
            {
                lock ( m_systemConfigByID )
                {
                    foreach ( var kVal in m_systemConfigByID )
                    {
                        if ( kVal.Value.GetDeviceByUrlID( deviceUrlID ) != null )
                            configs.Add( kVal.Value );
                    }
                }
            }
            return configs;
        }


        /// <summary>
        /// Gets the system config for the devices provided.
        /// It is expected that all devices belong to same system config.
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public static ISystemConfig GetSystemConfigBySCDevice( ArrayList devices )
        {
            if ( devices == null || devices.Count == 0 ) return null;

            // Optimalisation, check the root config first. This is the most likely one to find the device in.
            //
            ISystemConfig sysConfig = RootSystemConfig;
            if ( sysConfig != null )
            {
                bool foundDevices = true;
                foreach ( IDevice device in devices )
                {
                    if ( sysConfig.GetDeviceByUrlID( device.URL.ID ) == null )
                    {
                        foundDevices = false;
                        break;
                    }
                }
                if ( foundDevices ) return sysConfig;
            }


            // The root config did not match, let's check the remaining configs.
            //
            if ( m_systemConfigByID.Count > 1 )
            {
                lock ( m_systemConfigByID )
                {
                    foreach ( var kVal in m_systemConfigByID )
                    {
                        bool foundDevices = true;
                        foreach ( IDevice device in devices )
                        {
                            if ( kVal.Value.GetDeviceByUrlID( device.URL.ID ) == null )
                            {
                                foundDevices = false;
                                break;
                            }
                        }
                        if ( foundDevices ) return kVal.Value;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Gets the system config device with the specified url id from any system config.
        /// </summary>
        /// <param name="urlID"></param>
        /// <returns></returns>
        public static SCDevice GetSCDevice( string urlID )
        {
            SCDevice ret = null;

            // Optimalisation, check the root config first, that is the one most often used.
            //
            ISystemConfig systemConfig = RootSystemConfig;
            if ( systemConfig != null )
            {
                ret = systemConfig.GetDeviceByUrlID( urlID );
            }

            if ( ret == null && m_systemConfigByID.Count > 1 )
            {
                lock ( m_systemConfigByID )
                {
                    foreach ( var kVal in m_systemConfigByID )
                    {
                        ret = kVal.Value.GetDeviceByUrlID( urlID );
                        if ( ret != null ) return ret;
                    }
                }
            }
            return ret;
        }

        public static SCiSCSI GetSCiSCSI(string ip)
        {
            SCiSCSI ret = null;

            // Optimalisation, check the root config first, that is the one most often used.
            //
            var systemConfig = RootSystemConfig;
            if (systemConfig != null)
            {
                ret = systemConfig.SCStorageCollection.GetById(ip) as SCiSCSI;
            }

            if (ret == null && m_systemConfigByID.Count > 1)
            {
                lock (m_systemConfigByID)
                {
                    foreach (var kVal in m_systemConfigByID)
                    {
                        ret = kVal.Value.SCStorageCollection.GetById(ip) as SCiSCSI;
                        if (ret != null) return ret;
                    }
                }
            }
            return ret;
        }

        public static Dictionary<ISystemConfig, List<SCiSCSI>> GetSCiSCSIs(string ip)
        {
            Dictionary<ISystemConfig, List<SCiSCSI>> ret = new Dictionary<ISystemConfig, List<SCiSCSI>>();

            lock (m_systemConfigByID)
            {
                foreach (var kVal in m_systemConfigByID)
                {
                    SCiSCSI  scDrive = kVal.Value.SCStorageCollection.GetById(ip) as SCiSCSI;
                    if (scDrive != null)
                    {
                        if (!ret.ContainsKey(kVal.Value))
                        {
                            ret.Add(kVal.Value, new List<SCiSCSI>());
                        }
                        ret[kVal.Value].Add(scDrive);
                    }
                }
            }
            return ret;
        }



        public static string GetUrlIdFromDbId( string deviceID )
        {
            // Optimalisation, check the root config first, that is the one most often used.
            //
            ISystemConfig systemConfig = RootSystemConfig;
            SCDevice scDevice = null;
            if ( systemConfig != null && systemConfig.SCDeviceCollection != null )
            {
                scDevice = systemConfig.SCDeviceCollection[deviceID];
                if ( scDevice != null ) 
                    return scDevice.URL.ID;
            }


            if ( scDevice == null && m_systemConfigByID.Count > 1 )
            {
                lock ( m_systemConfigByID )
                {
                    foreach ( var kVal in m_systemConfigByID )
                    {
                        if ( kVal.Value.SCDeviceCollection != null )
                        {
                            scDevice = kVal.Value.SCDeviceCollection[deviceID];
                            if ( scDevice != null ) 
                                return scDevice.URL.ID;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// This method is used in conjunction with dragging and dropping the configuration tree
        /// from one system data server to another
        /// </summary>
        /// <param name="urlID"></param>
        /// <returns></returns>
        public static bool GetSystemConfigAndSCDevice( string urlID, ref ISystemConfig systemConfig, ref SCDevice scDevice )
        {
            systemConfig = RootSystemConfig;
            if ( systemConfig != null )
            {
                scDevice = systemConfig.GetDeviceByUrlID( urlID );
                if ( scDevice != null ) return true;
            }

            if ( m_systemConfigByID.Count > 1 )
            {
                lock ( m_systemConfigByID )
                {
                    foreach ( var kVal in m_systemConfigByID )
                    {
                        scDevice = kVal.Value.GetDeviceByUrlID( urlID );
                        if ( scDevice != null )
                        {
                            systemConfig = kVal.Value;

                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This method is used in conjunction with dragging and dropping the configuration tree
        /// from one system data server to another.
        /// </summary>
        /// <param name="urlID"></param>
        /// <returns></returns>
        public static Dictionary<ISystemConfig, List<SCDevice>> GetSystemConfigAndSCDeviceDict( string urlID )
        {
            Dictionary<ISystemConfig, List<SCDevice>> m_SCDeviceDict = new Dictionary<ISystemConfig, List<SCDevice>>();

            if ( RootSystemConfig != null )
            {
                List<SCDevice> scDevices = RootSystemConfig.SCDeviceCollection.GetDevicesByUrlID( urlID );
                if ( scDevices.Count > 0 ) m_SCDeviceDict.Add( RootSystemConfig, scDevices );
            }

            if ( m_systemConfigByID.Count > 1 )
            {
                lock ( m_systemConfigByID )
                {
                    foreach ( var kVal in m_systemConfigByID )
                    {
                        if ( kVal.Value != RootSystemConfig )
                        {
                            List<SCDevice> scDevices = kVal.Value.SCDeviceCollection.GetDevicesByUrlID( urlID );
                            if ( scDevices.Count > 0 )
                                m_SCDeviceDict.Add( kVal.Value, scDevices );
                        }
                    }
                }
            }
            return m_SCDeviceDict;
        }


        /// <summary>
        /// Gets sc configuration and sc device for the device Url
        /// </summary>
        /// <param name="deviceUrlID"></param>
        /// <returns></returns>
        public static List<GenericContainer2<ISystemConfig, SCDevice>> GetSystemConfigAndSCDevice( string deviceUrlID )
        {
            return GetSystemConfigAndSCDevice( deviceUrlID, Enum.GetValues( typeof( SCDBType ) ).Cast<SCDBType>().ToArray() );
        }

        /// <summary>
        /// Gets sc configuration and sc device for the device Url using filter
        /// </summary>
        /// <param name="deviceUrlID">device URL Id</param>
        /// <param name="types">SC db type array</param>
        /// <returns></returns>
        public static List<GenericContainer2<ISystemConfig, SCDevice>> GetSystemConfigAndSCDevice( string deviceUrlID, SCDBType[] types )
        {
            List<GenericContainer2<ISystemConfig, SCDevice>> result = new List<GenericContainer2<ISystemConfig, SCDevice>>();

            SCDevice scDevice = null;
            if ( m_systemConfigByID.Count > 0 )
            {
                lock ( m_systemConfigByID )
                {
                    foreach ( var kVal in m_systemConfigByID )
                    {
                        if ( types.Contains( kVal.Value.Type ) )
                        {
                            scDevice = kVal.Value.GetDeviceByUrlID( deviceUrlID );
                            if ( scDevice != null )
                            {
                                GenericContainer2<ISystemConfig, SCDevice> d = new GenericContainer2<ISystemConfig, SCDevice>( kVal.Value, scDevice );
                                result.Add( d );
                            }
                        }
                    }
                }
            }
            return result;
        }



        /// <summary>
        /// Fetches the device collection of the root system config.
        /// </summary>
        /// <returns>Returns the root config devices, or an empty collection if there is no root config.</returns>
        public static SCDeviceCollection FetchRootSystemConfigDevices()
        {
            var systemConfig = SystemConfigCollection.RootSystemConfig;
            if ( systemConfig == null ) return new SCDeviceCollection();

            return systemConfig.SCDeviceCollection;
        }


        /// <summary>
        /// Checks if at least one device in the collection exists in a config tab in
        /// the configcollection.
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public static bool DeviceIncludedInServerConfig( IEnumerable<IDevice> devices )
        {
            foreach ( var device in devices )
            {
                var scResult = GetSystemConfigAndSCDevice( device.URL.ID );
                if ( scResult.Count > 0 )
                {
                    foreach ( var res in scResult )
                    {
                        var sc = res.Value1;
                        if ( sc != null && sc.Type == SCDBType.Server ) return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Checks if a device is included (Scenes/LogicTrees/etc) in any config that has a parent config.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool DeviceIncludedInAllConfigs( IDevice device )
        {
            if ( device == null ) return false;

            var sc = RootSystemConfig;
            if ( sc == null ) return false;

            if (sc.SCDeviceCollection.GetDeviceByUrlID(device.URL.ID)!=null )
            {
                if(sc.ChildServers.Count==0)
                    return true;

                int childNoncompactCount = 0;

                foreach (var child in sc.ChildServers)
                {
                    ISystemConfig childsc = SystemConfigCollection.Get(child);
                    if (childsc != null && childsc.SCDeviceCollection.GetDeviceByUrlID(device.URL.ID) == null)
                        childNoncompactCount++;  
                }
                if (childNoncompactCount == 0)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Checks if a device is included (scenes/logictree/autoconnect/etc) in any configuration.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        public static bool DeviceIncludedInAnyConfig( IDevice device )
        {
            var sc = RootSystemConfig;
            if ( sc == null ) return false;

            bool found = m_systemConfigByID.Values.Any( c => c.Device == device );
            if ( !found )
            {
                found = GetSCDevice( device.URL.ID ) != null;
            }

            if ( !found && device is IscsiDevice)
            {
                var iscsiDevice = device as IscsiDevice;
                foreach (var drive in iscsiDevice.Drives)
                {
                    if (drive.Data != null && GetSCiSCSI(drive.Data.IscsiDbInfo.ip) != null)
                        return true;
                }
            }

            return found;
        }

        /// <summary>
        /// Checks the database for all the specified devices.
        /// </summary>
        /// <returns></returns>
        public static bool CheckDatabase( IEnumerable<IDevice> devices )
        {
            bool connectingChild = false;
            lock ( m_systemConfigByID )
            {
                foreach ( var sc in m_systemConfigByID )
                {
                    if ( sc.Value.IsConnectingToChildServer )
                    {
                        connectingChild = true;
                        continue;
                    }
                    sc.Value.CheckDatabase( devices );
                }
            }
            return connectingChild;
        }


        /// <summary>
        /// Gets a device ID for a specific server configuration.
        /// </summary>
        /// <param name="device">The device to create a unique ID for.</param>
        /// <param name="systemConfig">The system config where the device will be stored.</param>
        /// <returns></returns>
        public static string GetCreateDeviceGuid( IDevice device, ISystemConfig systemConfig )
        {
            Guid deviceGuid = Guid.Empty;
            if (
                device != null && Guid.TryParse(device.GUID, out deviceGuid) && !InvalidGUIDs.Contains(device.GUID)
                && !s_usedGUIDs.ContainsKey(deviceGuid.ToString()))
            {
                var guid = deviceGuid.ToString();

                bool isOrphan = false;
                string existing =  systemConfig.GetValue(string.Format("/system/devices/device[@id='{0}']", guid), ref isOrphan);
                if (string.IsNullOrEmpty( existing ) && isOrphan == false)
                {
                    s_usedGUIDs.AddOrUpdate( guid, true, ( k, v ) => { return true; } );
                    return guid;
                }
            }
            return SystemConfigCollection.CreateDeviceGuid( systemConfig );
        }


        /// <summary>
        /// Fetches a new unique device ID. The ID will be unique for the whole VIDOS tree.
        /// </summary>
        /// <returns></returns>
        public static string CreateDeviceGuid( ISystemConfig systemConfig )
        {
            //Do not lock on the guid object.
            lock ( m_systemConfigByID )
            {
                string retID = "";
                while ( retID.Length == 0 )
                {
                    retID = Guid.NewGuid().ToString();

                    bool isOrphan = false;
                    string existing = systemConfig.GetValue(string.Format("/system/devices/device[@id='{0}']", retID), ref isOrphan);

                    if ( (string.IsNullOrEmpty( existing ) == false || isOrphan == true )
                        || s_usedGUIDs.ContainsKey(retID)
                        )
                    {
                        retID = string.Empty; //in case there is already a GUID exist, try again until devicGUID is different
                    }

					if ( retID.Length > 0 )
					{
                        s_usedGUIDs.AddOrUpdate( retID, true, ( k, v ) => { return true; } );
						return retID;
                    }
				}
                s_usedGUIDs.AddOrUpdate( retID, true, ( k, v ) => { return true; } );
				return retID;
				
			}

        }

        /// <summary>
        /// Sets whether to suspend database changed events for all system configs.
        /// </summary>
        /// <param name="suspend">True to suspend, false to resume.</param>
        public static void SuspendDbChangedEvent( bool suspend )
        {
            lock ( m_systemConfigByID )
            {
                foreach ( var sysconfig in m_systemConfigByID )
                {
                    sysconfig.Value.SuspendDbChangedEvent( suspend );
                }
            }
        }

        /// <summary>
        /// Creates a backup file for all open system configs.
        /// </summary>
        /// <returns>Returns true if backup succeeded.</returns>
        public static bool MakeBackup()
        {
            bool backupSucceeded = true;
            lock ( m_systemConfigByID )
            {
                foreach ( var sysconfig in m_systemConfigByID )
                {
                    if ( sysconfig.Value.MakeBackup() == false ) backupSucceeded = false;
                }
            }
            return backupSucceeded;
        }

        private static ConcurrentDictionary<String, Boolean> s_usedGUIDs = new ConcurrentDictionary<String, Boolean>();

        /// <summary>
        /// Sets the root config flag and ensures that previous flags
        /// are cleared.
        /// </summary>
        /// <param name="systemConfigRoot"></param>
        private static void SetRootConfigFlag( ISystemConfig systemConfigRoot )
        {
            if ( systemConfigRoot.IsRootConfig == false ) return;

            if ( m_rootConfigID.Length > 0 && ( m_rootConfigID != systemConfigRoot.ID ) )
            {
                if ( m_systemConfigByID.ContainsKey( m_rootConfigID ) )
                {
                    m_systemConfigByID[m_rootConfigID].IsRootConfig = false;
                }
            }
            m_rootConfigID = systemConfigRoot.ID;
        }

        
        private static void NetworkScanRcpPlusDevices_networkScanDone( IEnumerable<IDevice> devices )
        {
            if ( m_shutdown == true ) return;

            var devicesList = new List<IDevice>( devices );

            var sysDict = SystemDataServerDictionary;
            foreach ( var sysConfigPair in sysDict )
            {
                if ( sysConfigPair.Value.IsDBOpen && sysConfigPair.Value.IsDBInitialized )
                    sysConfigPair.Value.CheckDatabase( devicesList );
            }
        }


        /// <summary>
        /// Handles connection state changed event.
        /// This method will always be invoked on the same thread as the control
        /// specified when calling Init( control ).
        /// </summary>
        /// <param name="srvID"></param>
        /// <param name="e"></param>
        private static void OnConnectionStateChanged( string srvID, SCConnectEventArgs e )
        {
            Action method = () =>
            {
                if ( m_shutdown == true ) return;
                if ( connectionStateChanged != null ) connectionStateChanged( srvID, e );
            };

            if ( s_synchronizingObject != null && s_synchronizingObject.InvokeRequired )
            {
                s_synchronizingObject.BeginInvoke( method, null );
                return;
            }
            method();
        }


        /// <summary>
        /// Method that is used when system database has been changed.
        /// </summary>
        /// <param name="e"></param>
        private static void OnSCDBChanged( string srvID, SCDBChangedEventArgs e )
        {
            switch ( e.Action )
            {
                case SCDBChangedEventArgs.ActionEn.CollectiveChanged:
                    OnDBCollectiveChanged( srvID, e.CollectionsChanged );
                    return;
            }

            //simple changes handled here
            Action method = () =>
            {
                if ( m_shutdown == true ) return;
                if ( scDBChanged != null ) scDBChanged( srvID, e );
            };
            if ( s_synchronizingObject != null && s_synchronizingObject.InvokeRequired )
            {
                s_synchronizingObject.BeginInvoke( method, null );
                return;
            }
            method();
        }



        /// <summary>
        /// Triggers when collective change timer trigges.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ars"></param>
        protected static void CollectiveChangeTimeout( object sender, ElapsedEventArgs ars )
        {
            var changes = new Dictionary<string, Dictionary<SCNodeType, bool>>();
            lock ( m_collectiveCollection )
            {
                if ( m_collectiveCollection.Count == 0 ) return;

                foreach ( var c in m_collectiveCollection )
                {
                    changes.Add( c.Key, new Dictionary<SCNodeType, bool>( c.Value ) );
                }
                m_collectiveCollection.Clear();
            }


            if ( dbChangedAggregated == null ) return;
            if ( s_synchronizingObject != null && s_synchronizingObject.InvokeRequired )
            {
                s_synchronizingObject.BeginInvoke( new Action( () => { dbChangedAggregated( changes ); } ) , null );
                return;
            }
            dbChangedAggregated( changes );
        }

        public static Dictionary<SCNodeType, bool> AllCollections = new Dictionary<SCNodeType, bool>() { { SCNodeType.devices, true }, { SCNodeType.pools, true }, { SCNodeType.site, true }, { SCNodeType.storage, true } };

        /// <summary>
        /// Method that is used when system database has been with 
        /// collective multiple changes.
        /// </summary>
        /// <param name="srvIDs"></param>
        public static void OnDBCollectiveChanged( List<String> srvIDs )
        {
            var collections = new Dictionary<SCNodeType, bool>( AllCollections );
            foreach ( var srvID in srvIDs )
            {
                OnDBCollectiveChanged( srvID, collections );
            }

        }

        /// <summary>
        /// Method that is used when system database has been with 
        /// collective multiple changes.
        /// </summary>
        /// <param name="srvID"></param>
        /// <param name="collections"></param>
        public static void OnDBCollectiveChanged( string srvID, Dictionary<SCNodeType, bool> collections )
        {
            if ( collections == null ) throw new ArgumentNullException();

            lock ( m_collectiveCollection )
            {
                if ( !m_collectiveCollection.ContainsKey( srvID ) )
                {
                    m_collectiveCollection.Add( srvID, new Dictionary<SCNodeType, bool>( collections ) );
                }
                else
                {
                    foreach ( var c in collections )
                    {
                        if ( !m_collectiveCollection[srvID].ContainsKey( c.Key ) )
                        {
                            m_collectiveCollection[srvID].Add( c.Key, c.Value );
                        }
                        if ( c.Value ) m_collectiveCollection[srvID][c.Key] = c.Value;
                    }
                }
            }
        }
    }
}
