/*
 * Keeps one camera's live-view analytics plugin in step with the IVcaConfig object that the parent
 * view hands over. OnVcaStateChanged is the hub: it stores the state, raises vcaStateChanged and,
 * depending on the new state, reloads the plugin, applies the display mode or pushes a
 * configuration. ReloadPlugin chooses which plugin to attach, and a download goes through
 * VCAConfigDownloader into OnDownload, which attaches the plugin and then applies either the
 * external buffer or the downloaded one. m_desired holds the requested plugin and viproc IDs,
 * while m_attached holds only IDs confirmed by a connected state; AttachPlugin compares the two to
 * skip redundant attaches. OnParentConnect must supply Config before anything reaches the plugin.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using PhotonFlowLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Properties;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Settings = Britetec.VidosLite.ConfigManager.Settings.Settings;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public partial class ConfigHelper
    {
        #region properties

        /// <summary>
        /// Option name the PropertyPanel setter passes to SetOption; the handle is sent as its
        /// default decimal string, while the log line shows it in hex.
        /// </summary>
        public const string PropertyPanelOption = "propertyPanel";

        /// <summary>
        /// Plugin IDs that ReloadPlugin attaches when VcaConfig support is off or when the detector
        /// mode is tamper or ONVIF.
        /// </summary>
        const uint displayPlugin = 0x000F0001;
        const uint tamperPlugin = 0x00050001;
        const uint onvifPlugin = 0xFA000001;

        /// <summary>
        /// States in which SetPluginID reloads the plugin at once; in any other state a new ID is
        /// only stored in m_desired and used on a later reload.
        /// </summary>
        private static VcaConfigStateEnum[] ReloadNeeded;
        private static readonly List<VcaConfigStateEnum> allowedStates;

        /// <summary>
        /// When non-null, this buffer replaces the downloaded configuration in OnDownload,
        /// UseExternalConfig and TrySetConfig.
        /// </summary>
        internal byte[] ExternalConfig;

        internal bool LoadingConfig;
        internal IVcaConfig Config;
        internal _IVcaConfigEvents_Event ConfigEvents;

        private Camera m_camera;
        private ISynchronizeInvoke m_sync;

        nint m_propertyPanel = IntPtr.Zero;
        public nint PropertyPanel
        {
            get => m_propertyPanel;
            set
            {
                // The old handle is kept so that removePropertyPanel fires only on a change from a
                // non-zero handle to zero.
                var remove = m_propertyPanel;
                m_propertyPanel = value;
                // A failed SetOption is logged and swallowed, so the removal check below still
                // runs.
                try
                {
                    if (Config != null)
                    {
                        Log($"LiveVideo.SetOption propertyPanel {value.ToString("x")}");
                        Config.SetOption(PropertyPanelOption, value.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log("LiveVideo set propertyPanel failed: " + ex.Message);
                }

                // Setting a non-zero handle, or zero when already zero, never raises
                // removePropertyPanel.
                if (value == IntPtr.Zero && remove != IntPtr.Zero)
                {
                    removePropertyPanel?.Invoke();
                    Log($"LiveVideo remove property panel: {remove.ToString("x")}");
                }
            }
        }

        VcaDisplayModesEnum m_displayMode;

        VCAConfigDownloader Downloader;
        /// <summary>
        /// Chooses the plugin branch in ReloadPlugin and is passed as the attach mode; setting it
        /// does not reload anything by itself.
        /// </summary>
        private VcaConfig.DetectorModes m_detectorMode = VcaConfig.DetectorModes.modeVca;
        public VcaConfig.DetectorModes VcaConfigDetectorMode
        {
            get => m_detectorMode;
            set
            {
                m_detectorMode = value;
            }
        }

        /// <summary>
        /// Reads the desired ID, but writes go through SetPluginID, which may reload the plugin as
        /// a side effect.
        /// </summary>
        public uint PluginId
        {
            get => m_desired.PluginId;
            set => SetPluginID(value);
        }

        private bool m_useSnapshot;

        public bool UseSnapshot
        {
            get => m_useSnapshot;
            set => m_useSnapshot = value;
        }

        private VcaConfigStateEnum m_state;

        /// <summary>
        /// The mode is stored before it is applied, so a mode that SetDisplayMode skips for now is
        /// applied again once the state reaches configSet or TrySetConfig runs.
        /// </summary>
        public VcaDisplayModesEnum VcaDisplayModes
        {
            get => m_displayMode;
            set
            {
                m_displayMode = value;
                SetDisplayMode(value);

            }
        }

        /// <summary>
        /// Called off the sync thread, this reposts itself with BeginInvoke and returns at once, so
        /// the caller never waits and gets no error back.
        /// </summary>
        void SetDisplayMode(VcaDisplayModesEnum mode)
        {
            if (m_sync != null && m_sync.InvokeRequired)
            {
                m_sync.BeginInvoke(new Action(() =>
                {
                    SetDisplayMode(mode);
                }), null);
                return;
            }

            Log($"LiveVideo: set display mode 0x{mode:x} {mode}");

            try
            {
                if (Config != null)
                {
                    // A mode that has the disableVcd bit set is applied only in the configSet
                    // state; any other mode is applied in any state while Config exists.
                    if ((mode & VcaDisplayModesEnum.disableVcd) == 0
                     || m_state == VcaConfigStateEnum.configSet)
                    {
                        Config.DisplayMode = mode;
                    }
                }
            }
            catch (Exception ex)
            {
                Log("LiveVideo: set display mode exception: " + ex.Message);
            }

        }

        private bool m_supportVcaConfig;

        public bool SupportVcaConfig
        {
            get => m_supportVcaConfig;
            set => m_supportVcaConfig = value;
        }

        /// <summary>
        /// m_desired is what the caller asked for; m_attached is set only by AttachPlugin's handler
        /// after a connected state and cleared on every new attach, disconnect or Reset.
        /// </summary>
        ConfigIDs m_desired;
        ConfigIDs m_attached;

        public UInt32 ViprocId
        {
            get => m_desired.ViprocId;
            set => m_desired.ViprocId = value;
        }

        public byte[] ExternalConfiguration
        {
            get => ExternalConfig;
            set
            {
                ExternalConfig = value;
                // The buffer is parsed only to log it when VCA logging is active; it is stored as
                // given either way.
                if (value != null && CmLog.Active.HasFlag(LoggingCategory.VCA))
                {
                    VcaConfiguration config = new VcaConfiguration(ExternalConfig);
                    Log("SetConfig: " +  config.Print(40));
                }
            }
        }

        public VcaConfigStateEnum ConnectionState
        {
            get
            {
                // This getter has a side effect: with no Config it forces m_state to unknown, so
                // later comparisons in OnVcaStateChanged start from unknown.
                if (Config == null)
                    m_state = VcaConfigStateEnum.unknown;
                return m_state;
            }
        }

        public bool IsConnected
        {
            get
            {
                var connected = false;
                // Only connected and configSet count as connected; connecting, connectingConfig
                // and configError do not.
                switch (ConnectionState)
                {
                    case VcaConfigStateEnum.connected:
                    case VcaConfigStateEnum.configSet:
                        connected = true;
                    break;
                }
                return connected;
            }
        }


        #endregion

        #region events

        public event Action<VcaConfigStateEnum> vcaStateChanged;

        public event Action removePropertyPanel;

        #endregion

        /// <summary>
        /// Returns true whenever a snapshot was obtained, even if the timeline is playing, Config
        /// is null or SetOption fails. It returns false when snapshots are off, there is no camera,
        /// no snapshot came back or the fetch threw.
        /// </summary>
        public async Task<bool> SetSnapshot(ILiveVideo video, TimeLineControl timeLine = null, string vcdresolution = null)
        {
            if (!UseSnapshot || m_camera == null)
                return false;

            try
            {
                var snapshot = await SnapshotUtil.GetSnapshotAsync(m_camera, video);
                if (snapshot.Success)
                {
                    Log("Get snapshot!");
                    if (timeLine == null || !timeLine.IsPlaying)
                    {
                        try
                        {
                            if (Config != null)
                            {
                                // The resolution option is sent before the image path, so the
                                // plugin already has it when the image arrives.
                                if (vcdresolution != null)
                                    Config.SetOption("vcdresolution", vcdresolution);

                                Config.SetOption("image", snapshot.Path);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log($"SetSnapshot({snapshot.Path}) Error: {ex.Message}");
                        }
                    }
                    return true;
                }

                Log("SetSnapshot: No snapshot available after 6s!");
                return false;
            }
            catch (Exception ex)
            {
                Log("SetSnapshot: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// If a SynchronizeInvoke object is given all methods are called asynchrounesly, the caller not waiting for response.
        /// </summary>
        /// <param name="sync"></param>
        /// <param name="camera"></param>
        public ConfigHelper(ISynchronizeInvoke sync, Camera camera)
        {
            // sync is stored before the null check; with a null camera, m_camera and Downloader
            // stay null, so snapshot, download and upload calls do nothing.
            m_sync = sync;
            if (camera == null)
            {
                CmLog.Log(LoggingCategory.Error, "ConfigHelper constructor: camera object is null.");
                return;
            }

            m_camera = camera;
            Downloader = new VCAConfigDownloader(sync, camera);
        }

        internal void OnParentFreeze(bool freeze)
        {
            try
            {
                // Errors from the pause option are ignored on purpose, so freezing the parent
                // never throws.
                Config?.SetOption("pause", freeze.ToString());
            }
            catch (Exception)
            {
            }
        }

        internal void OnParentConnect(IVcaConfig config)
        {
            // The same object returns before event handlers are registered again, so no handler is
            // attached twice.
            if (config == Config)
            {
                // This can still happen when reconnecting, even though I removed it because 
                // we now have a new Config object.
                return;
            }
            Config = config;
            SetConfigEventHandler();
            // With RenderVCD on and VcaConfig support off, the mode is forced to unknown_VCD;
            // otherwise a leftover unknown_VCD falls back to displayBoth.
            if (Settings.Settings.RenderVCD && !SupportVcaConfig)
            {
                VcaDisplayModes = VcaDisplayModesEnum.unknown_VCD;
            }
            else if (VcaDisplayModes == VcaDisplayModesEnum.unknown_VCD)
            {
                VcaDisplayModes = VcaDisplayModesEnum.displayBoth;
            }
        }

        /// <summary>Listens to the state changes of the plugin that Config holds.</summary>
        private void SetConfigEventHandler()
        {
            if (ConfigEvents != null)
                ConfigEvents.StateChanged -= OnVcaStateChanged;
            ConfigEvents = Config as _IVcaConfigEvents_Event;
            if (ConfigEvents != null)
                ConfigEvents.StateChanged += OnVcaStateChanged;
        }

        internal void OnParentDisconnect()
        {
            // m_attached is cleared first, so the next AttachPlugin cannot treat the old plugin as
            // still attached.
            m_attached = default;
            // Going to zero raises removePropertyPanel if a panel handle was set.
            PropertyPanel = IntPtr.Zero;
            if (Config != null)
            {
                // setting destroyPanel will send blank to Property panel
                SetDisplayMode(VcaDisplayModesEnum.desroyPanel);
                // Note: Uninitialize will not cause a state change because it is triggered internally
                Config.Uninitialize();
                // Because Uninitialize raises no state change, the unknown state is pushed here by
                // hand to notify listeners.
                OnVcaStateChanged(Config, VcaConfigStateEnum.unknown);
            }
            // Cancels any download still running, so its callback does not land on a disconnected
            // view.
            if (this.Downloader != null)
                this.Downloader.Cancel();

            if (m_camera != null)
                SnapshotUtil.DeleteSnapshot(m_camera);
        }

        /// <summary>
        /// Repeats of the current state are dropped, and so is connected while the state is
        /// configSet. In both cases configSet is raised again for listeners. Example: m_state is
        /// configSet and the plugin reports connected, so m_state stays configSet and listeners get
        /// configSet, not connected. A handler waiting for connected, such as the one in
        /// AttachPlugin, sees nothing from that report.
        /// </summary>
        void OnVcaStateChanged(IVcaConfig EventSource, VcaConfigStateEnum state)
        {
            if (m_state == state 
             || m_state == VcaConfigStateEnum.configSet && state == VcaConfigStateEnum.connected)
            {
                if (m_state == VcaConfigStateEnum.configSet)
                    vcaStateChanged?.Invoke(m_state);

                return;
            }

            // m_state is updated before the event, so handlers that read ConnectionState see the
            // new value.
            m_state = state;

            Log("LiveVideo.OnVcaStateChanged: " +  m_state);
     
            vcaStateChanged?.Invoke(m_state);

            // The follow-up steps below all talk to the plugin, so they need Config.
            if (Config == null)
                return;

            switch (state)
            {
                case VcaConfigStateEnum.connecting:
                    // Reaching connecting starts plugin selection; a forced reload requested
                    // earlier runs here.
                    ReloadPlugin();
                    break;

                case VcaConfigStateEnum.configSet:
                    SetDisplayMode(m_displayMode);
                    break;

                case VcaConfigStateEnum.connected:
                    // With VcaConfig support, a newly connected plugin gets the external buffer or
                    // starts a download through TrySetConfig.
                    if (m_supportVcaConfig)
                        TrySetConfig();
                    break;
            }
        }

        public uint GetViprocID()
        {
            try
            {
                // With no Config, no buffer, or a buffer of exactly eight zero bytes, the cached
                // m_desired.ViprocId is returned unchanged.
                if (Config == null 
                 || Config.Configuration == null 
                 || Config.Configuration.Buffer == null 
                 || (Config.Configuration.Buffer.Length == 8 && Config.Configuration.Buffer.All(c => c == 0)))
                    return ViprocId;

                // The ID from the current configuration is used only while nothing is attached;
                // after an attach, the attached viproc wins. Either way the result is cached in
                // m_desired.ViprocId.
                if (m_attached.ViprocId == 0 && Config.Configuration != null && Config.Configuration.ID != 0)
                {
                    ViprocId = Config.Configuration.ID;
                }
                else
                {
                    ViprocId = m_attached.ViprocId;
                }
            }
            catch (COMException e)
            {
                // A COMException is logged, and the last cached value is returned.
                CmLog.Log(LoggingCategory.VCA, e.Message);
            }
            return ViprocId;
        }

        internal static void Log(string msg)
        {
            CmLog.Log(LoggingCategory.LiveVideo, msg);
        }

        /// <summary>
        /// Set Plugin-ID, Attach Plugin and download the configuration
        /// </summary>
        /// <param name="pluginId"></param>
        /// <returns></returns>
        internal bool SetPluginID(uint pluginId)
        {
            // Returns true only if the ID changed and the state was in ReloadNeeded, so a reload
            // actually started.
            Log($"SetPlugnID 0x{pluginId:X8}");

            bool pluginChanged = false;

            if (m_desired.PluginId != pluginId)
            {
                m_desired.PluginId = pluginId;
                if (ReloadNeeded.Contains(m_state))
                {
                    // Clearing back to zero also resets the detector mode and drops the external
                    // buffer, so neither is applied to the plugin reloaded next.
                    if (pluginId == 0)
                    {
                        // prevent external config + type mode type miss match
                        m_detectorMode = VcaConfig.DetectorModes.modeVca;
                        ExternalConfiguration = null;
                    }
                    ReloadPlugin();
                    pluginChanged = true;
                }
            }
            return pluginChanged;
        }

        
        /// <summary>
        /// Clears IDs, external buffer and detector mode only; the state and the attached plugin
        /// are not touched until the next reload.
        /// </summary>
        internal void Reset()
        {
            ExternalConfig = null;
            m_desired = default; 
            m_attached = default; 
            VcaConfigDetectorMode = VcaConfig.DetectorModes.modeVca;
        }

        internal void DownloadConfig()
        {
            if (m_supportVcaConfig)
            {
                // Returns while a download is running or a configuration is already set;
                // connectingConfig is set before the download starts, so repeated calls during a
                // download do nothing.
                if (m_state == VcaConfigStateEnum.connectingConfig
                 || m_state == VcaConfigStateEnum.configSet)
                    return;

                OnVcaStateChanged(Config, VcaConfigStateEnum.connectingConfig);
                if (Downloader != null)
                    Downloader.Download(OnDownload, this);
            }
        }

        /// <summary>
        /// A null result counts as finished and goes straight to configSet without attaching.
        /// Otherwise the plugin is attached for the downloaded viproc with mode 2, and next runs
        /// once the plugin reports connected.
        /// </summary>
        void OnDownload(uint viproc, byte[] result)
        {
            if (result == null)
            {
                OnVcaStateChanged(Config, VcaConfigStateEnum.configSet);
                return;
            }

            Action next = () =>
            {
                try
                {
                    if (Config != null)
                    {
                        // An external buffer takes priority over the downloaded one.
                        if (ExternalConfig != null)
                        {
                            OnVcaStateChanged(Config, VcaConfigStateEnum.connectingConfig);
                            Config.Configuration = new VcaConfigDataClass { Buffer = ExternalConfig };
                            OnVcaStateChanged(Config, VcaConfigStateEnum.configSet);
                        }
                        else
                        { 
                            Config.Configuration = new VcaConfigDataClass { Buffer = result };
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnVcaStateChanged(Config, VcaConfigStateEnum.configError);
                    Log("LiveVideo.ReloadConfiguration() download failed: " + ex.Message);
                    return;
                }
                // Reached after either branch; after the external branch the state is already
                // configSet, so this call only raises configSet again through the repeat rule.
                OnVcaStateChanged(Config, VcaConfigStateEnum.configSet);
            };
            AttachPlugin(viproc, PluginId, 2, next);
        }

        /// <summary>
        /// Remembers a forced download requested before the state reached connecting; the check
        /// below relies on the enum placing earlier states lower.
        /// </summary>
        bool m_forcedReloadPending;
        public void ReloadPlugin(bool forceDownload = false)
        {
            if (m_state < VcaConfigStateEnum.connecting)
            {
                m_forcedReloadPending |= forceDownload;
                return;
            }

            if (m_forcedReloadPending)
            {
                m_forcedReloadPending = false;
                forceDownload = true;
            }

            // Downloads when forced, or when neither a viproc nor a plugin ID is known yet.
            if (forceDownload || (GetViprocID() == 0 && PluginId == 0))
            {
                Action<uint, byte[]> done = (uint viproc, byte[] result) =>
                {
                    // Drops the result if the sync object is a control whose handle is gone or not
                    // yet created, since BeginInvoke would fail.
                    if (m_sync is Control c && !c.IsHandleCreated)
                        return;

                    Action apply = () =>
                    {
                        OnDownload(viproc, result);
                        // Once the download has filled in both IDs, a second pass without forcing
                        // attaches the normal way.
                        if (GetViprocID() > 0 && PluginId > 0)
                            ReloadPlugin(false);
                    };
                    if (m_sync == null)
                        apply();
                    else
                        m_sync.BeginInvoke(apply, null);
                };

                if (Downloader != null)
                    Downloader.Download(done, this);
                return;
            }

            // The attach failures below set configError instead of throwing, so the caller sees
            // the failure only through vcaStateChanged.
            if (!SupportVcaConfig)
            {
                try
                {
                    AttachPlugin(0, displayPlugin, (uint)m_detectorMode, null, "Display");
                }
                catch (COMException ex)
                {
                    OnVcaStateChanged(Config, VcaConfigStateEnum.configError);
                    Log("LiveVideo.Attach failed: " + ex.Message);
                }
            }
            else if (m_detectorMode == VcaConfig.DetectorModes.modeTamper)
            {
                try
                {
                    AttachPlugin(0, tamperPlugin, (uint)m_detectorMode, null, "Tamper");
                }
                catch (COMException ex)
                {
                    OnVcaStateChanged(Config, VcaConfigStateEnum.configError);
                    Log("LiveVideo.Attach failed: " + ex.Message);
                }
            }
            else if (m_detectorMode == VcaConfig.DetectorModes.modeOnvifSmartHome)
            {
                try
                {
                    AttachPlugin(0, onvifPlugin, (uint)m_detectorMode, null, "ONVIF");
                }
                catch (COMException ex)
                {
                    OnVcaStateChanged(Config, VcaConfigStateEnum.configError);
                    Log("LiveVideo.Attach failed: " + ex.Message);
                }
            }
            else
            {
                try
                {
                    // vid stays 0 whenever a plugin ID is desired; only without one is the viproc
                    // looked up, and nothing is attached when it comes back 0 or 0xFFFFFF00.
                    uint vid = 0;

                    // If PluginID is set and ViprocID is not 0 
                    // then we don't download but use the former.
                    // see ConfigHelper.SetPluginID()
                    if (m_desired.PluginId == 0)
                    {
                        vid = GetViprocID();
                        if (vid == 0xFFFFFF00 || vid == 0)
                            return;
                    }
                    AttachPlugin(vid, PluginId, (uint)m_detectorMode);
                }
                catch (COMException ex)
                {
                    OnVcaStateChanged(Config, VcaConfigStateEnum.configError);
                    Log("LiveVideo.Attach failed: " + ex.Message);
                }
                catch (ArgumentException ex)
                {
                    OnVcaStateChanged(Config, VcaConfigStateEnum.configError);
                    Log("LiveVideo.Attach failed: " + ex.Message);
                }
            }
        }

        public void UploadConfig(Device.ValueResponseEvent response, object tag = null)
        {
            int toSave;
            try
            {
                var camera = m_camera;
                var vo = new ValueOptions(response, tag);
                vo.CommandID = "VCAconfig";
                    
                // The camera must be locked by this instance; otherwise the response is called at
                // once with status -1 and a null value.
                if (camera == null || camera.Lock.State != LockState.LockedByMe)
                {
                    vo.Status = -1;
                    response?.Invoke("VCAconfig", null, vo);
                    return;
                }

                // toSave counts writes still pending. Each reply lowers it by one, while an error
                // sets it to zero so the first error is reported. Example: with a container it
                // goes 1, then 2, then 1, then 0, and only the last reply calls response. Nulling
                // response afterwards keeps later replies silent.
                toSave = 1;
                var fun = new Device.ValueResponseEvent((cmd, val, v) =>
                {
                    if (v.Error)
                        toSave = 0;
                    else
                        toSave--;

                    if (toSave == 0)
                    {
                        response?.Invoke("VCAconfig", val, vo);
                        response = null;
                    }
                });

                // This path calls response at once with status -1 and a null value.
                if (Config == null || camera == null)
                {
                    Log("Config or camera is null");
                    vo.Status = -1;
                    response?.Invoke("VCAconfig", null, vo);
                    return;
                }

                // Webpages don't rely on the config to be downloaded before uploading
                var vc = new VcaConfiguration(Config.Configuration.Buffer);
                // The viproc buffer is always written; the operator buffer is written only when
                // the configuration has a container.
                var viproc = vc.GetViproc().Buffer;

                // PTZ cameras get a 30 s write timeout, other cameras 5 s.
                var timeOut = camera.Device.IsPTZCamera ? 30000 : 5000;

                if (vc.HasContainer())
                {
                    try
                    {
                        var operatorBuffer = vc.GetOperator().Buffer;
                        
                        toSave++;
                        camera.Device.WriteDeviceValue(RcppTools.RcppOpCodes.CONF_VCD_OPERATOR_PARAMS_w,
                                                        (ushort)camera.ID, operatorBuffer,
                                                        new ValueOptions(fun, null) { WriteTimeout = timeOut });
                    }
                    catch (Exception)  // container not available - OK
                    {
                        // A missing operator buffer is not an error; the viproc upload below still
                        // runs.
                        Log("LiveVideo.UploadConfig() no rule engine config available.");
                    }
                }

                camera.Device.WriteDeviceValue(RcppTools.RcppOpCodes.CONF_VIPROC_CUSTOM_PARAMETERS_w, // Upload to camera & save
                                               (ushort)camera.ID, viproc,                           //      "
                                               new ValueOptions(fun, null){WriteTimeout = timeOut});//      "
            }
            catch (Exception ex)
            {
                Log("LiveVideo.UploadConfig() upload failed: " + ex.Message);
                var r = response;
                response = null;
                r?.Invoke("VCAconfig", null, new ValueOptions(r, tag) { Status = -1 });
            }
        }

        /// <summary>
        /// Returns true whenever an external buffer exists, even if applying it fails and the state
        /// becomes configError; false tells the caller to get a configuration some other way.
        /// </summary>
        internal bool UseExternalConfig()
        {
            if (ExternalConfig != null)
            {
                OnVcaStateChanged(Config, VcaConfigStateEnum.connectingConfig);
                try
                {
                    if (Config != null)
                    {
                        Config.Configuration = new VcaConfigDataClass { Buffer = ExternalConfig };
                    }
                }
                catch (Exception ex)
                {
                    OnVcaStateChanged(Config, VcaConfigStateEnum.configError);
                    Log("LiveVideo.ReloadConfiguration() failed: " + ex.Message);
                    return true;
                }
                OnVcaStateChanged(Config, VcaConfigStateEnum.configSet);
                return true;
            }
            return false;
        }

        /// <summary>
        /// AttachPlugin passes false so that attaching does not start another download; with true,
        /// no external buffer and VcaConfig support, a download starts.
        /// </summary>
        internal void TrySetConfig(bool download = true)
        {
            try
            {
                if (ExternalConfig != null)
                {
                    OnVcaStateChanged(Config, VcaConfigStateEnum.connectingConfig);
                    try
                    {
                        if (Config != null)
                        {
                            Config.Configuration = new VcaConfigDataClass { Buffer = ExternalConfig };
                        }
                    }
                    catch (Exception ex)
                    {
                        OnVcaStateChanged(Config, VcaConfigStateEnum.configError);
                        Log("LiveVideo.ReloadConfiguration() failed: " + ex.Message);
                        return;
                    }
                    OnVcaStateChanged(Config, VcaConfigStateEnum.configSet);
                }
                else if (download)
                {
                    DownloadConfig();
                }
                // This is only needed when the plugin was not loaded
                if (m_propertyPanel != IntPtr.Zero)
                {
                    // Assigning the handle to itself sends the panel option to a plugin that was
                    // just attached.
                    PropertyPanel = m_propertyPanel;
                }

                if (Config != null)
                {
                    // Needed so that it gets applied when plugin changed
                    Config.DisplayMode = m_displayMode;
                }
            }
            catch (COMException ex)
            {
                Log("LiveVideo.OnVcaStateChanged failed: " + ex.Message);
            }
        }

        internal void AttachDisplayPlugin()
        {
            // After the attach reports connected, the state is moved straight to configSet without
            // a download.
            Action next = () =>
            {
                OnVcaStateChanged(Config, VcaConfigStateEnum.configSet);
            };
            // Attaches with viproc 0 and the current PluginId, passing displayPlugin as the mode
            // argument.
            AttachPlugin(0, PluginId, displayPlugin, next);
        }

        Action<VcaConfigStateEnum> m_onAttached;

        private void AttachPlugin(uint viprocID, uint pluginID, uint mode, Action continueWith = null, string hint = null)
        {
            // Same IDs on a connected or configSet plugin: no new attach, only the configuration
            // is applied again and the continuation runs.
            if (viprocID == m_attached.ViprocId && pluginID == m_attached.PluginId)
            {
                if (m_state == VcaConfigStateEnum.connected 
                 || m_state == VcaConfigStateEnum.configSet)
                {
                    TrySetConfig(false);
                    continueWith?.Invoke();
                    return;
                }
            }
            m_attached = default;

            Action<VcaConfigStateEnum> onAttached = null;
            // A one-shot handler: it ignores every state other than connected, records the IDs,
            // unsubscribes itself and only then applies the configuration and continuation.
            onAttached = (state) =>
            {
                if (state != VcaConfigStateEnum.connected)
                    return;

                m_attached.ViprocId = viprocID;
                m_attached.PluginId = pluginID;

                vcaStateChanged -= onAttached;

                Log($"LiveVideo Attached Plugin ViprocID: 0x{viprocID:X} PluginID 0x{pluginID:X}, mode {mode}");

                TrySetConfig(false);
                continueWith?.Invoke();
            };

            // The handler subscribes before the attach call, so a connected state raised during
            // the call is not missed. A handler left from an earlier attach is removed first.
            vcaStateChanged -= m_onAttached;
            m_onAttached = onAttached;
            vcaStateChanged += onAttached;
            if (hint != null)
                Log(String.Format("LiveVideo Attach Plugin ViprocID: 0x{0:X} PluginID 0x{1:X}, mode {2}, ({3})", viprocID, pluginID, mode, hint));
            else
                Log(String.Format("LiveVideo Attach Plugin ViprocID: 0x{0:X} PluginID 0x{1:X}, mode {2}", viprocID, pluginID, mode));

            try
            {
                // Errors from this call are caught below, which removes the handler and sets
                // configError.
                Config.AttachPlugin(viprocID, pluginID, mode, Ut.GetLanguage());
                if (PropertyPanel != IntPtr.Zero)
                {
                    // Bugfix 1537 Screen flackert beim öffnen des Layoutmanager:
                    Config.SetOption("bgcolor", String.Format("{0:X2}{1:X2}{2:X2}", 
                                                              ColorScheme.BackGroundColor.R,
                                                              ColorScheme.BackGroundColor.G, 
                                                              ColorScheme.BackGroundColor.B));
                }
            }
            catch (Exception ex)
            {
                vcaStateChanged -= onAttached;
                OnVcaStateChanged(Config, VcaConfigStateEnum.configError);
                Log("LiveVideo.Attach failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Zero in either field means not known yet; default clears both at once.
        /// </summary>
        struct ConfigIDs
        {
            public uint PluginId, ViprocId; // For Vca Configuration
        }
    }
}
