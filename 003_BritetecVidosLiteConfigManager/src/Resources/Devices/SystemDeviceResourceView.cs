/*
 * A system-device resource view wraps a device config view and, after the first network scan, logs
 * into a root configuration database server. It tries, in order, a command-line argument, the
 * configured server, auto-login settings, or a cloud portal login dialog. Two timers drive this: a
 * 50 ms one started by the first scan result and a login timer, with m_connectToServerDest
 * carrying the pending destination between them and across later scans. Root connection-state
 * events keep the current database ID in step. Handlers are attached in ConnectEvents and removed
 * by Shutdown through DisconnectEvents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// View with list of all Device details.
    /// Derived from: ResourceView.
    /// The main task of this class is to provide a common user interface behavior independent from the specific resource data content.
    /// </summary>
    public class SystemDeviceResourceView : ResourceView
    {
        #region Public enums

        /// <summary>
        /// Pending login target: AppArg means the command-line server was not available yet and is
        /// retried after later scans, ConfigServer means the configured-server dialog is due on the
        /// login timer, None means nothing is pending.
        /// </summary>
        public enum ConnectToServerDest
        {
            None,
            AppArg,
            ConfigServer
        }

        #endregion

        #region Protected fields

        protected IDeviceConfigView m_deviceConfigViewSystemDevices;
        protected ConnectToServerDest m_connectToServerDest;
        /// <summary>
        /// Its Elapsed runs through DeviceManager.SynchronizingObject, so the login dialog it may
        /// show runs there; the first-scan timer has no synchronizing object, so its handler runs
        /// on a thread-pool thread.
        /// </summary>
        protected System.Timers.Timer m_serverLogInTimer;
        protected System.Timers.Timer m_firstNetworkScanDoneTimer;

        /// <summary>
        /// True until the first scan result arrives; later scans only retry a pending command-line
        /// login.
        /// </summary>
        protected bool m_firstNetworkScan = true;
        private bool m_updateIsShuttingDown;

        #endregion// protected

        #region Public properties

        public override CM_Resource Resource
        {
            get { return CM_Resource.SystemDevices; }
        }

        public override bool ActiveView
        {
            get
            {
                return m_activeView;
            }
            set
            {
                // The value is always stored, but the config view, tree headers and freeze event
                // are touched only once the config view has been assigned.
                m_activeView = value;
                if (m_deviceConfigViewSystemDevices != null)
                {
                    if (Settings.Settings.SCTreeViewColumnChanged)
                    {
                        // The setting is reset before the rebuild, so headers are rebuilt and the
                        // root server reconnected once per change.
                        Settings.Settings.SCTreeViewColumnChanged = false;
                        FormsSystemDeviceResourceView.UpdateTreeHeaders();
                        SystemConfigCollection.ReconnectRootServer();
                    }

                    m_deviceConfigViewSystemDevices.ActiveView = value;
                    SendFreezeEvent();
                }
            }
        }

        public IDeviceConfigView DeviceConfigViewSystemDevices
        {
            get { return m_deviceConfigViewSystemDevices; }
            set { m_deviceConfigViewSystemDevices = value; }
        }

        public FormsSystemDeviceResourceView FormsSystemDeviceResourceView { get; set; }

        /// <summary>
        /// Looks up translations under the "DeviceResourceView" context.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("DeviceResourceView", text);
        }

        #endregion // public

        #region Protected/Internal functions

        protected void ConnectEvents()
        {
            NetworkScanRcpPlusDevices.networkScanDone += NetworkScanDone;
            SystemConfigCollection.connectionStateChanged += OnSystemConfigCollectionConnectionStateChanged;
        }

        void OnSystemConfigCollectionConnectionStateChanged(string srvID, SCConnectEventArgs e)

        {
            // Only root-configuration events matter; on Opened both IDs become srvID, and any
            // other status clears both to empty.
            if (!e.IsRootConfig)
            { return; }

            if (e.Status == Config.DbStatus.Opened)
            {
                m_lastRequestedDatabaseId = srvID;
                m_currentDatabaseID = srvID;
            }
            else
            {
                m_lastRequestedDatabaseId = String.Empty;
                m_currentDatabaseID = String.Empty;
            }
        }

        #endregion // protected

        #region Public functions

        public SystemDeviceResourceView()
        {
            // Create timer for delayed server login
            m_serverLogInTimer = new System.Timers.Timer();
            // Timers are created here but not started; NetworkScanDone starts them.
            m_serverLogInTimer.Elapsed += ServerLogInTimerEventProcessor;
            m_serverLogInTimer.Interval = 1000.0;
            m_serverLogInTimer.SynchronizingObject = DeviceManager.SynchronizingObject;

            m_firstNetworkScanDoneTimer = new System.Timers.Timer();
            m_firstNetworkScanDoneTimer.Elapsed += FirstNetworkScanDoneTimerEventProcessor;
            m_firstNetworkScanDoneTimer.Interval = 50.0;
        }

        public override void Shutdown()
        {
            // Unhooking Elapsed first means a tick arriving during shutdown no longer runs login
            // logic.
            m_firstNetworkScanDoneTimer.Elapsed -= FirstNetworkScanDoneTimerEventProcessor;
            m_serverLogInTimer.Elapsed -= ServerLogInTimerEventProcessor;

            m_updateIsShuttingDown = true;
            DisconnectEvents();

            // Dereferenced without a null check, so the config view must have been assigned before
            // Shutdown.
            m_deviceConfigViewSystemDevices.Shutdown();
            base.Shutdown();
        }

        // Disconnect event handling devices
        protected void DisconnectEvents()
        {
            SystemConfigCollection.connectionStateChanged -= OnSystemConfigCollectionConnectionStateChanged;

            NetworkScanRcpPlusDevices.networkScanDone -= NetworkScanDone;
            RemoveTreeEvents();
        }

        /// <summary>
        /// Empty here; derived views override it to drop their tree events, and DisconnectEvents
        /// calls it last.
        /// </summary>
        protected virtual void RemoveTreeEvents() { }

        protected virtual void FirstNetworkScanDoneTimerEventProcessor(object myObject, EventArgs myEventArgs)
        {
            // Stopping first makes this handler run once per start. Only the first matching branch
            // below applies.
            m_firstNetworkScanDoneTimer.Stop();

            bool autoLogInVidosServer = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/AutoLoginToVIDOSServer", false);
            bool connectToServer = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/server/connectToServer", false);

            // An available known device connects at once with the URL's credentials; otherwise
            // AppArg is recorded and NetworkScanDone retries after a later scan.
            if (RemoteControl.Command("ConnectToDbServer").Length > 0)
            {
                // check command line argument
                RcppTools.Url url = new RcppTools.Url(RemoteControl.Command("ConnectToDbServer"));
                string ipAddress = url.IpAddress;
                IDevice device = DeviceManager.GetDeviceByIpAddress(ipAddress);
                // if ipAddress is not available login must be delayed until network scan done better we know which devices are active
                if ((device != null) && (device.StatusAvailable))
                {
                    device.URL.Username = url.Username;
                    device.URL.SecurePassword = url.SecurePassword;
                    SystemConfigCollection.ReplaceRootServerAndConnect(new SystemConfigServer(device, true), true);
                }
                else
                {
                    m_connectToServerDest = ConnectToServerDest.AppArg;
                }
            }
            else if (connectToServer)
            {
                m_connectToServerDest = ConnectToServerDest.ConfigServer;
                // The login itself is deferred to ServerLogInTimerEventProcessor, one second later
                // unless a retry has already shortened the interval.
                m_serverLogInTimer.Start();
            }
            else if (autoLogInVidosServer)
            {
                string ipAddress = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/AutoLoginToVIDOSServerURL", "");
                // If no device has the configured IP, nothing happens and no retry is scheduled.
                IDevice device = DeviceManager.GetDeviceByIpAddress(ipAddress);
                if (device != null)
                {
                    device.URL.Username = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/AutoLoginToVIDOSServerUser", "");
                    device.URL.Password = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/AutoLoginToVIDOSServerPassword", "");
                    SystemConfigCollection.ReplaceRootServerAndConnect(new SystemConfigServer(device, true), true);
                }
            }
            else if (Settings.Settings.AutoLoginToCBS)
            {
                // the cloud's database: its login dialog on the GUI thread connects it as the root
                DeviceManager.SynchronizingObject.BeginInvoke((Action)(() =>
                {
                    // Marshalled through BeginInvoke because this handler is not on the
                    // synchronizing thread; the root is replaced only on OK with a non-null
                    // SystemConfig. The out value is discarded.
                    using (RemotePortalLoginDialog logIn = RemotePortalLoginDialog.Create(out _))
                    {
                        if (logIn.ShowDialog() == DialogResult.OK && logIn.SystemConfig != null)
                            SystemConfigCollection.ReplaceRootServerAndConnect(logIn.SystemConfig, true);
                    }
                }), null);
            }
        }
        
        protected virtual void ServerLogInTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            // In the AppArg branch the target is reset to None and restored only if the device is
            // still unavailable, so the next scan can retry.
            m_serverLogInTimer.Stop();
            if (m_connectToServerDest == ConnectToServerDest.AppArg)
            {
                m_connectToServerDest = ConnectToServerDest.None;

                // If the argument is gone, the pending login is dropped.
                if (RemoteControl.Command("ConnectToDbServer").Length == 0)
                {
                    // no command line argument
                    return;
                }

                RcppTools.Url url = new RcppTools.Url(RemoteControl.Command("ConnectToDbServer"));
                string ipAddress = url.IpAddress;
                IDevice device = DeviceManager.GetDeviceByIpAddress(ipAddress);
                // if ipAddress is not available or maybe changed we are not ready server cannot be asked for database password login must be retried
                if ((device != null) && (device.StatusAvailable))
                {
                    device.URL.Username = url.Username;
                    device.URL.SecurePassword = url.SecurePassword;
                    SystemConfigCollection.ReplaceRootServerAndConnect(new SystemConfigServer(device, true), true);
                }
                else
                {
                    m_connectToServerDest = ConnectToServerDest.AppArg;
                }
            }
            else if (m_connectToServerDest == ConnectToServerDest.ConfigServer)
            {
                m_connectToServerDest = ConnectToServerDest.None;

                string urlStr = Config.GetValue(Config.ConfigFile.AppConfig, "/config/server/serverUrl", "");
                // An empty server URL ends the login silently.
                if (urlStr.Length == 0)
                {
                    return;
                }

                RcppTools.Url url = new RcppTools.Url(urlStr);
                IDevice device = DeviceManager.GetDeviceByIpAddress(url.IpAddress);

                // A known device that is not VIDOS aborts the login. An unknown IP gets a new
                // RcppDevice of type CONFIG_SERVER_ID built from the URL and offered in the
                // dialog.
                if ((device != null) && (device.Type != DeviceType.VIDOS))
                {
                    return;
                }

                // the configured server with its user is offered for the login; its database becomes the root
                ServerInfo server = new ServerInfo(device ?? new RcppDevice(DeviceType.CONFIG_SERVER_ID, "", url));
                using (ServerLogIn logIn = new ServerLogIn(new ArrayList { server }) { DefaultUser = url.Username })
                {
                    if (logIn.ShowDialog() != DialogResult.OK || logIn.SelectedServer == null)
                        return;
                    device = logIn.SelectedServer.Device;
                    device.URL.Username = logIn.SelectedServer.User;
                    device.URL.SecurePassword = logIn.SelectedServer.Password;
                    // A device created above is added only after a successful login, and the check
                    // avoids adding a known device twice.
                    if (!DeviceManager.ContainsDevice(device))
                        DeviceManager.Add(device);
                    SystemConfigCollection.ReplaceRootServerAndConnect(new SystemConfigServer(device, true), true);
                }
            }
        }

        #endregion // public


        #region virtual function

        public override void DeviceStatusChanged(IDevice device, DeviceStatus status)
        {
            // Devices outside m_targets are ignored entirely. A storage-manager device that
            // becomes Online or Authenticated reloads the view after the base handling.
            if (!m_targets.Devices.Contains(device))
            { return; }

            base.DeviceStatusChanged(device, status);
            if (device.IsStorageManagerFamily && (status == DeviceStatus.Online || status == DeviceStatus.Authenticated))
            {
                Reload();
            }
        }

        protected virtual void NetworkScanDone(IEnumerable<IDevice> devices)
        {
            // The first scan starts the 50 ms timer, which runs
            // FirstNetworkScanDoneTimerEventProcessor.
            if (m_firstNetworkScan)
            {
                m_firstNetworkScan = false;
                m_firstNetworkScanDoneTimer.Start();
            }
            else
            {
                if (m_connectToServerDest == ConnectToServerDest.AppArg)
                {
                    // For example, a command-line server that was offline at the first scan leaves
                    // AppArg set; the next scan fires the login timer after 50 ms. The interval
                    // stays at 50 ms for later starts.
                    m_serverLogInTimer.Interval = 50.0;
                    m_serverLogInTimer.Start();
                }
            }
        }

        #endregion
    }
}
