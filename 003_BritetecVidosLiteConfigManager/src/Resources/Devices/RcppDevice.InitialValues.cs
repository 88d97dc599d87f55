/*
 * Runs the final stage of a device's initial-value load and decides when the whole load is
 * finished. LoadInitialValuesL2 and its helpers issue reads, and each read's ValueOptions from
 * GetValueOption adds one to m_initialValuesRequested. Each reply comes back through
 * ProcessReceivedInitialValues(id, val, vo), which counts it as a success or a failure. Once the
 * succeeded and failed counts add up to the requested count, the parameterless
 * ProcessReceivedInitialValues moves on according to m_loadInitialValuesLevel: it either starts
 * the next level or parses the properties and raises the completion event. The rest of the file
 * covers seal-status checks, HTTP downloads of device files, firmware-upload hooks, and formatting
 * of RCP+ and BiCom I/O log lines.
 */
using Ixdalin.VideoSDK.AxCameoLib;
using Ixdalin.VideoSDK.CameoLib;
using DevComponents.DotNetBar;
using Rennerio.Logging;
using Mivotra.CloudUpdate.Dlm;
using Mivotra.CloudUpdate.V1;
using Mivotra.Config.ConfigManager;
using Mivotra.Config.ConfigManager.Macros;
using Mivotra.Config.ConfigManager.Macros.VscVideoSource;
using Mivotra.Config.ConfigManager.Shared.Enumerators;
using Mivotra.Config.ConfigManager.Shared.Enumerators.AutomatedConnections;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Media;
using Mivotra.DownloadManager.Client;
using Mivotra.DownloadManager.Client.Generated;
using Mivotra.PackageRepository.Client.Generated;
using Mivotra.SoftwareUpdate.Server.Generated;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Components.Remote;
using Britetec.VidosLite.ConfigManager.Components.Repository.SoftwareSeal;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Database;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Macros.Common;
using Britetec.VidosLite.ConfigManager.Managers;
using Britetec.VidosLite.ConfigManager.ProcessTools;
using Britetec.VidosLite.ConfigManager.Protocols.Components.MainControllerClient.RestClients.ContinuousOperationChecker;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Decoders;
using Britetec.VidosLite.ConfigManager.Resources.Encoders;
using Britetec.VidosLite.ConfigManager.Resources.UtilityGroups;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.UserControls;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices {
    public partial class RcppDevice : Device {

        #region Old Loading

        /// <summary>
        /// Sends the level-2 reads, choosing them by firmware flag, SWVersionInt thresholds, device
        /// type and load mode. In LoadInitialValuesMode.All most values are read again; otherwise
        /// only values that are still empty are read, such as a zero-length MacAddress or Name. The
        /// counters are not reset here, so completion is judged on totals that include any earlier
        /// level.
        /// </summary>
        private void LoadInitialValuesL2() {
            // While this flag is true, replies that arrive during the sending loop cannot end the
            // load early, even if they momentarily match the requested count.
            m_waitForAllInitialValuesSend = true;
            m_initialValuesState = InitialValuesState.Loading;
            m_loadInitialValuesLevel = 2;

            // Below 1024 a recording settings dump is prepared for encoders and for unknown or
            // RTSP devices; from 1024 the recording manager subscribes to recording state opcodes
            // instead.
            if (SWVersionInt < 1024) {
                if (TypeInfo.FeatureSet.HasFlag(DeviceFeature.Encoder) || Type == DeviceType.unknown
                    || Type == DeviceType.RtspConfigurableMediaDevice) {
                    m_recordingSettingsDump = new RecordingSettingsDump();
                }
            }

            if (SWVersionInt >= 1024) {
                SubscribeMessage(m_recordingManager,
                    new OpCode[] {
                        OpCode.RecAutoStartStopCntl,
                        OpCode.RecAutoStartStopState,
                        OpCode.RecOperatingState,
                        OpCode.RecTargetState
                    }, DeviceManager.SynchronizingObject);
            }

            if (SWVersionInt >= 1792
                && TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera)) {
                ReadDeviceValue(OpCode.CamLastResetReason, 0, GetValueOption());
            }

            if (TypeInfo.IsFirmware) {
                if (m_loadInitialValuesMode == LoadInitialValuesMode.All || MacAddress.Length == 0) {
                    ReadDeviceValue(OpCode.NwIPv4MacCurrentAddr, 0, GetValueOption());
                }
                if (m_loadInitialValuesMode == LoadInitialValuesMode.All || Name.Length == 0) {
                    ReadDeviceValue(OpCode.SysCntlDeviceAlias, 0, GetValueOption());
                }

                ReadDeviceValue(OpCode.SysVersionIdentification, 2, GetValueOption());

                if (SWVersionInt >= 1104) {
                    ReadDeviceValue(OpCode.UsrModeCntl, 0, GetValueOption());
                }

                // The GUID is read only when no XML details exist or their DeviceGuid is null or
                // empty.
                if (XmlDeviceDetails == null || XmlDeviceDetails != null
                    && string.IsNullOrEmpty(XmlDeviceDetails.DeviceGuid)) {
                    if (SWVersionInt >= 1360) {
                        ReadDeviceValue(OpCode.PrfPushDeviceGuid, 0, GetValueOption());
                    }
                }

                // One read per video input, numbered 1 to VideoInputCount, and only when there is
                // more than one input. For example, 4 inputs give reads with num 1, 2, 3 and 4.
                if (Capabilities != null
                    && Capabilities.VideoInputCount > 1) {
                    for (ushort i = 1; i <= Capabilities.VideoInputCount; i++) {
                        ReadDeviceValue(OpCode.CmpResetIsOutputError0, i, GetValueOption());
                    }
                }

                if (SWVersionInt >= 1552) {
                    ReadDeviceValue(OpCode.SysEnvironmentUpTimeSinceLastBoot, 0, GetValueOption());
                    ReadDeviceValue(OpCode.NwPwrPoeHighPowerMode, 0, GetValueOption());
                }

                ReadSealStatus();

                switch (Type) {
                    case DeviceType.AnD_MLM:
                    case DeviceType.AnD_CLM:
                        ReadDeviceValue(OpCode.AudCntlInputGet, 0, GetValueOption());
                        break;
                    case DeviceType.BullitMiniElement:
                    case DeviceType.BullitMiniDome:
                    case DeviceType.BullitMiniBullit:
                        if (SWVersionInt > 1024) {
                            ReadDeviceValue(OpCode.AudCntlInputGet, 0, GetValueOption());
                        }
                        else {
                            LoadConfigJS();
                        }
                        break;
                    case DeviceType.CPP7_3:
                    case DeviceType.AutodomeInteox:
                        // The loop sends reads with num 1 to 4.
                        for (ushort cnt = 1; cnt < 5; cnt++) {
                            ReadDeviceValue(OpCode.VidMagncOrtnOutput, cnt, GetValueOption());
                        }
                        break;
                }

                if (TypeInfo.FeatureSet.HasFlag(DeviceFeature.Encoder)) {
                    if (SWVersionInt < 1040) {
                        // This flag makes level-2 processing call ProcessLoadInitialValuesOld,
                        // which uses the RecOperation value read just below.
                        m_loadInitialValuesOld = true;
                        ReadDeviceValue(OpCode.RecOperation, 0, GetValueOption());
                    }
                }

                if (SWVersionInt > 1104) {
                    if (m_loadLocalHttpPort) {
                        ReadDeviceValue(OpCode.NwHttpSrvrPortLocalConfig, 0, GetValueOption());
                        ReadDeviceValue(OpCode.NwHttpSrvrPortLocalCurrent, 0, GetValueOption());
                    }
                }

                uint typeID;
                uint variantID;
                // Only typeID is used here; the secure element read happens only for type ID 111.
                GetDeviceTypeIDs(out typeID, out variantID);
                if (typeID == 111) {
                    ReadDeviceValue(OpCode.CntlFeatureSecureElement, 0, GetValueOption());
                }
            }
            else {
                bool load;
                if (IsStorageManagerFamily) {
                    if (m_loadInitialValuesMode == LoadInitialValuesMode.All || Name.Length == 0) {
                        ReadDeviceValue(OpCode.SysCntlDeviceAlias, 0, GetValueOption());
                        ReadDeviceValue(OpCode.SysCntlTypeIDString, 0, GetValueOption());
                    }

                    if (SWVersionInt >= 544) {
                        ReadDeviceValue(OpCode.NwHttpSrvrPortLocalConfig, 0, GetValueOption());
                    }

                    if (SWVersionInt >= 768) {
                        // The load flag is true when the XML details are missing, have an empty
                        // DeviceTypeGUI, or have a negative VariantID.
                        load = (XmlDeviceDetails == null || XmlDeviceDetails.DeviceTypeGUI == null
                            || XmlDeviceDetails.DeviceTypeGUI.Length == 0 || XmlDeviceDetails.VariantID < 0);
                        if (m_loadInitialValuesMode == LoadInitialValuesMode.All || load) {
                            ReadDeviceValue(OpCode.DecEncDeviceState, 0, GetValueOption());
                            ReadDeviceValue(OpCode.DecEncDeviceBannerTitle, 0, GetValueOption());
                        }
                        if (XmlDeviceDetails == null) {
                            ReadDeviceValue(OpCode.CntlVCMDeviceInstanceListINT, 0, GetValueOption());
                        }
                    }
                }

                if (Type == DeviceType.SuperBridge || Type == DeviceType.UltraBridge) {
                    if (m_loadInitialValuesMode == LoadInitialValuesMode.All || Name.Length == 0) {
                        ReadDeviceValue(OpCode.SysCntlDeviceAlias, 0, GetValueOption());
                    }
                }
            }

            switch (Type) {
                case DeviceType.IVMD1SeriesServer: {
                        ReadDeviceValue(OpCode.SysRamSwap, 0, GetValueOption());
                        ReadDeviceValue(OpCode.LicCt7VsgModuleActivationKey, 0, GetValueOption());
                        LoadVSGConfig();
                    }
                    break;
                case DeviceType.DTV:
                case DeviceType.DHA:
                case DeviceType.DHV:
                case DeviceType.DTE: {
                        ReadDeviceValue(OpCode.SysRamSwap, 0, GetValueOption());
                        // RAM size is read in All mode, or whenever m_clusterGroupSettings has not
                        // been set.
                        if (m_loadInitialValuesMode == LoadInitialValuesMode.All || m_clusterGroupSettings == null) {
                            ReadDeviceValue(OpCode.SysRamSize, 0, GetValueOption());
                        }
                    }
                    break;
                case DeviceType.DHG:
                case DeviceType.DIP_XD:
                case DeviceType.DXS_HP:
                case DeviceType.DXS_SL: {
                        if (SWVersionInt >= 2384) {
                            ReadDeviceValue(OpCode.SysSystemPerformanceMBpsStatistics, 0, GetValueOption());
                        }

                        // DHG is excluded from the capacity reads even though it shares this case.
                        if (SWVersionInt >= 256
                            && Type != DeviceType.DHG) {
                            ReadDeviceValue(OpCode.SysServiceCapacityAvailablePercentage, 0, GetValueOption());
                            ReadDeviceValue(OpCode.SysServiceCapacityLevelCriticalPercentage, 0, GetValueOption());
                        }
                    }
                    break;
            }

            if (SWVersionInt >= 1424) {
                // This read uses ValueOptions.ReadValueOptions() instead of GetValueOption, so it
                // is not added to m_initialValuesRequested and the load does not wait for its
                // reply.
                ReadDeviceValue(OpCode.SECPasswordPolicyState, 0, ValueOptions.ReadValueOptions());
            }

            LoadInitialValuesBiCom();

            if (m_loadInitialValuesMode == LoadInitialValuesMode.All
                && TypeInfo.IsCPPxCamera) {
                ReadDeviceValue(OpCode.SCHDayNightMode, 0, GetValueOption());
                ReadDeviceValue(OpCode.SCHActiveDayNightMode, 0, GetValueOption());
            }
            // Clearing the flag and then checking at once covers two cases: every reply arrived
            // while the flag was still set, or no read was issued at all.
            m_waitForAllInitialValuesSend = false;

            ProcessReceivedInitialValues();
        }

        /// <summary>
        /// Builds the camera list from a 32-bit input mask. Bit n set means camera number n+1. For
        /// example, a mask of 5 (binary 101) creates cameras 1 and 3. For each camera it requests
        /// login credential info and the output error reset value.
        /// </summary>
        private void LoadVSGConfig() {
            uint activeInputs = 0;
            // The value is taken from whatever GetDeviceValue holds now. If it returns null,
            // activeInputs stays 0, no camera is added, and UpdateCameras receives an empty list.
            RcpPlusValue rcppValueLoginCredentialInfo = GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.LicCt7VsgModuleActivationKey));
            if (rcppValueLoginCredentialInfo != null) {
                activeInputs = rcppValueLoginCredentialInfo.GetUInt32();
            }

            var cameras = new SortedList<int, ISubDevice>();
            for (ushort cnt = 0; cnt < 32; cnt++) {
                if ((activeInputs & (1 << cnt)) > 0) {
                    int num = cnt + 1;
                    cameras.Add(num, new Camera(num, this));

                    // The request data carries the camera number as two big-endian bytes followed
                    // by two zero bytes. For example, num 3 gives {0, 3, 0, 0}.
                    byte[] loginCredentialInfoArray = new byte[] {(byte)(num >> 8 & 0xff),
                        (byte)(num & 0xff),
                        (byte)0,
                        (byte)0
                    };
                    ReadDeviceValue(OpCode.CamLoginCredentialInfo, (ushort)num,
                        loginCredentialInfoArray, RcppDataType.POctet, GetValueOption());
                    ReadDeviceValue(OpCode.CmpResetIsOutputError0, (ushort)num, GetValueOption());
                }
            }
            UpdateCameras(cameras);
        }

        /// <summary>
        /// Sends the BiCom part of the initial reads. It is skipped for devices without the BiCom
        /// protocol flag and for devices still at DefaultIP.
        /// </summary>
        private void LoadInitialValuesBiCom() {
            if (!TypeInfo.Protocol.HasFlag(DTProtocol.BiCom)) {
                return;
            }

            if (URL.IpAddress == DefaultIP) {
                return;
            }

            LoadInitialValuesMode mode = LoadInitialValuesMode.All;
            bool getStreamStatusValues = true;

            // Mode stays All only when BiCom properties exist and their Type equals 0xff. Mode is
            // used only to decide whether the stream status read is skipped.
            if (m_biComDeviceProperties == null
                || (int)m_biComDeviceProperties.Type != 0xff) {
                mode = LoadInitialValuesMode.MissingValuesOnly;
            }
            if (mode == LoadInitialValuesMode.MissingValuesOnly
                && XmlDeviceDetails != null && XmlDeviceDetails.CameraFrontendId > 0) {
                getStreamStatusValues = false;
            }

            if (SWVersionInt >= 1632) {
                ReadBiComValue("bicom:0002037001a", GetValueOption());
            }

            if (LoadBicomCameraFeatures) {
                // Each input gets its own ValueOptions, with ConfBicomCommandNumDescr set to the
                // input number, so every read is counted separately. With a count of 1 or less,
                // including 0, a single read for input 1 is sent.
                int number = DeviceTools.RealVideoInputCount(this);
                if (number > 1) {
                    for (ushort cnt = 1; cnt <= number; cnt++) {
                        var vo = GetValueOption();
                        vo.ConfBicomCommandNumDescr = cnt;
                        ReadBiComValue("bicom:0004052001a", vo);
                    }
                }
                else {
                    var vo = GetValueOption();
                    vo.ConfBicomCommandNumDescr = 1;
                    ReadBiComValue("bicom:0004052001a", vo);
                }
            }

            // The stream status read is sent only below 1280, and not when only missing values are
            // loaded for a device whose XML details have a CameraFrontendId above 0.
            if (SWVersionInt < 1280 & getStreamStatusValues) {
                ReadBiComValue("bicom:0002010001us", GetValueOption());
            }
        }

        /// <summary>
        /// Each call counts one more expected reply, so every read needs its own call. The session
        /// id is placed in the options tag, which lets replies from an older session be ignored.
        /// </summary>
        private ValueOptions GetValueOption() {
            var vo = new ValueOptions(ProcessReceivedInitialValues, m_sid);
            m_initialValuesRequested++;
            return vo;
        }

        /// <summary>
        /// Counts one reply of the current load and then rechecks completion. Replies arriving when
        /// the state is not Loading, or carrying a different session tag, are dropped.
        /// </summary>
        private void ProcessReceivedInitialValues(string id, object val, ValueOptions vo) {
            if (m_initialValuesState != InitialValuesState.Loading) {
                return;
            }

            if (vo.Tag == m_sid) {
                if (vo.Error) {
                    // Errors on these four ids are counted as successes, so their failure alone
                    // cannot make the load partial or failed.
                    if (id == "bicom:0002037001a") {
                        m_initialValuesReceiveSucceeded++;
                    }
                    else if (id == "rcpp:0B070C30n0") {
                        m_initialValuesReceiveSucceeded++;
                    }
                    else if (id == "rcpp:0BA81030n0") {
                        m_initialValuesReceiveSucceeded++;
                    }
                    else if (id == "rcpp:E21D0C30n0") {
                        m_initialValuesReceiveSucceeded++;
                    }
                    else {
                        m_initialValuesReceiveFailed++;
                    }
                }
                else {
                    m_initialValuesReceiveSucceeded++;
                }
                ProcessReceivedInitialValues();
            }
        }

        #endregion

        /// <summary>
        /// Requests the seal status only from 1616 on. Because it uses GetValueOption, the reply is
        /// counted with the initial values.
        /// </summary>
        public void ReadSealStatus() {
            if (SWVersionInt >= 1616) {
                ReadDeviceValue(OpCode.SECSealStatusArmDomeInt, 0, GetValueOption());
            }
        }

        /// <summary>
        /// The first byte of the value is read as a SealStatus. Broken sets the warning at once.
        /// Enabled or Disabled start an integrity check only when CMSecurity.SealCheckEnabled is
        /// set, passing true or false, and the warning is then settled in OnSealIntegrityChecked.
        /// Every other case clears the warning.
        /// </summary>
        private void CheckSeal(RcpPlusValue rcppValue) {
            SealStatus seal = (SealStatus)rcppValue.GetByte();
            if (seal == SealStatus.Broken) {
                SetMessage(MessageType.WarningSeal, tr("Seal broken"));
            }
            else if (seal == SealStatus.Enabled && CMSecurity.SealCheckEnabled) {
                CMSecurity.CheckSealIntegrity(this, OnSealIntegrityChecked, true);
            }
            else if (seal == SealStatus.Disabled && CMSecurity.SealCheckEnabled) {
                CMSecurity.CheckSealIntegrity(this, OnSealIntegrityChecked, false);
            }
            else {
                SetMessage(MessageType.WarningSeal, null);
            }

            UpdateIconID();
            UpdateSecurityMessage();
        }

        private void OnSealIntegrityChecked(CMSecurity.SealIntegrity seal, string message) {
            // Undefined and Integral both clear the seal warning; any other result shows the
            // message supplied by the check.
            if (seal == CMSecurity.SealIntegrity.Undefined
                || seal == CMSecurity.SealIntegrity.Integral) {
                SetMessage(MessageType.WarningSeal, null);
            }
            else {
                SetMessage(MessageType.WarningSeal, message);
            }

            UpdateIconID();
            UpdateSecurityMessage();
        }

        /// <summary>
        /// The lock covers only the completion test; the work after it runs outside the lock.
        /// </summary>
        private void ProcessReceivedInitialValues() {
            lock (this) {
                if (m_waitForAllInitialValuesSend
                    || m_initialValuesReceiveSucceeded + m_initialValuesReceiveFailed != m_initialValuesRequested) {
                    return;
                }
            }

            // Complete when nothing failed, PartialComplete when some reads failed but at least
            // one succeeded, and LoadFailed otherwise. For example, 10 requested with 8 succeeded
            // and 2 failed gives PartialComplete.
            InitialValuesState finaleState = InitialValuesState.LoadFailed;
            if (m_initialValuesReceiveFailed == 0) {
                finaleState = InitialValuesState.Complete;
            }
            else if (m_initialValuesReceiveSucceeded > 0) {
                finaleState = InitialValuesState.PartialComplete;
            }

            switch (m_loadInitialValuesLevel) {
                // At level 0 any failure ends the load with the event; the next level starts only
                // after a fully successful round.
                case 0:
                    if (m_initialValuesReceiveFailed == 0) {
                        ParseDeviceProperties();
                        LoadInitialValuesL1();
                    }
                    else {
                        SendInitialValuesReceivedEvent(finaleState);
                    }
                    break;
                case 1:
                    ParseDeviceProperties();

                    // Level 1 goes through level 11 only when access must be checked; otherwise it
                    // goes straight to level 2.
                    if (m_checkAccessOption) {
                        LoadInitialValuesL11();
                    }
                    else {
                        LoadInitialValuesL2();
                    }
                    break;
                case 11:
                    // In forced-password mode the load stops at level 11 and level 2 is never
                    // sent.
                    if (ConfDeviceCapabilities != null && ConfDeviceCapabilities.IsInForcePwdMode) {
                        ParseDeviceProperties();

                        // NOTE, device type may be unknown, if device has a login password
                        if (Type == DeviceType.unknown) {
                            CreateNewDeviceType("unknown");
                        }
                        SendInitialValuesReceivedEvent(finaleState);
                        if (SupportSubDevices) {
                            CreateDevices();
                        }
                    }
                    else {
                        LoadInitialValuesL2();
                    }
                    break;
                case 2: {
                        if (m_loadInitialValuesOld) {
                            ProcessLoadInitialValuesOld();
                        }

                        ParseDeviceProperties();

                        // JSON type schemes whose project code name is not in the supported list
                        // still load, but they get a preliminary-support warning.
                        if (TypeInfo.TypeScheme == TypeSchemeEn.RcppDeviceIDjson
                            && !DeviceTypes.SupportedProjects.Contains(TypeInfo.ProjectCodeName)) {
                            SetMessage(MessageType.Warning, string.Format(tr("This program version has only preliminary support for configuration of device type {0}."),
                                TypeInfo.Name));
                        }

                        if (!IsStorageManagerFamily) {
                            RecordingManager.Init(this, false);
                        }
                        // NOTE, device type may be unknown, if device has a login password
                        if (Type == DeviceType.unknown) {
                            CreateNewDeviceType("unknown");
                        }
                        if (SupportSubDevices) {
                            CreateDevices();
                        }
                        SendInitialValuesReceivedEvent(finaleState);
                    }
                    break;
            }
        }

        /// <summary>
        /// Stores the final state and then fixes up dependent data before and after notifying
        /// listeners through the base class.
        /// </summary>
        private void SendInitialValuesReceivedEvent(InitialValuesState finaleState) {
            m_initialValuesState = finaleState;
            // The booting warning is cleared only after more than one successful reply.
            if (m_initialValuesReceiveSucceeded > 1) {
                SetMessage(MessageType.WarningBooting, null);
            }
            // The camera count comes from Capabilities, or from m_deviceCapability if that is
            // missing, and stays -1 when neither exists. A value of -1 never equals
            // Camera.Count(), so once any read has succeeded it always triggers the database
            // check.
            int cameraCount = -1;
            if (Capabilities != null) {
                cameraCount = Capabilities.VideoInputCount;
            }
            if (cameraCount == -1 && m_deviceCapability != null) {
                cameraCount = m_deviceCapability.VideoInputCount;
            }
            SCDevice scDevice = SystemConfigCollection.GetSCDevice(URL.ID);
            if (Type != DeviceType.VideoSDK_Device && m_initialValuesReceiveSucceeded > 0
                && (cameraCount != this.Camera.Count() || (scDevice != null && scDevice.CameraCount != cameraCount))) {
                SystemConfigCollection.CheckDatabase(new List<IDevice>() { this });
            }

            base.SendInitialValuesReceivedEvent(this);

            // The property-changed events are raised once, and only on a Complete load, because
            // the flag is cleared right away.
            if (m_updateDeviceTreeOnInitialValuesLoaded && finaleState == InitialValuesState.Complete) {
                m_updateDeviceTreeOnInitialValuesLoaded = false;
                SendPropertyChangedEvent(DBProperty.Name);
                SendPropertyChangedEvent(DBProperty.URL);
                SendPropertyChangedEvent(DBProperty.HWVersion);
                SendPropertyChangedEvent(DBProperty.SWVersion);
            }
        }

        /// <summary>
        /// Runs at level 2 for encoders below 1040. Storage is assumed from HasMassStorage, or, for
        /// the listed families, from a non-zero VCA features byte. RecOperation's cached value is
        /// used as the recording count, and each recording 1 to count gets its own reads.
        /// </summary>
        private void ProcessLoadInitialValuesOld() {
            RcpPlusValue rcppValue;
            bool storage = HasMassStorage;
            if (!storage && RcppUtil.AllDeviceFamilyMatch(this, new string[] { "vipx", "nbc", "vrm_proxy" })) {
                rcppValue = GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.CmpVcaFeaturesAvail));
                if (rcppValue != null && rcppValue.GetByte() > 0) {
                    storage = true;
                }
            }

            if (!storage) {
                return;
            }
            rcppValue = GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.RecOperation));
            if (rcppValue == null) {
                return;
            }

            uint recordingCount = rcppValue.GetUInt32();
            for (ushort cnt = 1; cnt <= recordingCount; cnt++) {
                ReadDeviceValue(OpCode.RecOperationSplitContainer, cnt, GetValueOption());
                ReadDeviceValue(OpCode.RecOperatingState, cnt, GetValueOption());
                // Target state is requested per recording only when the recording manager already
                // reports more than one recording.
                if (RecordingManager.RecordingCount > 1) {
                    ReadDeviceValue(OpCode.RecTargetState, cnt, GetValueOption());
                }
            }
        }

        public void LoadAutodetectXml() {
            // The path itself is used as the options tag, so OnHttpValueResponse can tell this
            // download apart from /config.js.
            var vo = new ValueOptions(OnHttpValueResponse, "/autodetect.xml");
            vo.ReadTimeout = 15000;
            HttpDownloadStringAsync(new DeviceValueRequest("/autodetect.xml", vo));
        }

        /// <summary>
        /// The event argument's error flag is the opposite of successful, and the parsed collection
        /// is attached only on success.
        /// </summary>
        private void SendLoadAutodetectXmlResponseEvent(bool successful, string errorMessage) {
            if (loadAutodetectXmlResponse != null) {
                CMEventArgs e = new CMEventArgs(!successful, errorMessage);
                if (successful) {
                    e.Result = m_autodetectXmlCollection;
                }
                loadAutodetectXmlResponse(this, e);
            }
        }

        public void LoadConfigJS() {
            HttpDownloadStringAsync(new DeviceValueRequest("/config.js",
                new ValueOptions(OnHttpValueResponse, "/config.js")));
        }

        /// <summary>
        /// The client created here is stored in args, and StartFirmwareUpload needs it there, so
        /// this must run first.
        /// </summary>
        public override CMMethodReturnValue PrepareToFirmwareUpload(StartFirmwareUploadArgs args) {
            args.Client = new NetFirmwareUpload(this, SendFirmwareUploadStatusChangedEvent);
            return new CMMethodReturnValue();
        }

        /// <summary>
        /// Without a client from PrepareToFirmwareUpload an error is returned. Otherwise the
        /// client's error code is passed through, with 0 meaning success.
        /// </summary>
        public override CMMethodReturnValue StartFirmwareUpload(StartFirmwareUploadArgs args) {
            if (args.Client == null) {
                return new CMMethodReturnValue(true, tr("Internal firmware update client not existing"));
            }
            int errorCode = args.Client.StartFirmwareUpload(args);
            if (errorCode == 0) {
                return new CMMethodReturnValue(errorCode);
            }
            else {
                return new CMMethodReturnValue(true, tr("Internal firmware update client error"), errorCode);
            }
        }

        public override void TerminateFirmwareUpload(IFirmwareUpload firmwareUpload) {
            if (firmwareUpload != null) {
                firmwareUpload.TerminateFirmwareUpload();
            }
        }

        public override void CleanupFirmwareUpload() {
        }

        /// <summary>
        /// Forwards the header's opcode, number and status to the detailed overload.
        /// </summary>
        private void LogNet(LoggingType logType, RcpHeader hdr, object val = null, ValueOptions vo = null) {
            if (CmLog.DeviceIoLoggingEnabled == false) {
                return;
            }
            LogNet(logType, hdr.opCode, hdr.num, val, vo, hdr.status);
        }

        private void LogNet(LoggingType logType, OpCode opCode, ushort num, object val, ValueOptions vo = null, int status = 0) {
            if (CmLog.DeviceIoLoggingEnabled == false) {
                return;
            }
            // The command id from the options is preferred; otherwise it is built from the opcode
            // and number. A non-empty translation is appended, and for the switch port config
            // opcode the number is appended too.
            string id = vo?.CommandID == null ? RcpPlusValue.GetCmd((uint)opCode, num) : vo.CommandID;
            string fromInt = RcppOpCodeTranslator.GetFromInt((int)opCode);
            if (fromInt.Length > 0) {
                id = id + ".  " + fromInt;
                if (opCode == OpCode.NwSwitchEthSwcConfigPortConfigNumDescrINT) {
                    id = id + " NumDescr.: " + num.ToString();
                }
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(m_url.ID);
            sb.Append(".  OpCode: ");
            sb.Append(id);
            if (val != null) {
                // Byte-array values are logged only when RCP+ content logging is active; other
                // values are logged with ToString.
                if (val.GetType() == typeof(Byte[])) {
                    if (CmLog.ActiveDeviceIO.HasFlag(DeviceIO.ContentRCPP)) {
                        sb.Append(".  Value: ");
                        sb.Append(ConvertArray.ToBinAscii((Byte[])val));
                    }
                }
                else {
                    sb.Append(".  Value: ");
                    sb.Append(val.ToString());
                }
            }
            // Error text for the status is added only when the log type is one of IoErrorLogTypes.
            if ((IoErrorLogTypes & logType) != LoggingType.NONE) {
                sb.Append(".  ");
                sb.Append(GetErrorString(status));
            }
            CmLog.Log(logType, sb.ToString());
        }

        private void LogNetBiCom(LoggingType logType, string id, ValueOptions vo, object val) {
            if (CmLog.DeviceIoLoggingEnabled == false) {
                return;
            }
            string value = "";
            if (val != null) {
                // Byte arrays are decoded from offset 0 according to the data type parsed from the
                // id. Other types are written out as binary ASCII.
                if (val.GetType() == typeof(Byte[])) {
                    switch (BiComValue.ParseDataType(id)) {
                        case BiComDataType.Int16:
                            value = ConvertArray.ToInt16((Byte[])val, 0).ToString();
                            break;
                        case BiComDataType.UInt16:
                            value = ConvertArray.ToUInt16((Byte[])val, 0).ToString();
                            break;
                        case BiComDataType.Int32:
                            value = ConvertArray.ToInt32((Byte[])val, 0).ToString();
                            break;
                        case BiComDataType.UInt32:
                            value = ConvertArray.ToUInt32((Byte[])val, 0).ToString();
                            break;
                        default:
                            value = ConvertArray.ToBinAscii((Byte[])val);
                            break;
                    }
                }
                else {
                    value = val.ToString();
                }
            }
            string fromXmlString = BiComOpCodeTranslator.GetFromXmlString(id);
            if (fromXmlString.Length > 0) {
                id = id + ".  " + fromXmlString;
            }
            // For error log types the value is labeled as an error code. Otherwise the value label
            // is added only when there is a value.
            if ((IoErrorLogTypes & logType) == LoggingType.NONE) {
                if (value.Length > 0) {
                    value = ".  Value: " + value;
                }
            }
            else {
                value = ".  Error code: " + value;
            }
            CmLog.Log(logType, m_url.ID + ".  OpCode: " + id + ". " + value);
        }

        private void LogNetBiComError(byte error, string id, ValueOptions vo) {
            if (CmLog.DeviceIoLoggingEnabled == false) {
                return;
            }
            string fromXmlString = BiComOpCodeTranslator.GetFromXmlString(id);
            if (fromXmlString.Length > 0) {
                id = id + ".  " + fromXmlString;
            }
            BiComError code = (BiComError)error;
            // Error text comes from BiComErros first, falling back to the enum name. Enum.GetName
            // returns null for an undefined value, which leaves the text empty in the log line.
            if (!BiComErros.TryGetValue(code, out string codeText)) {
                codeText = Enum.GetName(code.GetType(), code);
            }
            CmLog.Log(LoggingType.ERROR, m_url.ID + ".  OpCode: " + id + ".  Error code: " + codeText);
        }
    }
}
