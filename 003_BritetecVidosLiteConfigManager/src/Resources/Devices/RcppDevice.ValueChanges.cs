/*
 * Turns values reported by a device into device state, database updates and property-change
 * notifications, and answers pending requests once a result or error is known. Parsed values come
 * into ProcessChangedRcpPlusValue, which dispatches on the tag code. CheckChanged filters repeats
 * through the shared m_valueChanged cache, keyed by tag. The Send… helpers fill in a missing
 * CommandID on the ValueOptions and pass it to SendValueResponse so waiting callers are released.
 * Reset and default operations clear cached capabilities, mark the device Unreachable and restart
 * the ping timer so all values reload. CreateDevices rebuilds the m_devices sub-device list from
 * cached values and raises subDeviceListChanged only when its contents change.
 */
using System;
using System.Management;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Linq;
using System.Timers;
using System.Threading;
using Britetec.VidosLite.ConfigManager.RcpPlus;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.RelayControl;
using Britetec.VidosLite.ConfigManager.SceneControl;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.ValueRangeCheck;
using Britetec.VidosLite.ConfigManager.DynLayout.CLNetwork;
using Britetec.VidosLite.ConfigManager.Exceptions;
using System.Security.Cryptography;
using Britetec.VidosLite.ConfigManager.DiagnosticsTool;
using Britetec.VidosLite.ConfigManager.DynLayout.Model.Input;
using Britetec.VidosLite.ConfigManager.DynLayout.Model.Relay;
using Britetec.VidosLite.ConfigManager.DynLayout.Model.Storage;
using Ixdalin.VideoSDK;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout.Model.TransferStatus;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Authentication;
using Britetec.VidosLite.ConfigManager.DynLayout.Model.Tasks;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.DynLayout.ObjectGroup;
using Britetec.VidosLite.ConfigManager.DeviceMapping;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.TORManagement;
using Britetec.VidosLite.ConfigManager.DynLayout.CertificateTrustManager;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.License;
using Britetec.VidosLite.ConfigManager.Agents.MessageBus;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.TORBroker;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using DeviceType = Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public partial class RcppDevice : Device
    {
        /// <summary>
        /// Send RcpPlus.Event based on RcpRPlusValue parsed from a message and its numDescr, Opcode
        /// </summary>
        /// <param name="opcode">op code</param>
        /// <param name="rcppValue">RcpPlusValue object</param>
        /// <param name="numDescr">number of descriptor</param>
        /// <param name="vo"></param>
        private void SendRcpPlusValueChangedEvent(Britetec.RcpPlus.OpCode opcode, RcpPlusValue rcppValue, ushort numDescr, ValueOptions vo)
        {
            // A CommandID the caller already set is kept; one is built from opcode and descriptor
            // only when it is missing, so the response still matches its waiter.
            if (vo.CommandID == null)
            {
                vo.CommandID = RcpPlusValue.GetCmd(opcode, numDescr);
            }
            // The value is read from the same descriptor index used to build the command id, so
            // the id and the payload refer to the same entry.
            object value = rcppValue.GetValue(numDescr);
            SendValueResponse(vo, value);
        }

        /// <summary>
        /// notify wait handle with reconstructed command id
        /// </summary>
        /// <param name="hdr">RcpPlus header</param>
        /// <param name="vo">original value options object</param>
        private void SendRcpPlusEvent(Britetec.RcpPlus.RcpHeader hdr, ValueOptions vo)
        {
            if (vo.CommandID == null)
            {
                vo.CommandID = RcpPlusValue.GetCmd((uint)hdr.opCode, hdr.num);
            }
            // A null payload means the command finished with no value to report.
            SendValueResponse(vo, null);
        }

        /// <summary>
        /// notify wait handle with reconstructed command id and proper error message
        /// </summary>
        /// <param name="opCode">op code</param>
        /// <param name="numDescr">number of descriptor</param>
        /// <param name="vo">original value options</param>
        private void SendRcpPlusRWErrorEvent(Britetec.RcpPlus.OpCode opCode, ushort numDescr, ValueOptions vo)
        {
            if (vo.CommandID == null)
            {
                vo.CommandID = RcpPlusValue.GetCmd((uint)opCode, numDescr);
            }

            // A more specific message already set by the caller is kept; "Error" is only a
            // fallback so the waiter still sees the request as failed rather than successful.
            if (string.IsNullOrEmpty(vo.ErrorMessage))
                vo.ErrorMessage = "Error";

            SendValueResponse(vo, null);
        }

        /// <summary>
        /// Send an empty response, so that the ones waiting for the value won't get blocked/wait for a timeout. 
        /// </summary>
        /// <param name="vo"></param>
        private void SendShutdownError(ValueOptions vo)
        {
            // The message is overwritten unconditionally, so any earlier error text is replaced by
            // the disposal reason.
            vo.ErrorMessage = "Device disposed";
            SendValueResponse(vo, null);
        }


        /// <summary>
        /// send the event to device manager
        /// </summary>
        /// <param name="biComValue">bicom value object</param>
        /// <param name="vo">original valeu options</param>
        private void SendBiComValueChangedEvent(BiComValue biComValue, ValueOptions vo)
        {
            // Once the device is shut down, values arriving late are dropped and no response is
            // sent.
            if (m_shutdown)
            {
                return;
            }

            // When the options handle the response themselves, SendResponse returns true and the
            // generic response path is skipped, so the value is not delivered twice.
            if (vo != null && vo.SendResponse(biComValue.GetTypedValue(), biComValue.XmlCommandString))
            {
                return;
            }

            base.SendValueResponse(vo, biComValue.GetTypedValue());
        }

        /// <summary>
        /// Forwards a value change to SendValueChanged subscribers; with no subscribers the call
        /// does nothing.
        /// </summary>
        public void SendSendValueChangedEvent(string urlID, string id, object value)
        {
            if (SendValueChanged != null)
            {
                SendValueChanged(urlID, id, value);
            }
        }

        /// <summary>
        /// Choose the appropriate icon for the device.
        /// </summary>
        private void AssignIconSet()
        {
            // Storage-manager devices choose among four icons by instance and backup role; for
            // example, a Secondary instance with m_isBackupServer set gets VRM_Secondary_Failover,
            // while a non-secondary one without it gets VRM.
            if (IsStorageManagerFamily)
            {
                if (ManagedRecordingInstance == (int)ManagedRecordingInstances.Secondary)
                {
                    if (m_isBackupServer)
                    {
                        IconSet = IconIndexSet.VRM_Secondary_Failover;
                    }
                    else
                    {
                        IconSet = IconIndexSet.VRM_Secondary;
                    }
                }
                else
                {
                    if (m_isBackupServer)
                    {
                        IconSet = IconIndexSet.VRM_Failover;
                    }
                    else
                    {
                        IconSet = IconIndexSet.VRM;
                    }
                }
            }
            else   //ISCSI has its own icon.
            {
                // The device type is checked before the capability category, so an iSCSI device
                // always gets the iSCSI icon whatever category it reports.
                if (TypeInfo.DeviceType == DeviceType.ISCSI)
                {
                    IconSet = IconIndexSet.iSCSI;
                }
                else if (Capabilities.DeviceCategory == CommonDeviceCapabilities.DeviceCategoryEn.Camera)
                {
                    IconSet = IsPTZCamera ? IconIndexSet.Camera_PTZ : IconIndexSet.Camera;
                }
                else
                {
                    IconSet = IconIndexSet.Device;
                }
            }
        }

        
        /// <summary>
        /// Notifies of a device becoming visible in device manager. 
        /// Starts or stops the ping timer.
        /// </summary>
        /// <param name="start">True if the ping timer should be enabled.</param>
        /// <param name="reloadInitialValues">True if the initial values should be reloaded.</param>
        public override void NotifyDeviceIsOnline(bool start, bool reloadInitialValues)
        {
            // The one-second timer is created once and reused; later calls only toggle it, so the
            // Elapsed handler is never attached twice.
            if (m_pingTimer == null)
            {
                m_pingTimer = new System.Timers.Timer(1000);
                m_pingTimer.Elapsed += new System.Timers.ElapsedEventHandler(PingTimerEvent);
            }

            // Both flags are set before the timer is enabled, so the first tick already sees the
            // requested reload behaviour.
            m_reloadInitialValues = reloadInitialValues;
            m_reloadWhenOnline = start;
            m_pingTimer.Enabled = start;
            m_updateDeviceTreeOnInitialValuesLoaded = true;
        }

        /// <summary>
        /// Returns whether the value at numDescr differs from the last string cached under the same
        /// tag, and always stores the new string. With changesOnly, the first sighting of a tag
        /// only seeds the cache: first "A" gives false, with changesOnly false it gives true (null
        /// vs "A"), a repeated "A" gives false, then "B" gives true.
        /// </summary>
        private bool CheckChanged( RcpPlusValue val, ushort numDescr, bool changesOnly, out string oldValue)
        {
            string newValue = val.GetString(numDescr);
            // The cache is keyed by tag only, so different descriptors of one tag overwrite each
            // other's last value.
            m_valueChanged.TryGetValue(val.TagCode, out oldValue);
            m_valueChanged[val.TagCode] = newValue;
            if (changesOnly && oldValue == null)
            {
                return false; // dont notify
            }
            return oldValue != newValue;
        }

        private bool CheckChanged(RcpPlusValue val, ushort numDescr, bool changesOnly)
        {
            string change;
            return CheckChanged(val, numDescr, changesOnly, out change);
        }

        /// <summary>
        /// Dispatches a received value by tag code; tags not listed are ignored, and nothing is
        /// done after shutdown. isWrite is passed to the database synchronisation calls.
        /// </summary>
        private void ProcessChangedRcpPlusValue(RcpPlusValue rcppValue, ushort numDesc, bool isWrite)
        {
            if (m_shutdown)
            {
                return;
            }

            ushort tag = rcppValue.TagCode;
            switch (tag)
            {
                case 36: //don't go further, only name is to parse.
                    SCUtil.SynchronizeVDBDeviceName(this, isWrite);
                    TrySetName(false);

                    break;
                case 46:
                    // Passing changesOnly true means the first report only seeds the cache and
                    // raises no event; only a later different value does.
                    if (CheckChanged(rcppValue, numDesc, true))
                    {
                        SendPropertyChangedEvent(DBProperty.HWVersion);
                    }

                    break;
                case 47:
                    // Re-parses when the value changed or when no version has been parsed yet, so
                    // a zero from an earlier failed parse is retried even if the string is the
                    // same.
                    if (!CheckChanged(rcppValue, numDesc, false) && m_swVersionInt != 0)
                    {
                        break;
                    }
                    string swVers = rcppValue.GetString(numDesc);
                    try
                    {
                        // The string is read as hexadecimal and only the low 16 bits are kept; for
                        // example "12345678" gives 0x12345678 & 0xFFFF = 0x5678.
                        m_swVersionInt = Convert.ToUInt32(swVers, 16) & 0xFFFF;
                    }
                    catch
                    {
                        // A string that does not parse as hex leaves the version at 0 instead of
                        // throwing out of the value handler.
                        m_swVersionInt = 0;
                    }
                    SCUtil.SynchronizeVDB(this, SCUtil.Mode.FW, this.SWVersion);
                    SendPropertyChangedEvent(DBProperty.SWVersion);
                    break;
                case 2994:
                    // Setting the state back to Off makes the initial values load again at the
                    // next chance.
                    m_initialValuesState = InitialValuesState.Off;   // Try reloading at next opportunity.
                    break;
                case 124:
                    if (CheckChanged(rcppValue, numDesc, false, out string oldMac))
                    {
                        SendPropertyChangedEvent(DBProperty.Name);
                    }
                    break;
                case 2822:
                    if (CheckChanged(rcppValue, numDesc, false, out string oldError))
                    {
                        SendPropertyChangedEvent(DBProperty.Name);
                    }
                    break;
                case 188:
                    ParseMacAddress(rcppValue);
                    break;

                case 25:
                    // Descriptor 0 is treated as camera 1, so the camera name is stored under a
                    // valid camera index.
                    if (numDesc == 0)
                    {
                        numDesc = 1;
                    }
                    // The database camera name is updated before the property event is sent, so
                    // listeners already see the new name.
                    SCUtil.SynchronizeVDBDeviceCameraName(this, numDesc, rcppValue.GetString(numDesc), isWrite);
                    SendCameraPropertyChangedEvent(rcppValue, numDesc);
                    break;

                case 65296:
                    ParseDeviceCapability(rcppValue);
                    break;

                case 53509:
                    LoadVSGConfig();
                    break;

                case 57885:
                    CreateDevices();
                    break;

                case 2898:
                    ParseAddRemoteDevice(rcppValue, numDesc);
                    break;
                case 2912:
                    ParseDeviceCapabilities(rcppValue);
                    break;
                case 3199:
                    {
                        // Capabilities are created on demand because this tag can arrive before
                        // the full capability set has been parsed.
                        if (ConfDeviceCapabilities == null)
                        {
                            ConfDeviceCapabilities = new RcppTools.ConfDeviceCapabilities();
                        }
                        // Only bit 0 of the first byte counts; for example 0x03 sets
                        // force-password mode and 0x02 clears it.
                        ConfDeviceCapabilities.IsInForcePwdMode = (rcppValue.GetByte(0) & 0x01) > 0;
                    }
                    break;

                case 2725:
                    ParseBiComSubcomponentsList(rcppValue, numDesc);
                    break;

                case 2317:
                    // The partition and timetable tags below are parsed only while a recording
                    // settings dump exists; otherwise they are dropped.
                    if (m_recordingSettingsDump != null)
                    {
                        m_recordingSettingsDump.ParseHDPartitionGeo(rcppValue.GetByteArray(numDesc));
                    }
                    break;
                case 2305:
                    if (m_recordingSettingsDump != null)
                    {
                        m_recordingSettingsDump.ParseHDPartitionFileInfo(rcppValue, numDesc);
                    }
                    break;
                case 2315:
                    if (m_recordingSettingsDump != null)
                    {
                        m_recordingSettingsDump.ParseHDPartitionProp(rcppValue, numDesc);
                    }
                    break;
                case 2638:
                    if (m_recordingSettingsDump != null)
                    {
                        m_recordingSettingsDump.ParseHDPartitionPropSecondary(rcppValue, numDesc);
                    }
                    break;
                case 2318:
                    if (m_recordingSettingsDump != null)
                    {
                        m_recordingSettingsDump.ParseHDRecorderTimetable(rcppValue, numDesc);
                    }
                    break;
                case 2320:
                    if (m_recordingSettingsDump != null)
                    {
                        m_recordingSettingsDump.ParseHDAlarmTimetable(rcppValue, numDesc);
                    }
                    break;
                case 2555:
                    if (m_recordingSettingsDump != null)
                    {
                        m_recordingSettingsDump.ParseSpanPartitionPropAlarm(rcppValue, numDesc);
                    }
                    break;

                case 2506:
                    byte[] cgBytes = rcppValue.GetByteArray(numDesc);
                    // With no byte array the previous cluster group settings stay in place.
                    if (cgBytes != null)
                    {
                        m_clusterGroupSettings = new ClusterGroupSettings(cgBytes);
                    }
                    break;
                case 2507:
                    // Always reads descriptor 0, whatever numDesc was received.
                    ClusterID = rcppValue.GetUInt32(0);
                    break;
                case 2511:
                    ParseStorageReport(rcppValue, numDesc);
                    break;
                // Both tags go to the same profile parser; the same holds for the pair below with
                // the secondary parser.
                case 2573:
                case 2768:
                    ParseHDRecordProfiles(rcppValue, numDesc);
                    break;
                case 2705:
                case 2769:
                    ParseHDRecordProfilesSecondary(rcppValue, numDesc);
                    break;
                case 2571:
                    ParseHDRecordSchedule(rcppValue, numDesc);
                    break;
                case 2633:
                    ParseHDRecordScheduleSecondary(rcppValue, numDesc);
                    break;
                case 2572:
                    ParseHDRecordHolidays(rcppValue, numDesc);
                    break;
                case 2388:
                    ParseLocalHttpPort(rcppValue, numDesc);
                    break;
                case 2574:
                    ParseLocalHttpsPort(rcppValue, numDesc);
                    break;
                case 53312:
                    // An unchanged or empty type string is ignored, so no Type event is raised for
                    // repeats and a known type is never cleared by an empty report.
                    if (XmlDeviceDetails != null && XmlDeviceDetails.DeviceTypeGUI == rcppValue.GetString(0))
                    {
                        break;
                    }

                    if (rcppValue.GetString(0).Length == 0)
                    {
                        break;
                    }

                    if (XmlDeviceDetails == null)
                    {
                        XmlDeviceDetails = new XmlDeviceDetails();
                    }

                    XmlDeviceDetails.DeviceTypeGUI = rcppValue.GetString(0);
                    SendPropertyChangedEvent(DBProperty.Type);

                    break;
                case 3047:
                    // Same rule as the software version: the value is skipped only when unchanged
                    // and already stored, so the first report is always stored and synchronised.
                    if (!CheckChanged(rcppValue, numDesc, false) && m_ctn != null)
                    {
                        break;
                    }

                    m_ctn = rcppValue.GetString(numDesc);
                    SCUtil.SynchronizeVDB(this, SCUtil.Mode.CTN, this.m_ctn);
                    SendPropertyChangedEvent(DBProperty.CTN);
                    break;
                case 53279:
                    byte[] extendedDevCap = rcppValue.GetByteArray(0);
                    // Arrays shorter than 4 bytes are ignored; only byte 1 is used, as the managed
                    // recording instance.
                    if (extendedDevCap == null || extendedDevCap.Length < 4)
                    {
                        break;
                    }

                    if (XmlDeviceDetails == null)
                    {
                        XmlDeviceDetails = new XmlDeviceDetails();
                    }

                    XmlDeviceDetails.ManagedRecordingInstance = extendedDevCap[1];
                    break;
                case 3060:
                    m_confVirtualLines.Set(rcppValue.GetByteArray(0));
                    // After the virtual line table is replaced, each known camera is flagged by
                    // its key; an empty table clears the flags of all known cameras.
                    if (m_cameras.Count > 0)
                    {
                        foreach (var camera in m_cameras)
                        {
                            camera.Value.VirtualLine = m_confVirtualLines.IsVirtualLine(camera.Key);
                        }
                    }
                    break;
                case 3210:
                    // changesOnly is false here, so CheckSeal also runs on the first value seen
                    // for this tag, not just on later changes.
                    if (CheckChanged(rcppValue, numDesc, false))
                    {
                        CheckSeal(rcppValue);
                    }
                    break;
                case 2823:
                    // Reads a value already cached on the device rather than the one just
                    // received; with no cached value nothing happens.
                    RcpPlusValue camFe = GetDeviceValue((Britetec.RcpPlus.OpCode)185011248u);
                    if (camFe != null)
                    {
                        byte[] devState = camFe.GetByteArray(0);
                        // At least 12 bytes are needed because a 32-bit state is read at offset 8;
                        // a state of 0 sets the warning message.
                        if (devState != null && devState.Length >= 12)
                        {
                            uint state = ConvertArray.ToUInt32(devState, 8);
                            if (state == 0)
                            {
                                SetMessage(Device.MessageType.Warning, MSG_CameraFrontendNotAvailable);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps an error id to readable text, grouped by range: 0x10–0xF1 protocol errors,
        /// 0x101–0x144 SDK errors and 0x2xx local errors. Ids 0xF000–0xF008 are command specific
        /// and need the opCode to be read. Any id with no match, including those command-specific
        /// ids, ends at the fallback text.
        /// </summary>
        public static string GetErrorString(int id, uint opCode = 0)
        {
            switch (id)
            {
                case 0x10: return "RcpPlus:\"Invalid version\"";
                case 0x20: return "RcpPlus:\"Not registered\"";
                case 0x21: return "RcpPlus:\"Invalid client id\"";
                case 0x30: return "RcpPlus:\"Invalid method\"";
                case 0x40: return "RcpPlus:\"Invalid cmd\"";
                case 0x50: return "RcpPlus:\"Invalid access type\"";
                case 0x60: return "RcpPlus:\"Invalid data type\"";
                case 0x70: return "RcpPlus:\"Write error\"";
                case 0x80: return "RcpPlus:\"Packet size\"";
                case 0x90: return "RcpPlus:\"Read not supported\"";
                case 0xA0: return InvalidAuthorizationLevel;
                case 0xB0: return "RcpPlus:\"Invalid session id\"";
                case 0xC0: return "RcpPlus:\"Try later\"";
                case 0xD0: return "RcpPlus:\"Timeout\"";
                case 0xE0: return "RcpPlus:\"No licence\"";
                case 0xF0: return "RcpPlus:\"Command specific\"";
                case 0xF1: return "RcpPlus:\"Address format\"";

                case 0x101: return "RcppSDK:\"Response timeout\"";
                case 0x102: return "RcppSDK:\"Bad parameter\"";
                case 0x103: return "RcppSDK:\"Registration failed\"";
                case 0x104: return "RcppSDK:\"Invalid address\"";
                case 0x105: return "RcppSDK:\"Address not found\"";
                case 0x106: return "RcppSDK:\"Extension mismatch\"";
                case 0x107: return "RcppSDK:\"Connection reset\"";
                case 0x108: return "RcppSDK:\"Connection error\"";
                case 0x109: return "RcppSDK:\"Would block\"";
                case 0x110: return "RcppSDK:\"Certificate validation failed\"";
                case 0x121: return "RcppSDK:\"I session end\"";
                case 0x122: return "RcppSDK:\"I application disconnect\"";
                case 0x123: return "RcppSDK:\"I connection release\"";
                case 0x124: return "RcppSDK:\"I session timeout\"";
                case 0x125: return "RcppSDK:\"I connection suspend\"";
                case 0x131: return "RcppSDK:\"Socket error\"";
                case 0x132: return "RcppSDK:\"TPTK mismatch\"";
                case 0x140: return "RcppSDK:\"TLS handshake\"";
                case 0x141: return "RcppSDK:\"TLS temporary key\"";
                case 0x142: return "RcppSDK:\"TLS no common cipher spec\"";
                case 0x143: return "RcppSDK:\"TLS client certificate not found\"";
                case 0x144: return "RcppSDK:\"TLS invalid client certificate\"";

                case 0x201: return "\"Repository read error\"";
                case 0x202: return "\"Repository write error\"";
                case 0x210: return "\"Value is null\"";
                case 0x211: return "\"Device locked\"";

                case 0x240: return "\"Invalid cmd\"";
                case 0x250: return "\"Connection not encrypted\"";


                case 0xF000:
                case 0xF001:
                case 0xF002:
                case 0xF003:
                case 0xF004:
                case 0xF005:
                case 0xF006:
                case 0xF007:
                case 0xF008:
                    // The command is taken from the upper 16 bits of opCode; for example, with
                    // opCode 0x0BE90000 the high word is 3049, so id 0xF002 returns the
                    // certificate-exists text. With the default opCode of 0 no command matches.
                    switch ((ushort)(((0xFFFF0000 & opCode) >> 16)))
                    {
                        case 3049:
                            switch (id)
                            {
                                case 0xF000: return "CERTIFICATE_CMD_ERROR_FAIL";
                                case 0xF001: return "CERTIFICATE_CMD_ERROR_INV_ARGS";
                                case 0xF002: return tr("The certificate or key already exists.");
                                case 0xF003: return tr("The format of the certificate or key is invalid.");
                                case 0xF004: return tr("No matching certificate was found for the uploaded key. " + "Please upload the certificate before the key.");
                                case 0xF005: return tr("No more keys can be added to the list.");
                                case 0xF006: return tr("There is no certificate storage space available.");
                            }
                            // An id missing from the inner switch, such as 0xF007 under 3049 or
                            // 0xF000 under 53412, breaks out and gets the fallback text.
                            break;
                        case 53412:
                            switch (id)
                            {
                                case 0xF001: return tr("Provided invalid credentials for device");
                                case 0xF002: return tr("Invalid connection parameters");
                                case 0xF003: return tr("Device not found");
                                case 0xF004: return tr("Device RCP error");
                                case 0xF005: return tr("Insufficient license channels available");
                                case 0xF006: return tr("Device is already managed by VRM");
                                case 0xF007: return tr("Adding device to database failed");
                                case 0xF008: return tr("Incompatible device type");
                            }
                            break;

                    }
                    break;
            }

            // The id is written as at least four hex digits; for example 0x1234 gives "Unknown
            // error. Err. ID: 0x1234".
            return "Unknown error. Err. ID: " + string.Format("0x{0:X4}", id);
        }

        public override void ResetCapabilities()
        {
            // Dropping both capability objects forces them to be parsed again from the device
            // instead of reusing stale data.
            ConfDeviceCapabilities = null;
            m_deviceCapability = null;
            Status = DeviceStatus.Unreachable; //set this flag so that the NotifyDeviceIsOnline would reload the values.
            m_initialValuesState = InitialValuesState.Off;
        }
        
        public override void ResetHardware(bool sendCommand = true)
        {
            ConfDeviceCapabilities = null;
            m_deviceCapability = null;
            // Virtual lines are replaced with an empty table, so camera flags are rebuilt when
            // that value is next received.
            m_confVirtualLines = new ConfVirtualLines();

            //need to make sure that there is only 1 attempt for reconnection as we do it here. 
            this.propertiesChanged -= OnProprtyChangedAfterReset; //in case the reset occurs more than once unnecessary loops are avoided. 
            // Removing the handler before adding it keeps exactly one subscription, however many
            // times a reset is requested.
            this.propertiesChanged += OnProprtyChangedAfterReset;

            ZombieTTL = 1; //kill the device on unreachable. the OnProprtyChangedAfterReset will still be run as it was registered first. 

            Status = DeviceStatus.Unreachable; //set this flag so that the NotifyDeviceIsOnline would reload the values.
            m_initialValuesState = InitialValuesState.Off;
            if (sendCommand)
            {
                // The write is sent only when the caller has not already sent its own reset or
                // default command; SetDefaults passes false for this reason.
                WriteDeviceValue((Britetec.RcpPlus.OpCode)135331889u, 0, true, new ValueOptions());
            }
            // The timer is started and a full reload is requested after all state has been
            // cleared, so the reload does not see stale capabilities.
            NotifyDeviceIsOnline(true, true); // start reload!
        }

        /// <summary>
        /// After a reset, waits for the first property notification for this device that carries a
        /// non-empty Error. It then stops the reload-on-online flag and unsubscribes itself, so it
        /// acts only once.
        /// </summary>
        private void OnProprtyChangedAfterReset(IDeviceBase target, DBProperty[] properties)
        {
            if (this == target)
            {
                if (properties.Contains(DBProperty.Error))
                {
                    if (!String.IsNullOrEmpty(Error))
                    {
                        m_reloadWhenOnline = false; //just once.

                        this.propertiesChanged -= OnProprtyChangedAfterReset; //after the core part is done; hosted unreachable will continue checking and the flags set here can be altered again. 
                    }

                }
            }

        }

        private void SetDefaults(bool factory)
        {
            // The value is added with a null payload before the default command is written.
            AddRcppValue((Britetec.RcpPlus.OpCode)2364464u, 0, null, null, true);

            // Only a camera with exactly one video input has its database camera name cleared;
            // devices with more inputs keep their stored names.
            if (TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera) && Capabilities.VideoInputCount == 1)
            {
                SCUtil.SynchronizeVDBDeviceCameraName(this, 1, string.Empty, true);
            }

            // The feature set is built from a list holding just this device, so it reflects this
            // device's own features.
            DeviceFeature commonDevFeatures = DeviceTools.AndFeatures(new ArrayList() { this });
            if (commonDevFeatures.HasFlag(DeviceFeature.Decoder))
            {
                // Decoders use a single opcode for both kinds of reset and pass !factory as the
                // third argument; other devices choose the opcode by the factory flag.
                WriteDeviceValue((Britetec.RcpPlus.OpCode)3796893745u, 0, !factory, new ValueOptions());
            }
            else
            {
                WriteDeviceValue((Britetec.RcpPlus.OpCode)(factory ? 161480753u : 154992689u), 0, true, new ValueOptions());
            }
            // The reset runs with sendCommand false because the default command was already
            // written above.
            ResetHardware(false);
        }
        /// <summary>
        /// Resets to defaults through SetDefaults with factory set to false.
        /// </summary>
        public override void SetHardwareToDefaults()
        {
            SetDefaults(false);
        }

        /// <summary>
        /// Resets to factory defaults through SetDefaults with factory set to true.
        /// </summary>
        public override void SetHardwareToFactoryDefaults()
        {
            SetDefaults(true);
        }

        /// <summary>
        /// Sends the error through the same callbacks that handle real responses, with an empty
        /// input stream as the payload, so waiters are released by the normal path.
        /// </summary>
        private void ReplayRWError(bool read, Britetec.RcpPlus.OpCode opCode, ushort numDescr, Britetec.RcpPlus.RcpHeader hdr, ValueOptions vo)
        {
            if (read)
            {
                TimerRcpCallbackRead(vo, hdr, new RTRcpInputStream());
            }
            else //write. Write has another parameter
            {
                // Only the write branch raises the pending-write count before calling its
                // callback.
                m_pendingWriteProcesses++;
                TimerRcpCallbackWrite(vo, hdr, new RTRcpInputStream());
            }
        }

        /// <summary>
        /// Builds the sub-device list by device type, with the type branches checked in order so
        /// the first match wins; a type matching none gives an empty list unless a linked device is
        /// connected.
        /// </summary>
        public void CreateDevices()
        {
            SortedList<int, IDevice> devices = new SortedList<int, IDevice>();

            // Layout devices are only expanded when capabilities are known, because the camera
            // count comes from m_deviceCapability.
            if ((Type == DeviceType.VALUEADD_LAYOUTDEVICE) && (m_deviceCapability != null))
            {
                devices = GetVRMProxySubDevices();
            }
            // Video Streaming Gateway
            else if (Type == DeviceType.REMOTE_VSG || Type == DeviceType.VSG || Type == DeviceType.VSG_BL
                || (Type == DeviceType.VSG_BR))
            {
                //get info for decoders. 
                devices = GetDecoderSubDevices();
            }
            // Transcoding Server
            else if (Type == DeviceType.TRANSCODER || (Type == DeviceType.UNIVERSAL_TRANSCODER))
            {
                devices = GetTranscoderSubDevices();
            }
            else if (LinkedDeviceConnected)
            {
                devices = GetLinkedSubDevice();
            }

            // The comparison is by device objects, not keys. Old {1:A,2:B} and new {1:A,2:C}
            // differ because B is missing, but {1:B,2:A} counts as unchanged, so no event is
            // raised when only the keys move.
            if (m_devices.Count != devices.Count || !m_devices.All(d => devices.ContainsValue(d.Value)))
            {
                m_devices = devices;
                subDeviceListChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Returns the camera URL for a sub-device of a layout device using the collection saved by
        /// GetVRMProxySubDevices; it returns null for other types or before that list has been
        /// built.
        /// </summary>
        public Url GetSubDeviceURL(IDevice subDevice)
        {
            if (Type == DeviceType.VALUEADD_LAYOUTDEVICE)
            {
                if (m_devices != null)
                {
                    if (m_vsgCameraCollection != null)
                    {
                        CameraItem camera = null;
                        KeyValuePair<int, IDevice> cItem = m_devices.FirstOrDefault(x => x.Value == subDevice || x.Value.URL.Equals(subDevice.URL.ID));
                        // The list key is the camera id, so it is used to look up the camera in
                        // the saved collection.
                        if (cItem.Value != null && m_vsgCameraCollection.CameraByID.TryGetValue((ushort)cItem.Key, out camera))
                        {
                            return camera.Url;
                        }
                    }
                }
            }

            return null; //if not found.
        }

        /// <summary>
        /// get info for VBS device
        /// </summary>
        /// <returns></returns>
        private SortedList<int, IDevice> GetVRMProxySubDevices()
        {
            // Builds a new collection first, so m_vsgCameraCollection is replaced only once the
            // whole list has been built.
            CameraItemCollection cicTemp = new CameraItemCollection();
            if (m_deviceCapability != null)
            {
                cicTemp.MaxCameraCount = m_deviceCapability.HighestVideoInputNo;
            }

            Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue upd = GetDeviceValue((ushort)2852);
            Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue deviceName = GetDeviceValue((ushort)25);
            SortedList<int, IDevice> selectedCameras = new SortedList<int, IDevice>();

            // Both the camera list and the name values must be cached; otherwise an empty list is
            // returned and the saved collection is left unchanged.
            if ((upd == null) || (deviceName == null))
            {
                return selectedCameras;
            }

            if (!cicTemp.updateCameras(upd))
            {
                return selectedCameras;
            }

            cicTemp.updateCameraNames(deviceName);
            // With no selection value cached, the mask stays 0 and no camera is selected.
            uint selectedItems = 0;
            Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue val = GetDeviceValue((ushort)53509);
            if (val != null)
            {
                selectedItems = val.GetUInt32(0);
            }
            foreach (KeyValuePair<ushort, CameraItem> cam in cicTemp.CameraByID)
            {
                // Camera ids are 1-based bit positions in the selection mask; for example a mask
                // of 5 (binary 101) selects cameras 1 and 3.
                if (((selectedItems >> ((int)cam.Key - 1)) & 0x01) != 0)
                {
                    // A device already known to the device manager is reused; a new one is created
                    // and registered only when none is found.
                    IDevice dvc = DeviceManager.GetDeviceByUrlID(cam.Value.Url.ID);
                    bool isNewDevice = false;
                    if (dvc == null)
                    {
                        bool isOnvif = false;

                        // A camera with a profile token becomes an OnvifDevice; any other camera
                        // becomes an RcppDevice of its reported type.
                        if (!string.IsNullOrEmpty(cam.Value.ProfileToken))
                        {
                            isOnvif = true;
                        }

                        Url url = cam.Value.Url.Clone();
                        // The URL is cloned before its suffix is cleared, so the URL stored in the
                        // collection keeps its suffix.
                        url.Suffix = string.Empty;
                        if (isOnvif)
                        {
                            dvc = new OnvifDevice(DeviceType.OnvifCamera2, cam.Value.DeviceTypeGUI, url);
                        }
                        else
                        {
                            dvc = new RcppDevice(DeviceTypes.GetType(cam.Value.DeviceType), cam.Value.CameraName, url);
                        }
                        // New sub-devices stay in the device manager while unreachable, so the
                        // list does not lose entries when a camera drops offline.
                        dvc.KeepDeviceInDeviceManagerWhileUnreachable = true;
                        isNewDevice = true;
                    }
                    if (isNewDevice)
                    {
                        DeviceManager.Add(dvc);
                    }
                    selectedCameras.Add(cam.Key, dvc);
                }
            }

            m_vsgCameraCollection = cicTemp;
            return selectedCameras;
        }


        /// <summary>
        /// Lists decoders from the cached decoder group, keyed by their 1-based position in the
        /// group. Positions that are skipped leave gaps in the keys. A missing or empty value gives
        /// an empty list.
        /// </summary>
        private SortedList<int, IDevice> GetDecoderSubDevices()
        {
            SortedList<int, IDevice> temporaryDevices = new SortedList<int, IDevice>();
            Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue val = GetDeviceValue((ushort)57885);

            if (val == null)
            {
                return temporaryDevices;
            }

            byte[] data = val.GetByteArray(0);
            if ((data == null) || (data.Length == 0))
            {
                return temporaryDevices;
            }
            int i = 0;
            ConfDecoderGroup decGroup = new ConfDecoderGroup(data);
            foreach (ConfDecoderGroupItem decItem in decGroup.Items)
            {
                i++;
                // An item with no address ends the scan if it is the first item; later empty items
                // are only skipped.
                if (string.IsNullOrEmpty(decItem.IP) || (decItem.IP == "0.0.0.0"))
                {
                    if (i == 1) //no chance to get more than 1 decoder. 
                    {
                        break;
                    }
                    continue;
                }
                bool isNewDevice = false;
                IDevice dvc = DeviceManager.GetDeviceByUrlID(decItem.IP);
                if (dvc == null)
                {
                    isNewDevice = true;
                    // An unknown address gets a new decoder device named and addressed by that
                    // address, but it is registered only if it passes the checks below.
                    dvc = new RcppDevice(DeviceType.DECODERMINI, decItem.IP, new Url(decItem.IP));
                    dvc.KeepDeviceInDeviceManagerWhileUnreachable = true;
                }

                //decoders integrated
                if (i == 1 && dvc.URL.ID != this.URL.ID)
                {
                    break;
                }
                // This device's own entry is never listed as its own sub-device. For example,
                // items [this device, empty, decoder X] give one entry, X under key 3.
                if (dvc.URL.ID != this.URL.ID)
                {
                    if (isNewDevice)
                    {
                        DeviceManager.Add(dvc);
                    }
                    temporaryDevices.Add(i, dvc);
                }
            }
            return temporaryDevices;
        }
    }
}
