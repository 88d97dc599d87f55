/*
 * Reads and writes configuration values addressed by an id, which SCUtil.GetXpath turns into a
 * path in either a system configuration database or the AppConfig file. LoadValue and SaveValue
 * branch on ResourceType. Device resources expand pool, device and camera placeholders and issue
 * one request per pool, camera or device, each with its own copy of the ValueOptions; preferences
 * go straight to AppConfig or the root database. Each outcome is reported through SendResponse or
 * SendError, except that server databases answer writes later through the scDBChanged event
 * handled by OnDBChanged. GetRawValue wraps LoadValue in a blocking call with a two-second wait.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;


namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class XpathProtocolManager : ProtocolManager
    {
        /// <summary>
        /// A single delegate instance is kept so that SetDbValue can find it in a server's
        /// invocation list and subscribe OnDBChanged only once. A second subscription would answer
        /// each reply twice.
        /// </summary>
        private Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfig.SCDBChangedEvent m_dbChanged;
        /// <summary>
        /// Sentinel passed as the default to value lookups, so that a missing value can be told
        /// apart from a stored empty string.
        /// </summary>
        private const string READ_ERROR = "__READ_ERROR__";

        public XpathProtocolManager(IResourceView resourceView)
            : base(resourceView)
        {
            m_dbChanged = new SystemConfig.SystemConfig.SCDBChangedEvent(OnDBChanged);
        }
        public override string Protocol { get { return "xpath:"; } }

        private const string device_id = "$device_id";
        private const string camera_id = "$camera_id";
        private const string pool_id = "$pool_id";
        /// <summary>
        /// Replaces every $device_id with the device's database ID when the database knows its URL
        /// ID, and with its IP address otherwise; replaces every $camera_id with the camera ID.
        /// Placeholders are left in place when the database, device or camera is null. $pool_id is
        /// replaced by the callers.
        /// </summary>
        private string ReplaceDeviceCameraPlaceholder(string path, IDevice device, ISubDevice camera, Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig systemConfig)
        {
            if (systemConfig is null)
            {
                return path;
            }

            // Replace device id's
            int pos = path.IndexOf(device_id);
            if ((pos >= 0) && (device != null))
            {
                SCDevice scDevice = systemConfig.GetDeviceByUrlID(device.URL.ID);
                if (scDevice != null)
                {
                    path = path.Replace(device_id, scDevice.ID);
                }
                else
                {
                    path = path.Replace(device_id, device.URL.IpAddress);
                }
            }

            // Replace camera id's
            pos = path.IndexOf(camera_id);
            if ((pos >= 0) && (camera != null))
            {
                path = path.Replace(camera_id, camera.ID.ToString());
            }

            return path;
        }

        /// <summary>
        /// Reads the path once and answers on vo, from the given database or, when that is null,
        /// from AppConfig. A lookup that yields READ_ERROR is reported as error -1 with empty text.
        /// </summary>
        private void GetValue(Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig systemConfig, string id, ValueOptions vo, string path)
        {
            string value = READ_ERROR;
            vo.CommandID = id;
            if (systemConfig is not null)
            {
                value = systemConfig.GetValue(path, READ_ERROR);
            }
            else
            {
                // A setting absent from AppConfig.xml shows the default Settings registered for it.
                Settings.SettingsItemDescription item;
                // Uses the registered default when one exists and is not null, and READ_ERROR
                // otherwise, so a setting with neither a stored value nor a default reports an
                // error.
                string defVal = Settings.Settings.Items.TryGetValue(path, out item) && item.DefaultValue != null ? item.DefaultValue.ToString() : READ_ERROR;
                value = Config.GetValue(Config.ConfigFile.AppConfig, path, defVal);
            }

            if (value == READ_ERROR)
            {
                vo.SendError(-1, "");
            }
            else
            {
                vo.SendResponse(value, null);
            }
        }



        /// <summary>
        /// Dispatches a read by resource type, using this.Targets in place of a null target. Any
        /// other resource type answers error -1 at once.
        /// </summary>
        public override void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            if (ioTarget is null)
            {
                ioTarget = this.Targets;
            }
            vo.CommandID = id;
            switch (this.ResourceType)
            {
                case CM_Resource.SystemDevices:
                case CM_Resource.Devices:
                    {
                        LoadValueSystemDevices(id, vo, ioTarget, dynControl);
                        break;
                    }
                case CM_Resource.Preferences:
                    {
                        LoadValueDirectly(id, vo);
                        break;
                    }
                default:
                    {
                        vo.SendError(-1, "");
                        break;
                    }
            }
        }

        private void LoadValueSystemDevices(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl)
        {
            vo.IsReadOperation = true;
            vo.CommandID = id;
            string path = SCUtil.GetXpath(id);
            if (path.Length == 0)
            {
                vo.SendError(-1, "");
                CmLog.Log(LoggingType.AlarmFacilities, "Invalid id: " + id + ".");
                return;
            }
            if (ioTarget is null)
            {
                ioTarget = this.Targets;
            }
            // If the id contains "db=system", or the path holds a device or camera placeholder,
            // CurrentISystemConfig is used when it is set; otherwise the root database is used.
            // "db=myServer" overrides both with the database of the single selected device.
            int cpSystemDb = id.IndexOf("db=system");
            int cpRemoteServerDb = id.IndexOf("db=myServer");
            int deviceIdInPath = path.IndexOf(device_id);
            int cameraIdInPath = path.IndexOf(camera_id);
            int poolIdInPath = path.IndexOf(pool_id);
            // Pool mode needs a $pool_id placeholder and at least one selected pool, and it takes
            // precedence over camera and device targets.
            bool isPoolMode = (poolIdInPath >= 0)  && (ioTarget.Pools != null) && (ioTarget.Pools.Count > 0);
            SystemConfig.ISystemConfig systemConfig = SystemConfigCollection.RootSystemConfig;
            if (cpSystemDb >= 0 || cameraIdInPath >= 0 || deviceIdInPath >= 0)
            {
                if (this.CurrentISystemConfig != null)
                {
                    systemConfig = this.CurrentISystemConfig;
                }
            }
            if (cpRemoteServerDb != -1)
            {// server
                // A server database is addressed only with device selection, exactly one device,
                // and that device in the storage manager family; anything else is an error.
                if (ioTarget.SelectionMode != TargetMode.Devices
                    || ioTarget.Devices.Count() > 1
                    || !ioTarget.Devices.First().IsStorageManagerFamily)
                {
                    vo.SendError(-1, "");
                    CmLog.Log(LoggingType.AlarmFacilities, "Invalid database mode: " + id + ".");
                    return;
                }
                systemConfig = SystemConfigCollection.Get(ioTarget.Devices.First().URL.ID);
            }
            if (systemConfig is null)
            {
                vo.SendError(-1, "");
                CmLog.Log(LoggingType.AlarmFacilities, "Invalid database: " + id + ".");
                return;
            }
            else
            {
                // A disconnected database is opened asynchronously, and once it reports Opened the
                // whole method runs again, recomputing the database choice, so the caller gets its
                // answer later. The continuation goes to the current synchronization context when
                // there is one, and to the default scheduler otherwise.
                if(systemConfig.ConnectionStatus != SCDBConnectionStatus.Connected)
                {
                    systemConfig.ConnectAsync().ContinueWith((t) =>
                    {
                        if (t.Result != Config.DbStatus.Opened)
                        {
                            vo.SendError(-1, "");
                            return;
                        }
                        LoadValueSystemDevices(id, vo, ioTarget, dynControl);
                    }, System.Threading.SynchronizationContext.Current != null ? System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext() : System.Threading.Tasks.TaskScheduler.Default
                       );
                    return;
                }

                if (isPoolMode)
                { // Pool selected
                    foreach (Pool pool in ioTarget.Pools)
                    {
                        // The pool id is inserted quoted, so pool 7 turns $pool_id into '7', and
                        // each pool answers on its own copy of vo.
                        string path1 = path.Replace(pool_id, "'" + pool.ID.ToString() + "'");
                        this.GetValue(systemConfig, id, new ValueOptions(vo), path1);
                    }
                }
                else
                {
                    // In video line mode each camera is read with both its device and camera
                    // placeholders filled; cameras without a device are skipped.
                    if (IsVideoLineMode(vo, ioTarget, dynControl))
                    {
                        foreach (var camItem in ioTarget.Cameras)
                        {
                            if (camItem.Device is not null)
                            {
                                this.GetValue(systemConfig, id, new ValueOptions(vo), this.ReplaceDeviceCameraPlaceholder(path, camItem.Device, camItem, systemConfig));
                            }
                        }
                    }
                    else
                    {
                        foreach (IDevice device in ioTarget.Devices)
                        {
                            this.GetValue(systemConfig, id, new ValueOptions(vo), this.ReplaceDeviceCameraPlaceholder(path, device, null, systemConfig));
                        }
                    }
                }
              }
        }

     

        /// <summary>
        /// GetXpath can switch configFile through the ref argument. AppConfig paths are read with a
        /// null database, so GetValue uses AppConfig and the registered Settings default, while all
        /// other paths are read from the root database. The single answer goes on vo itself, not on
        /// a copy.
        /// </summary>
        private void LoadValueDirectly(string id, ValueOptions vo)
        {
            vo.IsReadOperation = true;
            vo.CommandID = id;
            Config.ConfigFile configFile = Config.ConfigFile.AppConfig;
            string path = SCUtil.GetXpath(id, ref configFile);
            if (path.Length == 0)
            {
                vo.SendError(-1, "");
                CmLog.Log(LoggingType.AlarmFacilities, "Invalid id: " + id + ".");
                return;
            }
            SystemConfig.ISystemConfig systemConfig = SystemConfigCollection.RootSystemConfig;
            if (configFile == Config.ConfigFile.AppConfig)
            {
                systemConfig = null;
            }
            this.GetValue(systemConfig, id, vo, path);
        }

        /// <summary>
        /// Dispatches a write in the same way as LoadValue. For any other resource type nothing is
        /// written and no answer is sent.
        /// </summary>
        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            if (ioTarget is null)
            {
                ioTarget = this.Targets;
            }
            switch (this.ResourceType)
            {
                case CM_Resource.SystemDevices:
                case CM_Resource.Devices:
                    {
                        this.SaveValueSystemDevices(id, val, vo, ioTarget, dynControl);
                        break;
                    }
                case CM_Resource.Preferences:
                    {
                        this.SaveValueSystem(id, val, vo);
                        break;
                    }
            }
        }
        /// <summary>
        /// Completes a server-side write. Only ChangeReplyO actions carrying a ValueOptions in OTag
        /// are answered, on a copy marked as a write, with error -1 on failure or a null value on
        /// success.
        /// </summary>
        private void OnDBChanged(string srvID, SCDBChangedEventArgs args)
        {
            if (args.Action != SCDBChangedEventArgs.ActionEn.ChangeReplyO)
            {
                return;
            }
            ValueOptions vo = args.OTag as ValueOptions;
            if (vo is null)
            {
                return;
            }
            vo = new ValueOptions(vo);
            vo.IsReadOperation = false;
            if (!args.Success)
            {
                vo.SendError(-1, "");
                return;
            }
            vo.SendResponse(null, null);
        }

        /// <summary>
        /// Writes val as text at curPath, and a null database answers error -1. Server databases
        /// answer later through OnDBChanged, so the handler is subscribed here and no response is
        /// sent. Every other database type answers at once after SetValue.
        /// </summary>
        private void SetDbValue(Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig systemConfig, ValueOptions vo, string id, string curPath, object val)
        {
            vo.CommandID = id;
            vo.IsReadOperation = false;
            if (systemConfig is null)
            {
                vo.SendError(-1, "");
                return;
            }
            if (systemConfig.Type == SCDBType.Server)
            {
                var server = systemConfig as SystemConfig.SystemConfigServer;
                if (!server.InvocationListDbChanged.Contains(m_dbChanged))
                {
                    systemConfig.scDBChanged += m_dbChanged;
                }
            }
            systemConfig.SetValue(curPath, val.ToString(), vo);
            if (systemConfig.Type != SCDBType.Server)
            {
                vo.SendResponse(null, null);
            }
        }

        /// <summary>
        /// Chooses the database as LoadValueSystemDevices does but does not check the connection.
        /// With "db=myServer", each device, or each camera's device, is written to its own database
        /// from SystemConfigCollection; a null result there yields error -1 through SetDbValue.
        /// </summary>
        private void SaveValueSystemDevices(string id, object val, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl)
        {
            vo.IsReadOperation = false;
            vo.CommandID = id;
            string path = SCUtil.GetXpath(id);
            if (path.Length == 0)
            {
                vo.SendError(-1, "");
                CmLog.Log(LoggingType.Serialization, "Invalid id: " + id + ".");
                return;
            }
            if (ioTarget is null)
            {
                ioTarget = this.Targets;
            }
            int cpSystemDb = id.IndexOf("db=system");
            int cpRemoteServerDb = id.IndexOf("db=myServer");
            int deviceIdInPath = path.IndexOf(device_id);
            int cameraIdInPath = path.IndexOf(camera_id);
            int poolIdInPath = path.IndexOf(pool_id);
            Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig systemConfig = SystemConfigCollection.RootSystemConfig;
            if (cpSystemDb >= 0 || cameraIdInPath >= 0 || deviceIdInPath >= 0)
            {
                if (this.CurrentISystemConfig != null)
                {
                    systemConfig = this.CurrentISystemConfig;
                }
            }

            if ((poolIdInPath >= 0) && (ioTarget.Pools != null) && (ioTarget.Pools.Count > 0))
            { // Pool selected
                foreach (Pool pool in ioTarget.Pools)
                {
                    string path1 = path.Replace(pool_id, "'" + pool.ID.ToString() + "'");
                    // Each pool gets its own quoted id and its own copy of vo, as on the read
                    // side.
                    this.SetDbValue(systemConfig, new ValueOptions(vo), id, path1, val);
                }
            }
            else if (IsVideoLineMode(vo, ioTarget, dynControl))
            {
                foreach (var camItem in ioTarget.Cameras)
                {
                    if (camItem.Device is not null)
                    {
                        if (cpRemoteServerDb >= 0)
                        {
                            systemConfig = SystemConfigCollection.Get(camItem.Device.URL.ID);
                        }
                        this.SetDbValue(systemConfig, new ValueOptions(vo), id, this.ReplaceDeviceCameraPlaceholder(path, camItem.Device, camItem, systemConfig), val);
                    }
                }
            }
            else
            {
                foreach (var device in ioTarget.Devices)
                {
                    if (cpRemoteServerDb >= 0)
                    {
                        systemConfig = SystemConfigCollection.Get(device.URL.ID);
                    }
                    this.SetDbValue(systemConfig, new ValueOptions(vo), id, this.ReplaceDeviceCameraPlaceholder(path, device, null, systemConfig), val);
                }
            }
        }

        /// <summary>
        /// Writes a preference to AppConfig or, for other files, to the root database, keeping the
        /// previous value for the Settings change message.
        /// </summary>
        private void SaveValueSystem(string id, object val, ValueOptions vo)
        {
            vo.IsReadOperation = false;
            vo.CommandID = id;
            Config.ConfigFile configFile = Config.ConfigFile.AppConfig;
            string path = SCUtil.GetXpath(id, ref configFile);
            if (path.Length == 0)
            {
                vo.SendError(-1, "");
                CmLog.Log(LoggingType.Serialization, "Invalid id: " + id + ".");
                return;
            }
            bool systemConfigOk = true;
            SystemConfig.ISystemConfig systemConfig = SystemConfigCollection.RootSystemConfig;
            string oldValue = null;
            if (configFile == Config.ConfigFile.AppConfig)
            {
                oldValue = Config.GetValue(configFile, path, "");
                Config.SetValue(configFile, path, val.ToString(), vo);
            }
            else if (systemConfig is not null)
            {
                oldValue = systemConfig.GetValue(path, "");
                systemConfig.SetValue(path, val.ToString(), vo);
            }
            else
            {
                vo.SendError(-1, "");
                CmLog.Log(LoggingType.Serialization, "No system config found: " + id + ".");
                systemConfigOk = false;
            }

            // Registered settings are notified of the new and old values; oldValue stays null if
            // neither store was written.
            if (Settings.Settings.Items.ContainsKey(path))
            {
                Settings.Settings.SendMessage(path, val, oldValue);
            }

            // Set as changed when type is File.
            bool isChanged = false;
            // The systemConfigOk test comes first so that a missing database is never dereferenced
            // by the Type check. Server-type databases are not flagged here.
            if ((configFile == Config.ConfigFile.AppConfig) || (systemConfigOk == false))
            {
                isChanged = true;
            }
            else if (systemConfig.Type == SCDBType.File)
            {
                isChanged = true;
            }
            if (isChanged && (this.ResourceType == CM_Resource.Preferences))
            {
                // The change is reported under the root database ID, or under an empty ID when
                // there is no root database.
                DeviceManager.DBChangeReply(systemConfig == null ? "" : systemConfig.ID, path, true, vo);
            }
        }

        /// <summary>
        /// This function runs in a separated thread, with the purpose of not block the UI main thread while
        /// trying to retrieve information and waiting for the response.
        /// It returns null if no response was obtained after 2 seconds or if there was an error
        /// </summary>
        /// <param name="command">DynLayout command</param>
        /// <param name="streamID">0 for the main stream, 1 for the secondary</param>
        /// <param name="ioTarget">Referece to the IIoTarget used on the request.</param>
        public override string GetRawValue(string command, int streamID, IIoTarget ioTarget, IDynControl dynControl)
        {
            // The semaphore starts at zero with a maximum of one, so Wait blocks until the first
            // answer releases it.
            System.Threading.SemaphoreSlim sem = new System.Threading.SemaphoreSlim(0, 1);
            string response = null;
            Resources.Devices.Device.ValueResponseEvent ownResponse =
            (string id, object val, ValueOptions vo) =>
            {
                response = (val != null) ? val.ToString() : null;
                // Several targets can answer. Releasing only while the count is zero keeps the
                // semaphore from exceeding its maximum of one, which would throw
                // SemaphoreFullException. Each later answer still overwrites response.
                if (sem.CurrentCount == 0)
                {
                    sem.Release();
                }

                return;
            };

            // LoadValue runs on a pool thread with no synchronization context, so a reconnect
            // continuation in LoadValueSystemDevices goes to the default scheduler rather than to
            // the context of the thread blocked in Wait.
            System.Threading.Tasks.Task.Run(() =>
            {
                this.LoadValue(command, new ValueOptions(ownResponse, null), ioTarget, dynControl);
            });

            try
            {
                // Wait returns false after 2000 ms without an answer. That result is ignored, and
                // response is returned as it stands: null if nothing arrived.
                sem.Wait(2000);
            }
            catch { }

            return response;
        }

    }
}
