/*
 * Loads the analytics settings of one or more cameras into the rows of a video tab page, builds
 * the analysis-type, tracking-mode, scenario and pre-position choices, and writes changes back to
 * the devices. Init clears state and issues read requests. AddValue counts each reply, and once
 * all have arrived CheckReceive fills the lists and parses the tab page's configuration buffer
 * into m_configuration. Edits set m_changed. SaveValues and the combo handlers send per-camera
 * writes, each counted by a Handler for its value id, and a MultipleResponseInvoker runs the
 * completion work once every Handler is done. A nested consumer watches device messages for a
 * pre-position being reached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using PhotonFlowLib;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using OpCode = MivoTra.VideoSystems.RcppNet.Abstractions.OpCode;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    /// <summary>
    /// Panel logic behind the analytics rows. Kill sets m_kill and nulls m_parent, and nearly every
    /// handler returns early once either has happened, so a killed instance stops touching the
    /// devices and the layout.
    /// </summary>
    public class ViprocModeControlManual : IViprocModeControl, IDisposable
    {
        /// <summary>
        /// Subscribes to one opcode on a single device and raises prePositionChanged with the
        /// pre-position number when a message reports that a scene was reached. Dispose must be
        /// called to drop the subscription.
        /// </summary>
        private class BiComConsumer : IMessageConsumer, IDisposable
        {
            /// <summary>
            /// Event kinds carried in the second 16-bit data value of a pre-position message. Only
            /// SceneReached raises prePositionChanged; every other kind is read and dropped.
            /// </summary>
            public enum PrePossitionType
            {
                SceneErased=0,
                SceneInvoked=1,
                SceneReached=2,
                SceneDeparted=3,
                AllScenesErased=4
            }

            /// <summary>
            /// Opcode handed to SubscribeMessage, so MessageReceived only receives messages of this
            /// kind from the subscribed device.
            /// </summary>
            public const OpCode CONF_BICOM_COMMAND = ((OpCode)0x9A50C30);
            
            /// <summary>
            /// The panel adds its handler only after writing a new scene and removes it again on
            /// the first call, so each scene write waits for exactly one arrival.
            /// </summary>
            public event Action<int> prePositionChanged;
            
            private IDevice m_device;

            /// <summary>
            /// Subscribes at once, passing sync to the device as the marshalling target for
            /// deliveries. The device is dereferenced immediately, so it must not be null.
            /// </summary>
            public BiComConsumer(IDevice device, ISynchronizeInvoke sync)
            {
                m_device = device;
                device.SubscribeMessage(this, new OpCode[] { CONF_BICOM_COMMAND }, sync);
            }

            public void Dispose()
            {
                m_device.UnSubscribeMessage(this);
            }

            /// <summary>
            /// Reads a 5-byte header of two 16-bit values (via ArrayMethods.ReadUint16, advancing
            /// offset) and one byte, then, for the matching request, two more 16-bit values.
            /// Example: a 9-byte payload whose header values are 6 and 0x130, whose number value is
            /// 3 and whose type equals SceneReached (2) raises prePositionChanged(3). The same
            /// payload with type 1 is dropped, as is any payload that is not a byte array or is
            /// shorter than 5 bytes.
            /// </summary>
            public void MessageReceived(IDevice device, OpCode opCode, ushort num, object val)
            {
                byte[] payload = val as byte[];
                
                if (payload != null && payload.Length >= 5) // 5 Bytes: Req-ID: 2 Bytes, Param-number 2 Bytes, Num-vlaue 1 Byte
                { 
                    int offset = 0;
                    var req_id = ArrayMethods.ReadUint16(payload, ref offset);
                    var param_num = ArrayMethods.ReadUint16(payload, ref offset);
                    // The fifth byte is read only to move offset past it; its value is never
                    // checked.
                    var num_val = payload[offset++];
                    
                    // The remaining-length test keeps the next two reads inside the array. A
                    // payload of 5 to 8 bytes with a matching header has fewer than 4 bytes left
                    // and is dropped.
                    if (req_id == 6 && param_num == 0x130 && (payload.Length - offset) >= 4)// 2x Num Data 2 Bytes 
                    {
                        var preposition_number = ArrayMethods.ReadUint16(payload, ref offset);
                        var preposition_type = ArrayMethods.ReadUint16(payload, ref offset);

                        if (preposition_type == (ushort)BiComConsumer.PrePossitionType.SceneReached)
                            prePositionChanged?.Invoke(preposition_number);
                    }
                }
            }
        }

        /// <summary>
        /// Value ids passed to LoadValue, LoadDeviceValue and SaveValue. AddValue and ValueWritten
        /// compare them with ids after RcppUtil has converted them, so these strings must equal
        /// that converted form or replies fall into the default branch.
        /// </summary>
        private const string ViprocDllName = "rcpp:08041030n0"; //Viproc_DLL_Settings_0_Ue_Viproc_DLL_Name
        private const string ViprocDllNameList = "rcpp:08081030n0"; // Viproc_DLL_Settings_0_UE_Viproc_DLL_List
        private const string ViprocDefault = "rcpp:0CBB0130n0"; // Viproc_DLL_Default
        private const string ViprocDefaultList = "rcpp:0CBA1030n0"; // Viproc_DLL_Default_List
        private const string ViprocScene = "rcpp:0A3B0830n0"; //Viproc_Scene
        private const string ViprocTaggedConfig = "rcpp:0A420C30n0"; //Viproc_Tagged_PlugIn_Configuration
        private const string VcdOperatorParams = "rcpp:0A1B0C30n0"; //VCA_Operator_Parameters
        private const string ViprocParams = "rcpp:08020C30n0"; //Viproc_1_Parameters
        private const string ViprocAlarmMask = "rcpp:0A230C30n0"; //Viproc_Alarm_Bit_Mask_0_UE_Viproc_Mask_1_Config
        private const string ViprocAlarmAggregationTime = "rcpp:0ACA0130n0"; //Viproc_1_AlarmAggregationTime_1
        private const string ViprocMotionDebounceTime = "rcpp:0ACB0130n0"; //Viproc_1_MoveDebounceTimeSeconds_1
        private const string ViprocDetectorParams = "rcpp:0C960C30n0"; //Sod_Parameters_Viproc_1
        /// <summary>
        /// True only while the panel has not been disabled through AlwaysDisabled and the parent
        /// page is locked by this client. The setter stores just the local flag, so the lock state
        /// is checked again on every read.
        /// </summary>
        private bool Enabled {
            get { return m_enabled && m_parent.LockState == LockState.LockedByMe; }
            set { m_enabled = value; }
        }

        /// <summary>
        /// Instance id passed with every LoadValue and LoadDeviceValue request this panel issues.
        /// </summary>
        public int ID
        {
            get { return m_id; }
        }

        /// <summary>
        /// Progress of the initial load. Initial applies while replies are outstanding, InitialInit
        /// while CheckReceive builds the lists, and Done afterwards. VcaStateChanged re-reads the
        /// configuration only in Done, and Unknown is the value before the first load.
        /// </summary>
        private enum LoadValuesMode
        {
            Unknown,
            Initial,
            InitialInit,
            Done
        }

        /// <summary>
        /// Local half of Enabled; AlwaysDisabled sets it, and it starts true.
        /// </summary>
        private bool m_enabled = true;

        private TabPageVideo m_parent;
        private bool m_showPrePosition;
        private int m_id;
        VcaConfiguration m_configuration;
        /// <summary>
        /// Aggregation time as held on the device, ten times the slider value: slider 3 is stored
        /// as 30, and a device value of 25 shows as slider 2.
        /// </summary>
        private byte m_aggregationTime;
        /// <summary>
        /// Motion debounce time in device units. It is written only for the motion algorithm and is
        /// sent as zero when the configuration carries a script tag.
        /// </summary>
        private byte m_motionDebounceTime;
        /// <summary>
        /// One entry per target, each a ';'-separated list of algorithm names with the trailing
        /// separator removed by AddValue. InitDetectorType intersects the entries.
        /// </summary>
        private List<string> m_viprocDllNameList = new List<string>();
        /// <summary>
        /// One non-empty '|'-separated list of scenario ids per target. InitScenarioList intersects
        /// them, and empty replies are never stored, so they cannot empty the result.
        /// </summary>
        private List<string> m_viprocDefaultList = new List<string>();
        /// <summary>
        /// True only while the constructor runs, so VcaStateChanged ignores any state change raised
        /// during setup.
        /// </summary>
        private bool m_init;
        /// <summary>
        /// Set once LoadVcaConfig has parsed a configuration. CheckReceive skips the parse while it
        /// is set, and Reset clears it.
        /// </summary>
        private bool m_vcaConfigFinished;
        /// <summary>
        /// When set, the next ready state triggers a full page Reload instead of a configuration
        /// re-read. LoadValuesInitial clears it.
        /// </summary>
        private bool m_reload;
        /// <summary>
        /// True only if no camera fails the firmware comparison in LoadValuesInitial. It selects
        /// which PPE task script SetIVAPro writes.
        /// </summary>
        private bool m_fw940103 = false;
        /// <summary>
        /// Set by Kill. Handlers and callbacks that arrive later return at once.
        /// </summary>
        private bool m_kill;
        /// <summary>
        /// Unsaved-edit flag. SaveValues copies it and clears it before sending, and only a copied
        /// true uploads the whole configuration buffer.
        /// </summary>
        private bool m_changed;
        /// <summary>
        /// Set when a loaded file held a motion configuration. SaveValues writes the motion
        /// debounce time only after that.
        /// </summary>
        private bool m_isLoaded = false;
        /// <summary>
        /// Whether the aggregation slider and debounce writes are used. The constructor decides it
        /// from the caller's flag and the firmware of every camera.
        /// </summary>
        private bool m_showAggDebounceTime;
        /// <summary>
        /// Filled by LoadValuesInitial from resource-view lookups that return the string "True" or
        /// something else. With IVA packs the analysis type carries a subtype suffix and a
        /// tracking-mode combo appears.
        /// </summary>
        private bool m_hasIVAPacks = false;
        private bool m_hasShipTracking3D = false;
        private bool m_hasAppearanceTracking3D = false;
        /// <summary>
        /// Last confirmed selections. A repeat of the same value is ignored, and the value is
        /// restored when the operator declines a warning prompt.
        /// </summary>
        private string m_lastTrackingMode = "";
        private string m_lastScene = "";
        private string m_lastAnalysisType;
        /// <summary>
        /// Upload handshake: -1 idle, 1 after SaveValues starts an upload, and 0 once
        /// VcaStateChanged sees the upload state. The next ready state with 0 raises the saved
        /// event and returns to -1.
        /// </summary>
        int m_waitForUploadConfigurationDone = -1;
        private LoadValuesMode m_loadValuesMode;
        /// <summary>
        /// Replies counted by AddValue against the total that LoadValuesInitial expects.
        /// CheckReceive finishes the load when the two are equal.
        /// </summary>
        private int m_receivedCount;
        private int m_valuesToReceive;
        /// <summary>
        /// Set while code fills a combo itself, so the combo's change handler does not treat the
        /// new value as an operator choice and write to the devices.
        /// </summary>
        private bool m_comboBoxViprocSceneLocked;
        private bool m_comboBoxViprocDllNameLocked;
        /// <summary>
        /// False while LoadValuesInitial is still issuing requests, so replies arriving meanwhile
        /// cannot make the counts match before the full total is known.
        /// </summary>
        private bool m_sendRequestDone = true;
        private bool m_showAlgoType = true;
        private bool m_showScenario = true;

        /// <summary>
        /// Alarm mask to send. It is filled from a device reply, a parsed configuration, a write
        /// readback or a loaded file, and null means no mask is written.
        /// </summary>
        ViprocAlarm m_viprocAlarmMask;
        /// <summary>
        /// Detector parameter container, sent to single cameras and to file. It may carry a
        /// sample-archive tag that is exported to disk and stripped before sending.
        /// </summary>
        IVcaConfiguration m_viprocDetectorParams;
       

        private DynComboBox m_comboBoxAnalysisType;
        private DynComboBox m_comboBoxTrackingParameter;
        private DynComboBox m_comboBoxScenario;
        private DynComboBox m_comboBoxViprocScene;
        private DynPictureBox m_alarmStatus;
        private DynImageButton m_buttonDefault;
        private DynImageButton m_buttonScenarioApply;
        private DynImageButton m_buttonLoadSettings;
        private DynImageButton m_buttonSaveSettings;
        private DynSlider m_sliderAggregationTime;

        /// <summary>
        /// Turns alarm messages routed through MessageReceived into the on/off image of the alarm
        /// status control.
        /// </summary>
        AlarmStateHandler m_alarmStateHandler;

        private BiComConsumer m_bicomConsumer;
        /// <summary>
        /// -1 before the first EnableConfiguration call, then 1 or 0 for the state last applied, so
        /// repeat calls with an unchanged state skip the work.
        /// </summary>
        private int lastEnabled = -1;

        /// <summary>
        /// Needs parent and parent.VCAControl. It resolves the layout controls by key, wires their
        /// change events, applies the enable state and shows the rows. Scenario visibility follows
        /// showAlgoType. m_init stays true throughout, so state callbacks raised in the meantime
        /// are ignored.
        /// </summary>
        public ViprocModeControlManual(TabPageVideo parent, bool showPrePosition, int id, bool showAggregationTime, bool showAlgoType)
        {
            m_init = true;
            m_parent = parent;
            m_showScenario = showAlgoType;
            m_showAlgoType = showAlgoType;
            m_showPrePosition = showPrePosition;
            m_id = id;

            if (showAggregationTime)
            {
                m_showAggDebounceTime = true;
                // A single camera that fails the firmware comparison is enough to hide the
                // aggregation and debounce controls for all selected cameras.
                foreach (Camera cam in parent.VCAControl.SharedSettings.Targets.Cameras)
                {
                    if (VersionTools.IsFirmwareVersion(cam.Device.SWVersion, "<", "08000410"))
                    {
                        m_showAggDebounceTime = false;
                    }
                }
            }
            else
            {
                m_showAggDebounceTime = false;
            }

            m_buttonScenarioApply = GetControl<DynImageButton>("ScenarioApply");
            m_buttonLoadSettings = GetControl<DynImageButton>("Load");
            m_buttonSaveSettings = GetControl<DynImageButton>("Save");

            m_buttonDefault = GetControl<DynImageButton>("Reset");
            m_alarmStatus = GetControl<DynPictureBox>("AlarmStatus"); 

            m_comboBoxAnalysisType = GetControl<DynComboBox>("AnalysisType");
            m_comboBoxTrackingParameter = GetControl<DynComboBox>("TrackingParameters");
            m_comboBoxScenario = GetControl<DynComboBox>("VCATemplateScenario");
            m_comboBoxViprocScene = GetControl<DynComboBox>("PrePosition");
            m_sliderAggregationTime = GetControl<DynSlider>("AggregationTime");

            m_comboBoxAnalysisType.valueChanged += m_comboBoxAnalysisType_SelectedIndexChanged;
            m_comboBoxTrackingParameter.valueChanged += m_comboBoxTrackingParameter_SelectedIndexChanged;
            m_comboBoxScenario.valueChanged += m_comboBoxScenario_SelectedIndexChanged;
            m_comboBoxViprocScene.valueChanged += m_comboBoxViprocScene_SelectedIndexChanged;
            m_buttonDefault.valueChanged += m_buttonDefault_Click;
            m_buttonScenarioApply.valueChanged += m_buttonScenarioApply_Click;
            m_buttonLoadSettings.valueChanged += m_buttonLoadSettings_Click;
            m_buttonSaveSettings.valueChanged += m_buttonSaveSettings_Click;
            
            

            // The slider expects one reply per device value container, so mixed values across
            // cameras can show as multiple.
            m_sliderAggregationTime.RequestCount = m_parent.DeviceValueContainer.Count;
            m_sliderAggregationTime.valueChanged += OnAggregationTimeChanged;

            // The first call always applies the state, because lastEnabled starts at -1.
            EnableConfiguration();
            
            m_alarmStateHandler = new AlarmStateHandler();
            m_alarmStateHandler.LabelAlarm = m_alarmStatus;
            m_alarmStateHandler.SetAlarmLabel(AlarmStateHandler.State.OFF);
            m_alarmStateHandler.Init(parent.VCAControl.SharedSettings.Targets.Cameras);
            // Only the first target device is watched for pre-position messages, even when several
            // devices are selected.
            m_bicomConsumer = new BiComConsumer(parent.VCAControl.SharedSettings.Targets.Devices.FirstOrDefault(), parent.VCAControl.Info.Sync);
            
            Visible = true;
            m_init = false;
        }

        /// <summary>
        /// Looks the text up under this class's translation context.
        /// </summary>
        private string tr(string text)
        {
            return Britetec.Translator.Translate("ViprocModeControlManual", text);
        }

        /// <summary>
        /// Returns the slave control for key, or a fresh unattached T when the parent, the slave or
        /// its Windows control is missing, so callers never receive null. Any IDynControl result
        /// gets RequestCount set to the current camera count.
        /// </summary>
        private T GetControl<T>(string key) where T : class, new()
        {
            if (m_parent == null || m_parent.VCAControl == null)
                return new T();

            IDynControl control = m_parent.VCAControl.GetSlave(key);
            T result = control as T;
            if (result == null || control.Control == null)
                result = new T();
            if (result is IDynControl)
                (result as IDynControl).RequestCount = Cameras().Count();
            return result;
        }

        /// <summary>
        /// Does nothing; activation has no effect on this panel.
        /// </summary>
        public void Activate(bool active)
        {
            
        }

        /// <summary>
        /// Stores the inverse into the local flag and reapplies the enable state.
        /// EnableConfiguration skips the work when the combined state has not changed.
        /// </summary>
        public void AlwaysDisabled(bool disabled)
        {
            Enabled = !disabled;
            EnableConfiguration();
        }

        /// <summary>
        /// Only drops the pre-position subscription. Event handlers and the parent link are
        /// released by Kill.
        /// </summary>
        public void Dispose()
        {
            m_bicomConsumer?.Dispose();
        }
               
        /// <summary>
        /// Reset must run first so the reply counters start at zero. The rest of the setup happens
        /// later in CheckReceive, when the last requested value has arrived.
        /// </summary>
        public void Init()
        {
            Reset();
            LoadValuesInitial();
        }

        /// <summary>
        /// Builds the pre-position combo as 'id=name' pairs after '0=Off' and selects the tab
        /// page's current scene. Example: scenes {1:Gate, 2:Dock, 3:Yard}, the page knows 1 and 2,
        /// current scene 2 → map '0=Off|2=Dock|3=Yard' with '2' selected. Known scenes other than
        /// the current one are left out, and scenes the page does not know are always listed.
        /// </summary>
        void InitViprocScene()
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;

            // Without pre-position support only the layout is reloaded, and the combo keeps its
            // contents.
            if (!m_showPrePosition)
            {
                tabpage.ReloadLayout();
                return; 
            }    
            
            DeviceValueContainer container = null;            
            // The first camera's container is the source of scene names for all cameras. An empty
            // camera list makes First throw here.
            var cam = tabpage.VCAControl.SharedSettings.Targets.Cameras.First();
            DeviceValueKey valueKey = new DeviceValueKey(cam.Device, cam.ID);
            if (!tabpage.DeviceValueContainer.TryGetValue(valueKey, out container))
                return;
            if (container == null)
                return;
            // Either a ready name map or the raw list must exist; with neither, the combo keeps
            // its old contents.
            if (container.ViprocScenes == null && container.ListOfViprocScenes == null)
                return;

            var scenes = container.ViprocScenes;
            if (scenes == null)
            {
                scenes = new Dictionary<int, string>();
                string scene = "";
                foreach (var item in container.ListOfViprocScenes.Values)
                {
                    // A zero id is moved to 256 so the scene is not skipped by the loop below,
                    // which reserves 0 for 'Off'. The change is written into the container's item
                    // itself.
                    if (item.Value.ID == 0)
                        item.Value.ID = 256;

                    scene = ConvertArray.ToStringFromUnicode(item.Value.Value);
                    // Scenes whose converted name is empty or begins with NUL get a translated
                    // generic label, e.g. id 4 → 'Pre-position 4'.
                    if (scene.Length == 0 || scene.StartsWith("\0"))
                        scene = tr("Pre-position") + " " + item.Value.ID.ToString();
                    scenes.Add(item.Value.ID, scene);
                }
            }

            StringBuilder sb = new StringBuilder(string.Format("0={0}", tr("Off")));
            var currentSceneId = 0;
            foreach (var scene in scenes)
            {
                bool show = false;
                // Key 0 is never listed, because the map already starts with the 'Off' entry.
                if (scene.Key != 0)
                {
                    if (tabpage.ContainsScene(scene.Key))
                    {
                        if (scene.Key == tabpage.CurrentScene)
                        {
                            currentSceneId = scene.Key;
                            show = true;
                        }
                    }
                    else
                    {
                        show = true;
                    }
                    if (show)
                    {
                        sb.Append("|");
                        sb.Append(string.Format("{0}={1}", scene.Key, scene.Value));
                    }
                }
            }

            m_comboBoxViprocScene.SetValueMap(sb.ToString());
            m_comboBoxViprocSceneLocked = true;
            // The layout is marked dirty only when the selection crosses between unset or '0' and
            // a real pre-position, e.g. '' → '3' or '0' → '3'. Switching from '2' to '3' does not
            // mark it.
            if ((m_comboBoxViprocScene.ValueString != currentSceneId.ToString()))
            {
                if (m_comboBoxViprocScene.ValueString == "" || (m_comboBoxViprocScene.ValueString == "0" && currentSceneId != 0) || (m_comboBoxViprocScene.ValueString != "0" && currentSceneId == 0))
                { 
                    tabpage.SetLayoutDirty(); 
                }
            }
            // m_lastScene is the value restored when the operator declines the change prompt.
            m_comboBoxViprocScene.ValueString = m_lastScene = currentSceneId.ToString();
            m_comboBoxViprocSceneLocked = false;

            tabpage.ReloadLayout();
        }        

        /// <summary>
        /// Shows the scenario row only when scenario lists arrived and there are no IVA packs. It
        /// then offers the ids that every target lists. Example: '1|2|3' and '2|3|4' → {2, 3} →
        /// value map '2|3'.
        /// </summary>
        void InitScenarioList()
        {
            if (m_viprocDefaultList == null || m_viprocDefaultList.Count == 0 || m_hasIVAPacks)
            {
                m_parent.VCAControl.SetControlRowVisible(m_buttonScenarioApply, false);
                m_parent.VCAControl.SetControlRowVisible(m_comboBoxScenario, false);
                return;
            }
            m_parent.VCAControl.SetControlRowVisible(m_comboBoxScenario, true);
            m_parent.VCAControl.SetControlRowVisible(m_buttonScenarioApply, true);

            // The set is seeded from the first list, so intersecting it again with that same list
            // inside the loop leaves it unchanged.
            string[] p = m_viprocDefaultList[0].Split("|".ToCharArray());
            HashSet<string> defaultScenarios = new HashSet<string>(p);
            foreach (string s in m_viprocDefaultList)
            {
                p = s.Split("|".ToCharArray());
                defaultScenarios.IntersectWith(p);
            }

            string vm = "";
            foreach (string s in defaultScenarios)
            {
                // Empty ids left by doubled separators are skipped so the map gets no blank entry.
                if (s == "")
                    continue;
                if (vm.Length > 0)
                    vm += "|";
                vm += s;
            }

            m_comboBoxScenario.SetValueMap(vm);
            UpdateScenarioList();
        }

        /// <summary>
        /// Adds each container's current scenario to the combo, so cameras with different scenarios
        /// show as multiple values. The value 255 means no scenario chosen: it shows a prompt text
        /// and disables Apply. Every entry also sets the warning status on the combo.
        /// </summary>
        void UpdateScenarioList()
        {
            m_comboBoxScenario.Reset();
            var tabpage = m_parent;
            if (tabpage == null)
                return;
            m_comboBoxScenario.RequestCount = tabpage.DeviceValueContainer.Count;
            foreach (var item in tabpage.DeviceValueContainer)
            {
                if (item.Value.TemplateScenario == 255)
                {
                    m_comboBoxScenario.AddValue(null, "Please select...");
                    m_buttonScenarioApply.AlwaysDisabled = true;
                }
                else
                    m_comboBoxScenario.AddValue(null, item.Value.TemplateScenario);

                m_comboBoxScenario.SetStatus(Design.GalvoBex.ControlStatus.Warning, null, null);
            }
        }

        /// <summary>
        /// Fills the analysis-type combo from the algorithm names common to all targets. With IVA
        /// packs it also fills the tracking-mode combo from each IVA camera's tracking tag. It then
        /// adds each camera's current value and settles which combos are enabled. It needs the name
        /// lists from AddValue, and it needs m_configuration in the IVA-pack branch.
        /// </summary>
        void InitDetectorType()
        {
            if (m_viprocDllNameList == null || m_viprocDllNameList.Count == 0)
                return;
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;
            // The lock stops the value resets and AddValue calls below from reaching the
            // analysis-type and tracking change handlers.
            m_comboBoxViprocDllNameLocked = true;
            m_comboBoxAnalysisType.Reset();
            m_comboBoxTrackingParameter.Reset();
            

            // Intersects the ';'-separated lists. Example: 'viproc;viproc_s2' and
            // 'viproc_s2;viproc_f1' → {viproc_s2}.
            string[] dlls = m_viprocDllNameList[0].Split(';');
            dllnames = new HashSet<string>(dlls);
            foreach (string s in m_viprocDllNameList)
            {
                dlls = s.Split(';');
                dllnames.IntersectWith(dlls);
            }

            StringBuilder sb = new StringBuilder();

            // Appends 'key=value', skipping empty keys and using the key as the label when value
            // is empty, e.g. add("viproc_f1", "") → 'viproc_f1=viproc_f1'.
            Action<string, string> add = (key, value) =>
            {
                if (string.IsNullOrEmpty(key))
                    return;
                if (string.IsNullOrEmpty(value))
                    value = key;
                if (sb.Length > 0)
                {
                    sb.Append("|");
                }
                sb.AppendFormat("{0}={1}", key, value);
            };
           
            foreach (string s in dllnames)
            {
                if (s == "")
                    continue;
                // The prefix checks are ordered from specific to general: 'viproc_sea' must be
                // tested before 'viproc_s', or it would be taken for the 'viproc_s' family.
                if (s == "viproc")
                {
                    //return "MOTION+" as static string
                    add(s, "MOTION+");
                }
                else if (s.StartsWith("viproc_sea"))
                {
                    add(s, tr("Essential Video Analytics"));
                }
                else if (s.StartsWith("viproc_s"))
                {
                    // Everything after the 8-character prefix 'viproc_s' is parsed as a number.
                    // 'viproc_s2' gives 2 and gets the first label, 'viproc_s5' gives 5. A suffix
                    // that does not parse leaves 0 and also gets the first label.
                    int i = 0;
                    int.TryParse(s.Substring(8), out i);
                    if (i < 3)
                    {
                        add(s, "IVMD");
                    }
                    else if (m_hasIVAPacks)
                    {
                        // With IVA packs, the entries returned by that lookup are appended as they
                        // stand instead of one entry for this name.
                        if (sb.Length > 0)
                            sb.Append("|");
                        sb.Append(DynLayoutTools.GPV_IVAPacks(null, tabpage.m_parent.Info.IDynParentControl.IResourceView, ""));
                    }
                    else
                    {
                        add(s, tr("Intelligent Video Analytics"));
                    }
                }
                else if (s.StartsWith("viproc_c"))
                {
                    add(s, tr("Intelligent Video Analytics Flow"));
                }
                else if (s.StartsWith("viproc_f"))
                {
                    add(s, tr("Fire"));
                }
                else if (s.StartsWith("viproc_m"))
                {
                    add(s, tr("Man Overboard Detection"));
                }
                else
                {
                    add(s, s);
                }
            }

            if (m_hasIVAPacks)
            {
                // Tracking-mode maps keyed by mode number. Index 0 traffic, 1 build, 2 perimeter,
                // 3 weapon, 4 ppe, 5 appearance, 6 lite and 7 tunnel; the switch below selects
                // them by these indexes.
                string[] maps = new string[]
                {
                    "6=" + tr("Traffic tracking (2D)") + "|5=" + tr("Traffic tracking (3D)"),
                    "7=" + tr("Base tracking (2D)"),
                    "1=" + tr("Perimeter tracking (2D)") + "|2=" + tr("Perimeter tracking (3D)") + "|3=" + tr("People tracking (3D)") + "|0=" + tr("Museum mode (2D)") + "|4=" + tr("Ship tracking (2D)"),
                    "8=" + tr("Visual gun tracking (2D)"),
                    "9=" + tr("PPE Monitoring (2D)"),
                    "10=" + tr("Appearance Search (2D)"),
                    "11=" + tr("Lite tracking (2D)") + "|12=" + tr("Lite tracking (3D)"),
                    "15=" + tr("Tunnel tracking (2D)") + "|16=" + tr("Tunnel tracking (3D)")
                };
                // Optional modes are appended to their group only when the resource view reports
                // them.
                if (m_hasShipTracking3D)
                {
                    maps[2] += "|13=" + tr("Ship tracking (3D)");
                }
                if (m_hasAppearanceTracking3D)
                {
                    maps[5] += "|14=" + tr("Appearance Search (3D)");
                }

                // Tooltips are keyed by the translated label, not by mode number, so each key must
                // match the label text used in the maps.
                string tooltipMap = tr("Lite tracking (2D)") + "=" + tr("No calibration required.") + "|" +
                                    tr("Lite tracking (3D)") + "=" + tr("More robust due to perspective 3D evaluation.\nEnables object classification.\nNeeds flat ground and camera calibration.") + "|" +
                                    tr("Traffic tracking (2D)") + "=" + tr("AI-based detection and tracking of upright persons and vehicles.\nNo calibration required.") + "|" +
                                    tr("Traffic tracking (3D)") + "=" + tr("AI-based detection and tracking of upright persons and vehicles.\nAdds speed and geolocation.\nNeeds flat ground and camera calibration.") + "|" +
                                    tr("Base tracking (2D)") + "=" + tr("AI-based detection and tracking of upright persons and vehicles.\nNo calibration required.") + "|" +
                                    tr("Perimeter tracking (2D)") + "=" + tr("No calibration required.") + "|" +
                                    tr("Perimeter tracking (3D)") + "=" + tr("More robust due to perspective 3D evaluation.\nEnables object classification.\nNeeds flat ground and camera calibration.") + "|" +
                                    tr("People tracking (3D)") + "=" + tr("Separation of people. Does not know any other objects.\nNeeds flat ground and camera calibration.") + "|" +
                                    tr("Museum mode (2D)") + "=" + tr("Used to define the \"touching\" of objects.") + "|" +
                                    tr("Ship tracking (2D)") + "=" + tr("Suppresses false alarms caused by waves.") + "|" +
                                    tr("Visual gun tracking (2D)") + "=" + tr("Separation of people and guns in the hand of people.\nDoes not know any other objects.\nDoes not need camera calibration.") + "|" +
                                    tr("Ship tracking (3D)") + "=" + tr("Suppresses false alarms caused by waves.") + "|" +
                                    tr("Tunnel tracking (2D)") + "=" + tr("AI-based detection and tracking of upright persons and vehicles.\nNo calibration required.") + "|" +
                                    tr("Tunnel tracking (3D)") + "=" + tr("AI-based detection and tracking of upright persons and vehicles.\nAdds speed and geolocation.\nNeeds flat ground and camera calibration."); 

                if (m_configuration == null)
                {
                    CmLog.Log(LoggingType.Error, "ViprocModeControlManual VCAConfiguration not defined.");
                    return;
                }
                // True until the first IVA camera sets the tracking map. Later cameras do not
                // replace it, so the first such camera decides the choices, and the tracking combo
                // is shown only if some camera set a map.
                var visible = true;
                foreach (var item in tabpage.DeviceValueContainer)
                {
                    // Only containers in the 'viproc_s' family read the tracking tag. Others add
                    // their algorithm name, with 'motion' shown as 'viproc'.
                    if (item.Value.ViprocDllName.StartsWith("viproc_s"))
                    {
                        var trackingSettings = (m_configuration.GetTag(70, m_configuration.Id) as VcaTrackingSettings);
                        // A tracking mode left pending on the tab page is applied here once and
                        // then cleared. This marks the panel changed so the new mode is uploaded
                        // on save.
                        if (tabpage.m_trackingMode != null)
                        {
                            trackingSettings.TrackingMode = (byte)tabpage.m_trackingMode;
                            m_configuration.InsertTag(trackingSettings, m_configuration.Id);
                            tabpage.m_trackingMode = null;
                            m_changed = true;
                            tabpage.VCAControl.SetValueChanged();
                        }
                        var caps = m_configuration.GetCapabilities();

                        // Maps the stored mode to an analysis subtype and its tracking map. When
                        // the configuration is uncalibrated, 3D modes are replaced on the tag
                        // object by their 2D counterpart from the maps, e.g. 5 → 6, 16 → 15, 12 →
                        // 11, 2 or 3 → 1, 13 → 4. These replacements are not inserted back with
                        // InsertTag here.
                        switch (trackingSettings?.TrackingMode)
                        {
                            case (byte)5:
                            case (byte)6:
                                if (!m_configuration.IsCalibrated)
                                { trackingSettings.TrackingMode = (byte)6; }
                                m_comboBoxAnalysisType.AddValue(null, "viproc_s_traffic");
                                if (visible)
                                {
                                    m_comboBoxTrackingParameter.SetValueMap(maps[0]);
                                    visible = false;
                                }
                                break;
                            case (byte)15:
                            case (byte)16:
                                if (!m_configuration.IsCalibrated)
                                { trackingSettings.TrackingMode = (byte)15; }
                                m_comboBoxAnalysisType.AddValue(null, "viproc_s_tunnel");
                                if (visible)
                                {
                                    m_comboBoxTrackingParameter.SetValueMap(maps[7]);
                                    visible = false;
                                }
                                break;
                            case (byte)11:
                            case (byte)12:
                                if (!m_configuration.IsCalibrated)
                                { trackingSettings.TrackingMode = (byte)11; }
                                m_comboBoxAnalysisType.AddValue(null, "viproc_s_lite");
                                if (visible)
                                {
                                    m_comboBoxTrackingParameter.SetValueMap(maps[6]);
                                    visible = false;
                                }
                                break;
                            case (byte)8:
                                // The weapon entry is added to the type map when missing, because
                                // the common name list need not contain it.
                                if (!sb.ToString().Contains("viproc_s_weapon"))
                                {
                                    if (sb.Length > 0)
                                    {
                                        sb.Append("|");
                                    }
                                    sb.AppendFormat("{0}={1}", "viproc_s_weapon", tr("IVA Pro Visual Gun Detection"));
                                }

                                m_comboBoxAnalysisType.AddValue(null, "viproc_s_weapon");
                                if (visible)
                                {
                                    m_comboBoxTrackingParameter.SetValueMap(maps[3]);
                                    visible = false;
                                }

                                break;
                            case (byte)9:
                                // Without the PPE capability, mode 9 is rewritten to 7 and handled
                                // as the build subtype.
                                if (caps.GetCapability(VcaDeviceCapabilities.Capability.PPEAvailable))
                                {
                                    m_comboBoxAnalysisType.AddValue(null, "viproc_s_ppe");
                                    if (visible)
                                    {
                                        m_comboBoxTrackingParameter.SetValueMap(maps[4]);
                                        visible = false;
                                    }
                                    break;
                                }
                                trackingSettings.TrackingMode = (byte)7;
                                //fallthrough
                                goto case (byte)7;
                            case (byte)7:
                                m_comboBoxAnalysisType.AddValue(null, "viproc_s_build");
                                if (visible)
                                {
                                    m_comboBoxTrackingParameter.SetValueMap(maps[1]);
                                    visible = false;
                                }
                                break;
                            case (byte)10:
                            case (byte)14:
                                // Modes 10 and 14 need the object-search capability; without it
                                // they also fall back to mode 7.
                                if (caps.GetCapability(VcaDeviceCapabilities.Capability.ObjSearchAvailable))
                                {
                                    m_comboBoxAnalysisType.AddValue(null, "viproc_s_appearance");
                                    if (visible)
                                    {
                                        m_comboBoxTrackingParameter.SetValueMap(maps[5]);
                                        visible = false;
                                    }
                                    break;
                                }
                                trackingSettings.TrackingMode = (byte)7;
                                //fallthrough
                                goto case (byte)7;
                            case (byte)2:
                            case (byte)3:
                                if (!m_configuration.IsCalibrated)
                                { trackingSettings.TrackingMode = (byte)1; }                                
                                goto default;
                            case (byte)13:
                                if (!m_configuration.IsCalibrated)
                                { trackingSettings.TrackingMode = (byte)4; }
                                //fallthrough
                                goto default;
                            default:
                                m_comboBoxAnalysisType.AddValue(null, "viproc_s_perimeter");
                                if (visible)
                                {
                                    m_comboBoxTrackingParameter.SetValueMap(maps[2]);
                                    visible = false;
                                }
                                break;
                        }

                        if (!m_configuration.IsCalibrated)
                        {
                            // Uncalibrated configurations disable every entry labelled 3D in the
                            // maps.
                            m_comboBoxTrackingParameter.SetDisabledMap("2|3|5|12|13|14|16");
                        }
                        m_comboBoxTrackingParameter.SetTooltipMap(tooltipMap);
                        // The current mode of each camera is added, so different modes across
                        // cameras show as multiple values.
                        m_comboBoxTrackingParameter.AddValue(null, trackingSettings?.TrackingMode.ToString());
                    }
                    else
                        m_comboBoxAnalysisType.AddValue(null, (item.Value.ViprocDllName == "motion") ? "viproc" : item.Value.ViprocDllName);
                }
                // Taken before the value map is replaced, so later selections are compared with,
                // and reverted to, the value the cameras actually had.
                m_lastAnalysisType = m_comboBoxAnalysisType.ValueString;
                m_comboBoxAnalysisType.SetValueMap(sb.ToString());
                // && binds tighter than ||. The combo is disabled when there is at most one common
                // name and all cameras agree, or when the type is hidden. Two common names keep it
                // enabled unless hidden.
                m_comboBoxTrackingParameter.AlwaysDisabled = dllnames.Count <= 1 && !m_comboBoxAnalysisType.MultipleValue || !m_showAlgoType;
                m_comboBoxTrackingParameter.Visible = !visible;
            }
            else
            {
                m_comboBoxAnalysisType.SetValueMap(sb.ToString());
                foreach (var item in tabpage.DeviceValueContainer)
                {
                    m_comboBoxAnalysisType.AddValue(null, (item.Value.ViprocDllName == "motion") ? "viproc" : item.Value.ViprocDllName);
                }
                m_lastAnalysisType = m_comboBoxAnalysisType.ValueString;
                m_comboBoxTrackingParameter.AlwaysDisabled = true;
                m_comboBoxTrackingParameter.Visible = false;
            }

            CheckEnableConditionAnalysisType();

            m_comboBoxViprocDllNameLocked = false;
        }

        /// <summary>
        /// Algorithm names common to all targets, built by InitDetectorType.
        /// CheckEnableConditionAnalysisType reads its Count, so InitDetectorType must have filled it
        /// first.
        /// </summary>
        HashSet<string> dllnames;
        /// <summary>
        /// Disables the analysis-type combo when there is nothing to choose (at most one common
        /// name and no mixed values), when the type is hidden, or when pre-position '0' is
        /// selected.
        /// </summary>
        void CheckEnableConditionAnalysisType()
        {
            bool isPrePosition0 = m_comboBoxViprocScene.ValueString == "0";
            m_comboBoxAnalysisType.AlwaysDisabled = dllnames.Count <= 1 && !m_comboBoxAnalysisType.MultipleValue || !m_showAlgoType || isPrePosition0;
        }

        /// <summary>
        /// Detaches every change handler, hides the rows and marks the panel dead. Visible is set
        /// before m_parent is cleared, because its setter goes through the parent.
        /// </summary>
        public void Kill()
        {
            
            // Remove events
            m_comboBoxAnalysisType.valueChanged -= m_comboBoxAnalysisType_SelectedIndexChanged;
            m_comboBoxTrackingParameter.valueChanged -= m_comboBoxTrackingParameter_SelectedIndexChanged;
            m_comboBoxScenario.valueChanged -= m_comboBoxScenario_SelectedIndexChanged;
            m_comboBoxViprocScene.valueChanged -= m_comboBoxViprocScene_SelectedIndexChanged;
            m_buttonDefault.valueChanged -= m_buttonDefault_Click;
            m_buttonScenarioApply.valueChanged -= m_buttonScenarioApply_Click;
            m_buttonLoadSettings.valueChanged -= m_buttonLoadSettings_Click;
            m_buttonSaveSettings.valueChanged -= m_buttonSaveSettings_Click;
            if (m_sliderAggregationTime != null)
            {
                m_sliderAggregationTime.valueChanged -= this.OnAggregationTimeChanged;
            }

            Visible = false;
            m_kill = true;
            m_parent = null;
        }

        /// <summary>
        /// Resets the reply bookkeeping and issues the initial reads, adding the expected reply
        /// count before each request. Per-target reads count devices and per-camera reads count
        /// cameras. Example: 2 cameras on 1 device, scenarios shown, firmware check passed,
        /// detector params available, aggregation shown → 1 + 1 + 2 + 2 + 2 + 2 = 10 replies; the
        /// debounce read is added only for a single camera.
        /// </summary>
        private void LoadValuesInitial()
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;

            m_reload = false;
            m_loadValuesMode = LoadValuesMode.Initial;
            m_sendRequestDone = false;
            m_receivedCount = 0;
            m_valuesToReceive = 0;
            
            int numCams = Cameras().Count();
            int numTargets = tabpage.VCAControl.SharedSettings.Targets.Devices.Count();
            bool fw600 = true;
            // Loading and saving configuration files is offered only when exactly one camera is
            // selected.
            m_buttonSaveSettings.Visible = numCams == 1;
            m_buttonLoadSettings.Visible = numCams == 1;
            m_hasIVAPacks = DynLayoutTools.GPV_hasIVAPacks(null, tabpage.m_parent.Info.IDynParentControl.IResourceView, "") == "True";
            m_hasShipTracking3D = DynLayoutTools.GPV_vcaHasShipTracking3D(null, tabpage.m_parent.Info.IDynParentControl.IResourceView, "") == "True";
            m_hasAppearanceTracking3D = DynLayoutTools.GPV_vcaHasAppearanceTracking3D(null, tabpage.m_parent.Info.IDynParentControl.IResourceView, "") == "True";
            m_fw940103 = true;
            foreach (Camera cam in tabpage.VCAControl.SharedSettings.Targets.Cameras)
            {
                DeviceValueContainer container = null;
                DeviceValueKey valueKey = new DeviceValueKey(cam.Device, cam.ID);
                tabpage.DeviceValueContainer.TryGetValue(valueKey, out container);
                if (container != null)
                {
                    // Seeds each container's algorithm name from its camera before any reply
                    // arrives.
                    container.ViprocDllName = cam.VCAAlgorithm;
                }
                if (VersionTools.IsFirmwareVersion(cam.Device.SWVersion, "<", "00000660"))
                {
                    fw600 = false;
                }
                if (VersionTools.IsFirmwareVersion(cam.Device.SWVersion, "<", "03010940"))
                {
                    m_fw940103 = false;
                }
            }
            // The scenario list is requested only when scenarios are shown and no camera failed
            // the firmware comparison above.
            if (m_showScenario && fw600)
            {
                m_valuesToReceive += numTargets;
                tabpage.LoadDeviceValue(ViprocDefaultList, m_id);
            }
            // Scenario rows stay hidden until InitScenarioList decides from the replies.
            m_parent.VCAControl.SetControlRowVisible(m_buttonScenarioApply, false);
            m_parent.VCAControl.SetControlRowVisible(m_comboBoxScenario, false);
            
            m_valuesToReceive += numTargets;
            tabpage.LoadDeviceValue(ViprocDllNameList, m_id);
            

            m_valuesToReceive += numCams;
            tabpage.LoadValue(ViprocDllName, m_id);

            m_valuesToReceive += numCams;
            tabpage.LoadValue(ViprocAlarmMask, m_id);
            if (DynLayoutTools.GPV_sodAvailable(null, tabpage.m_parent.Info.IDynParentControl.IResourceView, "") == "True")
            {
                m_valuesToReceive += numCams;
                tabpage.LoadValue(ViprocDetectorParams, m_id);
            }
            if (m_showAggDebounceTime)
            {
                m_valuesToReceive += numCams;
                tabpage.LoadValue(ViprocAlarmAggregationTime, m_id);
                if (numCams == 1)
                {
                    m_valuesToReceive += numCams;
                    tabpage.LoadValue(ViprocMotionDebounceTime, m_id);
                }
            }
            m_sendRequestDone = true;
        }

        /// <summary>
        /// Parses the tab page's configuration buffer into m_configuration and takes the alarm mask
        /// and detector parameters from it. A pending analysis type from a type change is applied
        /// and saved, and then the type combos are rebuilt. When the configuration is not ready,
        /// only the enable state and the combos are refreshed from the previous parse.
        /// </summary>
        private void LoadVcaConfig()
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null || tabpage.Data == null)
                return;

            if (tabpage.Data.ConnectionState != VcaConfigStateEnum.VcaConfigurationRdy)
            {
                EnableConfiguration();
                InitDetectorType();
                return;
            }

            EnableConfiguration();

            //try to get configuration
            try
            {
                // State is checked again inside the try, because reading Data.Config can throw,
                // and any exception here leaves the previous m_configuration in place.
                if (tabpage.Data == null)
                    return;
                if (tabpage.Data.ConnectionState != VcaConfigStateEnum.VcaConfigurationRdy)
                {
                    EnableConfiguration();
                    return;
                }
                if (tabpage.Data.Config == null || tabpage.Data.Config.Configuration == null)
                    return;
                if (tabpage.Data.Config.Configuration.BufferSize == 0)
                    return;
                m_configuration = new VcaConfiguration(tabpage.Data.Config.Configuration.Buffer);
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingType.Error, "ViprocModeControlManual.LoadVcaConfig: " + ex.Message);
                return;
            }
            
            m_configuration.BuildContainer();
            var alarmMask= m_configuration.GetAlarmMask();
            if (alarmMask != null)
                m_viprocAlarmMask = new ViprocAlarm(alarmMask.Mask);
            var viprocDetectorParams=m_configuration.GetContainer((uint)VcaConfiguration.Tags.SOD_DetectorParameters);
            if (viprocDetectorParams != null)
                m_viprocDetectorParams = viprocDetectorParams;
            // CurrentAnalysisType is set by the analysis-type handler before the devices reload.
            // It is applied only now that the new configuration is parsed, and then saved.
            if (tabpage.CurrentAnalysisType != "" && tabpage.CurrentAnalysisType.StartsWith("viproc_s"))
            {
                SetIVAPro(tabpage, tabpage.CurrentAnalysisType);
                tabpage.CurrentAnalysisType = "";
                SaveValues();
            }            
            InitDetectorType();
            m_vcaConfigFinished = true;
            // Values just read from the device are not operator edits, so the changed flag on the
            // control is cleared.
            tabpage.VCAControl.IsValueChanged = false;
            tabpage.CurrentAnalysisType = "";
        }

        /// <summary>
        /// Each of these helpers keeps one lazily created dummy control under a fixed path and
        /// label. Handler can then raise a saved event for a value that has no visible row. This
        /// one shows the value in decimal; the byte-array helpers below show theirs as hex through
        /// ConvertArray.ToBinAscii.
        /// </summary>
        private IDynControl MotionDebounceTime(byte value)
        {
            if (m_motionDebounceTimeCtrl == null)
            {
                m_motionDebounceTimeCtrl = new DummyDynControl();
                m_motionDebounceTimeCtrl.Info.IDynParentControl = m_parent.VCAControl.Info.IDynParentControl;
                m_motionDebounceTimeCtrl.Info.AbsoluteCID = "/Analytics/MotionDebounceTime";
                m_motionDebounceTimeCtrl.Info.Label = "Motion Debounce Time";
            }
            m_motionDebounceTimeCtrl.ValueString = value.ToString();
            return m_motionDebounceTimeCtrl;
        }
        private IDynControl m_motionDebounceTimeCtrl;
        private IDynControl AlarmMask(byte[] value)
        {
            if (m_alarmMaskCtrl == null)
            {
                m_alarmMaskCtrl = new DummyDynControl();
                m_alarmMaskCtrl.Info.IDynParentControl = m_parent.VCAControl.Info.IDynParentControl;
                m_alarmMaskCtrl.Info.AbsoluteCID = "/Analytics/AlarmMask";
                m_alarmMaskCtrl.Info.Label = "Alarm Mask";
            }
            m_alarmMaskCtrl.ValueString = ConvertArray.ToBinAscii(value);
            return m_alarmMaskCtrl;
        }
        private IDynControl m_alarmMaskCtrl;
        private IDynControl DetectorParams(byte[] value)
        {
            if (m_detectorParamsCtrl == null)
            {
                m_detectorParamsCtrl = new DummyDynControl();
                m_detectorParamsCtrl.Info.IDynParentControl = m_parent.VCAControl.Info.IDynParentControl;
                m_detectorParamsCtrl.Info.AbsoluteCID = "/Analytics/DetectorParams";
                m_detectorParamsCtrl.Info.Label = "Detector Params";
            }
            m_detectorParamsCtrl.ValueString = ConvertArray.ToBinAscii(value);
            return m_detectorParamsCtrl;
        }
        private IDynControl m_detectorParamsCtrl;
        private IDynControl OperatorParams(byte[] value)
        {
            if (m_operatorParamsCtrl == null)
            {
                m_operatorParamsCtrl = new DummyDynControl();
                m_operatorParamsCtrl.Info.IDynParentControl = m_parent.VCAControl.Info.IDynParentControl;
                m_operatorParamsCtrl.Info.AbsoluteCID = "/Analytics/OperatorParams";
                m_operatorParamsCtrl.Info.Label = "Operator Params";
            }
            m_operatorParamsCtrl.ValueString = ConvertArray.ToBinAscii(value);
            return m_operatorParamsCtrl;
        }
        private IDynControl m_operatorParamsCtrl;
        private IDynControl ViprocParamsCtrl(byte[] value)
        {
            
            if (m_viprocParamsCtrl == null)
            {
                m_viprocParamsCtrl = new DummyDynControl();
                m_viprocParamsCtrl.Info.IDynParentControl = m_parent.VCAControl.Info.IDynParentControl;
                m_viprocParamsCtrl.Info.AbsoluteCID = "/Analytics/ViprocParams";
                m_viprocParamsCtrl.Info.Label = "Viproc Params";
            }
            m_viprocParamsCtrl.ValueString = ConvertArray.ToBinAscii(value);
            return m_viprocParamsCtrl;
        }
        private IDynControl m_viprocParamsCtrl;
        /// <summary>
        /// Creates a new unattached dummy control carrying only a label on each call.
        /// </summary>
        private IDynControl Control(string label)
        {
            return new DummyDynControl() { Info = { Label = label } };
        }

        /// <summary>
        /// Lazily built list of rows that Visible and EnableConfiguration go through. The scenario
        /// Apply button is not in it and is set separately.
        /// </summary>
        private IEnumerable<IDynControl> Controls
        {
            get
            {
                if (m_controls == null)
                {
                    m_controls = new List<IDynControl>()
                        {
                            m_comboBoxAnalysisType,
                            m_comboBoxTrackingParameter,
                            m_comboBoxScenario,
                            m_alarmStatus,
                            m_comboBoxViprocScene,
                            m_buttonDefault,
                            m_buttonLoadSettings,
                            m_buttonSaveSettings,
                            m_sliderAggregationTime
                        };
                }
                return m_controls;
            }
        }
        private List<IDynControl> m_controls; 

        /// <summary>
        /// Shows or hides every row, except that pre-position, scenario and aggregation rows stay
        /// hidden when their feature flag is off.
        /// </summary>
        public bool Visible
        {
            set
            {
                foreach (IDynControl ctrl in Controls)
                {
                    bool visible = value;
                    if ((object)ctrl == m_comboBoxViprocScene && !m_showPrePosition)
                        visible = false;
                    if ((object)ctrl == m_buttonScenarioApply || (object)ctrl == m_comboBoxScenario)
                    {
                        if (!m_showScenario)
                            visible = false;
                    }
                    if ((object)ctrl == m_sliderAggregationTime && !m_showAggDebounceTime)
                        visible = false;
                    m_parent.VCAControl.SetControlRowVisible(ctrl, visible);
                }
                m_parent.VCAControl.SetControlRowVisible(m_buttonScenarioApply, value && m_showScenario);
            }
        }

        /// <summary>
        /// Writes the panel's aggregation, debounce, alarm-mask and (with addsamples) sample data
        /// into m_configuration. It returns the controls whose saved event belongs to the resulting
        /// upload. It returns an empty list after Kill or before a configuration is parsed.
        /// SaveValues passes false and the file export passes true.
        /// </summary>
        public IEnumerable<IDynControl> UpdateConfiguration(bool addsamples)
        {
            List<IDynControl> controls = new List<IDynControl>();
            if (m_kill || m_configuration == null || m_parent == null)
                return controls;

            controls.Add(m_buttonLoadSettings);
#region Sending VCA DEVICE VALUES FIRST 
           
            if (m_showAggDebounceTime)
            {
                m_configuration.SetAggregationTime(m_aggregationTime);
                controls.Add(m_sliderAggregationTime);

                // The debounce time goes into the configuration only when it holds the motion
                // algorithm.
                if (m_configuration.IsMotion())
                {
                    m_configuration.SetMotionDebounceTime(m_motionDebounceTime);
                    controls.Add(MotionDebounceTime(m_motionDebounceTime));
                }
            }


            // Alarm mask and detector parameters are merged only for a single camera; with
            // several, this configuration buffer does not belong to any one of them.
            if (m_parent.DeviceValueContainer.Count == 1) //Single Camera Changes
            {
                m_configuration.BuildContainer();
                if (m_viprocAlarmMask != null)
                {
                    m_configuration.SetAlarmMask(m_viprocAlarmMask.Payload);
                    controls.Add(AlarmMask(m_viprocAlarmMask.Payload));
                }
                if ((m_viprocDetectorParams != null && m_viprocDetectorParams.Length != 0) && addsamples == true)
                {
                    foreach (var item in m_parent.DeviceValueContainer)
                    {
                        try
                        {
                            Camera cam;
                            if (!item.Key.Device.TryGetCamera(item.Key.Line, out cam))
                                continue;
                            var sampleTag = new VcaSODSampleZipFile(GetSodPath(cam));
                            if (sampleTag.Length > 0)
                                m_viprocDetectorParams.AddTag(sampleTag);
                            // The sample archive of the first camera that resolves is attached and
                            // the loop stops. A camera whose archive throws is logged, and the
                            // next one is tried.
                            break;
                        }
                        catch (Exception ex)
                        {
                            CmLog.Log(LoggingType.Warning, "ViprocModeControlManual.UpdateConfiguration: " + ex.Message);
                        }
                    }
                    m_configuration.AddContainer(m_viprocDetectorParams);
                    controls.Add(DetectorParams(m_viprocDetectorParams.Buffer));
                }
            }
            return controls;
#endregion
            
        }


        /// <summary>
        /// Sends the changed values to all selected cameras, then uploads the whole configuration
        /// buffer if the panel was changed. Every send is registered as a Handler under its value
        /// id, so the invoker can tell when all replies, successes or failures, are in. It then
        /// reports saved and reloads the layout. Without m_configuration only the direct device
        /// values are sent.
        /// </summary>
        public void SaveValues()
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;

            
            // The flag is copied and cleared before any send, so an edit made while replies are
            // pending counts as a new change.
            bool changed = m_changed;
            m_changed = false;

            var handlerDictionary = new Dictionary<string, Handler>();
            var multipleResponseInvoker = new MultipleResponseInvoker(() => {
                TabPageVideo c = tabpage;
                if (c == null)
                    return;
                c.VCAControl.OnValueSaved(null);
                c.ReloadLayout(true);
            }, handlerDictionary, tabpage);

            // Send VCA values to the camera 
            if (tabpage.DeviceValueContainer.Count == 1) //Single Camera Changes
            {
                if (m_viprocDetectorParams != null)
                {
                    VcaSODSampleZipFile sampleTag = null;
                    try
                    {
                        // A failing tag lookup is logged and treated the same as having no sample
                        // tag.
                        sampleTag = (VcaSODSampleZipFile)m_viprocDetectorParams.GetTag((uint)VcaConfiguration.Tags.SOD_DetectorParameters_Samples);
                    }
                    catch (Exception ex)
                    {
                        CmLog.Log(LoggingType.Error, "ViprocModeControlManual.SaveValues: Error get on CT configuration: " + ex.Message);
                    }
                    // With samples present, the first resolvable camera's sample folder is emptied
                    // and refilled from the archive. The tag is then removed, so the archive is
                    // not sent inside the detector parameters.
                    if (sampleTag != null)
                    {
                        foreach (var item in tabpage.DeviceValueContainer) //Delete Samples
                        {
                            Camera cam;
                            if (item.Key.Device.TryGetCamera(item.Key.Line, out cam))
                            {
                                clearSODPath(cam);
                                break;
                            }
                        }

                        foreach (var item in tabpage.DeviceValueContainer) //New samples
                        {
                            Camera cam;
                            if (item.Key.Device.TryGetCamera(item.Key.Line, out cam))
                            {
                                sampleTag.Export(GetSodPath(cam));
                                break;
                            }
                        }

                        m_viprocDetectorParams.RemoveTag((uint)VcaConfiguration.Tags.SOD_DetectorParameters_Samples);
                    }
                    else if (m_viprocDetectorParams.Length <= 8) //No Samples: remove/delete samples
                    {
                        foreach (var item in tabpage.DeviceValueContainer) //Delete Samples
                        {
                            Camera cam;
                            if (item.Key.Device.TryGetCamera(item.Key.Line, out cam))
                            {
                                clearSODPath(cam);
                                break;
                            }
                        }
                    }
                    handlerDictionary.Add(ViprocDetectorParams, new Handler(DetectorParams(m_viprocDetectorParams.Buffer), Cameras().Count()));
                    SaveCamerasValue(ViprocDetectorParams, m_viprocDetectorParams.Buffer, handlerDictionary[ViprocDetectorParams], Cameras(), multipleResponseInvoker.OnResponse);
                }
                if (m_viprocAlarmMask != null)
                {
                    var cams = new List<Camera>();
                    foreach (var item in tabpage.DeviceValueContainer)
                    {
                        Camera cam;
                        if (item.Key.Device.TryGetCamera(item.Key.Line, out cam))
                        {
                            // The alarm mask goes only to cameras whose current profile is above
                            // 0. The Handler counts only those cameras, so a camera left out does
                            // not hold up completion.
                            if (cam.Lock.CurrentProfile > 0)
                                cams.Add(cam);
                        }
                    }
                    handlerDictionary.Add(ViprocAlarmMask, new Handler(OnViprocAlarmMaskWritten, AlarmMask(m_viprocAlarmMask.Payload), cams.Count()));
                    SaveCamerasValue(ViprocAlarmMask, m_viprocAlarmMask.Payload, handlerDictionary[ViprocAlarmMask], cams, multipleResponseInvoker.OnResponse);
                }
                foreach (var item in tabpage.DeviceValueContainer)
                {
                    Camera cam;
                    if (item.Key.Device.TryGetCamera(item.Key.Line, out cam))
                    {
                        cam.Vca.Clear();
                    }
                }
            }
            // Send VCA values to the camera 
            if (m_showAggDebounceTime)
            {
                handlerDictionary.Add(ViprocAlarmAggregationTime, new Handler(OnViprocAlarmAggregationTimeWritten, m_sliderAggregationTime, Cameras().Count()));
                SaveCamerasValue(ViprocAlarmAggregationTime, m_aggregationTime, handlerDictionary[ViprocAlarmAggregationTime], Cameras(), multipleResponseInvoker.OnResponse);

                // The debounce time is written only for the motion algorithm and only after a file
                // with a motion configuration was loaded. It is sent as 0 when the configuration
                // has a script tag, otherwise as the stored value.
                if (m_comboBoxAnalysisType.ValueString == "viproc" && m_isLoaded)
                {
                    byte newDebounceTime = (m_configuration != null && m_configuration.GetScriptTag() == null) ? m_motionDebounceTime : (byte) 0;
                    
                    handlerDictionary.Add(ViprocMotionDebounceTime, new Handler(OnViprocMotionDebounceTimeWritten, MotionDebounceTime(newDebounceTime), Cameras().Count()));
                    SaveCamerasValue(ViprocMotionDebounceTime, newDebounceTime, handlerDictionary[ViprocMotionDebounceTime], Cameras(), multipleResponseInvoker.OnResponse);
                }
            }
            if (m_configuration == null)
            {
                multipleResponseInvoker.RequestsSent();
                return;
            }
            // The returned controls become the upload handler's controls, so their saved events
            // are raised only when the upload reply arrives.
            var controls = UpdateConfiguration(false);
            if (changed)
            {
                var pxTabpage = tabpage as TabPageVideo;
                if (pxTabpage.Data == null || pxTabpage.Data.ConnectionState != VcaConfigStateEnum.VcaConfigurationRdy)
                {
                    multipleResponseInvoker.RequestsSent();
                    return;
                }
                if (pxTabpage.Data.Config == null)
                {
                    multipleResponseInvoker.RequestsSent();
                    return;
                }
                try
                {
                    if (pxTabpage.Data.Config.Configuration == null)
                    {
                        multipleResponseInvoker.RequestsSent();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingType.Error, "ViprocModeControlManual.SaveValues: Error get VCA Configuration: " + ex.Message);
                    multipleResponseInvoker.RequestsSent();
                    return;
                }
                // Starts the upload handshake that VcaStateChanged completes by raising the saved
                // event.
                m_waitForUploadConfigurationDone = 1;
                try
                {
                    VcaConfigData cfg = new VcaConfigDataClass
                    {
                        Buffer = m_configuration.Buffer
                    };
                    m_configuration.ToString();
                    pxTabpage.Data.Config.Configuration = cfg;
                    handlerDictionary.Add("VCAConfig", new Handler(controls, 1));
                    pxTabpage.Data.UploadConfig(multipleResponseInvoker.OnResponse, handlerDictionary["VCAConfig"]);

                }
                #pragma warning disable CS0168
                catch (System.Exception ex)
                {
                    m_waitForUploadConfigurationDone = -1;
                    CmLog.Log(LoggingType.Error, "ViprocModeControlManual.SaveValues: Error upload VCA Configuration: " + ex.Message);
                    return;
                }
                #pragma warning restore CS0168
            }
            // Must follow every send, so completion is never judged on a partial set of handlers.
            // If all replies are already in, this call runs onDone itself.
            multipleResponseInvoker.RequestsSent();
        }

        /// <summary>
        /// Asks to save when there are unsaved edits. It returns true whenever edits existed,
        /// whether the operator chose Yes or No. It returns false when there were none, or when Yes
        /// was chosen but the data failed validation, in which case nothing is sent.
        /// </summary>
        public bool CheckValues()
        {
            bool ret = false;
            System.Windows.Forms.DialogResult result;
            if (m_changed)
            {
                ret = true;
                result = Dialogs.TopMostMessageBox.Show(FormsDynTabPage.InfoText.UnsavedChanges + "\n" + FormsDynTabPage.InfoText.DoYouWantToSave, FormsDynTabPage.InfoText.Warning, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);
                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    string message = "";
                    if (!IsValidData(ref message))
                    {
                        return false;
                    }
                    SaveValues();
                }
            }
            return ret;
        }

        /// <summary>
        /// Fails only when there are edits, exactly one camera is selected and no configuration has
        /// been parsed to hold them.
        /// </summary>
        public bool IsValidData(ref string message)
        {
            if (!m_changed)
                return true;
            if (m_configuration == null && m_parent.DeviceValueContainer.Count == 1)
                return false;

            return true;
        }

        /// <summary>
        /// Clears every value collected from the devices and the reply counters, so the next
        /// LoadValuesInitial starts from zero. It disables Apply and resets the aggregation slider.
        /// </summary>
        public void Reset()
        {
            m_changed = false;
            m_buttonScenarioApply.AlwaysDisabled = true;
            m_comboBoxViprocScene.Items.Clear();
            m_viprocDllNameList.Clear();
            m_viprocDefaultList.Clear();           
            m_vcaConfigFinished = false;
            m_waitForUploadConfigurationDone = -1;
            m_viprocAlarmMask = null;
            m_viprocDetectorParams = null;
            m_sendRequestDone = true;
            m_receivedCount = 0;
            m_valuesToReceive = 0;            
            m_sliderAggregationTime.Reset();
            // Passing 0 reruns the firmware-based show or hide decision for the slider.
            ShowAggregationSlider(0);
        }

        /// <summary>
        /// Receives one device value reply. It stores the value by id into the matching container
        /// or field and counts the reply. Ids of other values return before counting, so they never
        /// affect completion.
        /// </summary>
        public void AddValue(string id, object val, ValueOptions vo)
        {
            UInt16 numId = 0;
            uint itemsmask = 0;
            if (!RcpPlusValue.ParseControlId(id, ref itemsmask, ref numId))
                return;
            DeviceValueContainer container = null;
            DeviceValueKey valueKey = new DeviceValueKey(vo.Device, numId);
            
            var pxTabpage = m_parent;
            if (pxTabpage == null)
                return;
            pxTabpage.DeviceValueContainer.TryGetValue(valueKey, out container);
            switch (RcppUtil.ConvertValueIDTo0(id))
            {
                case (ViprocDllName):
                    if (container != null)
                    {
                        container.ViprocDllName = Convert.ToString(val);
                    }
                    break;
                case (ViprocDllNameList):
                    string dllList = Convert.ToString(val);
                    // Example: 'viproc;viproc_s2;' → 'viproc;viproc_s2', so splitting does not
                    // produce a trailing empty name.
                    if (dllList.EndsWith(";")) // trailing field separator
                        dllList = dllList.Remove(dllList.Length - 1);
                    m_viprocDllNameList.Add(dllList);
                    break;
                case (ViprocDefaultList):
                    string defaultList = Convert.ToString(val);
                    // Example: '1|2|' → '1|2'. Empty lists are dropped so a target without
                    // scenarios does not empty the intersection.
                    if (defaultList.EndsWith("|"))
                         defaultList = defaultList.Remove(defaultList.Length - 1);
                    if (defaultList != "")
                        m_viprocDefaultList.Add(defaultList);
                    break;                
                case (ViprocDetectorParams):
                    // The reply must be a byte array, or the cast throws.
                    m_viprocDetectorParams = new VcaConfiguration((byte[])val);
                    break;
                case (ViprocAlarmMask):
                    m_viprocAlarmMask = new ViprocAlarm((byte[])val);
                    break;
                case (ViprocAlarmAggregationTime):
                    // The device byte is kept as is and the slider gets a tenth of it, with
                    // integer division: 25 → '2'.
                    m_aggregationTime = Convert.ToByte(val);
                    if (m_sliderAggregationTime != null)
                    {
                        m_sliderAggregationTime.AddValue(id, Convert.ToString(m_aggregationTime / 10), vo);
                    }
                    break;
                case (ViprocMotionDebounceTime):
                    m_motionDebounceTime = Convert.ToByte(val);
                    break;
                default:
                    return;
            }

            ++m_receivedCount;
            CheckReceive();

        }
        
        /// <summary>
        /// Applies the enable state to all rows when it differs from the last applied one. Analysis
        /// type and scenario also require the type to be shown, and Apply also requires no
        /// container with scenario 255. When any camera is on profile 0, the aggregation slider is
        /// reset to 0.
        /// </summary>
        private void EnableConfiguration()
        {
            bool enabled = Enabled;
            var tabpage = m_parent;
            if (tabpage == null)
                return;
            if (lastEnabled == (enabled ? 1 : 0))
                return;
            lastEnabled = enabled ? 1 : 0;
            foreach (var ctrl in Controls)
                ctrl.AlwaysDisabled = !enabled;

            // Named for rows that should be disabled: true when the panel is disabled or the type
            // row is hidden.
            var enablerow = !enabled || !m_showAlgoType;
            m_comboBoxAnalysisType.AlwaysDisabled = enablerow;
            
            m_comboBoxScenario.AlwaysDisabled = enablerow;
            
            bool error255 = false;
            foreach (var item in tabpage.DeviceValueContainer)
            {
                if (item.Value.TemplateScenario == 255)
                {
                    error255 = true;
                    break;
                }
            }
            m_buttonScenarioApply.AlwaysDisabled = enablerow || error255;

            if (m_sliderAggregationTime != null)
            {
                bool active = true;
                foreach (var item in tabpage.DeviceValueContainer)
                {
                    Camera cam;
                    // A single camera on profile 0 is enough to reset the slider to 0 for all.
                    if (item.Key.Device.TryGetCamera(item.Key.Line, out cam) && cam.Lock.CurrentProfile == 0)
                    {
                        active = false;
                        break;
                    }
                }
                if (enabled && !active)
                {
                    m_sliderAggregationTime.Reset();
                    m_sliderAggregationTime.ValueString = "0";
                    ShowAggregationSlider(0);
                }
                m_sliderAggregationTime.AlwaysDisabled = !enabled;
            }

        }

        // App.WriteValue callback
        #region Private ValueWritten functions
        public void ValueWritten(string id, ValueOptions vo)
        {
            // Write confirmation from the application. After detector parameters are written to a
            // single camera, the analytics plugin is reloaded. After a debounce write, the stored
            // value is read back from the device for the line in the id.
            UInt16 numId = 0;
            uint itemsmask = 0;
            var pxTabpage = m_parent;
            if (pxTabpage == null)
                return;
            string cId = RcppUtil.ConvertValueToReadAndIDTo0(id);
            switch (cId)
            {   
                case (ViprocParams):
                    if (pxTabpage.DeviceValueContainer.Count == 1)
                    {
                        pxTabpage.Data.ReloadPlugin(false);
                    }
                    break;
                case (ViprocMotionDebounceTime):
                    if (!RcpPlusValue.ParseControlId(id, ref itemsmask, ref numId))
                        return;
                    pxTabpage.VCAControl.IsValueChanged = false;
                    if (vo.Device != null)
                    {
                        // The device value is looked up by its numeric id and the byte for line
                        // numId is taken.
                        RcpPlusValue deviceMotionDebounceTime = vo.Device.GetDeviceValue((ushort)0x0ACB);
                        m_motionDebounceTime = deviceMotionDebounceTime.GetByte(numId);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion
       
        #region Message Received
        /// <summary>
        /// Passes an alarm message to the alarm handler for each selected camera whose device and
        /// line match the sender.
        /// </summary>
        public void MessageReceived(IDevice device, OpCode opcode, ushort num, object val)
        {
            if (m_kill)
                return;
            if (m_alarmStateHandler != null)
            {
                TabPageVideo c = m_parent;
                if (c == null)
                    return;
                foreach (Camera cam in c.VCAControl.SharedSettings.Targets.Cameras)
                {
                    if (device == cam.Device && num == cam.ID)
                    {
                        m_alarmStateHandler.Set(opcode, val, cam);
                    }
                }
            }
        }
        #endregion

        #region Private Methods
        
        /// <summary>
        /// Finishes the initial load when every expected reply has arrived and all requests were
        /// issued. It fills scenes and scenarios, parses the configuration if not done yet, and
        /// applies the enable state. It runs its body only once per LoadValuesInitial, because the
        /// mode leaves Initial.
        /// </summary>
        private void CheckReceive()
        {
            if (m_kill)
                return;
            // Example: with 8 expected replies, the eighth AddValue makes the counts equal and the
            // load completes. Replies arriving before m_sendRequestDone is true wait for the next
            // reply.
            if (m_receivedCount == m_valuesToReceive && m_sendRequestDone == true)
            {
                m_receivedCount = 0;
                if (m_loadValuesMode == LoadValuesMode.Initial)
                {
                    m_loadValuesMode = LoadValuesMode.InitialInit;
                    InitViprocScene();
                    InitScenarioList();
                    if (!m_vcaConfigFinished)
                    {
                        LoadVcaConfig();
                    }
                    m_loadValuesMode = LoadValuesMode.Done;
                    EnableConfiguration();
                    // On dome cameras the layout table is re-enabled once loading is done.
                    if (m_parent.IsDome)
                    {
                        DynTableLayoutPanel ctrlTable = GetControl<DynTableLayoutPanel>("TABLE");
                        ctrlTable.AlwaysDisabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns no cameras once the panel has been killed, so loops over cameras become empty.
        /// </summary>
        private IEnumerable<Camera> Cameras()
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return Enumerable.Empty<Camera>();

            return tabpage.VCAControl.SharedSettings.Targets.Cameras.Cast<Camera>();
        }

       

        /// <summary>
        /// Sample folder paths in the order of the given cameras.
        /// </summary>
        private IEnumerable<string> GetSodPaths(IEnumerable<Camera> cams)
        {
            List<string> paths = new List<string>();
            foreach (Camera cam in cams)
            {
                paths.Add(GetSodPath(cam));
            }
            return paths;
        }

        private string GetSodPath(Camera cam)
        {
            return VcaSod.GetOrigPath(cam).ToString();
        }

        /// <summary>
        /// Acts only for 0. It shows the slider when at least one camera reports a firmware number
        /// below the shown limit and hides it otherwise. Non-zero values leave the visibility as it
        /// is. Callers pass either scaled or unscaled times, which agree because only zero counts.
        /// </summary>
        private void ShowAggregationSlider(int aggregationTime)
        {
            if (aggregationTime == 0) //Check supported new FW
            {
                bool show = false;
                foreach (ISubDevice cam in m_parent.VCAControl.SharedSettings.Targets.Cameras)
                {
                    if (((Camera)cam).Device.SWVersionInt < 1888)
                    {
                        show = true;
                        break;
                    }
                }
                m_sliderAggregationTime.Visible = show;
            }
        }
        /// <summary>
        /// Converts the slider value to device units by multiplying by 10, e.g. '3' → 30. A value
        /// above 25 gives more than 255, and Convert.ToByte then throws an OverflowException.
        /// </summary>
        private void OnAggregationTimeChanged(IDynControl idc)
        {
            m_changed = true;
            m_aggregationTime = Convert.ToByte(Convert.ToUInt32(m_sliderAggregationTime.ValueString) * 10);
            ShowAggregationSlider(m_aggregationTime);
            TabPageVideo c = m_parent;
            if (c == null)
                return;
            c.VCAControl.SetValueChanged();
        }

        /// <summary>
        /// Reacts to the tab page's configuration state. After a scheduled reload it reloads the
        /// page. Otherwise it marks an upload in progress, re-reads the configuration once loading
        /// is done, and finishes a pending upload handshake with the saved event.
        /// </summary>
        public void VcaStateChanged(VcaConfigStateEnum state)
        {
            if (m_init || m_kill)
                return;
            TabPageVideo c = m_parent;
            if (c == null)
                return;
            if (m_reload && state == VcaConfigStateEnum.VcaConfigurationRdy)
            {
                m_reload = false;
                c.Reload();
            }
            else
            {
                if (state == VcaConfigStateEnum.VcaConfigurationUpload)
                {
                    m_waitForUploadConfigurationDone = 0;
                }
                if (state == VcaConfigStateEnum.VcaConfigurationRdy && m_loadValuesMode == LoadValuesMode.Done)
                {
                    LoadVcaConfig();
                    if (m_waitForUploadConfigurationDone == 0)
                    {
                        m_waitForUploadConfigurationDone = -1;
                        c.VCAControl.SendEventValueSaved();
                    }
                    EnableConfiguration();
                }
                else
                {
                    EnableConfiguration();
                }
            }
        }

        /// <summary>
        /// Marks unsaved edits and tells the page its values changed.
        /// </summary>
        private void OnValueChanged()
        {
            if (m_kill)
                return;
            m_changed = true;
            TabPageVideo c = m_parent;
            if (c == null)
                return;
            c.VCAControl.SetValueChanged();
        }

        /// <summary>
        /// Writes the chosen pre-position to all cameras at once, after confirmation; it does not
        /// wait for SaveValues. On No, the previous scene is restored and nothing is sent. On
        /// success, each container's mode is recorded for the new scene, and the analysis-type
        /// enable rule is re-checked because scene 0 disables it.
        /// </summary>
        private void m_comboBoxViprocScene_SelectedIndexChanged(IDynControl control)
        {
            // The scene is written directly below, so the control is not left marked as changed
            // for the page.
            control.IsValueChanged = false;
            if (m_comboBoxViprocSceneLocked)
                return;

            if (Dialogs.TopMostMessageBox.Show(tr("Changing the pre-position will reset the analysis type and tracking parameters.") + "\n" + tr("Do you want to continue?"), tr("Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
            {
                m_comboBoxViprocScene.ValueString = m_lastScene;
                return;
            }

            int newScene;
            if (!int.TryParse(m_comboBoxViprocScene.ValueString, out newScene))
                return;

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;

            var handlerDictionary = new Dictionary<string, Handler>();
            // When every camera has replied, the combo itself raises its saved event.
            var multipleResponseInvoker = new MultipleResponseInvoker(control.SendEventValueSaved, handlerDictionary, tabpage);
            
            handlerDictionary.Add(ViprocScene, new Handler(OnViprocSceneWritten, m_comboBoxViprocScene, Cameras().Count()));
            SaveCamerasValue(ViprocScene, newScene, handlerDictionary[ViprocScene], Cameras(), multipleResponseInvoker.OnResponse);

            multipleResponseInvoker.RequestsSent();

                     

            foreach (var item in tabpage.DeviceValueContainer)
            {
                tabpage.AddViprocScene(item.Value.ViprocMode, newScene);
            }
            tabpage.CurrentScene = newScene;

            AlwaysDisabled(false);

            CheckEnableConditionAnalysisType();
        }

        /// <summary>
        /// Enables Apply once a single, non-empty scenario is selected. Mixed values across cameras
        /// leave it as it is.
        /// </summary>
        private void m_comboBoxScenario_SelectedIndexChanged(IDynControl control)
        {
            if (m_kill)
                return;
            if (m_comboBoxScenario.MultipleValue)
                return;
            if (m_comboBoxScenario.ValueString.Length == 0)
                return;
            if (m_comboBoxScenario.ValueString.Length > 0)
            {
                m_buttonScenarioApply.AlwaysDisabled = !Enabled;
            }
            m_comboBoxScenario.IsValueChanged = false;
        }

        /// <summary>
        /// Keeps at most the first 8 characters, e.g. 'viproc_s_perimeter' → 'viproc_s'. Null or
        /// empty is returned unchanged.
        /// </summary>
        private string Truncate8(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            if (s.Length > 8)
                return s.Substring(0, 8);
            return s;
        }

        /// <summary>
        /// Handles a new analysis type. Without IVA packs the plain handler is used. With them, two
        /// names with the same 8-character prefix only switch the subtype inside the parsed
        /// configuration and save it. A different prefix writes the new algorithm to the affected
        /// cameras, and the subtype is applied after they reload.
        /// </summary>
        private void m_comboBoxAnalysisType_SelectedIndexChanged(IDynControl control)
        {
            if (m_kill)
                return;

            if (!m_hasIVAPacks)
            {
                m_comboBoxViprocDllName_SelectedIndexChanged(control);
            }
            else
            {
                if (m_comboBoxViprocDllNameLocked)
                    return;

                if (m_comboBoxAnalysisType.MultipleValue)
                    return;
                if (m_comboBoxAnalysisType.ValueString.Length == 0)
                    return;

                string newAnalyticsType = m_comboBoxAnalysisType.ValueString;
                if (newAnalyticsType == null)
                {
                    return;
                }
                bool changed = false;
                if (m_lastAnalysisType == newAnalyticsType)
                    return;

                // Two warning levels: a change of the 8-character family, e.g. 'viproc' →
                // 'viproc_s_traffic', warns about motion, tasks and tamper. A change of subtype
                // inside a family, e.g. 'viproc_s_perimeter' → 'viproc_s_traffic', warns only
                // about tasks.
                if (m_lastAnalysisType != "" && Truncate8(m_lastAnalysisType) != Truncate8(newAnalyticsType))
                {
                    if (Dialogs.TopMostMessageBox.Show(tr("Changing analysis type resets motion, tasks and tamper parameters.") + "\n" + tr("Do you want to continue?"), tr("Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
                    {
                        newAnalyticsType = m_lastAnalysisType;
                        m_comboBoxAnalysisType.ValueString = newAnalyticsType;
                        return;
                    }
                }
                else if (m_lastAnalysisType != "" && m_lastAnalysisType != newAnalyticsType)
                { 
                    if (Dialogs.TopMostMessageBox.Show(tr("Changing analysis type resets the tasks settings.") + "\n" + tr("Do you want to continue?"), tr("Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
                    {
                        newAnalyticsType = m_lastAnalysisType;
                        m_comboBoxAnalysisType.ValueString = newAnalyticsType;
                        return;
                    }
                }

                m_lastAnalysisType = newAnalyticsType;
                TabPageVideo tabpage = m_parent;
                if (tabpage == null)
                    return;

                var cams = new List<Camera>();
                foreach (var item in tabpage.DeviceValueContainer)
                {
                    // Only containers whose family differs are rewritten; they get the 8-character
                    // family name and scenario 255.
                    if (Truncate8(item.Value.ViprocDllName) != Truncate8(newAnalyticsType))
                    {
                        item.Value.ViprocDllName = Truncate8(newAnalyticsType);
                        item.Value.TemplateScenario = 255;
                        Camera cam;
                        if (item.Key.Device.TryGetCamera(item.Key.Line, out cam))
                        {
                            cams.Add(cam);
                            changed = true;
                        }
                    }
                }
                // Cleared first, so a stale pending type is not applied when no camera changes
                // family.
                tabpage.CurrentAnalysisType = "";
                if (changed)
                {
                    // Kept on the tab page so LoadVcaConfig can apply the subtype after the
                    // algorithm write and device reload.
                    tabpage.CurrentAnalysisType = newAnalyticsType;
                    SetDefaultVcaConfiguration(control, cams, newAnalyticsType);
                }
                else
                {
                    SetIVAPro(tabpage, newAnalyticsType);
                    InitDetectorType();
                    SaveValues();
                }
            }
        }
        /// <summary>
        /// Stores the chosen tracking mode in the configuration's tracking tag and marks the panel
        /// changed; the device is updated on the next save. When uncalibrated, 3D choices are
        /// stored as a 2D mode, e.g. 5 → 6, 16 → 15, 2 or 3 → 1, 14 → 10.
        /// </summary>
        private void m_comboBoxTrackingParameter_SelectedIndexChanged(IDynControl control)
        {
            if (m_kill)
                return;
            if (m_comboBoxViprocDllNameLocked)
                return;
            if (m_comboBoxTrackingParameter.MultipleValue)
                return;
            if (m_comboBoxTrackingParameter.ValueString.Length == 0)
                return;

            string newTrackingParameter = m_comboBoxTrackingParameter.ValueString;
            if (newTrackingParameter == null)
            {
                return;
            }
            if (m_lastTrackingMode != null && m_lastTrackingMode == newTrackingParameter)
                return;
            m_lastTrackingMode = newTrackingParameter;

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;

            byte trackingMode;
            if (!Byte.TryParse(newTrackingParameter, out trackingMode))
                return;
            // m_configuration must already be parsed here. Tag 70 is looked up under the
            // configuration's id, and a missing tag leaves the change unsaved.
            var trackingSettings = (m_configuration.GetTag(70, m_configuration.Id) as VcaTrackingSettings);
            if (trackingSettings != null)
            {
                if (!m_configuration.IsCalibrated)
                {
                    switch (trackingMode)
                    {
                        case 5:
                            if (!m_configuration.IsCalibrated)
                            { trackingMode = 6; }
                            break;
                        case 16:
                            if (!m_configuration.IsCalibrated)
                            { trackingMode = 15; }
                            break;
                        case 2:
                        case 3:
                            if (!m_configuration.IsCalibrated)
                            { trackingMode = 1; }
                            break;
                        case 14:
                            if (!m_configuration.IsCalibrated)
                            { trackingMode = 10; }
                            break;
                        default:
                            break;
                    }
                }
                trackingSettings.TrackingMode = trackingMode;
                m_configuration.InsertTag(trackingSettings, m_configuration.Id);
                tabpage.m_trackingMode = null;
                m_changed = true;
                tabpage.VCAControl.SetValueChanged();
            }
        }

        /// <summary>
        /// Analysis-type handler used without IVA packs. After confirmation, every container is set
        /// to the new algorithm with scenario 255, and the defaults are written to all resolved
        /// cameras.
        /// </summary>
        private void m_comboBoxViprocDllName_SelectedIndexChanged(IDynControl control)     
        {
           if (m_kill)
                return;
            
            if (m_comboBoxViprocDllNameLocked)
               return;

            if (m_comboBoxAnalysisType.MultipleValue)
                return;
            if (m_comboBoxAnalysisType.ValueString.Length == 0)
                return;
           
            string newAnalyticsType = m_comboBoxAnalysisType.ValueString;
            if (newAnalyticsType == null)
            {
                return;
            }
            if (m_lastAnalysisType == newAnalyticsType)
                return;
            if (m_lastAnalysisType != "")
            {
                if (Dialogs.TopMostMessageBox.Show(tr("Changing analysis type resets motion and tamper parameters.") + "\n" + tr("Do you want to continue?"), tr("Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
                {
                    newAnalyticsType = m_lastAnalysisType;
                    m_comboBoxAnalysisType.ValueString = newAnalyticsType;
                    return;
                }
            }
            
            m_lastAnalysisType = newAnalyticsType;
            m_lastAnalysisType = newAnalyticsType;
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;
            
            var cams = new List<Camera>();            
            foreach (var item in tabpage.DeviceValueContainer)
            {
                item.Value.ViprocDllName = newAnalyticsType;
                item.Value.TemplateScenario = 255;
                Camera cam;
                if (item.Key.Device.TryGetCamera(item.Key.Line, out cam))
                {
                    cams.Add(cam);
                }
            }

            SetDefaultVcaConfiguration(control, cams, newAnalyticsType);
        }
        
        /// <summary>
        /// After confirmation, writes the selected scenario to every resolved camera. On success
        /// the page reloads; on failure the operator is told why and the scenario is set back to
        /// 255.
        /// </summary>
        private void m_buttonScenarioApply_Click(IDynControl idc)
        {
            if (Dialogs.TopMostMessageBox.Show(tr("Configuration of the Video Content Analysis (VCA) will be reset to scenario defaults.") + "\n" + tr("The changes will be lost.") + "\n" + tr("Click 'Yes' to continue."), tr("Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
                return;

            var val = m_comboBoxScenario.ValueString;
            byte scenario = 0;
            // A value that does not parse as a byte leaves scenario 0.
            Byte.TryParse(m_comboBoxScenario.ValueString, out scenario);


            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;

            var cams = new List<Camera>();
            foreach (var item in tabpage.DeviceValueContainer)
            {
                Camera cam;
                if (item.Key.Device.TryGetCamera(item.Key.Line, out cam))
                {
                    cams.Add(cam);
                    item.Value.TemplateScenario = scenario;
                }
            }
            var handlerDictionary = new Dictionary<string, Handler>();
            var multipleResponseInvoker = new MultipleResponseInvoker(null, handlerDictionary, tabpage);

            // This handler has both a success and an error callback, so one failed camera leads to
            // OnScenarioRWError instead of the page's generic write error.
            handlerDictionary.Add(ViprocDefault, new Handler(OnScenarioWritten, OnScenarioRWError, new IDynControl[] { m_comboBoxScenario, idc }, cams.Count()));
            SaveCamerasValue(ViprocDefault, scenario, handlerDictionary[ViprocDefault], cams, multipleResponseInvoker.OnResponse);

            multipleResponseInvoker.RequestsSent();
            
        }

        /// <summary>
        /// Reports a scenario write failure with a reason chosen from vo.Status. It then marks that
        /// camera's container as having no scenario and reloads the page.
        /// </summary>
        private void OnScenarioRWError(string id, object value, ValueOptions vo)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;
            UInt16 numId = 0;
            uint itemsmask = 0;
            if (!RcpPlusValue.ParseControlId(id, ref itemsmask, ref numId))
                return;                                    
            DeviceValueContainer container = null;
            if (numId == 0)
                numId = 1;
            DeviceValueKey valueKey = new DeviceValueKey(vo.Device, numId);
            tabpage.DeviceValueContainer.TryGetValue(valueKey, out container);
            if (container == null)
                return;               
            string s = tr("The choosen scenario was not applied to your profile.") + " ";
            // Three status codes get their own message, and every other status uses the device
            // library's error text.
            if (vo.Status == 0xF001)
            {
                s = s + tr("Scenario is not available.");
            }
            else if (vo.Status == 0xF002)
            {
                s = s + tr("Go to General > Camera Calibration to set mounting position. Then try again.");                
            }
            else if (vo.Status == 0xF0F0)
            {
                s = s + tr("Internal error.");
            }
            else
            {
                s = s + RcppDevice.GetErrorString(vo.Status);
            }

            Dialogs.TopMostMessageBox.Show(s + "\n" + tr("Click 'OK' to continue."), tr("Warning"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            container.TemplateScenario = 255;
            tabpage.Reload();
        }

        private void OnScenarioWritten(string id, object value, ValueOptions vo)
        { 
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;            
            tabpage.Reload();
            return;
        }

        /// <summary>
        /// After a scene write, reloads the layout and locks the page until the device reports the
        /// scene reached. The handler is removed before it is added, so repeated writes never
        /// subscribe it twice.
        /// </summary>
        private void OnViprocSceneWritten(string id, object val, ValueOptions vo)
        {
            TabPageVideo c = m_parent;
            if (c == null)
                return;
            c.ReloadLayout(true);

            c.LockControl(true);

            if (m_bicomConsumer != null)
            {
                m_bicomConsumer.prePositionChanged -= OnPrePositionChange;
                m_bicomConsumer.prePositionChanged += OnPrePositionChange;
            }
        }

        /// <summary>
        /// One-shot reaction to a pre-position being reached, for any pre-position number. It
        /// unsubscribes, unlocks the page, reloads the plugin and reloads the page.
        /// </summary>
        private void OnPrePositionChange(int obj)
        {
            if(m_bicomConsumer != null)
            m_bicomConsumer.prePositionChanged -= OnPrePositionChange;
            
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;

            tabpage.LockControl(false);
            tabpage.Data.ReloadPlugin(false);
            tabpage.Reload();
        }


        /// <summary>
        /// Issues one write per camera with the same tag. The Handler passed as tag therefore has
        /// to be created with a count that matches the number of cameras.
        /// </summary>
        public void SaveCamerasValue(string id, object val, object tag, IEnumerable<Camera> cameras, Device.ValueResponseEvent response)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;
            foreach (Camera cam in cameras)
            {
                tabpage.VCAControl.SaveValue(id, val, tag, response, cam);
            }
        }

        /// <summary>
        /// After confirmation, writes factory defaults to every resolved camera, keeping each
        /// camera's algorithm. It marks their scenarios unset, refreshes the scenario list, clears
        /// the page name and marks the page unchanged.
        /// </summary>
        private void m_buttonDefault_Click(IDynControl control)
        {
            if (Dialogs.TopMostMessageBox.Show(tr("Configuration of the Video Content Analysis (VCA) will be reset to factory defaults.") + "\n" + tr("The changes will be lost.") + "\n" + tr("Click 'Yes' to continue."), tr("Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
                return;

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;

            var cams = new List<Camera>();
            foreach (var item in tabpage.DeviceValueContainer)
            {
                IDevice device = item.Key.Device;
                Camera cam;
                if (device != null && device.TryGetCamera(item.Key.Line, out cam))
                {
                    item.Value.TemplateScenario = 255;
                    cams.Add(cam);
                }
            }

            SetDefaultVcaConfiguration(control, cams, "");
            UpdateScenarioList();
            tabpage.ChangeName("");
            if (tabpage.VCAControl != null)
                tabpage.VCAControl.SetValueNotChanged();
        }

        /// <summary>
        /// After an aggregation write, reads the device's value back for the line in the id and
        /// shows a tenth of it on the slider.
        /// </summary>
        private void OnViprocAlarmAggregationTimeWritten(string id, object value, ValueOptions vo)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;
            UInt16 numId = 0;
            uint itemsmask = 0;
            if (!RcpPlusValue.ParseControlId(id, ref itemsmask, ref numId))
                return;
            tabpage.VCAControl.IsValueChanged = false;
            if (vo.Device != null)
            {
                RcpPlusValue deviceAggregationTime = vo.Device.GetDeviceValue((ushort)0x0ACA);
                m_aggregationTime = deviceAggregationTime.GetByte(numId);
                m_sliderAggregationTime.ValueString = Convert.ToString(m_aggregationTime / 10);
            }
        }

        private void OnViprocMotionDebounceTimeWritten(string id, object value, ValueOptions vo)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;
            UInt16 numId = 0;
            uint itemsmask = 0;
            if (!RcpPlusValue.ParseControlId(id, ref itemsmask, ref numId))
                return;
            tabpage.VCAControl.IsValueChanged = false;
            if (vo.Device != null)
            {
                RcpPlusValue deviceMotionDebounceTime = vo.Device.GetDeviceValue((ushort)0x0ACB);
                m_motionDebounceTime = deviceMotionDebounceTime.GetByte(numId);
            }
        }

        private void OnViprocDllNameWritten(string id, object value, ValueOptions vo)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;
            tabpage.Reload();
        }

        /// <summary>
        /// After an alarm mask write, replaces the stored mask with the device's value for that
        /// line, ignoring empty or missing readbacks.
        /// </summary>
        private void OnViprocAlarmMaskWritten(string id, object value, ValueOptions vo)
        {
            if (m_parent == null)
                return;
            UInt16 numId = 0;
            uint itemsmask = 0;
            if (!RcpPlusValue.ParseControlId(id, ref itemsmask, ref numId))
                return;
            if (vo.Device != null)
            {
                RcpPlusValue deviceAlarmMask = vo.Device.GetDeviceValue((ushort)0x0A23);
                if (deviceAlarmMask != null)
                {
                    byte[] mask = deviceAlarmMask.GetByteArray(numId);
                    if (mask != null && mask.Length != 0)
                        m_viprocAlarmMask = new ViprocAlarm(mask);
                }
            }
        }

        /// <summary>
        /// Detector parameter writes reload the analytics plugin only when a single camera is
        /// selected.
        /// </summary>
        private void OnViprocParamsWritten(string id, object value, ValueOptions vo)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;
            if (tabpage.DeviceValueContainer.Count == 1)
            {
                tabpage.Data.ReloadPlugin(false);
            }
        }

        /// <summary>
        /// Counts the replies for one value id across all cameras it was sent to. It keeps the last
        /// reply's details, so one callback, and the controls' saved events, can run once every
        /// camera has answered.
        /// </summary>
        sealed class Handler
        {
            public Device.ValueResponseEvent response;
            public Device.ValueResponseEvent error;
            public IEnumerable<IDynControl> controls;
            public int requestCount;
            public int currentCount;
            public int errorCount;
            TabPageVideo parent;
            string id;
            object val;
            ValueOptions vo;

            /// <summary>
            /// The control lists are copied with ToList, so later changes to the caller's list are
            /// not seen.
            /// </summary>
            public Handler(IEnumerable<IDynControl> controls, int requestCount)
            {
                this.controls = controls.ToList();
                this.requestCount = requestCount;
            }
            public Handler(IDynControl control, int requestCount)
            {
                this.controls = new[] { control };
                this.requestCount = requestCount;
            }
            public Handler(Device.ValueResponseEvent response, Device.ValueResponseEvent error, IEnumerable<IDynControl> controls, int requestCount)
            {
                this.response = response;
                this.error = error;
                this.controls = controls.ToList();
                this.requestCount = requestCount;
            }
            public Handler(Device.ValueResponseEvent response, IDynControl control, int requestCount)
            {
                this.response = response;
                this.controls = new[] { control };
                this.requestCount = requestCount;
            }
            /// <summary>
            /// True once successes plus failures reach the expected count. A count of 0 is done
            /// before any reply arrives.
            /// </summary>
            public bool IsDone()
            {
                return errorCount + currentCount == requestCount;
            }

            /// <summary>
            /// Returns true so that All goes on to visit every control instead of stopping.
            /// </summary>
            bool SendSaved(IDynControl c)
            {
                c.SendEventValueSaved();
                return true;
            }

            public void OnSuccess(TabPageVideo parent, string id, object val, ValueOptions vo)
            {
                this.parent = parent;
                this.id = id;
                this.val = val;
                this.vo = vo;
                ++currentCount;
            }
            /// <summary>
            /// All successful: the response callback runs once and every control raises its saved
            /// event. Some failures: the error callback runs, or, without one, the page shows the
            /// last reply's error message. The callback is cleared afterwards, so a repeated call
            /// does not run it twice.
            /// </summary>
            public void SendResponse()
            {
                if (currentCount == requestCount)
                {
                    if (response != null)
                    {
                        response?.Invoke(id, val, vo);
                        response = null;
                    }
                    controls?.All(SendSaved);
                }
                else if (errorCount + currentCount == requestCount)
                {
                    if (error != null)
                        error?.Invoke(id, val, vo);
                    else
                        parent?.OnWriteError(vo.ErrorMessage);
                    error = null;
                }
            }
            public void OnFailure(TabPageVideo parent, string id, object val, ValueOptions vo)
            {
                this.parent = parent;
                this.id = id;
                this.val = val;
                this.vo = vo;
                ++errorCount;
            }
        }
        /// <summary>
        /// Gathers replies for a set of Handlers and runs the completion work once, after every
        /// request has been issued and every Handler is done.
        /// </summary>
        sealed class MultipleResponseInvoker
        {
            TabPageVideo parent;
            Dictionary<string, Handler> handlers;
            Action onDone;
            bool requestsSent;
            bool isSave;
            public MultipleResponseInvoker(Action onDone, Dictionary<string, Handler> handlers, TabPageVideo parent, bool isSave = true)
            {
                this.onDone = onDone;
                this.parent = parent;
                this.handlers = handlers;
                this.isSave = isSave;
            }
            /// <summary>
            /// Marshals to the parent's UI thread and marks the request phase as over. If every
            /// Handler is already done, only onDone runs here; the per-handler SendResponse calls
            /// happen in OnResponse.
            /// </summary>
            public void RequestsSent()
            {
                if (parent==null|| parent.VCAControl == null || parent.VCAControl.Info.IDynParentControl == null)
                    return;
                if (parent.VCAControl.Info.IDynParentControl.Sync.InvokeRequired)
                {
                    parent.VCAControl.Info.IDynParentControl.Sync.BeginInvoke(new Action(RequestsSent), null);
                    return;
                }
                requestsSent = true;
                if (handlers.Values.All(h => h.IsDone()))
                {
                    onDone?.Invoke();
                    onDone = null;
                }
            }
            /// <summary>
            /// Marshals to the UI thread, ignores replies while the page is frozen, and routes each
            /// reply to the Handler carried in vo.Tag. Once requests are sent and all Handlers are
            /// done, it optionally resets the cameras' VCA configuration and recreates the
            /// dependent tab pages. After that it runs onDone and every Handler's SendResponse.
            /// </summary>
            public void OnResponse(string id, object val, ValueOptions vo)
            {
                if (parent == null || parent.VCAControl == null || parent.VCAControl.Info.IDynParentControl == null)
                    return;
                if (parent.VCAControl.Info.IDynParentControl.Sync.InvokeRequired)
                {
                    parent.VCAControl.Info.IDynParentControl.Sync.BeginInvoke(new Device.ValueResponseEvent(OnResponse), new object[] { id, val, vo });
                    return;
                }

                TabPageVideo tab = this.parent;
                if (tab == null)
                    return;

                if (tab.VCAControl.State == ControlState.Freeze)
                    return;

                Handler handler = vo.Tag as Handler;
                if (handler == null)
                    return;
                if (vo.Error)
                    handler.OnFailure(tab, id, val, vo);
                else
                    handler.OnSuccess(tab, id, val, vo);
                if (this.requestsSent)
                {
                    if (handlers.Values.All(h => h.IsDone()))
                    {
                        if (isSave == true)
                        {
                            // For saves, every camera in the resource view drops its cached VCA
                            // configuration, so the recreated pages read it fresh.
                            tab.VCAControl.Info.IDynParentControl.IResourceView.Targets.Cameras.ForEach(c => (c as Camera)?.VcaConfigReset());
                            
                        }

                        tab.VCAControl.Info.IDynParentControl.DynTabControl.RecreateTabPage(new string[]{ "/Analytics/Profile/*/Tamper", "/Analytics/Profile/*/Metadata"},new Action(
                            delegate ()
                            {
                                onDone?.Invoke();
                                onDone = null;
                                foreach (var key in handlers.Keys)
                                    handlers[key].SendResponse();
                            }));
                    }
                }
            }
        }

        /// <summary>
        /// Applies an IVA subtype given as 'viproc_s_&lt;subtype&gt;'. It sets the subtype's
        /// tracking mode and its default task script in m_configuration and marks the panel
        /// changed. Names not in three parts with 's' in the middle, or an unparsed configuration,
        /// change nothing.
        /// </summary>
        private void SetIVAPro(TabPageVideo tabpage, string dllname)
        {
            if (tabpage == null)
                return;
            if(!string.IsNullOrEmpty(dllname))
            {
                // Example: 'viproc_s_traffic' splits into ['viproc', 's', 'traffic'], and
                // 'traffic' selects the case.
                string[] s = dllname.Split('_'); // viproc_s_perimeter
                var taskString = "";
                if (m_configuration != null && s.Length == 3 && s[1] == "s")
                {
                    switch (s[2])
                    {
                        case "build":
                            tabpage.m_trackingMode = (byte)VcaTrackingSettings.TrackingModeTypes.ALARM_AT_OBJECTORIENTED_MODE_MOVING;
                            taskString = "\n//@Task T:1 V:0 I:1 \"" + tr("Detect moving objects") + "\" {\n//[4.a=c:1;2.a=(m:1);]\nObjectState #32 := !IsStationary;\nexternal ObjectState #1 :=  ObjectState #32;\nexternal Event #1 := OnSet ObjectState #1;\n//@}\n";
                            break;
                        case "perimeter":
                            tabpage.m_trackingMode = (byte)VcaTrackingSettings.TrackingModeTypes.TRACKING_MODE_PERIMETER_2D;
                            taskString = "\n//@Task T:1 V:0 I:1 \"" + tr("Detect moving objects") + "\" {\n//[4.a=c:1;2.a=(m:1);]\nObjectState #32 := !IsStationary;\nexternal ObjectState #1 :=  ObjectState #32;\nexternal Event #1 := OnSet ObjectState #1;\n//@}\n";
                            break;
                        case "traffic":
                            tabpage.m_trackingMode = (byte)VcaTrackingSettings.TrackingModeTypes.TRACKING_MODE_TRAFFIC_2D;
                            taskString = "\n//@Task T:1 V:0 I:1 \"" + tr("Detect moving objects") + "\" {\n//[4.a=c:1;2.a=(m:1);]\nObjectState #32 := !IsStationary;\nexternal ObjectState #1 :=  ObjectState #32;\nexternal Event #1 := OnSet ObjectState #1;\n//@}\n";
                            break;
                        case "lite":
                            tabpage.m_trackingMode = (byte)VcaTrackingSettings.TrackingModeTypes.TRACKING_MODE_LIGHT_2D;
                            taskString = "\n//@Task T:1 V:0 I:1 \"" + tr("Detect moving objects") + "\" {\n//[4.a=c:1;2.a=(m:1);]\nObjectState #32 := !IsStationary;\nexternal ObjectState #1 :=  ObjectState #32;\nexternal Event #1 := OnSet ObjectState #1;\n//@}\n";
                            break;
                        case "weapon":
                            tabpage.m_trackingMode = (byte)VcaTrackingSettings.TrackingModeTypes.TRACKING_MODE_WEAPON_DETECTION_2D;
                            // The gun-detection script depends on whether remote gun verification
                            // is reported; PPE further below depends on m_fw940103.
                            if (DynLayoutTools.GPV_vcaHasRemoteGunVerification(null, tabpage.m_parent.Info.IDynParentControl.IResourceView, "") == "True")
                            {
                                // for the new algo
                                taskString = "Attributes := { verifiedGun(9) { invisible(0) yes(1) no(2) } };\n//@Task T:1 V:0 I:1 \"" + tr("Detect gun in hand") + "\" {\n//[1.b=1;1.f=32;7.a=C:1548|;]\nObjectState #32 := HasClass( Weapon );\nexternal ObjectState #1 :=  ObjectState #32;\nexternal Event #1 := OnSet ObjectState #1;\n//@}\n" +
                                             "//@Task T:22 V:0 I:2 \"" + tr("Verified gun in hand") + "\" {\n//[1.b=2;1.f=31;2.a=c:9:1;]\nAttributeDetector #31 := { verifiedGun( yes ) MinConfidence(10) Samples(1) };\nexternal Event #2 := DetectedAttribute #31;\n//@}";
                            }
                            else
                            {
                                // for the old algo
                                taskString = "\n//@Task T:1 V:0 I:1 \"" + tr("Detect gun in hand") + "\" {\n//[7.a=(C:1548|);]\nObjectState #32 := HasClass( Weapon );\nexternal ObjectState #1 :=  ObjectState #32;\nexternal Event #1 := OnSet ObjectState #1;\n//@}\n";
                            }
                            break;
                        case "ppe":
                            tabpage.m_trackingMode = (byte)VcaTrackingSettings.TrackingModeTypes.TRACKING_MODE_PPE_2D;
                            // Yellow
                            if (m_fw940103 == false)
                            {
                                // for the old algo
                                taskString = "\nCategoryGroup #1 := { yes(2) no(7) };\nCategoryGroup #2 := { invisible(0) yes(1) no(2) };\nAttributes := { hardHat(36) CategoryGroup #1 safetyVest(49) CategoryGroup #2 };\n\n//@Task T:20 V:0 I:1 \"" + tr("PPE monitoring") + "\" {\n//[1.b=1;1.f=32;13.a=c:36:2|49:1|;]\nAttributeDetector #32 := { not hardHat(yes) safetyVest(yes) MinConfidence(50) Samples(1) };\nexternal Event #1 := DetectedAttribute #32;\n//@}\n";
                            }
                            else
                            {
                                // for the new algo
                                taskString = "\nCategoryGroup #1 := { yes(2) no(7) };\nCategoryGroup #2 := { invisible(0) yes(1) no(2) };\nAttributes := { hardHat(36) CategoryGroup #1 safetyVest(49) CategoryGroup #2 };\n\n//@Task T:20 V:0 I:1 \"" + tr("PPE monitoring") + "\" {\n//[1.b=1;1.f=32;13.a=c:36:2|49:1|;]\nAttributeDetector #32 := { not hardHat(yes) safetyVest(yes) ," + " MinConfidence(50) Samples(1) };\nexternal ObjectState #1 := AttributeState #32;\nexternal Event #1 := DetectedAttribute #32;\n//@}\n";
                            }
                            break;
                        case "appearance":
                            tabpage.m_trackingMode = (byte)VcaTrackingSettings.TrackingModeTypes.TRACKING_MODE_OBJ_SEARCH_2D;
                            taskString = "\n//@Task T:1 V:0 I:1 \"" + tr("Detect moving objects") + "\" {\n//[4.a=c:1;2.a=(m:1);]\nObjectState #32 := !IsStationary;\nexternal ObjectState #1 :=  ObjectState #32;\nexternal Event #1 := OnSet ObjectState #1;\n//@}\n";
                            break;
                        case "tunnel":
                            tabpage.m_trackingMode = (byte)VcaTrackingSettings.TrackingModeTypes.TRACKING_MODE_TUNNEL_2D;
                            taskString = "\n//@Task T:1 V:0 I:1 \"" + tr("Detect moving objects") + "\" {\n//[4.a=c:1;2.a=(m:1);]\nObjectState #32 := !IsStationary;\nexternal ObjectState #1 :=  ObjectState #32;\nexternal Event #1 := OnSet ObjectState #1;\n//@}\n";
                            break;
                    }
                    // An unknown subtype leaves the script unchanged.
                    if(taskString != "")
                        m_configuration.SetScript(taskString);
                    // The new settings object has only the tracking mode assigned here; every
                    // other field keeps the type's default.
                    VcaTrackingSettings trackingSettings = new VcaTrackingSettings();
                    if (tabpage.m_trackingMode != null)
                    {
                        trackingSettings.TrackingMode = (byte)tabpage.m_trackingMode;
                        m_configuration.InsertTag(trackingSettings, m_configuration.Id);
                    }
                    tabpage.m_trackingMode = null;
                    m_changed = true;
                }
            }
        }

        /// <summary>
        /// Writes default values to the given cameras: the algorithm name when dllname is given,
        /// zero aggregation and debounce, the default alarm mask, the default detector parameters,
        /// and zeroed operator and plugin parameters. The tab page's configuration data is then
        /// reset. With an empty dllname the algorithm stays as it is, and onDone raises no saved
        /// event.
        /// </summary>
        private void SetDefaultVcaConfiguration(IDynControl control, List<Camera> cameras, string dllname = "")
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
                return;

            var handlerDictionary = new Dictionary<string, Handler>();
            var multipleResponseInvoker = new MultipleResponseInvoker(() =>
            {
                if(!string.IsNullOrEmpty(dllname))
                    control.SendEventValueSaved();
            }, handlerDictionary, tabpage);
            

            // A freshly constructed mask supplies the default alarm mask bytes.
            var cfg = new VcaConfigAlarmBitMask();

            if (!string.IsNullOrEmpty(dllname))
            {
                // The cameras' cached algorithm is updated before the write, so it does not wait
                // for the reply.
                cameras.ForEach(c => c.VCAAlgorithm = dllname);
                handlerDictionary.Add(ViprocDllName, new Handler(OnViprocDllNameWritten, m_comboBoxAnalysisType, cameras.Count()));
                SaveCamerasValue(ViprocDllName, dllname, handlerDictionary[ViprocDllName], cameras, multipleResponseInvoker.OnResponse);
            }

            if (m_showAggDebounceTime)
            {
                m_sliderAggregationTime.Reset();
                handlerDictionary.Add(ViprocAlarmAggregationTime, new Handler(OnViprocAlarmAggregationTimeWritten, m_sliderAggregationTime, cameras.Count()));
                SaveCamerasValue(ViprocAlarmAggregationTime, Convert.ToByte(0), handlerDictionary[ViprocAlarmAggregationTime], cameras, multipleResponseInvoker.OnResponse);
                if(m_comboBoxAnalysisType.ValueString == null)
                    return;
                if (dllname == "viproc" || ((m_comboBoxAnalysisType != null) && !string.IsNullOrEmpty(m_comboBoxAnalysisType.ValueString) && m_comboBoxAnalysisType.ValueString == "viproc"))
                {
                    handlerDictionary.Add(ViprocMotionDebounceTime, new Handler(OnViprocMotionDebounceTimeWritten, MotionDebounceTime(0), cameras.Count()));
                    SaveCamerasValue(ViprocMotionDebounceTime, Convert.ToByte(0), handlerDictionary[ViprocMotionDebounceTime], cameras, multipleResponseInvoker.OnResponse);
                }
            }

            // Only cameras on a profile above 0 get the alarm mask and detector defaults. This
            // Where is evaluated again on each Count and enumeration.
            var alarmMaskCameras = cameras.Where(c => c.Lock.CurrentProfile > 0);
            if (alarmMaskCameras.Count() > 0)
            {
                handlerDictionary.Add(ViprocAlarmMask, new Handler(OnViprocAlarmMaskWritten, AlarmMask(cfg.Mask), alarmMaskCameras.Count()));
                SaveCamerasValue(ViprocAlarmMask, cfg.Mask, handlerDictionary[ViprocAlarmMask], alarmMaskCameras, multipleResponseInvoker.OnResponse);

                // Detector defaults go only to those cameras whose capabilities report detection
                // support and whose video is not thermal. Sample folders are then deleted for
                // every camera in the list.
                var DetectorParamsCameras = alarmMaskCameras.Where(c => c.Device.Capabilities.TryGetRcpp(out var caps) && caps.SodDetectionAvailable && !c.IsThermalVideo);
                if (DetectorParamsCameras.Count() > 0 )
                {
                    var payload = new byte[] { 2, 0, 0, 1, 0, 0, 0, 0 };
                    handlerDictionary.Add(ViprocDetectorParams, new Handler(DetectorParams(payload), DetectorParamsCameras.Count()));
                    SaveCamerasValue(ViprocDetectorParams, payload, handlerDictionary[ViprocDetectorParams], DetectorParamsCameras, multipleResponseInvoker.OnResponse);
                    clearSODPath(cameras);
                }

            }

            // Operator and plugin parameters are both reset to 10 zero bytes.
            handlerDictionary.Add(VcdOperatorParams, new Handler(OperatorParams(new byte[0x0A]), cameras.Count()));
            SaveCamerasValue(VcdOperatorParams, new byte[0x0A], handlerDictionary[VcdOperatorParams], cameras, multipleResponseInvoker.OnResponse);

            handlerDictionary.Add(ViprocParams, new Handler(OnViprocParamsWritten, ViprocParamsCtrl(new byte[0x0A]), cameras.Count()));
            SaveCamerasValue(ViprocParams, new byte[0x0A], handlerDictionary[ViprocParams], cameras, multipleResponseInvoker.OnResponse);

            tabpage.Data.Reset();

            multipleResponseInvoker.RequestsSent();
        }

        private void clearSODPath(IEnumerable<Camera> cameras)
        {
            foreach (Camera cam in cameras)
            {
                clearSODPath(cam);
            }
        }

        /// <summary>
        /// Deletes the camera's sample folder recursively. Any error is only logged at debug level,
        /// so a locked folder does not stop the caller.
        /// </summary>
        private void clearSODPath(Camera cam)
        {
            var camPath = GetSodPath(cam);
            try
            {
                if (System.IO.Directory.Exists(camPath))
                {
                    System.IO.Directory.Delete(camPath, true);
                }
            }
            catch (Exception ex)
            {
                global::Britetec.Util.Logger.LogDebug("Warning DeleteSamplePath: " + camPath + ":" + ex.Message);
            }
        }

        /// <summary>
        /// Loads a configuration file. With one camera it checks the version, may ask which parts
        /// to merge, installs the file buffer as the tab page's configuration and marks the panel
        /// changed, so the next save uploads it; if installing fails, the previous buffer is put
        /// back. With several cameras it writes the file's parts directly to every camera whose
        /// version matches.
        /// </summary>
        private void m_buttonLoadSettings_Click(IDynControl target)
        {
            string fileName = "";
            System.Windows.Forms.OpenFileDialog pOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            pOpenFileDialog.Filter = "configuration files (*.iva)|*.iva|All files (*.*)|*.*";
            if (pOpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                fileName = pOpenFileDialog.FileName;
            }
            else
            {
                return;
            }

            Byte[] vcaconfig = null;
            try
            {
                System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open);
                vcaconfig = new Byte[fs.Length];
                fs.Read(vcaconfig, 0, (Int32)fs.Length);
                fs.Close();
            }
            catch (Exception ex)
            {
                Dialogs.TopMostMessageBox.Show(tr("Loading of VCA configuration failed.") + "\n" + ex.Message + "\n" + tr("Click 'OK' to continue."), tr("VCA Configuration Cannot Be Loaded"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                global::Britetec.Util.Logger.LogError("ViprocModeControlManual.m_buttonLoadSettings_Click: " + ex.Message);
            }
            if (vcaconfig == null || vcaconfig.Length == 0)
            {
                Dialogs.TopMostMessageBox.Show(tr("Loading of VCA configuration failed.") + "\n" + tr("Click 'OK' to continue."), tr("VCA Configuration Cannot Be Loaded"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            TabPageVideo pxTabpage = m_parent;
            
            if (pxTabpage == null)
                return;
            if (Cameras().Count() <= 1)
            {
                if (pxTabpage.Data == null || pxTabpage.Data.ConnectionState != VcaConfigStateEnum.VcaConfigurationRdy || pxTabpage.Data.Config == null)
                {
                    Dialogs.TopMostMessageBox.Show(tr("Loading of VCA configuration failed.") + "\n" + tr("Configmanager is busy.") + "\n" + tr("Click 'OK' to continue."), tr("VCA Configuration Cannot Be Loaded"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
                // The first four bytes form a big-endian id, e.g. 01 02 0F 04 → 0x01020F04.
                UInt32 viprocId = (UInt32)((vcaconfig[0] << 24) + (vcaconfig[1] << 16) + (vcaconfig[2] << 8) + vcaconfig[3]);
                // A file id whose third byte is 0x0F and whose upper 24 bits equal the device's id
                // is accepted without further checks. Any other id must equal the device's id
                // exactly or be listed in its conversion options.
                if (vcaconfig[2] != 0x0F || ((pxTabpage.Data.Config.ViprocId >> 8) != (viprocId >> 8)))
                {
                    if (pxTabpage.Data.Config.ViprocId != viprocId)
                    {
                        bool canConvert = false;
                        try
                        {
                            // The option is a '|'-separated list of hex ids, e.g.
                            // '1020F04|1020F05'. An entry that does not parse throws, and that
                            // counts as not convertible.
                            string canConvertFrom = pxTabpage.Data.Config.GetOption("canConvertFrom");
                            if (canConvertFrom != null)
                            {
                                string[] converters = canConvertFrom.Split('|');
                                foreach (string s in converters)
                                {
                                    if (Convert.ToUInt32(s, 16) == viprocId)
                                    {
                                        canConvert = true;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception) { canConvert = false; }
                        if (!canConvert)
                        {
                            Dialogs.TopMostMessageBox.Show(tr("The VCA configuration version does not match.") + "\n" + tr("Loading of VCA configuration failed.") + "\n" + tr("Click 'OK' to continue."), tr("VCA Configuration Cannot Be Loaded"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                            return;
                        }
                    }
                }
                
                VcaConfiguration config;
                try
                {
                    config = new VcaConfiguration(vcaconfig);
                    config.BuildContainer();
                    string mergenames = null;
                    try
                    {
                        mergenames = pxTabpage.Data.Config.GetOption("mergenames");
                    }
                    catch (Exception) {}
                    string hasTamper = DynLayoutTools.GPV_sodAvailable(null, pxTabpage.m_parent.Info.IDynParentControl.IResourceView, "");
                    // When merge names exist, the operator picks the parts to take. Cancel aborts
                    // the whole load before anything is changed, and the choice is stored back as
                    // an option.
                    if (mergenames != null && mergenames != "")
                    {
                        MergeNamesDialog dlg = new MergeNamesDialog();
                        if (hasTamper == "True")
                        {
                            mergenames += "|" + tr("Camera Trainer");
                        }
                        dlg.Names = mergenames;
                        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            mergenames = dlg.Names;
                        }
                        else
                        {
                            dlg.Dispose();
                            return;
                        }
                        pxTabpage.Data.Config.SetOption("mergenames", mergenames);
                        dlg.Dispose();
                    }

                    // The detector parameters from the file are taken only when detector support
                    // exists and the operator kept the trainer entry. Values are read into the
                    // panel without writing to devices.
                    LoadVcaConfig(target, config, (hasTamper == "True" && ((mergenames?.Contains(tr("Camera Trainer")) ?? false))), false);
                }
                catch (Exception ex)
                {
                    global::Britetec.Util.Logger.LogError("ViprocModeControlManual.m_buttonLoadSettings_Click: " + ex.Message);
                    config = null;
                }

                // The file is installed as the page's configuration and parsed again. Any
                // exception restores the previous buffer and reports a version mismatch.
                VcaConfigData cfg = new VcaConfigDataClass();
                cfg.Buffer = vcaconfig;
                Byte[] oldConfig = null;
                try
                {
                    oldConfig = pxTabpage.Data.Config.Configuration.Buffer;
                }
                catch (Exception ex)
                {
                    global::Britetec.Util.Logger.LogError("ViprocModeControlManual.m_buttonLoadSettings_Click: " + ex.Message);
                    return;
                }
                try
                {
                    Byte t = pxTabpage.Data.Config.Configuration.Buffer[0];
                    Byte u = pxTabpage.Data.Config.Configuration.Buffer[1];
                    pxTabpage.Data.Config.Configuration = cfg;
                    LoadVcaConfig();
                    UpdateScenarioList();
                    OnValueChanged();
                }
                catch (Exception)
                {
                    cfg.Buffer = oldConfig;
                    try
                    {
                        pxTabpage.Data.Config.Configuration = cfg;
                    }
                    catch (Exception) { }
                    Dialogs.TopMostMessageBox.Show(tr("The VCA configuration version does not match.") + "\n" + tr("Loading of VCA configuration failed.") + "\n" + tr("Click 'OK' to continue."), tr("VCA Configuration Cannot Be Loaded"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            else
            {
                // With several cameras, the file is written straight to the devices after
                // confirmation, and the page's configuration is left as it is.
                try
                {
                    if (Dialogs.TopMostMessageBox.Show(tr("Configuration of the Video Content Analysis (VCA) will be loaded from file.") + "\n" + tr("The changes will be lost.") + "\n" + tr("Click 'Yes' to continue."), tr("Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
                        return;
                    VcaConfiguration config = new VcaConfiguration(vcaconfig);
                    config.BuildContainer();
                    string hasTamper = DynLayoutTools.GPV_sodAvailable(null, pxTabpage.m_parent.Info.IDynParentControl.IResourceView, "");
                    LoadVcaConfig(target, config, (hasTamper == "True"), true);
                }
                catch (Exception)
                {
                    Dialogs.TopMostMessageBox.Show(tr("The VCA configuration version does not match.") + "\n" + tr("Loading of VCA configuration failed.") + "\n" + tr("Click 'OK' to continue."), tr("VCA Configuration Cannot Be Loaded"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Takes the alarm mask, scenarios, detector parameters, aggregation and debounce values
        /// from a parsed file into the panel. With writeConfig it also sends them, with the plugin
        /// and operator parameters, to every camera whose plugin id matches the file, and lists the
        /// others in an error message.
        /// </summary>
        private void LoadVcaConfig(IDynControl ctrl, VcaConfiguration config, bool updateSOD, bool writeConfig)
        {
            VcaConfigAlarmBitMask alarmMask = config.GetAlarmMask();
            if (alarmMask != null)
                m_viprocAlarmMask = new ViprocAlarm(alarmMask.Mask);

            TabPageVideo tabpage = m_parent;            
            if (tabpage == null)
                return;
            // Scenarios are marked unset for all containers, because the loaded configuration
            // replaces whatever the scenario had set.
            foreach (var item in tabpage.DeviceValueContainer)
            {
                item.Value.TemplateScenario = 255;
            }
            
            if (updateSOD)
            {
                var viprocDetectorParams = config.GetContainer((uint)VcaConfiguration.Tags.SOD_DetectorParameters);
                if (viprocDetectorParams != null)
                    m_viprocDetectorParams = viprocDetectorParams;
                else
                {
                    // A file without detector parameters gets the same default payload that
                    // SetDefaultVcaConfiguration writes.
                    var payload = new byte[] { 2, 0, 0, 1, 0, 0, 0, 0 };
                    m_viprocDetectorParams = new VcaConfiguration(payload);
                }

            }

            if (m_showAggDebounceTime)
            {
                byte aggregationTime = config.GetAggregationTime();
                m_aggregationTime = aggregationTime;
                m_sliderAggregationTime.Reset();
                // The file stores device units, so the slider gets a tenth, e.g. 40 → '4'.
                m_sliderAggregationTime.ValueString = (m_aggregationTime / 10).ToString();
                ShowAggregationSlider(m_aggregationTime / 10);

                if (config.IsMotion())
                {
                    m_isLoaded = true;
                    byte motionDebounceTime = config.GetMotionDebounceTime();
                    m_motionDebounceTime = motionDebounceTime;
                }
            }


            if (writeConfig)
            {
                IVcaConfiguration viproc = config.GetViproc();
                IVcaConfiguration ovDetectorPars = config.GetOperator();

                string cams = "";
                // Both parts are copied into buffers 4 bytes longer than their data; the extra
                // bytes stay zero.
                Byte[] vcaconfig = new Byte[viproc.Length + 4];
                Buffer.BlockCopy(viproc.Buffer, 0, vcaconfig, 0, (int)viproc.Length);
                Byte[] ovdetconfig = new Byte[ovDetectorPars.Length + 4];
                Buffer.BlockCopy(ovDetectorPars.Buffer, 0, ovdetconfig, 0, (int)ovDetectorPars.Length);

                VcaConfiguration sourceConfig = new VcaConfiguration(vcaconfig);
                // The sample archive is taken out of the plugin parameters before they are sent,
                // and exported to the cameras' folders instead.
                VcaSODSampleZipFile vcaSODSampleTag = (VcaSODSampleZipFile)sourceConfig.GetTag((uint)VcaConfiguration.Tags.SOD_DetectorParameters_Samples);
                sourceConfig.RemoveTag((uint)VcaConfiguration.Tags.SOD_DetectorParameters_Samples);

                MultipleResponseInvoker multipleResponseInvoker;
                Device.ValueResponseEvent response;
                var cameras = new List<Camera>();
                foreach (var item in tabpage.DeviceValueContainer)
                {
                    Camera cam;
                    if (!item.Key.Device.TryGetCamera(item.Key.Line, out cam))
                        continue;
                    // Only cameras whose plugin id matches the file's receive the writes.
                    if(item.Value.ViprocId==viproc.Id)
                    {
                        cameras.Add(cam);
                    }
                    else
                    {
                        cams += cam.Name + " (" + cam.Device.URL?.ToString() + ")\n";
                    }
                }
                var handlerDictionary = new Dictionary<string, Handler>();
                // isSave is false, so completion skips resetting the cameras' cached configuration
                // and goes straight to recreating the dependent pages.
                multipleResponseInvoker = new MultipleResponseInvoker(ctrl.SendEventValueSaved, handlerDictionary, m_parent, false);
                response = multipleResponseInvoker.OnResponse;
                if (cameras.Count > 0)
                {
                    if (m_viprocAlarmMask != null)
                    {
                        handlerDictionary.Add(ViprocAlarmMask, new Handler(OnViprocAlarmMaskWritten, AlarmMask(m_viprocAlarmMask.Payload), cameras.Count));
                        SaveCamerasValue(ViprocAlarmMask, m_viprocAlarmMask.Payload, handlerDictionary[ViprocAlarmMask], cameras, response);                        
                    }
                    if (m_showAggDebounceTime)
                    {
                        handlerDictionary.Add(ViprocAlarmAggregationTime, new Handler(OnViprocAlarmAggregationTimeWritten, m_sliderAggregationTime, cameras.Count()));
                        SaveCamerasValue(ViprocAlarmAggregationTime, m_aggregationTime, handlerDictionary[ViprocAlarmAggregationTime], cameras, response);

                        if (config.IsMotion())
                        {
                            byte newDebounceTime = (config.GetScriptTag() == null) ? m_motionDebounceTime : (byte) 0;
                            
                            handlerDictionary.Add(ViprocMotionDebounceTime, new Handler(OnViprocMotionDebounceTimeWritten, MotionDebounceTime(newDebounceTime), cameras.Count()));
                            SaveCamerasValue(ViprocMotionDebounceTime, newDebounceTime, handlerDictionary[ViprocMotionDebounceTime], cameras, response);
                        }
                    }

                    handlerDictionary.Add(ViprocParams, new Handler(OnViprocParamsWritten, ViprocParamsCtrl(sourceConfig.Buffer), cameras.Count));
                    SaveCamerasValue(ViprocParams, sourceConfig.Buffer, handlerDictionary[ViprocParams], cameras, response);

                    // Old sample folders are emptied before the file's archive is exported into
                    // them.
                    clearSODPath(cameras);
                    if (vcaSODSampleTag != null)
                    {
                        vcaSODSampleTag.Export(GetSodPaths(cameras));
                    }
                    if (m_viprocDetectorParams != null)
                    {
                        m_viprocDetectorParams.RemoveTag((uint)VcaConfiguration.Tags.SOD_DetectorParameters_Samples);
                        handlerDictionary.Add(ViprocDetectorParams, new Handler(DetectorParams(m_viprocDetectorParams.Buffer), cameras.Count));
                        SaveCamerasValue(ViprocDetectorParams, m_viprocDetectorParams.Buffer, handlerDictionary[ViprocDetectorParams], cameras, response);
                    }
                    handlerDictionary.Add(VcdOperatorParams, new Handler(OperatorParams(ovdetconfig), cameras.Count));
                    SaveCamerasValue(VcdOperatorParams, ovdetconfig, handlerDictionary[VcdOperatorParams], cameras, response);
                }
                // Called even when no camera matched, so the invoker can finish at once with no
                // handlers.
                multipleResponseInvoker.RequestsSent();
                if (cams != "")
                    Dialogs.TopMostMessageBox.Show(tr("The VCA configuration version does not match.") + "\n" + tr("Loading of VCA configuration failed for following cameras:") + "\n" + cams + tr("Click 'OK' to continue."), tr("VCA Configuration Cannot Be Loaded"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Saves the current configuration to a file, for a ready single configuration only. The
        /// panel's unsaved values, including detector samples, are merged in first through
        /// UpdateConfiguration(true). A write error is only logged.
        /// </summary>
        private void m_buttonSaveSettings_Click(IDynControl control)
        {
            string fileName = "";
            System.Windows.Forms.SaveFileDialog pSaveFileDialog;

            TabPageVideo pxTabpage = m_parent;
            if (pxTabpage == null)
                return;
            if (pxTabpage.Data == null || pxTabpage.Data.ConnectionState != VcaConfigStateEnum.VcaConfigurationRdy || pxTabpage.Data.Config == null)
            {
                return;
            }

            Byte[] vcaconfig;
            try
            {
                if (pxTabpage.Data.Config.Configuration == null)
                    return;
                if (pxTabpage.Data.Config.Configuration.BufferSize == 0)
                    return;
            }
            catch (Exception ex)
            {
                global::Britetec.Util.Logger.LogError("ViprocModeControlManual.m_buttonSaveSettings_Click: " + ex.Message);
                return;
            }

            pSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
            pSaveFileDialog.Filter = "configuration files (*.iva)|*.iva|All files (*.*)|*.*";
            pSaveFileDialog.FileName = "vca_config.iva";
            if (pSaveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                fileName = pSaveFileDialog.FileName;
            } else {
                return;
            }

            // Merging before reading the buffer makes the file match what the panel shows, not
            // just what was last read from the device.
            UpdateConfiguration(true);
            if (m_configuration != null)
            { 
                vcaconfig = m_configuration.Buffer;                
                if(vcaconfig!=null && vcaconfig.Length != 0)
                { 
                
                    try
                    {
                        using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
                        {
                            fs.Write(vcaconfig, 0, vcaconfig.Length);
                            fs.Close();
                        }
                    } catch(Exception ex)
                    {
                        global::Britetec.Util.Logger.LogError("ViprocModeControlManual.m_buttonSaveSettings_Click: " + ex.Message);
                    }
                }
            
            }
        } 
        #endregion
    }
}
