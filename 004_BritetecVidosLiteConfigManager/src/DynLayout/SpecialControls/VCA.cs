/*
 * Manages a panel of video content analysis settings for the selected cameras and feeds its values
 * to a TabPageVideo, which receives this object and reaches the shared state through
 * SharedSettings. LoadValues validates the selection, fills SharedSettingsVCA, creates and loads
 * the tab page, then subscribes each device to change messages. Reads and writes turn a control ID
 * into an opcode and a number, then send one request per camera or device. Each response is posted
 * through Info.Sync to AddValue, ValueWritten or RWError, which pass it on to the tab page. Freeze
 * stops this handling and removes the message subscriptions.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using DeviceType = Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class VCA : DynControlManager<object>, IDynControlGroup, IMessageConsumer
    {
        /// <summary>
        /// Created lazily by the first LoadValues that passes every check and kept afterwards, so
        /// every later load reuses the same page; while it is null, all forwarding methods do
        /// nothing.
        /// </summary>
        TabPageVideo m_tabPageVideo;
        private SharedSettingsVCA m_sharedSettings = new SharedSettingsVCA();

        public VCA()
        {
        }

        public override void Dispose()
        {
            // Releases any lock this instance holds in the shared LockManager before base
            // disposal.
            Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA.LockManager.UnLock(this);
            base.Dispose();
        }
        #region properties

        public SharedSettingsVCA SharedSettings { get { return m_sharedSettings; } }


        #endregion

        #region helper methods

        private string tr(string text) // translationhelper
        {
            return Britetec.Translator.Translate("VCA", text);
        }


        #endregion
        #region IDynControlGroup, children
        internal void Suspend()
        {
            SuspendLayout();
        }

        internal void Resume()
        {
            ResumeLayout();
        }
        /// <summary>
        /// AddControl and RemoveControl both check Contains first, so a control is listed at most
        /// once and removing an absent one does nothing. A child is shown as the manager's base
        /// shows it (in the group, as this control has no window of its own).
        /// </summary>
        protected List<IDynControl> m_childControls = new List<IDynControl>();
        public IEnumerable<IDynControl> ChildControls { get { return m_childControls; } }
        public IEnumerable<IDynControl> RegisteredControls { get { return m_registeredControlsByKey.Values; } }
        public void AddControl(IDynControl control)
        {
            if (!m_childControls.Contains(control))
                m_childControls.Add(control);
            base.AddControl(control);
        }
        public void RemoveControl(IDynControl control)
        {
            if (m_childControls.Contains(control))
                m_childControls.Remove(control);
        }
        #endregion
        #region AbstractControl



        /// <summary>
        /// State filled by LoadValues and read by the tab page; the firmware flags must be set
        /// before InitSubscribedOpcodes runs.
        /// </summary>
        public class SharedSettingsVCA
        {
            public MultiselectControlModeEnum MultiselectControlMode;
            public IIoTarget Targets;
            public int VideoInputCount;
            public uint HDMaxNumberOfPartitions;
            public bool IsFwVersionBE450;
            public bool IsFwVersionBE550;
            public bool HideTamper;
            public TargetMode TargetMode;
            /// <summary>
            /// Returns a new array on each call, so callers cannot change the internal list.
            /// </summary>
            public OpCode[] SubscribedOpcodes { get { return m_subscribedOpcodes.ToArray(); } }

            /// <summary>
            /// Rebuilds the list from scratch on each call. Example: firmware 0x300 gives seven
            /// opcodes including face type, 0x500 gives six, and 0x600 gives seven including dual
            /// channel.
            /// </summary>
            public void InitSubscribedOpcodes()
            {
                m_subscribedOpcodes.Clear();
                if (!(IsFwVersionBE450))
                {
                    m_subscribedOpcodes.Add(OpCode.CPPLUS_SMART_BUILDING_FACE_TYPE_RW);
                }
                m_subscribedOpcodes.Add(OpCode.CPPLUS_VMD_MIN_STAYING_DETECTION_TIME_RW);
                m_subscribedOpcodes.Add(OpCode.CPPLUS_IVS_LIVE_COUNTING_ENABLE_RW);
                m_subscribedOpcodes.Add(OpCode.CPPLUS_FD_MAX_FACE_SIZE_RW);
                m_subscribedOpcodes.Add(OpCode.CPPLUS_HD_MAX_NUMBER_OF_PARTITIONS_R);
                m_subscribedOpcodes.Add(OpCode.CPPLUS_SD_TEXT_STYLE_RW);
                // the analytics alarm state of the video inputs, which the panel's alarm indicator shows
                m_subscribedOpcodes.Add(OpCode.vca_in_state);
                if (IsFwVersionBE550)
                {
                    //Subscribing to FOS_DUAL_CHANNEL_ENABLE opcode
                    m_subscribedOpcodes.Add(OpCode.CPPLUS_FOS_DUAL_CHANNEL_ENABLE);
                }
            }

            private List<OpCode> m_subscribedOpcodes = new List<OpCode>();
        }

        #endregion
        #region control register methods
        /// <summary>
        /// Runs its checks in a fixed order, and any failure shows a group error, raises
        /// value-received and stops; only a selection that passes all of them reaches tab page
        /// loading and message subscription.
        /// </summary>
        public override void LoadValues()
        {
            if (State == ControlState.Freeze) { return; }
            Settings.Settings.RestrictionFlags rest = Settings.Settings.Restrictions;

            // Only Cameras is checked after Update, so a selection with cameras but no listed
            // devices goes on.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null || Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 0)
            {
                //Failsafe mechanism in case target control does not call update on selection
                Info.IDynParentControl.IResourceView.Targets.Update();
                if (Info.IDynParentControl.IResourceView.Targets.Cameras.Count() == 0)
                {
                    SetErrorMessageInGroup(ParentControl, new HashSet<string>() { tr("No device selected.") });
                    SendEventValueReceived();
                    return;
                }
            }

            // Restrictions
            if (Info.IsDeviceProtected)
            {
                ParentControl.SetStatus(StatusInfo.Protected, true);
                SendEventValueReceived();
                return;
            }

            // Targets is a new IoTarget built from the view's targets, so filtering its camera
            // list does not change the view.
            m_sharedSettings.TargetMode = Info.IDynParentControl.IResourceView.Targets.SelectionMode;

            m_sharedSettings.Targets = new IoTarget(Info.IDynParentControl.IResourceView.Targets);
            // Drops cameras that the device reports as virtual lines; when ConfVirtualLines is
            // null, every camera is kept.
            m_sharedSettings.Targets.Cameras = m_sharedSettings.Targets.Cameras.Where(camera => camera.Device.ConfVirtualLines == null || !camera.Device.ConfVirtualLines.IsVirtualLine(camera.ID)).ToList();

            m_sharedSettings.MultiselectControlMode = MultiselectControlModeEnum.None;
            bool hasNewFirmware = false;
            bool hasOtherType = false;
            bool hasOldFirmware = false;

            // Each device counts toward one of three groups: a smart type with firmware at or
            // above 0x450, a smart type below it, or any other type. The loop uses the view's
            // device list, not the filtered copy.
            foreach (IDevice dev in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                ConfCapabilityList cap;
                // One device without common capabilities locks the whole control.
                if (!dev.Capabilities.TryGetCommon(out cap))
                {
                    LockControl(tr("Device capability unknown."));
                    SendEventValueReceived();
                    return;
                }

                bool isFwVersionBE450 = RcppUtil.IsDeviceFirmwareVersion(dev, ">=", 0x450u);

                switch (dev.Type)
                {
                    case DeviceType.DEVICE_TYPE_AUTODOME_SMART:
                    case DeviceType.DEVICE_TYPE_MEGAPIXEL_PTZ_SPEED_DOME_SMART:
                    case DeviceType.DEVICE_TYPE_HD_PTZ_SPEED_DOME_SMART:
                    case DeviceType.DEVICE_TYPE_PTZCAM_SMART:
                    case DeviceType.DEVICE_TYPE_IVA_SERVER:
                    case DeviceType.DEVICE_TYPE_ALLEGRO_SMART:
                        if (isFwVersionBE450)
                        {
                            hasNewFirmware = true;
                        }
                        else
                        {
                            hasOldFirmware = true;
                        }
                        continue;
                    default:
                        hasOtherType = true;
                        continue;
                }
            }

            // Example: one smart dome at firmware 0x450 and one device of another type set two
            // flags, so the count is 2 and a mixed-selection error is shown.
            int numberOfCategories = 0;
            if (hasNewFirmware) numberOfCategories++;
            if (hasOtherType) numberOfCategories++;
            if (hasOldFirmware) numberOfCategories++;

            if (numberOfCategories == 0)
            {
                SetErrorMessageInGroup(ParentControl, new HashSet<string>() { tr("No device selected.") });
                SendEventValueReceived();
                return;
            }
            if (numberOfCategories > 1)
            {
                SetErrorMessageInGroup(ParentControl, new HashSet<string>() { tr("Not all of the selected devices have equal type or firmware version.") });
                SendEventValueReceived();
                return;
            }
            // Checked only after the selection is found to be uniform, so a locked status does not
            // hide type or firmware errors.
            if (Status.Category == Britetec.VidosLite.ConfigManager.Design.GalvoBex.ControlStatus.Locked)
            {
                SetErrorMessageInGroup(ParentControl, new HashSet<string>() { tr("Authorization required.") });
                SendEventValueReceived();
                return;
            }

            // At this point exactly one flag is true, so exactly one mode is chosen.
            if (hasNewFirmware)
            {
                m_sharedSettings.MultiselectControlMode = MultiselectControlModeEnum.Off_sm_P1_10;
            }
            else if (hasOtherType)
            {
                m_sharedSettings.MultiselectControlMode = MultiselectControlModeEnum.Off_sm_P1_2_s_et;
            }
            else if (hasOldFirmware)
            {
                m_sharedSettings.MultiselectControlMode = MultiselectControlModeEnum.Sm_P1_10;
            }


            // The filtered copy may hold no devices even after the checks above passed; loading
            // then ends without the tab page or subscriptions.
            if (m_sharedSettings.Targets.Devices.Count() == 0)
            {
                SendEventValueReceived();
                return;
            }

            // Firmware flags come only from the first device; the group check above makes the
            // selection uniform across the 0x450 boundary, but not across 0x550.
            IDevice firstDevice = m_sharedSettings.Targets.Devices.First();
            
            m_sharedSettings.IsFwVersionBE450 = RcppUtil.IsDeviceFirmwareVersion(firstDevice, ">=", 0x450u);
            m_sharedSettings.IsFwVersionBE550 = RcppUtil.IsDeviceFirmwareVersion(firstDevice, ">=", 0x550u);

            // A video input selection counts as one input; otherwise the smallest input count
            // among the selected devices is used.
            m_sharedSettings.VideoInputCount = m_sharedSettings.Targets.SelectionMode == TargetMode.VideoInputs ? 1 : DeviceTools.GetMinVideoInputCount(m_sharedSettings.Targets.Devices);
            if (m_sharedSettings.VideoInputCount <= 0)
            {
                SetErrorMessageInGroup(ParentControl, new HashSet<string>() { tr("Video input count is 0.") });
                SendEventValueReceived();
                return;
            }



            // InitControls runs only when the page is first made; later loads only reload values.
            if (m_tabPageVideo == null)
            {
                m_tabPageVideo = new TabPageVideo(this);
                m_tabPageVideo.InitControls();
            }
            if (m_tabPageVideo != null)
            {
                m_tabPageVideo.LoadValues();
            }

            // Must follow the firmware flags set above, and must come before subscribing, which
            // sends this list.
            m_sharedSettings.InitSubscribedOpcodes();

            foreach (IDevice videoDevice in m_sharedSettings.Targets.Devices)
            {
                videoDevice.SubscribeMessage(this, m_sharedSettings.SubscribedOpcodes, DeviceManager.SynchronizingObject);
            }
        }
        #endregion
        #region read / write main methods
        /// <summary>
        /// Freeze is checked when the response arrives, and the handlers check it again when the
        /// posted action runs. BeginInvoke queues the action without waiting, so handling happens
        /// in order on Info.Sync's thread.
        /// </summary>
        private void OnValueResponse(string id, object val, ValueOptions vo)
        {
            if (State == ControlState.Freeze) { return; }
            Action action = () =>
            {
                // Errors are handled first, so a failed write is never reported as written.
                if (vo.Error)
                {
                    RWError(id, vo);
                    return;
                }
                if (!vo.IsReadOperation)
                {
                    ValueWritten(id, vo);
                }
                else
                {
                    AddValue(id, val, vo);
                }
            };
            Info.Sync.BeginInvoke(action, null);
        }

        /// <summary>
        /// Load one value from initiator device
        /// </summary>
        /// <param name="id"></param>
        /// <param name="voTag"></param>
        public void LoadDeviceValue(string id, int voTag = 0)
        {
            uint opcode = 0;
            ushort num = 0;
            // An ID that does not parse is ignored without a read or an error.
            if (!RcpPlusValue.ParseControlId(id, ref opcode, ref num))
            {
                return;
            }

            foreach (IDevice device in m_sharedSettings.Targets.Devices)
            {
                ValueOptions opt = GetValueOptions(OnValueResponse, voTag);
                if (device.IsPTZCamera)
                {
                    // PTZ devices get the 30000 read timeout from extendedTimeout.
                    opt.ReadTimeout = extendedTimeout;
                }
                device.ReadDeviceValue((OpCode)opcode, num, opt);
            }
        }

        /// <summary>
        /// Load one value from target cameras
        /// </summary>
        /// <param name="id"></param>
        /// <param name="voTag"></param>
        public void LoadValue(string id, int voTag = 0)
        {
            uint opcode = 0;
            ushort num = 0;
            if (!RcpPlusValue.ParseControlId(id, ref opcode, ref num))
            {
                return;
            }

            foreach (Camera camera in m_sharedSettings.Targets.Cameras)
            {
                ValueOptions opt = GetValueOptions(OnValueResponse, voTag);
                if (camera.Device.IsPTZCamera)
                {
                    opt.ReadTimeout = extendedTimeout;
                }
                camera.Device.ReadDeviceValue((OpCode)opcode, (ushort)camera.ID, opt);
            }
        }

        /// <summary>
        /// Same as LoadValue, but sends val with the read, together with the data type that
        /// RcpPlusValue gives for the opcode.
        /// </summary>
        public void LoadValue(string id, object val, int voTag = 0)
        {
            uint opcode = 0;
            ushort num = 0;
            if (!RcpPlusValue.ParseControlId(id, ref opcode, ref num))
            {
                return;
            }
            foreach (Camera camera in m_sharedSettings.Targets.Cameras)
            {
                ValueOptions opt = GetValueOptions(new Device.ValueResponseEvent(OnValueResponse), voTag);
                if (camera.Device.IsPTZCamera)
                {
                    opt.ReadTimeout = extendedTimeout;
                }
                camera.Device.ReadDeviceValue((OpCode)opcode, (ushort)camera.ID, val, RcpPlusValue.GetRcppDataType((OpCode)opcode), opt);
            }
        }

        /// <summary>
        /// Writing is left to the tab page, which is expected to call SaveValue for each value.
        /// </summary>
        public override void SaveValues()
        {


            if (m_tabPageVideo != null)
            {
                m_tabPageVideo.SaveValues();
            }
        }

        /// <summary>
        /// Writes val to every target camera, or only to camera when one is given. The read opcode
        /// from the ID is converted to its write form, and the camera ID is used as the number.
        /// </summary>
        public void SaveValue(string id, object val, object tag, Device.ValueResponseEvent response = null, Camera camera = null)
        {



            uint opcode = 0;
            ushort num = 0;
            if (!RcpPlusValue.ParseControlId(id, ref opcode, ref num))
            {
                return;
            }

            foreach (Camera cam in m_sharedSettings.Targets.Cameras)
            {
                if (camera != null && cam != camera)
                {
                    continue;
                }
                // A null response is replaced once and then kept for the remaining cameras.
                if (response == null)
                {
                    response = OnValueResponse;
                }
                ValueOptions opt = GetValueOptions(response, tag);

                var type = cam.Device.Type;
                // Only these two PTZ dome types get a 30000 write timeout; other types keep the
                // default from GetValueOptions.
                switch(type)
                {
                    case DeviceType.DEVICE_TYPE_MEGAPIXEL_PTZ_SPEED_DOME_SMART:
                    case DeviceType.DEVICE_TYPE_HD_PTZ_SPEED_DOME_SMART:
                        opt.WriteTimeout = extendedTimeout;
                        break;
                }

                cam.Device.WriteDeviceValue((OpCode)RcppDevice.ConvertOpCodeToWriteRUint(opcode), (ushort)cam.ID, val, opt);
            }
        }
        #endregion

        #region freeze

        public override void Freeze(bool on)
        {
            // When freezing, the tab page is deactivated; unfreezing does not reactivate it here.
            if (m_tabPageVideo != null & on)
            {
                m_tabPageVideo.Activate(on == false);
            }
            // Uses the same opcode list as the subscription; the null checks cover a freeze before
            // LoadValues got that far.
            if (on && m_sharedSettings.Targets != null && m_sharedSettings.Targets.Devices != null)
            {
                foreach (IDevice videoDevice in m_sharedSettings.Targets.Devices)
                {
                    videoDevice.UnSubscribeMessage(this, m_sharedSettings.SubscribedOpcodes);
                }
            }
        }
        #endregion
        #region helper methods


        public override void AddValue(string id, object val, ValueOptions vo)
        {
            if (State == ControlState.Freeze) { return; }
            if (m_tabPageVideo != null)
            {
                m_tabPageVideo.AddValue(id, val, vo);
            }
        }



        public override void ValueWritten(string id, ValueOptions vo)
        {
            if (State == ControlState.Freeze) { return; }
            if (m_tabPageVideo != null)
            {
                m_tabPageVideo.ValueWritten(id, vo);
            }
        }

        public override void RWError(string id, ValueOptions vo)
        {
            if (State == ControlState.Freeze) { return; }
            if (m_tabPageVideo != null)
            {
                m_tabPageVideo.RWError(id, vo);
            }
        }

        public override void Reset()
        {
            if (m_tabPageVideo != null)
            {
                m_tabPageVideo.Reset();
            }
        }

        #endregion

        #region message subscription handling
        /// <summary>
        /// Every opcode that arrives reaches the tab page when it exists; the two named opcodes
        /// take the same path as the rest.
        /// </summary>
        public void MessageReceived(IDevice device, OpCode opcode, ushort num, object val)
        {
            if (State == ControlState.Freeze) { return; }

            switch (opcode)
            {
                case OpCode.CPPLUS_IVS_LIVE_COUNTING_ENABLE_RW:
                case OpCode.CPPLUS_FD_MAX_FACE_SIZE_RW:
                    if (m_tabPageVideo != null)
                    {
                        m_tabPageVideo.MessageReceived(device, opcode, num, val);
                    }
                    break;
                default:
                    {
                        if (m_tabPageVideo != null)
                        {
                            m_tabPageVideo.MessageReceived(device, opcode, num, val);
                        }
                        break;
                    }
            }
        }
        #endregion

        /// <summary>
        /// Only the exact lower-case text "true" turns hiding on; any other text, such as "True",
        /// turns it off. Null leaves the earlier value.
        /// </summary>
        public void HideTamper(string mode)
        {
            if (mode == null)
            {
                return;
            }
            switch (mode)
            {
                case "true":
                    {
                        m_sharedSettings.HideTamper = true;
                        break;
                    }
                default:
                    {
                        m_sharedSettings.HideTamper = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// During loading, value-received is raised first, so the loading state can end before the
        /// change is marked.
        /// </summary>
        public void SetValueChanged()
        {
            if (State == ControlState.Freeze) { return; }
            if (State == ControlState.Loading)
            {
                SendEventValueReceived();
            }
            IsValueChanged = true;
        }

        /// <summary>
        /// Also disables the parent's button, when the parent is present.
        /// </summary>
        public void SetValueNotChanged()
        {
            if (State == ControlState.Freeze) { return; }
            IsValueChanged = false;
            if (Info != null && Info.IDynParentControl != null)
            {
                Info.IDynParentControl.ButtonSetEnabled = false;
            }
        }

        /// <summary>
        /// With no tab page there is nothing to check, so the data is valid. Otherwise the tab
        /// page's message is added to the control's errors.
        /// </summary>
        public override bool IsValidData()
        {
            if (m_tabPageVideo == null)
            {
                return true;
            }
            string errMsg = "";
            bool valid = m_tabPageVideo.IsValidData(ref errMsg);
            if (!valid)
            {
                AddErrorMessage(errMsg);
            }
            return valid;
        }
        #region ClassInfo
        /// <summary>
        /// Static, so one ClassInfo named "vca" is built by the first access and shared by all
        /// instances.
        /// </summary>
        static ClassInfo m_classInfo;

        public override ClassInfo ClassInfo
        {
            get
            {
                if (m_classInfo == null)
                {
                    m_classInfo = new ClassInfo();
                    m_classInfo.SetName("vca");
                    m_classInfo.SetProperties(DCProperties.UserPrivileges | DCProperties.SelfManagedAudit);
                    m_classInfo.createControl = CreateDynControl;
                }
                return m_classInfo;
            }
        }

        /// <summary>
        /// The attributes are not used; settings reach the control later through SetAttribute.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new VCA();
        }

        /// <summary>
        /// The base handles every key first; "hidetamper" is then also passed to HideTamper.
        /// </summary>
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "hidetamper")
            {
                HideTamper(val);
            }
        }

        #endregion
        #region Errordisplay


        /// <summary>
        /// Joins all messages with line breaks into one error and then shows it on the group.
        /// </summary>
        public void SetErrorMessageInGroup(IDynControl group, HashSet<string> msg)
        {
            AddErrorMessage(string.Join("\n", msg));
            SetErrorMessageInGroup(group);
        }
        #endregion
        /// <summary>
        /// Resets the VCA configuration of each target camera before raising value-saved on this
        /// control and then on each given control. The cast assumes every target is a Camera, and
        /// Targets must already be set by LoadValues.
        /// </summary>
        public void OnValueSaved(IEnumerable<IDynControl> controls = null)
        {
            foreach (ISubDevice targetCamera in SharedSettings.Targets.Cameras)
            {
                ((Camera)targetCamera).VcaConfigReset();
            }

            SendEventValueSaved();

            if (controls != null)
            {
                foreach (IDynControl control in controls)
                {
                    control.SendEventValueSaved();
                }
            }
        }

        /// <summary>
        /// Timeout used for reads from PTZ devices, in the same unit as the write timeout in
        /// SaveValue.
        /// </summary>
        private const int extendedTimeout = 30000;
        /// <summary>
        /// LoadValues chooses one value: Off_sm_P1_10 for smart types at or above 0x450,
        /// Off_sm_P1_2_s_et for other types, Sm_P1_10 for smart types below 0x450, and None until a
        /// uniform selection is found.
        /// </summary>
        public enum MultiselectControlModeEnum
        {
            None = 0,
            Off_sm_P1_10,
            Off_sm_P1_2_s_et,
            Sm_P1_10
        }
    }
}
