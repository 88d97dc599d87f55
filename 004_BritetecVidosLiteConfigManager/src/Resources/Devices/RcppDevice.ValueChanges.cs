/*
 * Logs the protocol traffic of one device, turns response and error codes into messages, and
 * reacts to values the device reports. Reads and writes end in the Send* helpers, which fill in
 * the command ID of the ValueOptions and pass a value, a null success marker or an error message
 * to SendValueResponse. ProcessChangedRcpPlusValue dispatches each changed value by tag code, and
 * CheckChanged keeps a per-tag cache of the last string seen. The reset methods clear the cached
 * capabilities, mark the device unreachable and start the one-second ping timer through
 * NotifyDeviceIsOnline. CreateDevices rebuilds the sub-device list, which GetSubDeviceURL then
 * searches.
 */
namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Timers;
    using System.Windows.Forms;
    using BiComTools;
    using DBControls;
    using DynLayout.SpecialControls;
    using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
    using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
    using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
    using MivoTra.VideoSystems.RcppNet;
    using MivoTra.VideoSystems.RcppNet.Abstractions;
    using Logging;
    using Microsoft.Win32;
    using RcppTools;
    using Resources;
    using SystemConfig;
    using Utility;
    using RcpCommands = RcppTools.RcpPlusValue.RcpCommands;
    using RcpErrors = RcppTools.RcpPlusValue.RcpErrors;

    /// <summary>
    /// Defines partial implementation of RCPP-connected device
    /// </summary>
    public partial class RcppDevice : Device
    {
        #region Methods

        // .....................................................................
        /// <summary>
        /// Writes constructed communication log line to stream
        /// </summary>
        private void LogNet(LoggingType logType, OpCode opCode, ushort num, object val, ValueOptions vo = null, int status = 0)
        {
            // Building the line costs string work, so the method leaves at once when device I/O
            // logging is off; every log helper here starts with the same check.
            if (!CmLog.DeviceIoLoggingEnabled)
                return;
            // A command ID already set on the ValueOptions wins over the one built from op code
            // and numDescr, so the log shows the same name the caller used.
            string cmd = vo == null || vo.CommandID == null ? RcpPlusValue.GetCmd((uint)opCode, num) : vo.CommandID;
            string opCodeName = RcppOpCodeTranslator.GetFromInt((int)opCode);
            if (opCodeName.Length > 0)
            {
                cmd += ".  " + opCodeName;
                // For this op code the numDescr selects the item being read, so it is added to the
                // translated name; other op codes log only the name.
                if (opCode == OpCode.NET_SERVICE_GET_EXTENDED_CONF_INT)
                    cmd += " NumDescr.: " + num;
            }

            StringBuilder logLine = new StringBuilder();
            logLine.Append(m_url.ID);
            logLine.Append(".  OpCode: ");
            logLine.Append(cmd);
            if (val != null)
            {
                // Byte arrays are printed only when RCPP content logging is active; if it is not,
                // the Value part is left out, not printed empty. Any other non-null value is
                // printed through its ToString.
                if (val.GetType() == typeof(byte[]))
                {
                    if (CmLog.ActiveDeviceIO.HasFlag(DeviceIO.ContentRCPP))
                    {
                        logLine.Append(".  Value: ");
                        logLine.Append(((byte[])val).ToBinAscii());
                    }
                }
                else
                {
                    logLine.Append(".  Value: ");
                    logLine.Append(val);
                }
            }

            // IoErrorLogTypes is used as a flag mask: only when the log type is one of its error
            // types is the status code turned into text by GetErrorString and added; status
            // defaults to 0.
            if ((IoErrorLogTypes & logType) != 0)
            {
                logLine.Append(".  ");
                logLine.Append(GetErrorString(status));
            }

            CmLog.Log(logType, logLine.ToString());
        }

        // .....................................................................
        /// <summary>
        /// Writes constructed communication log line to stream
        /// </summary>
        private void LogNetBiCom(LoggingType logType, string id, ValueOptions vo, object val)
        {
            if (!CmLog.DeviceIoLoggingEnabled)
                return;
            // Starts empty so that a null value adds no Value part, unless the log type is an
            // error type.
            string value = "";
            if (val != null)
            {
                if (val.GetType() == typeof(byte[]))
                {
                    // The data type is parsed from the XML command string id, and the byte array
                    // is turned into an integer of matching width; unknown types fall back to the
                    // hex ASCII dump.
                    switch (BiComValue.ParseDataType(id))
                    {
                        case BiComDataType.XmlTypeUint16:
                            value = ConvertArray.ToUInt16((byte[])val, 0).ToString();
                            break;

                        case BiComDataType.XmlTypeInt16:
                            value = ConvertArray.ToInt16((byte[])val, 0).ToString();
                            break;

                        case BiComDataType.XmlTypeUint32:
                            value = ConvertArray.ToUInt32((byte[])val, 0).ToString();
                            break;

                        case BiComDataType.XmlTypeInt32:
                            value = ConvertArray.ToInt32((byte[])val, 0).ToString();
                            break;

                        default:
                            value = ((byte[])val).ToBinAscii();
                            break;
                    }
                }
                else
                    value = val.ToString();
            }

            // The translated op code name is added after id, so the raw XML id still appears first
            // in the log line.
            string opCodeName = BiComOpCodeTranslator.GetFromXmlString(id);
            if (opCodeName.Length > 0)
                id += ".  " + opCodeName;

            // Non-error types add the Value part only when there is text; error types always add
            // the Error code part, even when it is empty.
            if ((IoErrorLogTypes & logType) == 0)
            {
                if (value.Length > 0)
                    value = ".  Value: " + value;
            }
            else
                value = ".  Error code: " + value;

            CmLog.Log(logType, m_url.ID + ".  OpCode: " + id + ". " + value);
        }

        // .....................................................................
        /// <summary>
        /// Writes constructed BiCom error communication log line to stream
        /// </summary>
        private void LogNetBiComError(byte error, string id, ValueOptions vo)
        {
            // Unlike LogNetBiCom, this logs under the fixed BiCom configuration error type,
            // whatever the caller's context.
            if (!CmLog.DeviceIoLoggingEnabled)
                return;
            string opCodeName = BiComOpCodeTranslator.GetFromXmlString(id);
            if (opCodeName.Length > 0)
                id = id + ".  " + opCodeName;

            // The error byte is read as a BiComError; the BiComErros table gives the preferred
            // text, and the enum member name is the fallback.
            BiComError err = (BiComError)error;
            string errName;
            // Enum.GetName returns null for a value with no enum member, and string concatenation
            // turns that null into an empty string, so such a code logs with an empty name.
            if (!BiComErros.TryGetValue(err, out errName))
                errName = Enum.GetName(err.GetType(), err);

            CmLog.Log(LoggingType.ConfigurationErrorBiCom, m_url.ID + ".  OpCode: " + id + ".  Error code: " + errName);
        }

        // .....................................................................
        /// <summary>
        /// Sends event on value dependant response
        /// </summary>
        /// <param name="opcode">Operation code</param>
        /// <param name="rcppValue">Rcpp value object</param>
        /// <param name="vo">Value Options object</param>
        private void SendRcpPlusValueChangedEvent(OpCode opcode, RcpPlusValue rcppValue, ushort numDescr, ValueOptions vo)
        {
            // The command ID is filled in only when missing, so a ValueOptions that already
            // carries one keeps it. vo must not be null here.
            if (vo.CommandID == null)
                vo.CommandID = RcpPlusValue.GetCmd(opcode, numDescr);
            // The value is read for the same numDescr the command ID was built from, so the reply
            // names the item it carries.
            object v = rcppValue.GetValue(numDescr);
            SendValueResponse(vo, v);
        }

        // .....................................................................
        /// <summary>
        /// Sends event on success
        /// </summary>
        /// <param name="hdr">Response header</param>
        /// <param name="vo">Value Options object</param>
        private void SendRcpPlusEvent(IRcpHeader hdr, ValueOptions vo)
        {
            if (vo.CommandID == null)
                vo.CommandID = RcpPlusValue.GetCmd((uint)hdr.opCode, hdr.num);
            // A null value marks a response with no payload, such as the success of a write.
            SendValueResponse(vo, null);
        }

        // .....................................................................
        /// <summary>
        /// Sends generic error code
        /// </summary>
        /// <param name="vo">Value Options object</param>
        private void SendRcpPlusRWErrorEvent(OpCode opCode, ushort numDescr, ValueOptions vo)
        {
            if (vo.CommandID == null)
                vo.CommandID = RcpPlusValue.GetCmd((uint)opCode, numDescr);
            // A specific message set earlier by the caller is kept; "Error" is only the default
            // when none was given.
            if (string.IsNullOrEmpty(vo.ErrorMessage))
                vo.ErrorMessage = "Error";
            SendValueResponse(vo, null);
        }

        // .....................................................................
        /// <summary>
        /// Sends generic shutdown error code
        /// </summary>
        /// <param name="vo">Value Options object</param>
        private void SendShutdownError(ValueOptions vo)
        {
            // Overwrites any message already present, so a response that races with disposal
            // always reports the disposal.
            vo.ErrorMessage = "Device disposed";
            SendValueResponse(vo, null);
        }

        // .....................................................................
        /// <summary>
        /// Sends event on value dependant response
        /// </summary>
        /// <param name="biComValue">BiCom data or value</param>
        /// <param name="vo">Value Options object</param>
        private void SendBiComValueChangedEvent(BiComValue biComValue, ValueOptions vo)
        {
            // After shutdown no BiCom response is delivered at all, not even an error.
            if (m_shutdown)
                return;

            // The ValueOptions gets the first chance to deliver the typed value itself; when
            // SendResponse returns true the response is done and SendValueResponse is skipped. A
            // null vo goes straight to SendValueResponse.
            if (vo != null && vo.SendResponse(biComValue.GetTypedValue(), biComValue.XmlCommandString))
                return;

            SendValueResponse(vo, biComValue.GetTypedValue());
        }

        // .....................................................................
        /// <summary>
        /// Sends event on property changed
        /// </summary>
        /// <param name="urlID">URL ID</param>
        /// <param name="id">Value ID</param>
        /// <param name="value">Converted value as object</param>
        public void SendSendValueChangedEvent(string urlID, string id, object value)
        {
            // With no subscribers the null-conditional call does nothing, so callers need no
            // check.
            SendValueChanged?.Invoke(urlID, id, value);
        }

        // .....................................................................
        /// <summary>
        /// Assigns icon set according to device family
        /// </summary>
        void AssignIconSet()
        {
            // Storage-manager devices get one of four icons chosen by two tests:
            // ManagedRecordingInstance 2 selects the secondary pair and any other value the
            // primary pair, and m_isBackupServer picks the failover icon within the pair.
            if (IsStorageManagerFamily)
            {
                if (ManagedRecordingInstance == 2)
                {
                    if (m_isBackupServer)
                        IconSet = IconIndexSet.VRM_Secondary_Failover;
                    else
                        IconSet = IconIndexSet.VRM_Secondary;
                }
                else
                {
                    if (m_isBackupServer)
                        IconSet = IconIndexSet.VRM_Failover;
                    else
                        IconSet = IconIndexSet.VRM;
                }
            }
            else
            {
                // The iSCSI adapter type is tested before the camera category, so it keeps its own
                // icon even if its capabilities report a camera.
                if (TypeInfo.DeviceType == DeviceType.ISCSIAdapter)
                    IconSet = IconIndexSet.iSCSI;
                else if (Capabilities.DeviceCategory == CommonDeviceCapabilities.DeviceCategoryEn.Camera)
                    IconSet = IsPTZCamera ? IconIndexSet.DomeCamera : IconIndexSet.Camera;
                else
                    IconSet = IconIndexSet.Device;
            }
        }

        // .....................................................................
        /// <summary>
        /// Notifies device to start or stop polling it for some reason if it is on
        /// </summary>
        /// <param name="start">On start if device is on</param>
        /// <param name="reloadInitialValues">Should initial values reload be triggered</param>
        public override void NotifyDeviceIsOnline(bool start, bool reloadInitialValues)
        {
            // The timer is created once, on the first call, and reused after that; stopping only
            // disables it.
            if (m_pingTimer == null)
            {
                m_pingTimer = new System.Timers.Timer(1000);
                m_pingTimer.Elapsed += PingTimerEvent;
            }
            // These flags are stored before the timer is enabled, so a tick that fires right after
            // enabling already sees the new settings.
            m_reloadInitialValues = reloadInitialValues;
            m_reloadWhenOnline = start;
            m_pingTimer.Enabled = start;
            // Set on both start and stop calls, not only when polling starts.
            m_updateDeviceTreeOnInitialValuesLoaded = true;
        }

        /// <summary>
        /// Checks if new value was written comparing to cached one
        /// </summary>
        /// <param name="val">New value to check</param>
        /// <param name="numDescr">NumDescr value</param>
        /// <param name="changesOnly">Report changes only, don't cache first value.</param>
        /// <param name="oldValue">Old value as string or default</param>
        /// <returns>True if needs to be reported as changed</returns>
        private bool CheckChanged(RcpPlusValue val, ushort numDescr, bool changesOnly, out string oldValue)
        {
            // The cache is keyed by tag code alone, so different numDescr values of one tag share
            // a single entry and overwrite each other.
            string newValue = val.GetString(numDescr);
            m_valueChanged.TryGetValue(val.TagCode, out oldValue);
            // The new value is cached before the comparison is returned, so the next call compares
            // against it whichever result is returned now.
            m_valueChanged[val.TagCode] = newValue;
            // With changesOnly the first value of a tag only primes the cache: the first call with
            // "A" returns false, a later "A" returns false, and a later "B" returns true. Without
            // changesOnly the first "A" returns true, because null differs from "A".
            if (changesOnly && oldValue == null)
                return false;
            else
                return oldValue != newValue;
        }

        /// <summary>
        /// Checks if new value was written comparing to cached one
        /// </summary>
        /// <param name="val">New value to check</param>
        /// <param name="numDescr">NumDescr value</param>
        /// <param name="changesOnly">Report changes only, don't cache first value.</param>
        /// <returns>True if needs to be reported as changed</returns>
        private bool CheckChanged(RcpPlusValue val, ushort numDescr, bool changesOnly)
        {
            string oldValue;
            // Overload for callers that do not need the previous value.
            return CheckChanged(val, numDescr, changesOnly, out oldValue);
        }

        private void ProcessChangedRcpPlusValue(RcpPlusValue rcppValue, ushort numDesc, bool isWrite)
        {
            // Values that arrive after shutdown are dropped, so no property events or database
            // syncs happen for a disposed device.
            if (m_shutdown)
                return;
            string oldName;
            // Tags not listed below are ignored. Several branches use CheckChanged so that
            // repeated responses with the same value send no duplicate events.
            switch (rcppValue.TagCode)
            {
                case RcpCommands.SYSTEM_NAME:
                    TrySetName(false);
                    // a failed read leaves no name, and Name falls back to the address: the stored name stays then
                    if (rcppValue.TryGetValue(numDesc, out object _))
                        SCUtil.SynchronizeVDBDeviceName(this, isWrite);
                    break;

                case RcpCommands.EIP_HW_VERSION:
                    // changesOnly is true, so the first hardware version seen is only cached, and
                    // the event is raised only when a later value differs.
                    if (CheckChanged(rcppValue, numDesc, true))
                    {
                        SendPropertyChangedEvent(DBProperty.HWVersion);
                    }
                    break;

                case RcpCommands.EIP_SW_VERSION:
                    // The check also runs while m_swVersionInt is still 0, so an earlier failed or
                    // missing parse is retried even when the text has not changed.
                    if (CheckChanged(rcppValue, numDesc, false) || m_swVersionInt == 0)
                    {
                        string echoedValue = rcppValue.GetString(numDesc);
                        try
                        {
                            // The echoed text is read as hex and only the low 16 bits are kept;
                            // for example "0A01F2" parses to 0x0A01F2 and is stored as 0x01F2.
                            m_swVersionInt = Convert.ToUInt32(echoedValue, 16) & 0xFFFF;
                        }
                        catch
                        {
                            // Any parse failure, including empty or non-hex text, leaves the value
                            // at 0, which lets the next response retry the parse.
                            m_swVersionInt = 0; // Camera SW version number looks unexpected
                        }
                        // The database is synced before the property event is raised, so listeners
                        // that react to the event read the synced version.
                        SCUtil.SynchronizeVDB(this, SCUtil.Mode.FW, SWVersion);
                        SendPropertyChangedEvent(DBProperty.SWVersion);
                    }
                    break;

                case RcpCommands.EIP_INITIAL_VALUES_RX:
                    // Getting this tag ends the initial-values phase; ResetCapabilities and
                    // ResetHardware set the same state.
                    m_initialValuesState = InitialValuesState.Off;
                    break;

                case RcpCommands.DP_CAMERA_NAME:
                    // oldName is filled only because this overload needs it; the branch uses just
                    // the changed flag.
                    if (CheckChanged(rcppValue, numDesc, false, out oldName))
                        SendPropertyChangedEvent(DBProperty.Name);
                    break;
                case RcpCommands.DP_CAMERA_NAME_SECONDARY:
                    if (CheckChanged(rcppValue, numDesc, false, out oldName))
                        SendPropertyChangedEvent(DBProperty.Name);
                    break;
                case RcpCommands.NET_MAC_ADDRESS:
                    {
                        ParseMacAddress(rcppValue);
                    }
                    break;

                case RcpCommands.LOCAL_CAMERA_NAME:
                    {
                        // Numbers are mapped to 1, so a plain camera without a numDescr counts as
                        // camera 1 in every step below.
                        if (numDesc == 0)
                            numDesc = 1; // Camera number can't be 0. Simple cameras without num. descr. give 0.
                        if (numDesc == 1)
                        {
                            // Update device name with camera/channel 1 name, VRM does it too
                            string devName = Name;
                            TrySetName(false);
                            if (devName != Name)
                                SCUtil.SynchronizeVDBDeviceName(this, isWrite);
                        }
                        // The camera name is synced and its event sent for every camera number,
                        // not only camera 1.
                        SCUtil.SynchronizeVDBDeviceCameraName(this, numDesc, rcppValue.GetString(numDesc), isWrite);
                        SendCameraPropertyChangedEvent(rcppValue, numDesc);
                    }
                    break;

                case RcpCommands.LOCAL_DEVCAPABILITIES:
                    ParseDeviceCapability(rcppValue);
                    break;

                case RcpCommands.VSG_CONFIG:
                    LoadVSGConfig();
                    break;

                case RcpCommands.CPP_CREATE_CUSTOM_DEVICE:
                    CreateDevices();
                    break;

                case RcpCommands.EXT_CAPABILITIES_XML_FILE_LIST:
                    ParseAddRemoteDevice(rcppValue, numDesc);
                    break;
                case RcpCommands.NET_DEVICE_ACCESS_CAPABILITIES:
                    ParseDeviceCapabilities(rcppValue);
                    break;

                // A raw tag code: the capabilities object is created if missing, and bit 0 of the
                // first byte sets IsInForcePwdMode.
                case 0x0C7F:
                    if (ConfDeviceCapabilities == null)
                        ConfDeviceCapabilities = new ConfDeviceCapabilities();
                    ConfDeviceCapabilities.IsInForcePwdMode = (rcppValue.GetByte(0) & 0x1) > 0;
                    break;

                case RcpCommands.SUBCOMPONENT_LIST:
                    {
                        ParseBiComSubcomponentsList(rcppValue, numDesc);
                    }
                    break;

                case RcpCommands.HD_PARTITION_GEO:
                    // Recording-settings values are parsed only while a dump object exists;
                    // without one they are dropped. The same check guards every HD partition and
                    // timetable tag below.
                    if (m_recordingSettingsDump != null)
                        m_recordingSettingsDump.ParseHDPartitionGeo(rcppValue.GetByteArray(numDesc));
                    break;

                case RcpCommands.HD_PARTITION_FILE_INFO:
                    if (m_recordingSettingsDump != null)
                        m_recordingSettingsDump.ParseHDPartitionFileInfo(rcppValue, numDesc);
                    break;

                case RcpCommands.HD_PARTITION_PROP_CAM:
                    if (m_recordingSettingsDump != null)
                        m_recordingSettingsDump.ParseHDPartitionProp(rcppValue, numDesc);
                    break;

                case RcpCommands.HD_PARTITION_PROP_CAM_SECONDARY:
                    if (m_recordingSettingsDump != null)
                        m_recordingSettingsDump.ParseHDPartitionPropSecondary(rcppValue, numDesc);
                    break;

                case RcpCommands.HD_RECORDER_TIMETABLE:
                    if (m_recordingSettingsDump != null)
                        m_recordingSettingsDump.ParseHDRecorderTimetable(rcppValue, numDesc);
                    break;

                case RcpCommands.HD_ALARM_TIMETABLE:
                    if (m_recordingSettingsDump != null)
                        m_recordingSettingsDump.ParseHDAlarmTimetable(rcppValue, numDesc);
                    break;

                case RcpCommands.HD_CLIP_PROP:
                    if (m_recordingSettingsDump != null)
                        m_recordingSettingsDump.ParseSpanPartitionPropAlarm(rcppValue, numDesc);
                    break;

                case RcpCommands.CPP_CLUSTER_GROUP_LINK_SETTINGS:
                    {
                        // A null array leaves the previous cluster group settings in place.
                        byte[] val = rcppValue.GetByteArray(numDesc);
                        if (val == null)
                            break;
                        // parsing includes primary opMode only
                        m_clusterGroupSettings = new ClusterGroupSettings(val);
                    }
                    break;

                case RcpCommands.CPP_CLUSTER_ID:
                    // Always read at index 0, whatever numDescr the response carries.
                    ClusterID = rcppValue.GetUInt32(0);
                    break;

                case RcpCommands.CPP_STORAGE_COMPLETE_REPORT:
                    ParseStorageReport(rcppValue, numDesc);
                    break;

                case RcpCommands.HD_RECORD_CAM_PROFILES:
                // Raw tag codes share a parser with the named tag: 0x0AD0 goes with the primary
                // profiles, and 0x0A91 and 0x0AD1 go with the secondary ones.
                case 0x0AD0:
                    ParseHDRecordProfiles(rcppValue, numDesc);
                    break;
                case 0x0A91:
                case 0x0AD1:
                    ParseHDRecordProfilesSecondary(rcppValue, numDesc);
                    break;
                case RcpCommands.HD_RECORD_SCHEDULE:
                    ParseHDRecordSchedule(rcppValue, numDesc);
                    break;
                case RcpCommands.HD_RECORD_SCHEDULE_SECONDARY:
                    ParseHDRecordScheduleSecondary(rcppValue, numDesc);
                    break;
                case RcpCommands.HD_RECORD_HOLIDAYS:
                    ParseHDRecordHolidays(rcppValue, numDesc);
                    break;
                case RcpCommands.IP_PORT_HTTP:
                    ParseLocalHttpPort(rcppValue, numDesc);
                    break;
                case RcpCommands.IP_PORT_HTTPS:
                    ParseLocalHttpsPort(rcppValue, numDesc);
                    break;
                case RcpCommands.AUTOMATION_TYPE_GUI_INFO:
                    // Skips the work when the same type string is already stored, so no duplicate
                    // Type events are sent.
                    if (XmlDeviceDetails != null && XmlDeviceDetails.DeviceTypeGUI == rcppValue.GetString(0))
                        break; // Already parsed
                    // An empty string leaves any earlier type in place.
                    if (rcppValue.GetString(0).Length == 0)
                        break; // not available
                    if (XmlDeviceDetails == null)
                        XmlDeviceDetails = new XmlDeviceDetails();
                    XmlDeviceDetails.DeviceTypeGUI = rcppValue.GetString(0);
                    SendPropertyChangedEvent(DBProperty.Type);
                    break;
                case RcpCommands.CPP_CTN:
                    // Also runs while m_ctn is still null, so the first value is stored and synced
                    // even if CheckChanged returns false.
                    if (CheckChanged(rcppValue, numDesc, false) || m_ctn == null)
                    {
                        m_ctn = rcppValue.GetString(numDesc);
                        SCUtil.SynchronizeVDB(this, SCUtil.Mode.CTN, m_ctn);
                        SendPropertyChangedEvent(DBProperty.CTN);
                    }
                    break;
                case RcpCommands.AUTOMATION_CLASS_GUI_INFO:
                    {
                        byte[] val = rcppValue.GetByteArray(0);
                        // At least four bytes are needed; only byte 1 is used, stored as
                        // ManagedRecordingInstance.
                        if (val == null || val.Length < 4)
                            break;
                        if (XmlDeviceDetails == null)
                            XmlDeviceDetails = new XmlDeviceDetails();
                        XmlDeviceDetails.ManagedRecordingInstance = val[1];
                    }
                    break;

                case RcpCommands.LOCAL_VIRTUAL_LINES:
                    // The virtual-line data is replaced first; every known camera is then marked,
                    // so an empty line list clears their flags.
                    m_confVirtualLines.Set(rcppValue.GetByteArray(0));
                    if (m_cameras.Count > 0)
                    {
                        // The camera dictionary key is the line number passed to IsVirtualLine.
                        foreach(KeyValuePair<int, ISubDevice> kvPair in m_cameras)
                            kvPair.Value.VirtualLine = m_confVirtualLines.IsVirtualLine(kvPair.Key);
                    }
                    break;

                case RcpCommands.INVENTORY_DEVICE_SEAL_STATE:
                    // The seal is checked on the first value and on every change, not on repeats.
                    if (CheckChanged(rcppValue, numDesc, false))
                        CheckSeal(rcppValue);
                    break;

                case RcpCommands.LOCAL_CAMERA_FE_OPTICS_CONF:
                    {
                        // Reads the cached string value of NET_SERVICE_GET_CONF_STR, not this
                        // tag's own value.
                        RcpPlusValue deviceValue = GetDeviceValue(OpCode.NET_SERVICE_GET_CONF_STR);
                        if (deviceValue != null)
                        {
                            byte[] objectIDData;
                            // The array must hold at least 12 bytes so the 32-bit word at offset 8
                            // can be read; a zero there raises the frontend warning.
                            if ((objectIDData = deviceValue.GetByteArray(0)) != null && objectIDData.Length >= 12 && ConvertArray.ToUInt32(objectIDData, 8) == 0)
                                SetMessage(MessageType.Warning, MSG_CameraFrontendNotAvailable);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps an error id to display text. Generic RCP+ and SDK codes are matched first, then
        /// codes that depend on the command, found in the upper 16 bits of opCode, and anything
        /// left gives the unknown-error text with the id in hex.
        /// </summary>
        public static string GetErrorString(int id, uint opCode = 0)
        {
            switch (id)
            {
                case RcpErrors.RCPP_ERR_VERSION: return "RcpPlus:\"Invalid version\"";
                case RcpErrors.RCPP_ERR_NOT_REGISTERED: return "RcpPlus:\"Not registered\"";
                case RcpErrors.RCPP_ERR_CLIENTID: return "RcpPlus:\"Invalid client id\"";
                case RcpErrors.RCPP_ERR_METHOD: return "RcpPlus:\"Invalid method\"";
                case RcpErrors.RCPP_ERR_CMD: return "RcpPlus:\"Invalid cmd\"";
                case RcpErrors.RCPP_ERR_ACCESS_TYPE: return "RcpPlus:\"Invalid access type\"";
                case RcpErrors.RCPP_ERR_DATA_TYPE: return "RcpPlus:\"Invalid data type\"";
                case RcpErrors.RCPP_ERR_WRITE: return "RcpPlus:\"Write error\"";
                case RcpErrors.RCPP_ERR_BIG_PACKET: return "RcpPlus:\"Packet size\"";
                case RcpErrors.RCPP_ERR_READ_NOT_SUPPORTED: return "RcpPlus:\"Read not supported\"";
                // This is the only code in the first switch that returns a shared message constant
                // instead of a literal.
                case RcpErrors.RCPP_ERR_AUTH_LEVEL: return InvalidAuthorizationLevel;
                case RcpErrors.RCPP_ERR_SESSION_ID : return "RcpPlus:\"Invalid session id\"";
                case RcpErrors.RCPP_ERR_TRY_LATER : return "RcpPlus:\"Try later\"";
                case RcpErrors.RCPP_ERR_TIMEOUT : return "RcpPlus:\"Timeout\"";
                case RcpErrors.RCPP_ERR_NO_LICENCE: return "RcpPlus:\"No licence\"";
                case RcpErrors.RCPP_ERR_COMMAND_SPECIFIC: return "RcpPlus:\"Command specific\"";
                case RcpErrors.RCPP_ERR_ADDR_FORMAT: return "RcpPlus:\"Address format\"";
                case RcpErrors.RCPPSDK_ERR_RESPONSE_TO: return "RcppSDK:\"Response timeout\"";
                case RcpErrors.RCPPSDK_ERR_BAD_PARAM: return "RcppSDK:\"Bad parameter\"";
                case RcpErrors.RCPPSDK_ERR_WCALLOC: return "RcppSDK:\"Registration failed\"";
                case RcpErrors.RCPPSDK_ERR_INV_ADDRESS: return "RcppSDK:\"Invalid address\"";
                case RcpErrors.RCPPSDK_ERR_WCFIND: return "RcppSDK:\"Address not found\"";
                case RcpErrors.RCPPSDK_ERR_PKT_SIZE: return "RcppSDK:\"Extension mismatch\"";
                case RcpErrors.RCPPSDK_ERR_CONN_RESET: return "RcppSDK:\"Connection reset\"";
                case RcpErrors.RCPPSDK_ERR_QUERY: return "RcppSDK:\"Connection error\"";
                case RcpErrors.RCPPSDK_ERR_WOULD_BLOCK: return "RcppSDK:\"Would block\"";
                case RcpErrors.RCPPSDK_ERR_CERTIFICATE: return "RcppSDK:\"Certificate validation failed\"";
                case RcpErrors.RCPPSDK_ERR_I_SESSION_END: return "RcppSDK:\"I session end\"";
                case RcpErrors.RCPPSDK_ERR_I_APPL_DISCONN: return "RcppSDK:\"I application disconnect\"";
                case RcpErrors.RCPPSDK_ERR_I_CONN_REL: return "RcppSDK:\"I connection release\"";
                case RcpErrors.RCPPSDK_ERR_I_SESSION_TO: return "RcppSDK:\"I session timeout\"";
                case RcpErrors.RCPPSDK_ERR_I_CONN_SUSP: return "RcppSDK:\"I connection suspend\"";
                case RcpErrors.RCPPSDK_ERR_SOCKET: return "RcppSDK:\"Socket error\"";
                case RcpErrors.RCPPSDK_ERR_SHRTKEY_INQ: return "RcppSDK:\"TPTK mismatch\"";
                case RcpErrors.RCPPSDK_ERR_TLS: return "RcppSDK:\"TLS handshake\"";
                case RcpErrors.RCPPSDK_ERR_TLS_TMPKEY: return "RcppSDK:\"TLS temporary key\"";
                case RcpErrors.RCPPSDK_ERR_TLS_NO_CPHRSPEC: return "RcppSDK:\"TLS no common cipher spec\"";
                case RcpErrors.RCPPSDK_ERR_TLS_NO_CLICERT: return "RcppSDK:\"TLS client certificate not found\"";
                case RcpErrors.RCPPSDK_ERR_TLS_WRONG_CLICERT: return "RcppSDK:\"TLS invalid client certificate\"";
                case RcpErrors.RCPPSDK_ERR_REP_RW_ERROR: return "\"Repository read error\"";
                case RcpErrors.RCPPSDK_ERR_REP_WR_ERROR: return "\"Repository write error\"";
                case RcpErrors.RCPPSDK_ERR_VAL_NULL: return "\"Value is null\"";
                case RcpErrors.RCPPSDK_ERR_DEV_LOCKED: return "\"Device locked\"";
                case RcpErrors.RCPPSDK_ERR_CMD: return "\"Invalid cmd\"";
                case RcpErrors.RCPPSDK_ERR_NOT_ENCRYPTED: return "\"Connection not encrypted\"";
                default:
                    // The command is taken from the upper half of opCode; for example opCode
                    // 0x0A1B0000 gives 0x0A1B. With the default opCode of 0 these command-specific
                    // codes are never matched.
                    switch ((ushort)((0xFFFF0000 & opCode) >> 16))
                    {
                        case RcpCommands.STORED_CERTIFICATES:
                            switch (id)
                            {
                                case RcpErrors.RCPPSDK_ERR_CERT_CMD_ERROR_FAIL: return "CERTIFICATE_CMD_ERROR_FAIL";
                                case RcpErrors.RCPPSDK_ERR_CERT_CMD_ERROR_INV_ARGS:
                                    return "CERTIFICATE_CMD_ERROR_INV_ARGS";
                                case RcpErrors.RCPPSDK_ERR_CERT_ALREADY_EXISTS:
                                    return tr("The certificate or key already exists.");
                                case RcpErrors.RCPPSDK_ERR_CERT_INV_FORMAT:
                                    return tr("The format of the certificate or key is invalid.");
                                case RcpErrors.RCPPSDK_ERR_KEY_NO_MATCH:
                                    return tr("No matching certificate was found for the uploaded key. Please upload the certificate before the key.");
                                case RcpErrors.RCPPSDK_ERR_TOO_MANY_KEYS_ADDED:
                                    return tr("No more keys can be added to the list.");
                                case RcpErrors.RCPPSDK_ERR_NO_CERT_SPACE:
                                    return tr("There is no certificate storage space available.");
                            }
                            // An id that the inner switch does not match leaves through break and
                            // falls through to the unknown-error text.
                            break;
                        case RcpCommands.DEVICE_ACCESS:
                            switch (id)
                            {
                                case RcpErrors.RCPPSDK_ERR_DEV_INVALID_CREDENTIALS:
                                    return tr("Provided invalid credentials for device");
                                case RcpErrors.RCPPSDK_ERR_DEV_INVALID_CONNECTION_INFO:
                                    return tr("Invalid connection parameters");
                                case RcpErrors.RCPPSDK_ERR_DEV_NOT_FOUND:
                                    return tr("Device not found");
                                case RcpErrors.RCPPSDK_ERR_DEV_RCPP:
                                    return tr("Device RCP error");
                                case RcpErrors.RCPPSDK_ERR_DEV_NO_LICENSE_AVAIL:
                                    return tr("Insufficient license channels available");
                                case RcpErrors.RCPPSDK_ERR_DEV_ALREADY_MANAGED:
                                    return tr("Device is already managed by VRM");
                                case RcpErrors.RCPPSDK_ERR_DEV_DB_MODIFICATION_FAIL:
                                    return tr("Adding device to database failed");
                                case RcpErrors.RCPPSDK_ERR_DEV_INCOMPATIBLE_TYPE:
                                    return tr("Incompatible device type");
                            }
                            break;
                    }
                    break;
            }

            // X4 pads to at least four hex digits, so id 0x12 shows as 0x0012; a negative id
            // prints all eight hex digits of its two's-complement form.
            return "Unknown error. Err. ID: " + string.Format("0x{0:X4}", id);
        }
        // .....................................................................
        /// <summary>
        /// Resets device capabilities
        /// </summary>
        public override void ResetCapabilities()
        {
            // Only the capabilities, the status and the initial-values state are cleared; unlike
            // ResetHardware, this neither starts polling nor sends a command.
            ConfDeviceCapabilities = null;
            m_deviceCapability = null;
            Status = DeviceStatus.Unreachable;
            m_initialValuesState = InitialValuesState.Off;
        }

        // .....................................................................
        /// <summary>
        /// Resets connection and optionally reloads hardware components
        /// </summary>
        /// <param name="sendCommand">Send reset command to device hardware</param>
        public override void ResetHardware(bool sendCommand = true)
        {
            ConfDeviceCapabilities = null;
            m_deviceCapability = null;
            // Virtual lines are replaced with an empty set, so camera virtual-line flags are set
            // again only when the device reports this value again.
            m_confVirtualLines = new ConfVirtualLines();
            // Removing before adding keeps one subscription however often ResetHardware runs.
            propertiesChanged -= OnProprtyChangedAfterReset;
            propertiesChanged += OnProprtyChangedAfterReset;
            ZombieTTL = 1;
            Status = DeviceStatus.Unreachable;
            m_initialValuesState = InitialValuesState.Off;
            if (sendCommand)
                WriteDeviceValue(OpCode.NET_SERVICE_SET_CONF_INT, 0, true, new ValueOptions());
            // Polling always restarts with an initial-values reload, whether or not the reset
            // command was sent.
            NotifyDeviceIsOnline(true, true);
        }

        // .....................................................................
        private void OnProprtyChangedAfterReset(IDeviceBase target, DBProperty[] properties)
        {
            // Only an Error property change on this device with a non-empty Error counts; any
            // other notification leaves the handler subscribed.
            if (target == this && properties.Contains(DBProperty.Error) && !string.IsNullOrEmpty(Error))
            {
                m_reloadWhenOnline = false; // Don't reload connection on error.
                // The handler removes itself, so it acts once for each reset.
                propertiesChanged -= OnProprtyChangedAfterReset;
            }
        }

        // .....................................................................
        /// <summary>
        /// Sets default configuration
        /// </summary>
        /// <param name="factory">True if factory defaults</param>
        private void SetDefaults(bool factory)
        {
            // Reset storage report if any
            AddRcppValue(OpCode.CB_FETCH_HEADERS, 0, null, null, true);
            // For a single-input camera, the camera 1 name in the database is cleared.
            if (TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera) && Capabilities.VideoInputCount == 1)
                SCUtil.SynchronizeVDBDeviceCameraName(this, 1, string.Empty, true);

            // Decoders get their own reset op code, with the boolean argument reversed for the
            // factory case; other devices use the factory or the soft reset op code.
            if (DeviceTools.AndFeatures(new ArrayList() { this }).HasFlag(DeviceFeature.Decoder))
                // Reset decoder database
                WriteDeviceValue((OpCode)FactoryReset.D_DEC_FACTORY_RESET, 0, !factory, new ValueOptions());
            else
                WriteDeviceValue(factory ? OpCode.DEFAULT_DEVICE_RESET : OpCode.SOFT_FACTORY_RESET , 0, true, new ValueOptions());
            // false is passed because the reset command has already been written above, so
            // ResetHardware only clears local state and restarts polling.
            ResetHardware(false);
        }

        // .....................................................................
        /// <see cref="Device.SetHardwareToDefaults"/>
        public override void SetHardwareToDefaults()
        {
            // Non-factory path: SetDefaults sends the soft reset, or the decoder reset for
            // decoders.
            SetDefaults(false);
        }

        // .....................................................................
        /// <see cref="Device.SetHardwareToFactoryDefaults"/>
        public override void SetHardwareToFactoryDefaults()
        {
            // Factory path: SetDefaults sends the default device reset, or the decoder reset for
            // decoders.
            SetDefaults(true);
        }

        // .....................................................................
        /// <summary>
        /// Replays read or write request in case of device access time constraints
        /// </summary>
        /// <param name="read">Is read request?</param>
        /// <param name="opCode">RCPP op code</param>
        /// <param name="numDescr">NumDescr value</param>
        /// <param name="hdr">Request header data during error</param>
        /// <param name="vo">ValueOptions object</param>
        private void ReplayRWError(bool read, OpCode opCode, ushort numDescr, IRcpHeader hdr, ValueOptions vo)
        {
            // The replay calls the same timer callbacks a normal read or write uses, passing an
            // empty input stream.
            if (read)
                TimerRcpCallbackRead(vo, hdr, new RTRcpInputStream());
            else
            {
                // The pending-write counter is raised before the callback runs, so the replayed
                // write counts as pending while it is being handled.
                m_pendingWriteProcesses++;
                TimerRcpCallbackWrite(vo, hdr, new RTRcpInputStream());
            }
        }

        // .....................................................................
        /// <summary>
        /// Create devices from the VSG. This method is called when the setup.xml is activated.
        /// </summary>
        public void CreateDevices()
        {
            // The source of the list depends on the device type; a type that matches no branch, or
            // a gateway with no known capabilities, gets an empty list, which clears the
            // sub-devices.
            SortedList<int, IDevice> devices = new SortedList<int, IDevice>();
            if ((Type == DeviceType.VideoStreamGateway) && (m_deviceCapability != null))
                devices = GetVRMProxySubDevices();
            else if (Type == DeviceType.AX70_Decoder || Type == DeviceType.AX70_Decoder_1xHDMI || Type == DeviceType.AX70_Decoder_2xHDMI || Type == DeviceType.CameoStation_Xplus)
                devices = GetDecoderSubDevices();
            else if (Type == DeviceType.CAM_MEDIA_TRANSCODER || Type == DeviceType.SX800_Decoder)
                devices = GetTranscoderSubDevices();
            else if(LinkedDeviceConnected)
                devices = GetLinkedSubDevice();
            // The list is replaced only when the count differs or an old device is missing from
            // the new values. Old {1:A, 2:B} and new {1:A, 2:C} differ in B, so they are swapped
            // and listeners are told. New {1:B, 2:A} has the same devices, so the old list and its
            // keys stay.
            if (m_devices.Count != devices.Count || !m_devices.All(d => devices.ContainsValue(d.Value)))
            {
                m_devices = devices;
                subDeviceListChanged?.Invoke(this);
            }

        }

        /// <summary>
        /// Get the device URL for a sub device
        /// </summary>
        /// <param name="subDevice">The sub device</param>
        /// <returns>The URL of the sub device</returns>
        public Url GetSubDeviceURL(IDevice subDevice)
        {
            CameraItem camItem = null;
            // Only video stream gateways map sub-devices to URLs; every other type returns null.
            if (Type == DeviceType.VideoStreamGateway && m_devices != null && m_vsgCameraCollection != null)
            {
                // A device is matched by reference or by URL. With no match, FirstOrDefault
                // returns a default pair whose null Value ends the search.
                KeyValuePair<int, IDevice> kpDevice = m_devices.FirstOrDefault(x => x.Value == subDevice || x.Value.URL.Equals(subDevice.URL.ID));
                // The sub-device key serves as the camera ID in the gateway's camera collection,
                // narrowed to ushort.
                if (kpDevice.Value != null && m_vsgCameraCollection.CameraByID.TryGetValue((ushort)kpDevice.Key, out camItem))
                    return camItem.Url;
            }
            return null;
        }

        #endregion
    }
}
