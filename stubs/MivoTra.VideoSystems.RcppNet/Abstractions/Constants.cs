// Replacement for the maker's RCP+ library (stand-in written from the program's callers): the constant
// holders the program names next to OpCode. Values the program's files reveal are kept; the others were
// chosen for this replacement (distinct tags, type byte as the callers read the value) and are shared with
// the device stand-in.
using System;

namespace MivoTra.VideoSystems.RcppNet.Abstractions
{
    /// <summary>Firmware upload messages (RcppFirmwareUpload); progress is a number in percent, above 100 an error code.</summary>
    public static class RcppCommands
    {
        public const OpCode ConfUploadProgressUpdate = (OpCode)0xF4000830;
        public const OpCode UpdateSubBlockProgress = (OpCode)0xF4010830;
        public const OpCode FirmwareUploadConnected = (OpCode)0xF4020020;
        public const OpCode FirmwareUploadSucceeded = (OpCode)0xF4030020;
        public const OpCode FirmwareUploadFailed = (OpCode)0xF4040020;
    }

    public static class ConfUploadProgress
    {
        /// <summary>Text of an upload error code (progress values above 100).</summary>
        public static string GetErrorString(int code)
        {
            switch (code - 100)
            {
                case 1: return "Upload failed: file not accepted by the device";
                case 2: return "Upload failed: wrong file for this device";
                case 3: return "Upload failed: file checksum error";
                case 4: return "Upload failed: device busy";
                default: return "Upload failed: error " + code;
            }
        }
    }

    /// <summary>Opcodes named by their configuration path.</summary>
    public static class OpCodes
    {
        public const OpCode CFG_HTTP_PORT = (OpCode)0x09540230;
        public const OpCode CFG_HTTPS_PORT = (OpCode)0x0A0E0230;
        public const OpCode CFG_UPLOAD_PROGRESS = RcppCommands.ConfUploadProgressUpdate;
        public const OpCode CameraType = (OpCode)0xF4050830;
        public const OpCode MISC_AUXIO = (OpCode)0x0C550830;
        public const OpCode VIDEOOUT_STANDARD = (OpCode)0x0D0E0C30;
        public const OpCode VIDEO_INPUT_VIEW_MODE = (OpCode)0xE2270830;
        public const OpCode BICOM_PRIV_MSK = (OpCode)0x0BD70C30;
        public const OpCode BICOM_VIRT_MSK = (OpCode)0x0C6F0C30;
        public const OpCode opCodeCONF_RETRIEVE_STORAGE_LIST = (OpCode)0xF4060C30;
        public const OpCode opCodeCONF_RETRIEVE_STORAGE_MEDIUM_AVAIL = (OpCode)0xF4070C30;
        public const OpCode opCodeCONF_STORAGE_LIST = (OpCode)0xF4060C31;
    }

    public static class FactoryReset
    {
        public const uint D_DEC_FACTORY_RESET = 0xE2500031;
    }

    public static class RCP_Commands
    {
        // the hardware version (tag 0x002E): level 0 of RcppDevice's initial values reads it with the software
        // version, and ParseDeviceProperties needs it before any other read asks for it
        public const OpCode RCP_NEWCAMCODE_REQ = (OpCode)0x002E1030;
        public const OpCode RCP_SW_VERSION_REQ = (OpCode)0x002F1030;
    }

    public enum RCPSTAT : uint
    {
        RCPSTAT_OK = 0
    }

    public enum RCPCODE : uint
    {
        READ_ACTION = 1
    }

    public static class RcpPlusOpcodes
    {
        public const OpCode HDMANAGEMENT_VALUE_STORAGE = (OpCode)0xF4090C30;
        public const OpCode STORAGE_VALUE_OVERWRITE = (OpCode)0xF40A0030;
        public const OpCode STORAGE_VALUE_STATE = (OpCode)0xF40B0C30;
    }

    public static class TrsOpCode
    {
        public const OpCode TrsOpAuxRecordingState = (OpCode)0xF40C0C30;
        public const OpCode TrsOpCameraStateAsc = (OpCode)0xF40D0C30;
        public const OpCode TrsOpEnableVideoRecordingAsc = (OpCode)0xF40E0030;
        public const OpCode TrsOpEnableIExtVideoRecordingAsc = (OpCode)0xF40F0030;
    }

    public static class CgiOpCode
    {
        public const OpCode CgiOpSubscrRecording1State = (OpCode)0xF4100C30;
        public const OpCode CgiOpSubscrRecording2State = (OpCode)0xF4110C30;
    }

    public enum TrsCameraSubscribe : ushort
    {
        EHDRSequence = 1
    }

    /// <summary>Numbers of TrsOpAuxRecordingState (RecordingManager reads the EHDR state of an XF40).</summary>
    public enum TrsAuxRecordingState : ushort
    {
        Ehdr0State = 1
    }

    /// <summary>First byte of the HDRecordType value: the HD record type of an XF40 that can record EHDR.</summary>
    public enum RcppRecordHDRType : byte
    {
        HDRecordSupportXF40 = 1
    }

    public static class RcpProtocolDefinitions
    {
        public enum VIPRC_CONFIG_TAG : ushort
        {
            CONF_VIPROC_CONFIG_NAME = 0x0001,
            CONF_VIPROC_ALARM_MASK = 0x0002,
            CONF_VIPROC_CUSTOM_PARAMETERS = 0x0003,
            CONF_VCD_OPERATOR_PARAMS = 0x0004
        }

        public enum VIPROC_OPCODE : uint
        {
            ELEMENT_TYPE_VIPROC_TAGGED_CONFIG = 0x0A420C30  // code (IP_VIDEO_INPUT_VIPROC_TAGGED_CONFIG, the id VcaProfile's replies are matched by)
        }
    }

    public enum ViprocOpCode : uint
    {
        ALARM_EXT_AGGREGATION_TIME = 0x0BA70C31,  // code (VcaProfile: IP_VIDEO_INPUT_VCA_ALARM_EXT_AGGREGATION_TIME 0BA70C30; written only)
        CONF_VIPROC_ALARM_EXT_AGGREGATION_TIME = 0x0005
    }

    public static class Rcpp13PropId
    {
        public const OpCode Config_Misc_ConfigLock = (OpCode)0xF4140830;
        public const OpCode Config_Misc_ManipulationAlarm = (OpCode)0xF4150430;
    }

    public static class Rcpp16RcppId
    {
        public const OpCode Config_Camera_Intelligent_Streaming_Capability = (OpCode)0xF4160C30;
        public const OpCode Config_Network_DHCP_Mode = (OpCode)0xF4170130;
    }

    public static class Rcpp7RcppId
    {
        public const OpCode Dev_VideoStreamCount = (OpCode)0xF4180830;
    }

    public static class Rcpp13H264Id
    {
        public const OpCode HWParam_H264_Streamcount = (OpCode)0xF4190830;
    }

    public static class RcpPlusCommand
    {
        public const ushort HwClusterId = 0x0025;
    }

    /// <summary>Tag codes of tagged configuration structures; the three enums share one key space.</summary>
    public enum ConfTagCode : ushort
    {
        ConfAccountSettings = 0xE400, ConfAdvUserOptions, ConfAdvUserSettings, ConfAdvUserSettingsList, ConfBitrateStatistics,
        ConfCertificate, ConfCertificateList, ConfCertificateOptions, ConfCertificateRequestOptions, ConfCertificateRequestProgress,
        ConfCertificateUsage, ConfCertificateUsageOptions, ConfDecoderGroup, ConfJpegStreamFrameRates, ConfJpegStreamSetupOptionsVerbose,
        ConfKbdConfgSalvo2, ConfKbdConfig, ConfKbdConnectParams, ConfLinkedDeviceDiscovered, ConfLinkedDeviceNotDiscovered,
        ConfNetworkServices, ConfRecordingProfile, ConfRecordingProfileBulk, ConfSDCardLifeSpanStatus, ConfSnmpUserProfile,
        ConfSocketKnockerStatus, ConfStorageList, ConfTagCollection, ConfVideoH264EncConfigBulk, ConfigAwsCloudWatch,
        ConfigTaggedAccountSettings2, PeerMultipathState
    }

    public enum RcppTagCode : ushort
    {
        AudioAud1InputGainMaxValue = 0xE500, AudioAud1InputGainValue, AudioAud2OutputGainMaxValue, AudioAud2OutputGainValue,
        AudioAud3InputGainMaxValue, AudioAud3InputGainValue, AudioAud3InputSource, AudioAud4InputGainMaxValue, AudioAud4InputGainValue,
        AudioAud5InputGainMaxValue, AudioAud5InputGainValue, ConfCameraOrientation, ConfCameraPosition, ConfCameraPositionOptions,
        ConfCameraSurrounding, ConfConfigSealingStatus, ConfGetEncDynSceneCtrlInfo, ConfKbdConfigCameraStr, ConfKbdConfigMonitorStr,
        ConfStamp, ConfStampAttr, ConfStampDateTime, ConfStampSize, ConfUserAuthMode, HDRecordHolidays, HDRecordType
    }

    public enum TrsTagCode : ushort
    {
        ConfStreamingGatewayDevices = 0xE600, RcppDeviceIpAddress
    }

    public static class RcppTagCodeExtensions
    {
        /// <summary>Read opcode of a tag: audio gains and sources are T_DWORD, the rest P_OCTET.</summary>
        public static OpCode ToOpCode(this RcppTagCode tag)
        {
            string name = tag.ToString();
            uint type = name.StartsWith("Audio", StringComparison.Ordinal) ? 0x08u : 0x0Cu;
            return (OpCode)(((uint)tag << 16) | (type << 8) | 0x30);
        }
    }

    /// <summary>Device type codes of the video product line (cast to the program's DeviceType).</summary>
    public enum BVIP : uint
    {
        ClassicX_Decoder = 0x02000101, ClassicX_Decoder_LED, XC40, XC40_2, XC40_3, VJC2_7000, VJC2_8000, EngPC,
        VSG, VidosArchiver, DivarXF_BVMS, Divar_IP_2x_AN, Divar_IP_3x_AN, Divar_IP_5x_AN, Divar_IP_7x_AN,
        DIVAR_IP_LIGHT_BASE_32_VSA, DIVAR_IP_LIGHT_BASE_40_VSA, DIVAR_IP_LIGHT_BASE_48_VSA, DIVAR_IP_LIGHT_BASE_60_VSA
    }

    public enum OtherDevices : uint
    {
        SolutionApi = 0x03000001
    }
}
