using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine;
using static Britetec.VidosLite.ConfigManager.Design.IxdalinColors2;
using PhotonFlowLib;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using MivoTra.VideoSystems.RcppNet.Abstractions;
#if !NEWSNAP
#endif
using TextBox = Britetec.VidosLite.ConfigManager.Design.GalvoBex.TextBox;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class VcaSod : DynControlManager<object>
    {
        private static ClassInfo m_classInfo = null;
        public override ClassInfo ClassInfo
        {
            get
            {
                if (m_classInfo == null)
                {
                    m_classInfo = new ClassInfo();
                    m_classInfo.SetName("vcaSod");
                    m_classInfo.SetProperties(DCProperties.UserPrivileges);
                    m_classInfo.createControl =
                        delegate(Attributes a)
                        {
                            return new VcaSod();
                        };
                }
                return m_classInfo;
            }
        }

        private static void Log(string msg)
        {
            CmLog.Log(LoggingCategory.VCA, msg);
        }

        private static void Error(string msg)
        {
            CmLog.Log(LoggingType.Error, msg);
        }

        private static string tr(string text)
        {
            return Translator.Translate("VCA detectors", text);
        }

        int m_width = 100;

        DynSnapshotViewControl m_video = null;
        TimeLineControl m_timeline = null;
        DynIndexTab m_tab = null;
        Camera m_camera = null;
        static string s_valueMap = "valuemap";
        static string s_newTabName = "newTabName";
        static string s_newValueMapKey = "newValueMapKey";
        static string s_canAddTab = "canAddTab";
        static string[] s_tabControlAttributes = new string[] { s_valueMap, s_newTabName, s_newValueMapKey, s_canAddTab };
        static string s_newDetectorName = "";
        static int s_maxDetectors = 16;
        static uint DefaultDetectorID = 0x00010001;
        uint m_detectorid = VcaSod.DefaultDetectorID;
        static string s_editRoi = VcaSod.tr("Edit ROI");
        static string s_editSamples = VcaSod.tr("Edit Samples");
        int m_valuesToLoad = 0;
        int m_valuesLoaded = 0;
        int m_resX = 0;
        int m_resY = 0;
        SortedDictionary<uint, PreSaveTask> m_tasks = new SortedDictionary<uint, PreSaveTask>();
        SortedDictionary<uint, VcaSODDetectorName> m_idmap = new SortedDictionary<uint, VcaSODDetectorName>();
        SortedDictionary<String, uint> m_namemap = new SortedDictionary<string, uint>();

        IDynControl m_samples = null;
        IDynControl m_detectorName = null;

        bool m_isDefaultDetector = false;
        bool m_roimode = false;
        uint m_newProfileKey = 0x00010001;

        const int WM_SETREDRAW = 0x0111;
        [DllImport("user32.dll", SetLastError = false)]
        public static extern int SendMessage(IntPtr hWnd, int wMsg, bool wParam, int lParam);

        PhotonFlowLib.VcaConfigStateEnum m_lastState;

        public VcaSod()
        {
            m_control = new object();
        }

        public class PreSaveTask
        {
            public enum ActionType
            {
                Delete,
                Rename
            }

            public ActionType action;
            public uint id;
            public string name;

            public PreSaveTask(ActionType action, uint id, string name)
            {
                this.action = action;
                this.id = id;
                this.name = name;
            }
        }

        class LiveVideoBackup
        {
            public uint PluginId;
            public VcaConfig.DetectorModes DetectorModes;
            public bool UseSnapshot;
            public uint ViprocID;
            public bool SupportVcaConfig;
            public bool FreezeFrame;
            public IntPtr PropertyPanel;
            public bool ContextMenuEnabled;
            public VcaDisplayModesEnum VcaDisplayModes;

            public LiveVideoBackup(ConfigHelper cfg)
            {
                this.PluginId = cfg.PluginId;
                this.DetectorModes = cfg.VcaConfigDetectorMode;
                this.VcaDisplayModes = cfg.VcaDisplayModes;
                this.UseSnapshot = cfg.UseSnapshot;
                this.ViprocID = cfg.GetViprocID();
                this.SupportVcaConfig = cfg.SupportVcaConfig;
                this.PropertyPanel = cfg.PropertyPanel;
            }
        }

        LiveVideoBackup backup;

        void InitTabNames(ValueMap currentMap = null, bool updateValueMap = true)
        {
            if (currentMap != null)
            {
                try
                {
                    // update whole valuemap data
                    System.Text.StringBuilder namelistsb = new System.Text.StringBuilder();
                    foreach (ValueMapItem vmi in currentMap)
                    {
                        if (vmi.Value != "+")
                        {
                            if (namelistsb.Length > 0)
                            {
                                namelistsb.Append('|');
                            }
                            uint t = 0;
                            uint.TryParse(vmi.Value, out t);
                            namelistsb.Append(t.ToString());
                            namelistsb.Append('=');
                            namelistsb.Append(vmi.DisplayString);
                        }
                    }
                    SetOption("namelist", namelistsb.ToString());
                }
                catch (Exception) { }
            }

            // devices from IOTargets are not available during loading, use external configuration
            try
            {
                VcaConfiguration cfg = null;
                if (m_video != null && m_video.Vca != null && m_video.Vca.Config != null && m_video.Vca.Config.Configuration != null)
                {
                    cfg = m_vcaConfig;
                }
                if (cfg == null || !cfg.IsCameraTrainer())
                {
                    cfg = new VcaConfiguration(GetExternalConfiguration());
                }

                bool canAddTab = true;
                bool firstProfile = true;
                string valueMap = String.Format("{0}={1}", VcaSod.DefaultDetectorID, VcaSod.s_newDetectorName);
                m_isDefaultDetector = true;

                if (cfg.Id != 0)
                {
                    m_namemap.Clear();
                    m_idmap.Clear();
                    uint nsets = 0;
                    List<VcaConfigTag> names = cfg.GetTags(VcaTags.ROIProfileCount);
                    if (names != null)
                    {
                        foreach (VcaConfigTag name in names)
                        {
                            VcaSODDetectorName roiprofile = (VcaSODDetectorName)name;
                            uint detectorId = roiprofile.DetectorId.First() >> 16;
                            m_namemap[roiprofile.Name] = detectorId;
                            m_idmap[detectorId] = roiprofile;
                            foreach (uint id in roiprofile.DetectorId)
                            {
                                ++nsets;
                            }
                        }
                    }

                    canAddTab = nsets < VcaSod.s_maxDetectors; // max 16 sets
                    firstProfile = nsets == 0;

                    StringBuilder valueMapSb = new StringBuilder();
                    int tabIndex = 1;
                    foreach (KeyValuePair<uint, VcaSODDetectorName> p in m_idmap)
                    {
                        VcaSODDetectorName name = p.Value;
                        if (name != null)
                        {
                            foreach (uint sodset in name.DetectorId)
                            {
                                if (valueMapSb.Length > 0)
                                {
                                    valueMapSb.Append('|');
                                }
                                StringBuilder namesb = new StringBuilder();
                                namesb.Append(sodset);
                                namesb.Append('=');
                                if (name.Name == "")
                                {
                                    namesb.Append(DefaultDetectorName(sodset >> 16));
                                    string defaultName = namesb.ToString();
                                    valueMapSb.Append(defaultName);
                                    SetTabPage(sodset);
                                    SetOption("changeTab", defaultName);
                                }
                                else
                                {
                                    namesb.Append(name.Name);
                                    valueMapSb.Append(namesb.ToString());
                                }
                                ++tabIndex;
                            }
                        }
                    }
                    if (valueMapSb.Length > 0)
                    {
                        valueMap = valueMapSb.ToString();
                        m_isDefaultDetector = false;
                    }
                    else
                    {
                        m_detectorid = VcaSod.DefaultDetectorID;
                        m_tasks[m_detectorid] = new PreSaveTask(PreSaveTask.ActionType.Rename, m_detectorid, DefaultDetectorName(m_detectorid >> 16));
                    }
                }
                else
                {
                    m_tasks[m_detectorid] = new PreSaveTask(PreSaveTask.ActionType.Rename, m_detectorid, DefaultDetectorName(m_detectorid >> 16));
                }

                if (m_tab != null)
                {
                    if (currentMap == null & updateValueMap)
                    {
                        m_tab.SetAttribute(VcaSod.s_valueMap, valueMap);
                    }

                    canAddTab &= !firstProfile;
                    if (updateValueMap && updateValueMap)
                    {
                        m_tab.ValueString = m_detectorid.ToString();
                    }
                    UInt32.TryParse(m_tab.ValueString, out m_detectorid);
                    SetTabPage(m_detectorid);
                    SetNextTabName(canAddTab);
                }

                m_roimode = false;
                GetSlave("ROI").ValueString = VcaSod.s_editRoi;
                SetOption("roi", m_roimode.ToString());
            }
            catch (Exception e)
            {
                Log("InitTabNames Error: " + e.Message);
            }
        }

        void UpdateDescription()
        {
            IDynControl descr = GetSlave("Description");
            if (descr != null)
            {
                descr.Reset();
                descr.AddValue(descr.Info.ID, tr("Train the Camera Trainer detector to distinguish between objects to detect (positive samples, green) and irrelevant parts of the region of interest (negative samples, red). Training includes the following steps:\n\n(1) Edit the region of interest (ROI).\n(2) Define positive samples.\n(3) Add negative samples.\n(4) Check until samples are sufficient for desired detector performance.\n(5) Save the configuration to upload it into the camera."
), null);
            }
            IDynControl link = GetSlave("Link");
            if (link != null)
            {
                link.Reset();
                link.AddValue(link.Info.ID, tr(@"Camera Trainer how-to videos|https://www.youtube.com/playlist?list=PLz97rFi-OzLfnkBiTZoSpOk5nT6AMDe1k"), null);
            }
        }

        public override void Dispose()
        {
            if (m_tab != null)
            {
                m_tab.valueChanged -= this.OnValueChanged;
                m_tab.indexValueChanged -= new DynLayoutDefs.IndexValueChangedDelegate(this.Tab_indexValueChanged);
                m_tab.indexValueChanged -= new DynLayoutDefs.IndexValueChangedDelegate(this.OnTabChanged);
                m_tab = null;
                IDynControl tl = GetSlave("Timeline");
                tl.Dispose();
            }

            m_samples = null;
            m_resX = 0;
            m_resY = 0;

            DeleteTmp();

            base.Dispose();
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key.ToLower() == "width")
            {
                Int32.TryParse(val, out m_width);
            }
        }

        public override void LoadValues()
        {
            if (State == ControlState.Freeze) return;
            SetState(ControlState.Loading);

            IIoTarget iot = Info.IDynParentControl.IResourceView.Targets;

            GetSlave("Video").SetAttribute("ptzButtonVisible", false.ToString());

            // no device
            if (iot.Devices == null || iot.Devices.Count() == 0)
            {
                LockControl(tr("No device selected."));
                SendEventValueReceived();
                return;
            }

            // more then one camera
            if (iot.Cameras.Count() > 1)
            {
                LockControl(tr("Multiselection"));
                return;
            }

            m_camera = iot.Cameras.First() as Camera;

            // Check common cap
            ConfCapabilityList common;
            if (!m_camera.Device.Capabilities.TryGetCommon(out common))
            {
                LockControl(tr("Device capability unknown."));
                SendEventValueReceived();
                return;
            }

            m_samples.AlwaysDisabled = AlwaysDisabled;
            if (m_tab != null) m_tab.AlwaysDisabled = AlwaysDisabled;

            // Check VCA
            if (m_camera.Device.Capabilities.VideoInputCount <= 0)
            {
                LockControl("Video input count is 0.");
                SendEventValueReceived();
                return;
            }

            m_valuesLoaded = 0;
            m_valuesToLoad = 2;
            // get the configuration
            m_camera.Device.ReadDeviceValue(OpCode.VCA_CONFIG_GET, (ushort)m_camera.ID, GetValueOptions());

            // get the size of the view
            m_camera.Device.ReadDeviceValue(OpCode.VS_METRICS_GET, (ushort)m_camera.ID, GetValueOptions());
        }

        public bool ToFile(string name, byte[] content)
        {
            try
            {
                using (FileStream f = new FileStream(name, FileMode.Create, FileAccess.Write))
                {
                    f.Write(content, 0, content.Length);
                    f.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                Error(e.ToString());
            }
            return false;
        }

        private bool PluginAttached()
        {
            bool ok = false;
            if (m_video != null)
            {
                VcaConfigStateEnum state = (VcaConfigStateEnum)m_video.Vca.ConnectionState;
                // If video is paused and we open another page, we could end with state VcaConfigStateConnectionOK
                ok = (state == VcaConfigStateEnum.VcaConfigStatePluginAttached ||
                        state == VcaConfigStateEnum.VcaConfigStateConnectionOK) &&
                        m_video.Vca.PluginId == 0x02000001;
            }
            return ok;
        }

        private void CheckLoadedStatus()
        {
            Log(String.Format("SOD: Loaded Values: {0}/{1} - PluginAttached {2}", m_valuesLoaded, m_valuesToLoad, PluginAttached()));
            if (m_valuesToLoad == m_valuesLoaded && !ReadWriteError)
            {
                if (!PluginAttached())
                {
                    if (m_video.Vca.PluginId != 0x02000001)
                    {
                        m_video.Vca.ViprocId = 0; // livevideo uses 1
                        m_video.Vca.VcaDisplayModes = VcaDisplayModesEnum.Interactive | VcaDisplayModesEnum.TopLayer; // all on: VcaDisplayModesEnum.All
                        m_video.Vca.VcaConfigDetectorMode = VcaConfig.DetectorModes.Snapshot;
                        m_video.Vca.SupportVcaConfig = true; // must be true to show tooltip on parent
                        if (m_video.LiveVideo != null)
                        {
                            m_video.LiveVideo.ContextMenuEnabled = true;
                        }
                        m_video.Vca.PluginId = 0x02000001; // plugin needed
                    }
                    return;
                }
                m_valuesToLoad = 0;
                m_video.Vca.SetSnapshot(m_video.LiveVideo, m_timeline, m_resX.ToString() + "x" + m_resY.ToString()).ContinueWith(SetSnapshot);
                InitTabNames();
                UpdateDescription();
                SetTabPage(m_detectorid);
                if (!m_isDefaultDetector)
                {
                    LoadSamples();
                }
                // Backup parent handle and show the property panel...
                // has to be called after vca config is set
                m_video.Vca.PropertyPanel = m_video.Handle;

                SetState(ControlState.Loaded);
                if (m_timeline != null)
                {
                    m_timeline.Play(0, false);
                }
            }
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            if (State == ControlState.Freeze) return;

            Log("VCASod: " + id + " loaded");
            if (RcppUtil.IsEqualTag(id, OpCode.VCA_CONFIG_GET))
            {
                byte[] configuration = (byte[])val;

                SetConfiguration(configuration);
                m_valuesLoaded++;
            }
            else if (RcppUtil.IsEqualTag(id, OpCode.VS_METRICS_GET))
            {
                byte[] resolutions = (byte[])val;
                m_resX = (resolutions[0] << 24) | (resolutions[1] << 16) | (resolutions[2] << 8) | resolutions[3];
                m_resY = (resolutions[4] << 24) | (resolutions[5] << 16) | (resolutions[6] << 8) | resolutions[7];
                m_valuesLoaded++;
            }
            CheckLoadedStatus();
        }

        async private void Stop()
        {
            await Task.Delay(400);
            if (m_timeline != null)
            {
                m_timeline.Play(0, false);
            }
        }

        public override void SaveValues()
        {
            // execute pre save tasks
            foreach (PreSaveTask task in m_tasks.Values)
            {
                switch (task.action)
                {
                    case PreSaveTask.ActionType.Delete:
                        {
                            DeleteSamples(task.id);
                            break;
                        }
                    case PreSaveTask.ActionType.Rename:
                        {
                            Rename(task.id, task.name);
                            break;
                        }
                }
            }
            m_tasks.Clear();

            m_camera.Device.WriteDeviceValue(OpCode.VCA_CONFIG_SET, (ushort)m_camera.ID, GetConfiguration(), GetValueOptions(OnSaved));
            VcaConfiguration vcaconfig = new VcaConfiguration(GetConfiguration());
            Log("Save: " + vcaconfig.Print(10));
        }

        private void OnSaved(string id, object val, ValueOptions vo)
        {
            SaveSamples();
            IsValueChanged = false;
            SendEventValueSaved();
        }

        public override void ValueWritten(string id, ValueOptions vo)
        {
            if (RcppUtil.IsEqualTag(id, OpCode.VCA_CONFIG_SET))
            {
                SetValueChanged();
                SendEventValueSaved();
            }
        }

        public override void RWError(string id, ValueOptions vo)
        {
            if (State == ControlState.Freeze) return;
            ReadWriteError = true;
            Log("SOD: RW Error: " + id);
            if (m_valuesLoaded == m_valuesToLoad)
            {
                m_valuesToLoad = 0;
                LockControl(VcaSod.NoReferenceImage);
            }
        }

        private static string NoReferenceImage = tr("No raw image can be loaded");

        public override void Reset()
        {
            if (Control != null)
            {
                Control.Enabled = true;
            }

            m_tasks.Clear();

            if (m_tab != null) m_tab.Reset();
            ClearSamples();
            m_idmap.Clear();
            m_namemap.Clear();

            m_valuesLoaded = 0;
            m_valuesToLoad = 0;

            Info.Sync.BeginInvoke(new Action(() => { SetErrorState("Not loaded."); }));
            base.Reset();
        }

        public override void Freeze(bool on)
        {
            base.Freeze(on);

            if (m_video == null) return;

            m_timeline = m_video.TimeLineControl;
            if (m_video.LiveVideo != null)
            {
                m_video.Vca.vcaStateChanged -= this.OnVcaStateChanged;
                m_video.LiveVideo.playbackChanged -= this.OnPlayback;
            }
            m_video.configurationChanged -= this.OnConfigurationChanged;
            if (m_timeline != null)
            {
                m_timeline.valueChanged -= this.OnTLControlEvent;
                m_timeline.beforeFreeze = null;
                m_timeline.afterFreeze = null;
                m_timeline.CameraTrainerSpecials = false;
            }
            if (m_video.LiveVideo == null)
            {
                AddErrorMessage(tr("Please change mode of displaying video."));
                SetErrorMessageInGroup(ParentControl);
                return;
            }

            if (!on)
            {
                if (m_timeline != null)
                {
                    m_timeline.Play(100, false);
                }

                // Backup live video active cfg
                backup = new LiveVideoBackup(m_video.Vca);
                backup.ContextMenuEnabled = m_video.LiveVideo.ContextMenuEnabled;

                m_video.configurationChanged += this.OnConfigurationChanged;

                if (m_video.LiveVideo != null)
                {
                    backup.FreezeFrame = m_video.LiveVideo.FreezeFrame;
                    m_video.Vca.vcaStateChanged += this.OnVcaStateChanged;
                    m_video.LiveVideo.playbackChanged += this.OnPlayback;
                    m_video.LiveVideo.Vca.UseSnapshot = true;
                }
                if (m_timeline != null)
                {
                    m_timeline.CameraTrainerSpecials = true;
                    m_timeline.valueChanged += this.OnTLControlEvent;
                    m_timeline.beforeFreeze = this.OnBeforeFreeze;
                    m_timeline.afterFreeze = this.OnAfterFreeze;
                }
            }
            // restore widget
            else if (backup != null)
            {
                m_video.Vca.ExternalConfig = null;
                m_video.Vca.PluginId = backup.PluginId;
                m_video.Vca.VcaConfigDetectorMode = backup.DetectorModes;
                m_video.Vca.UseSnapshot = backup.UseSnapshot;
                m_video.Vca.ViprocId = backup.ViprocID;
                m_video.Vca.SupportVcaConfig = backup.SupportVcaConfig;
                m_video.Vca.PropertyPanel = backup.PropertyPanel;
                m_video.Vca.VcaDisplayModes = backup.VcaDisplayModes;
                if (m_video.LiveVideo != null)
                {
                    m_video.LiveVideo.FreezeFrame = backup.FreezeFrame;
                    m_video.LiveVideo.ContextMenuEnabled = backup.ContextMenuEnabled;
                }

                backup = null;
            }
        }

        public override void RegisterControl(IDynControl iDynControl, string attributeName, string key)
        {
            base.RegisterControl(iDynControl, attributeName, key);
            if (key == "Name")
            {
                m_detectorName = iDynControl;
                if (m_detectorName.Control is TextBox)
                {
                    (m_detectorName.Control as TextBox).ButtonClicked += DeleteDetectorClicked;
                }
            }
            else if (key == "Samples")
            {
                m_samples = iDynControl;
                m_samples.valueChanged += M_samples_valueChanged;
            }
            else if (key == "Video")
            {
                DynSnapshotViewControl d = iDynControl.Control as DynSnapshotViewControl;
                m_video = d;
                if (m_video.LiveVideo == null) m_video.Initialize(MonitorEncoder.MPEG, iDynControl, false);
            }
            else if (s_tabControlAttributes.Contains(attributeName) && m_tab == null)
            {
                m_tab = (DynIndexTab)iDynControl;
                m_tab.valueChanged -= this.OnValueChanged;
                m_tab.valueChanged += this.OnValueChanged;

                m_tab.indexValueChanged -= new DynLayoutDefs.IndexValueChangedDelegate(OnTabChanged);
                m_tab.indexValueChanged += new DynLayoutDefs.IndexValueChangedDelegate(OnTabChanged);
                m_tab.indexValueChanged -= new DynLayoutDefs.IndexValueChangedDelegate(Tab_indexValueChanged);
                m_tab.indexValueChanged += new DynLayoutDefs.IndexValueChangedDelegate(Tab_indexValueChanged);

                ((DynIndexTabControl)m_tab.DControl).GetTabIcon = this.GetIcon;
            }
        }

        public override void DeregisterControl(IDynControl iDynControl, string attributeName, string key)
        {
            base.DeregisterControl(iDynControl, attributeName, key);
            if (key == "Name" && m_detectorName == iDynControl)
            {
                if (m_detectorName.Control is TextBox)
                {
                    (m_detectorName.Control as TextBox).ButtonClicked -= DeleteDetectorClicked;
                }
                m_detectorName = null;
            }
            else if (key == "Samples" && m_samples == iDynControl)
            {
                m_samples.valueChanged -= M_samples_valueChanged;
                m_samples = null;
            }
            else if (key == "Video" && m_video == iDynControl.Control)
            {
                m_video = null;
            }
            else if (s_tabControlAttributes.Contains(attributeName) && m_tab == iDynControl)
            {
                m_tab.valueChanged -= this.OnValueChanged;
                m_tab.indexValueChanged -= new DynLayoutDefs.IndexValueChangedDelegate(this.Tab_indexValueChanged);
                m_tab.indexValueChanged -= new DynLayoutDefs.IndexValueChangedDelegate(this.OnTabChanged);
                ((DynIndexTabControl)m_tab.DControl).GetTabIcon = null;
                m_tab = null;
            }
        }

        DynIndexTabControl.TabIcon GetIcon(int index, string key, string displayValue)
        {
            if (key == "+") return null;

            uint id;
            if (uint.TryParse(key, out id))
            {
                uint ix = id >> 16;
                uint cix = ix - 1;
                if (cix < DynIndexTabControl.IxdalinIconColors.Length)
                {
                    return new DynIndexTabControl.TabIcon(DynIndexTabControl.IxdalinIconColors[cix], ix.ToString());
                }
            }
            return new DynIndexTabControl.TabIcon(Color.White, IxdalinDarkBlue, displayValue);
        }

        private void SetTabPage(uint id)
        {
            SetOption("tabpage", id.ToString());
            if (m_detectorName != null)
            {
                if (m_tab != null)
                {
                    ValueMap vmt = m_tab.ValueMap;
                    if (vmt != null)
                    {
                        ValueMapItem vmi = vmt.GetItem(id.ToString());
                        if (vmi != null)
                        {
                            m_detectorName.ValueString = vmi.DisplayString;
                            return;
                        }
                    }
                }
                m_detectorName.ValueString = string.Empty;
            }
        }

        private void Learn()
        {
            SetOption("learn", m_detectorid.ToString());
            GetConfiguration();
        }

        private void M_samples_valueChanged(IDynControl idc)
        {
            SetTabPage(m_detectorid);
            ImportSamples();
        }

        private void OnPlayback(bool active)
        {
            if (m_video.ParentDynControl != null && m_video.ParentDynControl.State == ControlState.Freeze)
                return;

            if (m_video.LiveVideo != null)
            {
                m_video.LiveVideo.FreezeWithVCA = false;
            }

            if (!active)
            {
                m_video.Vca.VcaDisplayModes = VcaDisplayModesEnum.Interactive | VcaDisplayModesEnum.TopLayer;
            }
            else if (m_timeline?.GetStatus().Mode == TLModeEn.Recording)
            {
                m_video.Vca.VcaDisplayModes = VcaDisplayModesEnum.All ^ VcaDisplayModesEnum.ProfilingResults;
            }
            else
            {
                m_video.Vca.VcaDisplayModes = VcaDisplayModesEnum.FreezeOverlay;
            }
        }

        private void OnConfigurationChanged(bool valueChanged)
        {
            if (State == ControlState.Loaded) SetValueChanged();
        }

        private void OnVcaStateChanged(VcaConfigStateEnum state)
        {
            if (m_lastState == VcaConfigStateEnum.VcaConfigStateInitPluginContext && state == VcaConfigStateEnum.VcaConfigStateConnectionOK) CheckLoadedStatus();

            // If video is paused and we open another page, we could end with state VcaConfigStateConnectionOK
            if (m_lastState == VcaConfigStateEnum.VcaConfigStatePluginAttached && state == VcaConfigStateEnum.VcaConfigStatePluginAttached) { CheckLoadedStatus(); }
            if (m_lastState == VcaConfigStateEnum.VcaConfigStateConnectionOK && state == VcaConfigStateEnum.VcaConfigStatePluginAttached) { CheckLoadedStatus(); }
            if (m_lastState == VcaConfigStateEnum.VcaConfigStatePluginAttached && state == VcaConfigStateEnum.VcaConfigStateConnectionOK) { CheckLoadedStatus(); }

            if (state != VcaConfigStateEnum.VcaConfigStateSetupState) m_lastState = state;
        }

        private void Tab_indexValueChanged(IDynControl idc, ValueChangedAction action, CancelEventArgs cancelEventArgs)
        {
            UInt32.TryParse(idc.ValueString, out m_detectorid);
            SetTabPage(m_detectorid);
            if (!m_isDefaultDetector)
            {
                LoadSamples();
            }
        }

        private void DeleteDetectorClicked(Britetec.VidosLite.ConfigManager.Controls.ButtonInfo obj)
        {
            m_tasks[m_detectorid] = new PreSaveTask(PreSaveTask.ActionType.Delete, m_detectorid, "");
            SetOption("deleteTab", m_detectorid.ToString());
            string valueMap = GetOption("nameList");
            m_idmap.Remove(m_detectorid >> 16);
            bool newDefault = valueMap == null;
            if (newDefault)
            {
                m_detectorid = VcaSod.DefaultDetectorID;
                valueMap = String.Format("{0}={1}", m_detectorid, VcaSod.s_newDetectorName);
                SetOption("reset", m_detectorid.ToString());
                m_detectorName.ValueString = s_newDetectorName;
                ClearSamples();
                Info.Sync.BeginInvoke(new Action(() => { SetErrorState("Save needed."); }));
            }

            m_tab.SetAttribute(VcaSod.s_valueMap, valueMap);
            SetNextTabName(!newDefault);
            IsValueChanged = true;
        }

        private void OnTabChanged(IDynControl idc, ValueChangedAction action, CancelEventArgs cancelEventArgs)
        {
            ValueMap vm = m_tab.ValueMap;
            ValueMapItem item = vm.GetItem(m_tab.ValueString);
            if (vm == null)
                return;

            try
            {
                switch (action)
                {
                    case ValueChangedAction.Changed:
                        return;

                    case ValueChangedAction.Removed:
                        DeleteDetectorClicked(null);
                        break;

                    case ValueChangedAction.Added:
                        Info.Sync.BeginInvoke(new Action(() => { SetErrorState(""); }));
                        SetTabPage(item.ValueAsUInt);
                        SetOption("changeTab", String.Format("{0}={1}", item.Value, item.DisplayString));
                        InitTabNames(null, false);
                        SetOption("reset", m_detectorid.ToString());
                        ClearSamples();
                        break;

                    case ValueChangedAction.TextChanged:
                        string displayString = vm.DisplayString(m_detectorid.ToString());
                        string nameMapString = m_idmap.ContainsKey(m_detectorid >> 16) ? m_idmap[m_detectorid >> 16].Name : "";
                        if (displayString != nameMapString)
                        {
                            m_tasks[m_detectorid] = new PreSaveTask(PreSaveTask.ActionType.Rename, m_detectorid, displayString);
                        }
                        break;
                }
            }
            catch (Exception) { }
            SetValueChanged();
            return;
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            string key = GetKey(iDynControl);
            base.OnValueChanged(iDynControl);

            if (iDynControl == m_detectorName)
            {
                string displayString = iDynControl.ValueString;

                string nameMapString = string.Empty;
                if (m_tab.ValueMap.GetItem(m_tab.ValueString) != null)
                {
                    nameMapString = m_tab.ValueMap.GetItem(m_tab.ValueString).DisplayString;
                }
                if (displayString != nameMapString)
                {
                    m_tasks[m_detectorid] = new PreSaveTask(PreSaveTask.ActionType.Rename, m_detectorid, displayString);
                    SetValueChanged();
                }
            }

            Log("VCAPlugin: OnValueChanged(" + key + ")");
            string value = iDynControl.ValueString;
            switch (key)
            {
                case "AddNeg":
                    SetOption("generate", "0");
                    break;
                case "MarkNeg":
                    SetOption("markAll", "0");
                    break;
                case "Condense":
                    SetOption("clear", "");
                    ImportSamples();
                    SetOption("condense", m_detectorid.ToString());
                    Learn();
                    ExportSamples();
                    break;
                case "Learn":
                    ImportSamples();
                    Learn();
                    ExportSamples();
                    break;
                case "ROI":
                    {
                        IDynControl btn = GetSlave("ROI");
                        m_roimode = (m_roimode == false);
                        SetOption("roi", m_roimode.ToString());
                        if (m_roimode)
                        {
                            btn.Control.Text = s_editSamples;
                        }
                        else
                        {
                            btn.Control.Text = s_editRoi;
                        }
                    }
                    break;

                case "Reset":
                    SetOption("reset", m_detectorid.ToString());
                    ClearSamples();
                    SetValueChanged();
                    break;

                case "Save":
                    {
                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                        saveFileDialog.Filter = "configuration files (*.sod)|*.sod|All files (*.*)|*.*";
                        saveFileDialog.FileName = "vca_config.sod";
                        if (saveFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            string nameOfFile = saveFileDialog.FileName;
                            byte[] data = GetConfiguration();
                            if (data != null && data.Length > 0)
                            {
                                try
                                {
                                    using (FileStream f = new FileStream(nameOfFile, FileMode.Create))
                                    {
                                        f.Write(data, 0, data.Length);
                                        f.Close();
                                    }
                                }
                                catch (Exception e)
                                {
                                    global::Britetec.Util.Logger.LogError("Save SOD configuration: " + e.Message);
                                }
                            }
                        }
                    }
                    break;

                case "Load":
                    {
                        OpenFileDialog openFileDialog = new OpenFileDialog();
                        openFileDialog.Filter = "configuration files (*.sod)|*.sod|All files (*.*)|*.*";
                        if (openFileDialog.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }

                        string location = openFileDialog.FileName;
                        byte[] data = null;
                        try
                        {
                            using (FileStream f = new FileStream(location, FileMode.Open))
                            {
                                data = new byte[f.Length];
                                f.Read(data, 0, (int)f.Length);
                                f.Close();
                            }
                        }
                        catch (Exception e)
                        {
                            TopMostMessageBox.Show(tr("Loading of the SOD configuration file failed.") + "\n" + e.Message + "\n" + tr("Click 'OK' to continue."), tr("SOD Configuration File Cannot Be Loaded"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            data = null;
                            global::Britetec.Util.Logger.LogError("Load SOD configuration: " + e.Message);
                        }

                        if (data != null)
                        {
                            try
                            {
                                VcaConfiguration currConf = new VcaConfiguration(GetConfiguration());
                                VcaConfiguration fileConf = new VcaConfiguration(data);
                                uint savedFileId = fileConf.Id;
                                uint curNewId = currConf.Id;
                                if (savedFileId != curNewId)
                                {
                                    TopMostMessageBox.Show(tr("Loading of the SOD configuration file failed.") + 
                                        "\n" + tr("The selected file is SOD configuration file.") + 
                                        "\n" + tr("Click 'OK' to continue."), tr("SOD Configuration File Cannot Be Loaded"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    throw new Exception((curNewId).ToString("X") + ": Cannot load config id " + savedFileId.ToString("X") + "!");
                                }

                                SetConfiguration(data);
                                InitTabNames();
                                GetSamples();
                                SetValueChanged();
                            }
                            catch (Exception e)
                            {
                                global::Britetec.Util.Logger.LogError("Load SOD configuration: " + e.Message);
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        private void OnBeforeFreeze(bool freeze, TLStatus status, TLControlEventArgs controlEventArgs)
        {
            if (freeze) { m_video.Vca.VcaDisplayModes = VcaDisplayModesEnum.FreezeOverlay; }
        }

        private void OnAfterFreeze(bool freeze, TLStatus status, TLControlEventArgs controlEventArgs)
        {
            if (freeze)
            {
                m_video.Vca.VcaDisplayModes = VcaDisplayModesEnum.Interactive | VcaDisplayModesEnum.TopLayer;
            }
            // play-control pressed
            else if (status.Mode == TLModeEn.Recording && controlEventArgs.Control == ControlEn.Play)
            {
                m_video.Vca.VcaDisplayModes = VcaDisplayModesEnum.All ^ VcaDisplayModesEnum.ProfilingResults;
            }
            else
            {
                m_video.Vca.VcaDisplayModes = VcaDisplayModesEnum.FreezeOverlay;
            }
        }

        private void OnTLControlEvent(TLControlEventArgs controlEventArgs)
        {
            if (controlEventArgs == null) return;
            Log(controlEventArgs.Control.ToString() + " " + controlEventArgs.Action.ToString() +
                ", Mode:" + controlEventArgs.Status.Mode.ToString() +
                ", Play:" + controlEventArgs.Status.Play.ToString() +
                ", BackFwStatus:" + controlEventArgs.Status.BackFwStatus.ToString());

            bool paused = (m_timeline?.GetStatus()?.Play == false);

            if (controlEventArgs.Control == ControlEn.Recording && controlEventArgs.Action == ControlActionEn.Change)
            {
                SetTabPage(m_detectorid);
                LogicDynTabPage page = Info.IDynParentControl;
                bool changed = (State != ControlState.Loading) ? (page != null && page.ValuesChanged()) : false;
                if (State != ControlState.Loading && page != null && page.CheckChangedValues(true))
                {
                    page.SaveValues(null);
                }
                else if (changed)
                {
                    page.LoadValues(null);
                }
            }

            if (controlEventArgs.Control == ControlEn.LiveVideo && controlEventArgs.Action == ControlActionEn.MouseDown)
            {
                m_valuesToLoad = 1;
                m_valuesLoaded = 0;
            }

            // mouse down: samples get changed (ROI or others)
            if (paused)
            {
                if (controlEventArgs.Action == ControlActionEn.MouseDown)
                {
                    SetOption("clear", "");
                }

                if (controlEventArgs.Action == ControlActionEn.MouseUp || controlEventArgs.Control == ControlEn.Stop)
                {
                    m_video.Vca.SetSnapshot(m_video.LiveVideo, m_timeline, m_resX.ToString() + "x" + m_resY.ToString()).ContinueWith(SetSnapshot);
                }
            }
            // play / play-segment
            else
            {
                GetSlave("ROI").AlwaysDisabled = true;
                GetSlave("AddNeg").AlwaysDisabled = true;
            }

            if (controlEventArgs.Control == ControlEn.Play)
            {
                SetOption("clear", "");
            }
        }

        private void Rename(uint id, string name)
        {
            uint newId = id;
            if (!String.IsNullOrEmpty(name))
            {
                uint oldId;
                VcaSODDetectorName oldName = null;
                /* if other tab has same name use the same id */
                if (m_namemap.TryGetValue(name, out oldId)
                        && m_idmap.TryGetValue(oldId, out oldName))
                {
                    /* find first free sod id fitting to current profile */
                    List<uint> ids = new List<uint>(oldName.DetectorId);
                    newId = (oldId << 16) + 1;
                    for (int i = 0; i < s_maxDetectors; ++i)
                    {
                        if (!ids.Contains(newId))
                            break;
                        ++newId;
                    }
                }
                else
                {
                    /* if currently profile has more then one sod id we need a newly created profile name */
                    oldId = id >> 16;
                    if (m_idmap.TryGetValue(oldId, out oldName) && oldName.DetectorId.Length > 1)
                        newId = m_newProfileKey;
                }

                /* the tab is renamed on its own page; the selected page is set again afterwards */
                bool selected = m_detectorid == id;
                if (newId != id)
                {
                    MoveSamples(id, newId);
                    if (selected)
                        m_detectorid = newId;
                }
                if (!selected)
                    SetOption("tabpage", id.ToString());
                SetOption("changeTab", newId + "=" + name);
                if (!selected)
                    SetOption("tabpage", m_detectorid.ToString());
            }
        }

        private LiveVideoConfig CreateSODConfig(byte[] config)
        {
            LiveVideoConfig lvpc = new LiveVideoConfig();
            lvpc.Options = new Dictionary<string, string>();
            lvpc.PluginID = 0x02000001;
            if (m_timeline != null && !m_timeline.IsPlaying) { lvpc.VcaDisplayModes = VcaDisplayModesEnum.Interactive | VcaDisplayModesEnum.TopLayer; }
            lvpc.DetectorModes = VcaConfig.DetectorModes.Snapshot;
            lvpc.SupportVcaConfig = true;
            lvpc.ContextMenuEnabled = true;
            lvpc.ByteConfig = config;
            return lvpc;
        }

        private string GetOption(string key)
        {
            try
            {
                if (m_video != null)
                {
                    return m_video.Vca.Config.GetOption(key);
                }
                return null;
            }
            catch (Exception e)
            {
                Error("GetOption (" + key + ") : " + e.Message);
                return null;
            }
        }

        private void SetOption(string key, string value)
        {
            try
            {
                if (m_video != null && m_timeline != null)
                {
                    Log("SetOption (" + key + ") : " + value);
                    m_video.Vca.Config.SetOption(key, value);

                    if (!m_timeline.IsPlaying)
                    {
#if !NEWSNAP
                        LiveVideo lv = m_video.LiveVideo as LiveVideo;
                        if (lv != null && lv.AxCameo != null)
                        {
                            lv.AxCameo.Invalidate();
                            SendMessage(lv.AxCameo.Handle, WM_SETREDRAW, true, 0);
                        }
#endif
                    }
                }
            }
            catch (Exception e)
            {
                Error("SetOption (" + key + ") : " + e.Message);
            }
        }

        private byte[] GetConfiguration()
        {
            if (m_video == null)
            {
                Error("Video not available");
                return null;
            }
            try
            {
                IVcaConfigData cnf = m_video.Vca.Config.Configuration;
                if (m_video != null && cnf != null && m_video.Vca != null)
                {
                    m_video.Vca.ExternalConfiguration = cnf.Buffer;
                }
            }
            catch (Exception e)
            {
                Error("Cannot get config: " + e.Message);
            }
            return m_video.Vca.ExternalConfiguration;
        }

        /// <summary>
        /// Use the external configuration without using the camera vca plugin
        /// </summary>
        private byte[] GetExternalConfiguration()
        {
            if (m_video == null)
            {
                Error("Video not available");
                return null;
            }
            return m_video.Vca.ExternalConfiguration;
        }

        VcaConfiguration m_vcaConfig;
        private void SetConfiguration(byte[] value)
        {
            if (m_video == null) return;
            try
            {
                // VCA migration: empty configuration?
                if (value == null || value.Length < 8 || value.All(x => x == 0))
                {
                    Log("Info: Empty Camera Trainer configuration!");

                    value = new byte[] { 0x02, 0x0, 0x0, 0x01, 0x0, 0x0, 0, 0 };
                }
                m_vcaConfig = new VcaConfiguration(value);
                Log("SetConfiguration: " + m_vcaConfig.Print(40));
                m_video.SetValue(string.Empty, CreateSODConfig(value), null);
            }
            catch (Exception e)
            {
                VcaConfiguration vcfg = new VcaConfiguration(value);
                Error("SetConfiguration : " + e.ToString() + "\n" + vcfg.Print(10));
            }
        }

        private string DefaultDetectorName(uint id)
        {
            StringBuilder name = new StringBuilder();
            name.Append(tr("Detector"));
            name.Append(" ");
            name.Append(id);
            return name.ToString();
        }
        void SetSnapshotDelegate()
        {
            SetErrorState(null);
            if (!AlwaysDisabled)
            {
                bool paused = ((m_timeline?.GetStatus()?.Play) == false);
                GetSlave("ROI").AlwaysDisabled = !paused;
                GetSlave("AddNeg").AlwaysDisabled = !paused;
                SetOption("roi", m_roimode.ToString());
            }
        }

        private void SetSnapshot(Task<bool> taskResult)
        {
            if (taskResult.Result == true)
            {
                Info.Sync.BeginInvoke(new Action(SetSnapshotDelegate));
                return;
            }

            Info.Sync.BeginInvoke(new Action(() => { SetErrorState(tr("No video snapshot available!")); }));
        }

        private void SetErrorState(string error)
        {
            bool hasError = string.IsNullOrEmpty(error) == false;
            if (!AlwaysDisabled)
            {
                foreach (KeyValuePair<string, IDynControl> entry in m_registeredControlsByKey)
                {
                    IDynControl control = entry.Value;
                    if (control is DynButton)
                    {
                        control.AlwaysDisabled = hasError;
                    }
                }
                if (m_samples != null) m_samples.AlwaysDisabled = hasError;
            }

            // restore VcaDisplayMode if interupted
            if (m_video != null && m_timeline != null)
            {
                if (m_video != null && m_timeline.IsPlaying == false)
                {
                    m_video.Vca.VcaDisplayModes = hasError
                        ? VcaDisplayModesEnum.None
                        : VcaDisplayModesEnum.Interactive | VcaDisplayModesEnum.TopLayer;
                }
            }
        }

        string nextProfileName = string.Empty;
        private void SetNextTabName(bool hasNext)
        {
            nextProfileName = string.Empty;
            if (m_tab != null)
            {
                nextProfileName = string.Empty;
                if (hasNext)
                {
                    for (uint i = 0x0001; i <= 0x0010; ++i)
                    {
                        if (!m_idmap.ContainsKey(i))
                        {
                            nextProfileName = DefaultDetectorName(i);
                            m_newProfileKey = (i << 16) + 1;
                            break;
                        }
                    }
                }
                m_tab.SetAttribute(s_canAddTab, hasNext.ToString().ToLowerInvariant());
                m_tab.SetAttribute(s_newTabName, nextProfileName);
                m_tab.SetAttribute(s_newValueMapKey, m_newProfileKey.ToString());
            }
        }

        private void ClearSamples()
        {
            m_samples?.Reset();
            DeleteTmp();
        }

        private string GetImagePath()
        {
            return Config.CameraTrainerPath + "\\tmp";
        }

        private void ExportSamples()
        {
            m_samples.Reset();
            string imagePath = GetImagePath();
            DeleteTmp();
            try
            {
                Directory.CreateDirectory(imagePath);
                SetOption("export", imagePath);
            }
            catch (Exception e)
            {
                Error("Exception while export samples: " + e.Message);
            }
            GetSamples();
        }

        private void GetSamples()
        {
            string imagePath = GetImagePath();
            if (m_samples != null)
            {
                m_samples.Set("images", imagePath);
            }
        }

        private void ImportSamples()
        {
            if (m_samples != null)
            {
                m_samples.SaveValues();
            }
            SetOption("import", GetImagePath());
            SetValueChanged();
        }

        private void LoadSamples()
        {
            // copy from Config to tmp
            string from = GetOrigPath();

            string imagePath = GetImagePath();

            try
            {
                if (Directory.Exists(imagePath))
                {
                    Directory.Delete(imagePath, true);
                }
            }
            catch (Exception e)
            {
                Error("LoadSamples(): " + e.Message);
            }

            try
            {
                if (Directory.Exists(from))
                {
                    foreach (string adir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                    {
                        Directory.CreateDirectory(adir.Replace(from, imagePath));
                    }

                    foreach (string sFile in Directory.GetFiles(from, "*.*", SearchOption.AllDirectories))
                    {
                        File.Copy(sFile, sFile.Replace(from, imagePath), true);
                    }
                }
            }
            catch (Exception e)
            {
                Error("LoadSamples(): " + e.Message);
            }

            GetSamples();
        }

        private void SaveSamples()
        {
            string imagePath = GetImagePath();
            // copy from tmp to Config
            string to = GetOrigPath();

            try
            {
                if (Directory.Exists(to))
                {
                    Directory.Delete(to, true);
                }
            }
            catch (Exception e)
            {
                Error("SaveSamples(): " + e.Message);
            }

            try
            {
                if (Directory.Exists(imagePath))
                {
                    foreach (string adir in Directory.GetDirectories(imagePath, "*", SearchOption.AllDirectories))
                    {
                        Directory.CreateDirectory(adir.Replace(imagePath, to));
                    }

                    foreach (string sFile in Directory.GetFiles(imagePath, "*.*", SearchOption.AllDirectories))
                    {
                        File.Copy(sFile, sFile.Replace(imagePath, to), true);
                    }
                }
            }
            catch (Exception e)
            {
                Error("SaveSamples(): " + e.Message);
            }
        }

        private void DeleteSamples(uint detectorid)
        {
            string from = GetOrigPath(detectorid);

            try
            {
                if (Directory.Exists(from))
                {
                    Directory.Delete(from, true);
                }
            }
            catch (Exception e)
            {
                Error("DeleteSamples(): " + e.Message);
            }
        }

        private void DeleteTmp()
        {
            string tmp = GetImagePath();

            try
            {
                if (Directory.Exists(tmp))
                {
                    Directory.Delete(tmp, true);
                }
            }
            catch (Exception e)
            {
                Error("DeleteTmp(): " + e.Message);
            }
        }

        private void MoveSamples(uint detectorid, uint newdetectorid)
        {
            string from = GetOrigPath(detectorid);
            string to = GetOrigPath(newdetectorid);

            try
            {
                if (Directory.Exists(from))
                {
                    Directory.Move(from, to);
                }
            }
            catch (Exception e)
            {
                Error("MoveSamples(): " + e.Message);
            }
        }

        private string GetOrigPath()
        {
            return GetOrigPath(m_detectorid);
        }

        private string GetOrigPath(uint detectorid)
        {
            return GetOrigPath(m_camera, detectorid);
        }

        static public string GetOrigPath(Camera cam, uint detectorid)
        {
            StringBuilder path = VcaSod.GetOrigPath(cam);
            path.Append(@"\");
            path.Append(detectorid.ToString("x"));
            return path.ToString();
        }

        static public StringBuilder GetOrigPath(Camera cam)
        {
            StringBuilder path = SnapshotUtil.FindCamPath(cam);
            path.Append(@"\");
            path.Append(cam.Lock.TargetProfile);
            return path;
        }
    }
}
