/*
 * Keeps a four-row decoder group (row 0 master, rows 1 to 3 slaves) in step with per-row controls
 * for IP, screen count, and each screen's monitor start key and max number. InitGUI pads the group
 * to four rows and fills the controls from the loaded model. OnValueChanged writes each edited
 * control back into the model and refreshes the controls that depend on it. SaveValues sends the
 * whole group to the device as one byte array. IsValidData rejects overlapping monitor ranges and
 * devices of the wrong type. Changes that arrive before InitGUI has set m_guiInitialized are
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

using MivoTra.VideoSystems.RcppNet.Abstractions;

using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls {
    /// <summary>
    /// Represents a CmIpMatrixBase SdkMa Decoder control.
    /// </summary>
    public class CmIpMatrixDecoder : CmIpMatrixBase {
        #region Fields

        /// <summary>
        /// Store for singleton ClassInfo object.
        /// </summary>
        protected static ClassInfo m_classInfo;

        // Specifies whether all subdevices of the group needs to be reloaded.
        private bool m_reloadSubDevices;

        #endregion
        #region Methods
        /// <summary>
        /// Picks the action from the parsed target name and uses its row index to address
        /// DecoderGroup.Items. ShowTextOverlays and SetMaster return early, so they skip
        /// base.OnValueChanged and SetValueChanged.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl) {
            if(!m_guiInitialized) return;
            CmTarget cmTarget = ControlManagerTools.Parse(iDynControl);
            ConfDecoderGroupItem dgi;
            switch(cmTarget.Name) {
                case "IP":
                    dgi = m_valueCollection.DecoderGroup.Items[cmTarget.Index];
                    dgi.IP = iDynControl.ValueString;
                    // Set here and read at the end of InitGUI, which rebuilds the sub-devices once
                    // and then clears the flag.
                    m_reloadSubDevices = true;
                    dgi.MaxScreens = MaxScreens(iDynControl.ValueString, 4);
                    dgi.Screens = dgi.MaxScreens;
                    UpdateScrensVM(dgi, cmTarget.Index);
                    GetSlave(ControlManagerTools.ComposeTarget(cmTarget.Index, "Screens")).ValueString = dgi.MaxScreens.ToString();
                    // Only screens up to the new count are refreshed. The remaining ones are
                    // hidden by OnScreensChanged.
                    for(int i = 1; i <= dgi.Screens; i++) {
                        GetSlave(ControlManagerTools.ComposeTarget(cmTarget.Index, "MonitorStartkey" + i.ToString())).ValueString = dgi.GetMonitorStartKey(i).ToString();
                        GetSlave(ControlManagerTools.ComposeTarget(cmTarget.Index, "MonitorMaxNumber" + i.ToString())).ValueString = dgi.GetMonitorMaxNumber(i).ToString();
                    }
                    // resetValues is left false here, so the start keys and max numbers just shown
                    // are kept.
                    OnScreensChanged(cmTarget.Index, dgi.Screens, dgi.MaxScreens);
                    break;
                case "Screens":
                    m_valueCollection.DecoderGroup.Items[cmTarget.Index].Screens = GuardedConvert.ToByte(iDynControl.ValueString);
                    // resetValues true rewrites every screen's pair and feeds each one back
                    // through OnValueChanged. For example, Screens=2 gives start keys 0 and 10
                    // with max number 4, and screens 3 and 4 get 0 and 0.
                    OnScreensChanged(cmTarget.Index, GuardedConvert.ToInt32(iDynControl.ValueString), m_valueCollection.DecoderGroup.Items[cmTarget.Index].MaxScreens, true);
                    break;
                case "ShowTextOverlays":
                    // Written straight to the device instead of into the group model, so it does
                    // not wait for SaveValues.
                    m_device.WriteDeviceValue(RcppOpCodes.MW_SHOW_TEXT_OVERLAYS_w, 0, 3, GetValueOptions());
                    return;
                case "SetMaster":
                    SetMaster();
                    return;
                default:
                    // The screen number is taken from the last character of the target name alone,
                    // so only screens 1 to 9 can be addressed.
                    if(cmTarget.Name.StartsWith("MonitorStartkey")) {
                        int index = GuardedConvert.ToInt32(iDynControl.ValueString);
                        // A start key of 0, such as the one OnScreensChanged writes for screen 1,
                        // is stored as 1 while the control keeps showing 0.
                        if(index < 1)
                            index = 1;
                        m_valueCollection.DecoderGroup.Items[cmTarget.Index].SetMonitorStartKey(GuardedConvert.ToInt32(cmTarget.Name.Substring(cmTarget.Name.Length - 1)), GuardedConvert.ToUInt16(index));
                    } else if(cmTarget.Name.StartsWith("MonitorMaxNumber")) {
                        // Unlike the start key, the max number is stored without a lower bound.
                        m_valueCollection.DecoderGroup.Items[cmTarget.Index].SetMonitorMaxNumber(GuardedConvert.ToInt32(cmTarget.Name.Substring(cmTarget.Name.Length - 1)), GuardedConvert.ToUInt16(iDynControl.ValueString));
                    }
                    break;
            }
            base.OnValueChanged(iDynControl);
            SetValueChanged();
        }
        #endregion

        #region  IDynControl Interface

        /// <summary>
        /// Gets the ClassInfo object.
        /// </summary>
        public override ClassInfo ClassInfo {
            get {
                return GetClassInfo();
            }
        }
        /// <summary>
        /// Creates a new control.
        /// </summary>
        /// <param name="a">Attributes object with control specific attributes.</param>
        /// <returns></returns>
        public static IDynControl CreateDynControl(Attributes a) {
            return new CmIpMatrixDecoder();
        }
        /// <summary>
        /// Creates a new control for testing purposes only.
        /// </summary>
        /// <returns></returns>
        public static IDynControl CreateDynControlParams() {
            return new CmIpMatrixDecoder();
        }
        /// <summary>
        /// Gets the ClassInfo object.
        /// </summary>
        /// <returns></returns>
        public static ClassInfo GetClassInfo() {
            // Built once on first request and then shared. It registers CreateDynControl for both
            // desktop and web creation.
            if(m_classInfo == null) {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmipmatrixdecoder");
                m_classInfo.createControl += CreateDynControl;
                m_classInfo.createWebControl += CreateDynControl;
            }
            return m_classInfo;
        }
        /// <summary>
        /// Loads required values from device to VSC object.
        /// </summary>
        public override void LoadValues() {
            // Each read is requested with parameter 0, and the base LoadValues performs them.
            List<KeyValuePair<OpCode, ushort>> loadParts = new List<KeyValuePair<OpCode, ushort>>();
            loadParts.Add(new KeyValuePair<OpCode, ushort>(RcppOpCodes.CONF_DECODER_GROUP_r, 0x0000));// Group
            loadParts.Add(new KeyValuePair<OpCode, ushort>(RcppOpCodes.DEVICE_IP_ADDRESS_r, 0x0000));// Devices
            loadParts.Add(new KeyValuePair<OpCode, ushort>(RcppOpCodes.CONF_DHCP_VAL_r, 0x0000));// DHCP
            LoadValues(loadParts);
        }
        /// <summary>
        /// For example, an address with no known device returns defaultValue. That is 4 when called
        /// from OnValueChanged, and the row's existing MaxScreens when called from InitGUI.
        /// </summary>
        private byte MaxScreens(string ip, byte defaultValue) {
            if(string.IsNullOrEmpty(ip))
                return 0;
            if("0.0.0.0".Equals(ip))
                return 0;
            IDevice dev = DeviceManager.GetDeviceByIpAddress(ip);
            if(dev != null) {
                return (byte)DynLayoutTools.MaxDecoderVideoOutputCount(dev.TypeInfo.DeviceType);
            } else {
                return defaultValue;
            }
        }
        /// <summary>
        /// Saves all edited values from the control to device.
        /// </summary>
        public override void SaveValues() {
            // Nothing is written when no group was loaded.
            if(m_valueCollection.DecoderGroup == null)
                return;
            List<RWValueContainer> rwValueContainer = new List<RWValueContainer>();
            // group
            if(GuardedConvert.ToUInt16(GetSlave("0.MonitorStartkey1").ValueString)<1) { // make sure this value is at least one, it has no valmap!
                m_valueCollection.DecoderGroup.Items[0].SetMonitorStartKey(1, 1);
            }
            // The whole group, all four rows, goes out in one write.
            rwValueContainer.Add(new RWValueContainer(RcppOpCodes.CONF_DECODER_GROUP_w, 0x0000, m_valueCollection.DecoderGroup.GetByteArray(), RcppDataType.None));
            SaveValues(rwValueContainer);
        }
        /// <summary>
        /// Runs the overlap check before the device-type check, so an overlap is reported first.
        /// </summary>
        public override bool IsValidData() {
            if(!MonitorIndicesCheck()) {
                AddErrorMessage(tr("Display overlapping."));
                return false;
            }
            int index = 0;
            foreach(var item in m_valueCollection.DecoderGroup.Items) {
                // The address is read from the row's IP control, not the model. An address with no
                // known device passes this check.
                IDevice device = DeviceManager.GetDeviceByIpAddress(GetSlave(ControlManagerTools.ComposeTarget(index, "IP")).ValueString);
                if(device != null) {
                    switch(device.Type) {
                        case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.AND3004: break;
                        case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.AND3004Bundle: break;
                        case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.AND3008: break;
                        case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.AND3008Bundle: break;
                        default:
                            AddErrorMessage(string.Format(tr("Invalid device type under ip address {0}"), device.URL.ID));
                            return false;
                    }
                }
                // Keeps the row number in step with the control names built from it.
                index++;
            }
            return true;
        }
        #endregion
        #region other Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="CmIpMatrixDecoder"/> class.
        /// </summary>
        public CmIpMatrixDecoder() : base() {
            // Values reach the device only through SaveValues, which SetMaster calls through its
            // parent.
            SupportAutoSave = false;
        }
        protected override void InitGUI() {
            if(m_device == null) return;
            // When the group already has four or more rows, the count is zero or negative and
            // nothing is added.
            int missingItems = 4 - m_valueCollection.DecoderGroup.Items.Count;
            for(int i = 0; i < missingItems; i++) {
                m_valueCollection.DecoderGroup.Items.Add(new ConfDecoderGroupItem(MaxVideoOutputCount));
            }
            SetValmapControls("0=Master|1=Slave 1|2=Slave 2|3=Slave 3");
            bool is_master = false;
            bool not_configured = false;
            int index = 0;
            foreach(ConfDecoderGroupItem dgi in m_valueCollection.DecoderGroup.Items) {
                if(index == 0) {
                    GetSlave(ControlManagerTools.ComposeTarget(index, "Info")).ValueString = tr("Master");
                }
                IDynControl iip = GetSlave(ControlManagerTools.ComposeTarget(index, "IP"));
                iip.ValueString = dgi.IP;
                if(index > 0) {
                    // Slave address pick lists are filtered by this device's ID, which the master
                    // row does not get.
                    iip.SetAttribute("popuplistfilter", m_device.URL.ID);
                }
                // The stored MaxScreens serves as the fallback when the address matches no known
                // device.
                dgi.MaxScreens = MaxScreens(iip.ValueString, dgi.MaxScreens);
                GetSlave(ControlManagerTools.ComposeTarget(index, "Screens")).ValueString = dgi.Screens.ToString();
                UpdateScrensVM(dgi, index);
                // All MaxVideoOutputCount screens are filled here, not just the active ones.
                // OnScreensChanged then hides the extra ones.
                for(int i = 1; i <= MaxVideoOutputCount; i++) {
                    GetSlave(ControlManagerTools.ComposeTarget(index, "MonitorStartkey" + i.ToString())).ValueString = dgi.GetMonitorStartKey(i).ToString();
                    GetSlave(ControlManagerTools.ComposeTarget(index, "MonitorMaxNumber" + i.ToString())).ValueString = dgi.GetMonitorMaxNumber(i).ToString();
                }
                OnScreensChanged(index, dgi.Screens, dgi.MaxScreens);
                if(index == 0) {
                    // is master of
                    if(m_valueCollection.DeviceIpAddress != null) {
                        // is_master stays false when DeviceIpAddress is null, which locks every
                        // control below.
                        is_master = dgi.IP == m_valueCollection.DeviceIpAddress.Ipv4Address;
                    }
                    // The master address counts as unset when it is empty or 0.0.0.0.
                    not_configured = string.IsNullOrEmpty(dgi.IP) || dgi.IP == "0.0.0.0";
                }
                index++;
            }
            // This also disables SetMaster, but the line that follows sets its AlwaysDisabled
            // again, so it stays usable while the group is unconfigured.
            if(!is_master) {
                foreach(KeyValuePair<string, IDynControl> keyValuePair in m_registeredControlsByKey) {
                    keyValuePair.Value.AlwaysDisabled = true;
                }
            }
            GetSlave("SetMaster").Visible = not_configured;
            GetSlave("SetMaster").AlwaysDisabled = !not_configured;
            GetSlave("ShowTextOverlays").Visible = is_master;

            index = 0;
            foreach(ConfDecoderGroupItem dgi in m_valueCollection.DecoderGroup.Items) {
                if(index > 0) {
                    // Slave address rows are shown only when DHCP reads 0. The master row is
                    // always shown.
                    GetSlave(ControlManagerTools.ComposeTarget(index, "IP")).Visible = m_valueCollection.DHCP == 0;
                }
                index++;
            }
            // This runs only when an IP edit set the flag and InitGUI runs again afterwards.
            if(m_reloadSubDevices) {
                m_reloadSubDevices = false;
                ((Resources.Devices.RcppDevice)m_device).CreateDevices();
            }
            // From here on, OnValueChanged processes edits.
            m_guiInitialized = true;
        }

        /// <summary>
        /// For MaxScreens=3 the map is "1=1|2=2|3=3". For 0 the map is empty and the control is
        /// hidden.
        /// </summary>
        private void UpdateScrensVM(ConfDecoderGroupItem dgi, int index) {
            IDynControl screens = GetSlave(ControlManagerTools.ComposeTarget(index, "Screens"));
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for(int i = 1; i <= dgi.MaxScreens; i++) {
                if(sb.Length > 0) sb.Append("|");
                sb.AppendFormat("{0}={0}", i);
            }
            screens.SetAttribute("valuemap", sb.ToString());
            screens.Visible = (dgi.MaxScreens > 0);
        }

        /// <summary>
        /// Makes this device the master by writing its own IPv4 address, as the device reports it,
        /// into row 0 and then saving the group at once.
        /// </summary>
        private void SetMaster() {
            // The base handler is called for the control before its value is replaced, and this
            // class's own OnValueChanged is bypassed.
            base.OnValueChanged(GetSlave(ControlManagerTools.ComposeTarget(0, "IP")));
            GetSlave(ControlManagerTools.ComposeTarget(0, "IP")).ValueString = m_valueCollection.DeviceIpAddress.Ipv4Address;
            m_valueCollection.DecoderGroup.Items[0].IP = m_valueCollection.DeviceIpAddress.Ipv4Address;
            // MaxScreens is recomputed here, but Screens is left unchanged and drives the loop
            // below.
            m_valueCollection.DecoderGroup.Items[0].MaxScreens = MaxScreens(m_valueCollection.DecoderGroup.Items[0].IP, 4);

            // set/reset monitor starkeys
            ushort key = 10;
            // Screen 1 keeps its start key. With Screens=4, screens 2, 3 and 4 get 10, 20 and 30.
            for(int i = 2; i <= m_valueCollection.DecoderGroup.Items[0].Screens; i++) {
                base.OnValueChanged(GetSlave(ControlManagerTools.ComposeTarget(0, "MonitorStartkey" + i.ToString())));
                GetSlave(ControlManagerTools.ComposeTarget(0, "MonitorStartkey" + i.ToString())).ValueString = key.ToString();
                m_valueCollection.DecoderGroup.Items[0].SetMonitorStartKey(i, key);
                key += 10;
            }
            SetValueChanged();
            // Saving through the parent writes the new group straight away. The resource view is
            // then flagged for reload.
            ParentControl.Info.IDynParentControl.SaveValues(null); // save to device
            m_reloadResourceView = true;
        }

        /// <summary>
        /// Each used screen gives a range from its start key to start + max - 1. For example, a
        /// start key of 1 with max number 4 covers 1 to 4. Rows with no address are skipped.
        /// </summary>
        private bool MonitorIndicesCheck() {
            List<Tuple<int, int>> indices = new List<Tuple<int, int>>();
            foreach(ConfDecoderGroupItem dgi in m_valueCollection.DecoderGroup.Items) {
                if(string.IsNullOrEmpty(dgi.IP) || dgi.IP == "0.0.0.0")
                    continue;
                for(int i = 1; i <= dgi.Screens; i++) {
                    int skey = dgi.GetMonitorStartKey(i);
                    indices.Add(new Tuple<int, int>(skey, dgi.GetMonitorMaxNumber(i) + skey - 1));
                }
            }
            // Zero or one range cannot overlap.
            if(indices.Count <= 1)
                return true;
            List<Tuple<int, int>> indicesSorted = indices.OrderBy(x => x.Item1).ToList();
            for(int i = 1; i < indicesSorted.Count; i++) {
                // After sorting by start, a range overlaps when it starts at or before the
                // previous range's end. For example, 1 to 4 followed by 4 to 7 fails, while 1 to 4
                // followed by 10 to 13 passes.
                if(indicesSorted[i].Item1 <= indicesSorted[i - 1].Item2)
                    return false;
            }
            return true;
        }

        private void OnScreensChanged(int index, int screensCount, int maxScreenCount, bool resetValues = false) {
            for(int i = 1; i <= MaxVideoOutputCount; i++) {
                // A screen is active only when its number is within both the chosen count and the
                // maximum. With count 2 and max 4, screens 1 and 2 are active.
                bool active = !(screensCount < i || maxScreenCount < i);
                IDynControl iskey = GetSlave(ControlManagerTools.ComposeTarget(index, "MonitorStartkey" + i.ToString()));
                IDynControl iMMN = GetSlave(ControlManagerTools.ComposeTarget(index, "MonitorMaxNumber" + i.ToString()));
                iskey.AlwaysDisabled = !active;
                iMMN.AlwaysDisabled = !active;
                iskey.Visible = active;
                iMMN.Visible = active;
                // Each reset value is passed through OnValueChanged, so the model receives it as
                // well as the control.
                if(!active & resetValues) {
                    iskey.ValueString = "0";
                    OnValueChanged(iskey);
                    iMMN.ValueString = "0";
                    OnValueChanged(iMMN);
                } else {
                    if(resetValues) {
                        // Start keys step by 10 from 0: screen 1 gets 0 (stored as 1), screen 2
                        // gets 10, and so on, each with max number 4.
                        iskey.ValueString = ((i - 1) * 10).ToString();
                        OnValueChanged(iskey);
                        iMMN.ValueString = "4";
                        OnValueChanged(iMMN);
                    }
                }
            }
        }
        #endregion
    }
}
