/*
 * Parses a device-capabilities reply into tagged items: a four-byte big-endian count, then that
 * many records, each a two-byte id, a two-byte length and a payload of exactly that length. The
 * root constructor reads everything at once and builds one TaggedItem per record. Each TaggedItem
 * cuts its payload into its own stream and picks a nested Tag type by id. That type's _read takes
 * one one-, two- or four-byte big-endian value, mostly cast to an enum declared here. Ids without
 * a case keep their raw bytes. IsInForcePasswordMode shows the lookup pattern: find an id in Tags,
 * cast Data, compare Value.
 */
#nullable disable
using System.Collections.Generic;
using System.Linq;
using Kaitai;

namespace Mivotra.Net.KaitaiStructs
{
    /// <summary>
    /// Root of the parse, and the only type here that reads itself on construction. Its state is
    /// the tag count and the tag list, both filled once by _read. Example: the bytes 00 00 00 02,
    /// 00 24 00 01 01, 00 05 00 01 03 give TagCount 2. The first item has id 36 and Length 1, and
    /// its Data is a TagIsInForcePwdMode with Value Yes. The second has id 5, and its Data is a
    /// TagNbrVideoInTag with Value 3. Fourteen bytes are consumed in all.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class ConfDeviceCapabilitiesResponse : KaitaiStruct
    {
        /// <summary>
        /// Opens the named file as a KaitaiStream and parses it at once, because the constructor
        /// runs _read. A file shorter than its count and lengths claim makes construction throw
        /// instead of returning a partly filled object.
        /// </summary>
        public static ConfDeviceCapabilitiesResponse FromFile(string fileName)
        {
            return new ConfDeviceCapabilitiesResponse(new KaitaiStream(fileName));
        }

        /// <summary>
        /// Tag ids as they appear in the two-byte id field of each record. Inside this class only
        /// IsInForcePasswordMode uses this enum. The switch in TaggedItem._read matches the same
        /// numbers as literals, so renumbering an entry here does not change how a payload is
        /// parsed; the two lists must be kept in step by hand. The ids run from 1 to 80 with no
        /// entry for 23.
        /// </summary>
        private enum TagTypes
        {
            DeviceType = 1,
            PtzCamera = 2,
            RoiCamera = 3,
            Autotracker = 4,
            NbrVideoIn = 5,
            NbrTranscoder = 6,
            NbrAudioIn = 7,
            NbrAudioOut = 8,
            AudioOptions = 9,
            EptzTracker = 10,
            /// <summary>
            /// Id 11 is read by TagImagePipeFeatureTagOld as a four-byte big-endian number. Id 31
            /// below is read by TagImagePipeFeatureTag as a single byte, so the two ids need
            /// different minimum payload lengths.
            /// </summary>
            ImagePipeFeatureOld = 11,
            BestFace = 12,
            PlatformType = 13,
            BicomDome = 14,
            Fpga = 15,
            Vout = 16,
            Heater = 17,
            SerialPort = 18,
            Ntcip = 19,
            Replay = 20,
            Gb28181 = 21,
            FontSupport = 22,
            /// <summary>
            /// The numbering skips 23 here. An item with id 23 has no case in TaggedItem._read, so
            /// its payload stays a plain byte array in Data.
            /// </summary>
            PtzOnClient = 24,
            VirtualLines = 25,
            DptzStaticCaps = 26,
            /// <summary>
            /// Id 27's payload is read by TagMaxDecResolutionTag as four big-endian bytes of
            /// RecorderModeFlagsBitmask, exposed as RecorderModeFlags rather than Value.
            /// </summary>
            MaxDecResolution = 27,
            MaxSubviews = 28,
            FireDetection = 29,
            FwUploadSignature = 30,
            ImagePipeFeature = 31,
            ClusteredDevice = 32,
            Pir = 33,
            AmbientLightDetect = 34,
            SupportSudoUrl = 35,
            /// <summary>
            /// The id IsInForcePasswordMode searches for. Its payload is one byte cast to
            /// IsInForcePwdModeEnum.
            /// </summary>
            IsInForcePwdMode = 36,
            IsPtzInVcd = 37,
            CoderSpecEncProf = 38,
            PoeBaseClass = 39,
            SodDetection = 40,
            VideoLineDuo = 41,
            IscsiSupport = 42,
            /// <summary>
            /// The only id whose payload is read as a two-byte big-endian value, so its record
            /// needs a Length of at least 2.
            /// </summary>
            IndividualEncoderOperationMode = 43,
            Wifi = 44,
            CMountLensType = 45,
            TcEncH265 = 46,
            NetDynamic = 47,
            KinesisSupport = 48,
            AwsS3Support = 49,
            RcpUdpPayloadEncryption = 50,
            Imu = 51,
            CloudWatchSupport = 52,
            CalibrationLineDependencies = 53,
            AccountTypeSupport = 54,
            DynSceneCtrlOptions = 55,
            SupportReferenceOrientation = 56,
            IsSastSystem = 57,
            EncBaseOperationModeType = 58,
            DeveloperModeAllowed = 59,
            DeveloperModeEnabled = 60,
            RetailAnalytics = 61,
            RawFirImage = 62,
            TransDataOveripAvail = 63,
            UpnpSupport = 64,
            SmartSearchOptions = 65,
            SupportReferenceImageCheck = 66,
            StreamPriorityStreams = 67,
            VcaOverlay = 68,
            SupportBrightnessCheck = 69,
            SupportCbsLicensing = 70,
            Audioai = 71,
            NumberOfExternalUsbPorts = 72,
            IvaPacksList = 73,
            BlurringSupported = 74,
            BlurringFeatures = 75,
            SupportAutoCalibration = 76,
            SupportStealthMode = 77,
            DeviceOptimizationProfiles = 78,
            VideoSourceType = 79,
            /// <summary>
            /// Highest named id. Items with a larger id, or with id 0, fall to the default branch
            /// of TaggedItem._read and keep their raw bytes.
            /// </summary>
            Profile0Enabled = 80,
        }

        /// <summary>
        /// Values of the one-byte payload of id 1. No member has the value 7. A byte of 7, or any
        /// byte above 8, still casts without error and matches no named member, so a switch over
        /// this enum needs a default branch.
        /// </summary>
        public enum DeviceTypeTagEnum
        {
            Other = 0,
            Encoder = 1,
            Camera = 2,
            Transcoder = 3,
            Vrm = 4,
            Decoder = 5,
            StreamingGateway = 6,
            /// <summary>
            /// Storage is 8, which leaves 7 without a name.
            /// </summary>
            Storage = 8,
        }

        /// <summary>
        /// One-byte payload of id 2 with three named states. Bytes 3 to 255 are kept as unnamed
        /// values of the enum.
        /// </summary>
        public enum PtzCameraTagEnum
        {
            NoPtz = 0,
            FullPtz = 1,
            ZoomOnly = 2,
        }

        /// <summary>
        /// One-byte payload of id 3. As in every No/Yes enum here, only 0 and 1 are named. A byte
        /// such as 2 casts to an unnamed value that compares unequal to both No and Yes, so test
        /// for Yes and do not treat anything other than No as Yes.
        /// </summary>
        public enum RoiCameraTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 4, read by TagAutotrackerTag. An unread TagAutotrackerTag also
        /// shows No, because 0 is the enum's default.
        /// </summary>
        public enum AutotrackerTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 12, read by TagBestFaceTag. The name also appears as a
        /// SmartSearchOptionsTagBitmask flag, which is a different field at bit 28 of id 65.
        /// </summary>
        public enum BestFaceTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 14, read by TagBicomDomeTag. Byte 1 maps to Yes; other nonzero
        /// bytes map to no member.
        /// </summary>
        public enum BicomDomeTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 15, read by TagFpgaTag. 0 means No and 1 means Yes.
        /// </summary>
        public enum FpgaTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 17, read by TagHeaterTag. No is 0, the default before _read.
        /// </summary>
        public enum HeaterTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 18, read by TagSerialPortTag. Only 0 and 1 carry names.
        /// </summary>
        public enum SerialPortTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 19, read by TagNtcipTag. Bytes other than 0 and 1 become unnamed
        /// values.
        /// </summary>
        public enum NtcipTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 21, read by TagGb28181Tag. 0 is not supported and 1 is supported,
        /// as the member names state.
        /// </summary>
        public enum Gb28181TagEnum
        {
            Gb28181NotSupported = 0,
            Gb28181Supported = 1,
        }

        /// <summary>
        /// One-byte payload of id 24, read by TagPtzOnClientTag. 0 is NotNecessary and 1 is
        /// Necessary.
        /// </summary>
        public enum PtzOnClientTagEnum
        {
            NotNecessary = 0,
            Necessary = 1,
        }

        /// <summary>
        /// One-byte payload of id 44, read by TagWifiTag. These are three exclusive states, not
        /// bits: 1 is AsStation and 2 is AsAccessPoint, so a byte of 3 names neither.
        /// </summary>
        public enum WifiTagEnum
        {
            No = 0,
            AsStation = 1,
            AsAccessPoint = 2,
        }

        /// <summary>
        /// One-byte payload of id 60, read by TagDeveloperModeEnabled. It is a separate item from
        /// id 59, which uses DeveloperModeAllowedEnum.
        /// </summary>
        public enum DeveloperModeEnabledEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 71, read by TagAudioaiTag. No is 0 and Yes is 1.
        /// </summary>
        public enum AudioaiTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 52, read by TagCloudWatchSupport. Only 0 and 1 are named.
        /// </summary>
        public enum CloudWatchSupportEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// Four-byte payload of id 68, read big-endian by TagVcaOverlay. Each member is a single
        /// bit, so a value is a sum of members. The enum has no Flags attribute, so ToString on a
        /// combination prints the bare number. Test single bits with HasFlag or with a mask.
        /// </summary>
        public enum VcaOverlayBitmask : uint
        {
            /// <summary>
            /// BitN equals 2 to the power N: Bit0Reserved is 1 and Bit24Reserved is 16777216
            /// (0x01000000). Bits 0 to 24 are named only as reserved.
            /// </summary>
            Bit0Reserved = 1,
            Bit1Reserved = 2,
            Bit2Reserved = 4,
            Bit3Reserved = 8,
            Bit4Reserved = 16,
            Bit5Reserved = 32,
            Bit6Reserved = 64,
            Bit7Reserved = 128,
            Bit8Reserved = 256,
            Bit9Reserved = 512,
            Bit10Reserved = 1024,
            Bit11Reserved = 2048,
            Bit12Reserved = 4096,
            Bit13Reserved = 8192,
            Bit14Reserved = 16384,
            Bit15Reserved = 32768,
            Bit16Reserved = 65536,
            Bit17Reserved = 131072,
            Bit18Reserved = 262144,
            Bit19Reserved = 524288,
            Bit20Reserved = 1048576,
            Bit21Reserved = 2097152,
            Bit22Reserved = 4194304,
            Bit23Reserved = 8388608,
            Bit24Reserved = 16777216,
            /// <summary>
            /// Named flags occupy bits 25 to 31. Because the read is big-endian, they all sit in
            /// the first payload byte. Example: 50 00 00 00 gives 0x50000000, which is On (bit 28)
            /// plus Vehicles (bit 30).
            /// </summary>
            BlurredCpp14 = 33554432,
            BlurredCpp13 = 67108864,
            PrivacyMode = 134217728,
            On = 268435456,
            Heads = 536870912,
            Vehicles = 1073741824,
            /// <summary>
            /// Persons is bit 31, 0x80000000. That value only fits because the enum's underlying
            /// type is uint.
            /// </summary>
            Persons = 2147483648,
        }

        /// <summary>
        /// One-byte payload of id 37, read by TagIsPtzInVcd. No is 0 and Yes is 1.
        /// </summary>
        public enum IsPtzInVcdEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 55, read by TagDynSceneCtrlOptionsTag. It is read as a yes/no
        /// byte, not as a bitmask.
        /// </summary>
        public enum DynSceneCtrlOptionsTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 57, read by TagIsSastSystem. Bytes other than 0 and 1 keep their
        /// number with no name.
        /// </summary>
        public enum IsSastSystemEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 58, read by TagEncBaseOperationModeType. There are three
        /// exclusive states: 0 NotSupported, 1 Fixed and 2 Limit.
        /// </summary>
        public enum EncBaseOperationModeTypeEnum
        {
            NotSupported = 0,
            Fixed = 1,
            Limit = 2,
        }

        /// <summary>
        /// One-byte payload of id 59, read by TagDeveloperModeAllowed. It is independent of the
        /// enabled flag in id 60.
        /// </summary>
        public enum DeveloperModeAllowedEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// Payload of id 43, and the only enum here filled from a two-byte big-endian read.
        /// Example: 00 01 gives IndividualEncoderConfigurationMode, but 01 00 gives 256, which has
        /// no name.
        /// </summary>
        public enum IndividualEncoderOperationModeConfigEnum
        {
            GlobalEncoderConfigurationMode = 0,
            IndividualEncoderConfigurationMode = 1,
        }

        /// <summary>
        /// One-byte payload of id 62, read by TagRawFirImageTag. No is 0 and Yes is 1.
        /// </summary>
        public enum RawFirImageTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 63, read by TagTransDataOveripAvailTag. Only 0 and 1 are named.
        /// </summary>
        public enum TransDataOveripAvailTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 64, read by TagUpnpSupportTag. No is the default before _read.
        /// </summary>
        public enum UpnpSupportTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 66, read by TagSupportReferenceImageCheckTag. 1 maps to Yes.
        /// </summary>
        public enum SupportReferenceImageCheckTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 69, read by TagSupportBrightnessCheckTag. 0 maps to No.
        /// </summary>
        public enum SupportBrightnessCheckTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 70, read by TagSupportCbsLicensingTag. Other bytes stay unnamed.
        /// </summary>
        public enum SupportCbsLicensingTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 56, read by TagSupportReferenceOrientation. No is 0 and Yes is 1.
        /// </summary>
        public enum SupportReferenceOrientationEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 74, read by TagBlurringSupported. The separate id 75 carries the
        /// BlurringFeaturesBitmask detail.
        /// </summary>
        public enum BlurringSupportedEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// Four-byte payload of id 75, read big-endian by TagBlurringFeatures. Bits 0 to 29 are
        /// reserved. Color is bit 30 and Level is bit 31, so C0 00 00 00 sets both and 40 00 00 00
        /// sets Color alone.
        /// </summary>
        public enum BlurringFeaturesBitmask : uint
        {
            Bit0Reserved = 1,
            Bit1Reserved = 2,
            Bit2Reserved = 4,
            Bit3Reserved = 8,
            Bit4Reserved = 16,
            Bit5Reserved = 32,
            Bit6Reserved = 64,
            Bit7Reserved = 128,
            Bit8Reserved = 256,
            Bit9Reserved = 512,
            Bit10Reserved = 1024,
            Bit11Reserved = 2048,
            Bit12Reserved = 4096,
            Bit13Reserved = 8192,
            Bit14Reserved = 16384,
            Bit15Reserved = 32768,
            Bit16Reserved = 65536,
            Bit17Reserved = 131072,
            Bit18Reserved = 262144,
            Bit19Reserved = 524288,
            Bit20Reserved = 1048576,
            Bit21Reserved = 2097152,
            Bit22Reserved = 4194304,
            Bit23Reserved = 8388608,
            Bit24Reserved = 16777216,
            Bit25Reserved = 33554432,
            Bit26Reserved = 67108864,
            Bit27Reserved = 134217728,
            Bit28Reserved = 268435456,
            Bit29Reserved = 536870912,
            Color = 1073741824,
            Level = 2147483648,
        }

        /// <summary>
        /// One-byte payload of id 76, read by TagSupportAutoCalibration. No is 0 and Yes is 1.
        /// </summary>
        public enum SupportAutoCalibrationEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 77, read by TagSupportStealthMode. Only 0 and 1 are named.
        /// </summary>
        public enum SupportStealthModeEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// Four-byte payload of id 78, read big-endian by TagDeviceOptimizationProfiles. Only bits
        /// 29 to 31 are named: IvaOptimzed 0x20000000, StreamOptimized 0x40000000 and Balanced
        /// 0x80000000. Payload 80 00 00 00 therefore means Balanced alone.
        /// </summary>
        public enum DeviceOptimizationProfilesBitmask : uint
        {
            Bit0Reserved = 1,
            Bit1Reserved = 2,
            Bit2Reserved = 4,
            Bit3Reserved = 8,
            Bit4Reserved = 16,
            Bit5Reserved = 32,
            Bit6Reserved = 64,
            Bit7Reserved = 128,
            Bit8Reserved = 256,
            Bit9Reserved = 512,
            Bit10Reserved = 1024,
            Bit11Reserved = 2048,
            Bit12Reserved = 4096,
            Bit13Reserved = 8192,
            Bit14Reserved = 16384,
            Bit15Reserved = 32768,
            Bit16Reserved = 65536,
            Bit17Reserved = 131072,
            Bit18Reserved = 262144,
            Bit19Reserved = 524288,
            Bit20Reserved = 1048576,
            Bit21Reserved = 2097152,
            Bit22Reserved = 4194304,
            Bit23Reserved = 8388608,
            Bit24Reserved = 16777216,
            Bit25Reserved = 33554432,
            Bit26Reserved = 67108864,
            Bit27Reserved = 134217728,
            Bit28Reserved = 268435456,
            IvaOptimzed = 536870912,
            StreamOptimized = 1073741824,
            Balanced = 2147483648,
        }

        /// <summary>
        /// One-byte payload of id 79, read by TagVideoSourceType. OpticalVideo is 0, which is also
        /// the value an unread instance reports.
        /// </summary>
        public enum VideoSourceTypeEnum
        {
            OpticalVideo = 0,
            ThermalVideo = 1,
        }

        /// <summary>
        /// One-byte payload of id 80, read by TagProfile0Enabled. Disabled is 0 and Enabled is 1.
        /// </summary>
        public enum Profile0EnabledEnum
        {
            Disabled = 0,
            Enabled = 1,
        }

        /// <summary>
        /// One-byte payload of id 36. IsInForcePasswordMode returns true for exactly 1, the value
        /// of Yes.
        /// </summary>
        public enum IsInForcePwdModeEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 35, read by TagSupportSudoUrl. No is 0 and Yes is 1.
        /// </summary>
        public enum SupportSudoUrlEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 38, read by TagCoderSpecEncProf. Only 0 and 1 are named.
        /// </summary>
        public enum CoderSpecEncProfEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 46, read by TagTcEncH265Tag. Bytes other than 0 and 1 keep their
        /// number.
        /// </summary>
        public enum TcEncH265TagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 39, read by TagPoeBaseClassTag. 0 to 4 are Class0 to Class4 and
        /// 255 is NoPoE. Bytes 5 to 254 cast to unnamed values.
        /// </summary>
        public enum PoeBaseClassTagEnum
        {
            Class0 = 0,
            Class1 = 1,
            Class2 = 2,
            Class3 = 3,
            Class4 = 4,
            NoPoE = 255,
        }

        /// <summary>
        /// Four-byte payload of id 54, read big-endian by TagAccountTypeSupport. Named bits run
        /// from File (bit 24, 0x01000000) to No (bit 31, 0x80000000). No is a bit here, not zero,
        /// so an all-zero payload matches no member. Example: 41 00 00 00 is Ftp plus File.
        /// </summary>
        public enum AccountTypeSupportBitmask : uint
        {
            Bit0Reserved = 1,
            Bit1Reserved = 2,
            Bit2Reserved = 4,
            Bit3Reserved = 8,
            Bit4Reserved = 16,
            Bit5Reserved = 32,
            Bit6Reserved = 64,
            Bit7Reserved = 128,
            Bit8Reserved = 256,
            Bit9Reserved = 512,
            Bit10Reserved = 1024,
            Bit11Reserved = 2048,
            Bit12Reserved = 4096,
            Bit13Reserved = 8192,
            Bit14Reserved = 16384,
            Bit15Reserved = 32768,
            Bit16Reserved = 65536,
            Bit17Reserved = 131072,
            Bit18Reserved = 262144,
            Bit19Reserved = 524288,
            Bit20Reserved = 1048576,
            Bit21Reserved = 2097152,
            Bit22Reserved = 4194304,
            Bit23Reserved = 8388608,
            File = 16777216,
            Kinesis = 33554432,
            AwsS3 = 67108864,
            Record = 134217728,
            /// <summary>
            /// Bit 28 is named Reserved, unlike the numbered BitNReserved members below bit 24.
            /// </summary>
            Reserved = 268435456,
            Dropbox = 536870912,
            Ftp = 1073741824,
            No = 2147483648,
        }

        /// <summary>
        /// One-byte payload of id 40, read by TagSodDetectionTag. No is 0 and Yes is 1.
        /// </summary>
        public enum SodDetectionTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 41, read by TagVideoLineDuo. The underlying type is int, but only
        /// the low eight bits can be set. Line2 is 64 and Line1 is 128, so C0 sets both and 80 sets
        /// Line1 alone.
        /// </summary>
        public enum VideoLineDuoBitmask
        {
            Bit0Reserved = 1,
            Bit1Reserved = 2,
            Bit2Reserved = 4,
            Bit3Reserved = 8,
            Bit4Reserved = 16,
            Bit5Reserved = 32,
            Line2 = 64,
            Line1 = 128,
        }

        /// <summary>
        /// Four-byte payload of id 42, read big-endian by TagIscsiSupport. Only bits 30 and 31 have
        /// feature names; everything below is reserved.
        /// </summary>
        public enum IscsiSupportBitmask : uint
        {
            Bit0Reserved = 1,
            Bit1Reserved = 2,
            Bit2Reserved = 4,
            Bit3Reserved = 8,
            Bit4Reserved = 16,
            Bit5Reserved = 32,
            Bit6Reserved = 64,
            Bit7Reserved = 128,
            Bit8Reserved = 256,
            Bit9Reserved = 512,
            Bit10Reserved = 1024,
            Bit11Reserved = 2048,
            Bit12Reserved = 4096,
            Bit13Reserved = 8192,
            Bit14Reserved = 16384,
            Bit15Reserved = 32768,
            Bit16Reserved = 65536,
            Bit17Reserved = 131072,
            Bit18Reserved = 262144,
            Bit19Reserved = 524288,
            Bit20Reserved = 1048576,
            Bit21Reserved = 2097152,
            Bit22Reserved = 4194304,
            Bit23Reserved = 8388608,
            Bit24Reserved = 16777216,
            Bit25Reserved = 33554432,
            Bit26Reserved = 67108864,
            Bit27Reserved = 134217728,
            Bit28Reserved = 268435456,
            Bit29Reserved = 536870912,
            SupportForMultipathingNetAppSpecificStyle = 1073741824,
            SupportForNetAppE2800 = 2147483648,
        }

        /// <summary>
        /// One-byte payload of id 30, read by TagFwUploadSignatureTag. 0 and 1 are the two named
        /// policies. An unread instance reports 0, UnsignedFirmwareAccepted, so read before relying
        /// on it.
        /// </summary>
        public enum FwUploadSignatureTagEnum
        {
            UnsignedFirmwareAccepted = 0,
            OnlySignedFirmwareAccepted = 1,
        }

        /// <summary>
        /// One-byte payload of id 32, read by TagClusteredDeviceTag. No is 0 and Yes is 1.
        /// </summary>
        public enum ClusteredDeviceTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 47, read by TagNetDynamic. Only 0 and 1 are named.
        /// </summary>
        public enum NetDynamicEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 48, read by TagKinesisSupport. It is separate from the Kinesis
        /// bit of AccountTypeSupportBitmask in id 54.
        /// </summary>
        public enum KinesisSupportEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 50, read by TagRcpUdpPayloadEncryption. No is 0 and Yes is 1.
        /// </summary>
        public enum RcpUdpPayloadEncryptionEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 49, read by TagAwsS3Support. It is separate from the AwsS3 bit of
        /// id 54.
        /// </summary>
        public enum AwsS3SupportEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 61, read by TagRetailAnalyticsTag. Only 0 and 1 are named.
        /// </summary>
        public enum RetailAnalyticsTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// Four-byte payload of id 65, read big-endian by TagSmartSearchOptionsTag. Named bits run
        /// from TextSearch (bit 26) to AnyMotion (bit 31). Example: 84 00 00 00 is AnyMotion plus
        /// TextSearch.
        /// </summary>
        public enum SmartSearchOptionsTagBitmask : uint
        {
            Bit0Reserved = 1,
            Bit1Reserved = 2,
            Bit2Reserved = 4,
            Bit3Reserved = 8,
            Bit4Reserved = 16,
            Bit5Reserved = 32,
            Bit6Reserved = 64,
            Bit7Reserved = 128,
            Bit8Reserved = 256,
            Bit9Reserved = 512,
            Bit10Reserved = 1024,
            Bit11Reserved = 2048,
            Bit12Reserved = 4096,
            Bit13Reserved = 8192,
            Bit14Reserved = 16384,
            Bit15Reserved = 32768,
            Bit16Reserved = 65536,
            Bit17Reserved = 131072,
            Bit18Reserved = 262144,
            Bit19Reserved = 524288,
            Bit20Reserved = 1048576,
            Bit21Reserved = 2097152,
            Bit22Reserved = 4194304,
            Bit23Reserved = 8388608,
            Bit24Reserved = 16777216,
            Bit25Reserved = 33554432,
            TextSearch = 67108864,
            RecordedAlarms = 134217728,
            BestFace = 268435456,
            LineCrossing = 536870912,
            ObjectInField = 1073741824,
            AnyMotion = 2147483648,
        }

        /// <summary>
        /// Four-byte payload of id 67, read big-endian by TagStreamPriorityStreams. The stream
        /// number falls as the bit rises: Stream1 is bit 31, Stream2 bit 30 and Stream3 bit 29, so
        /// E0 00 00 00 marks all three.
        /// </summary>
        public enum StreamPriorityStreamsBitmask : uint
        {
            Bit0Reserved = 1,
            Bit1Reserved = 2,
            Bit2Reserved = 4,
            Bit3Reserved = 8,
            Bit4Reserved = 16,
            Bit5Reserved = 32,
            Bit6Reserved = 64,
            Bit7Reserved = 128,
            Bit8Reserved = 256,
            Bit9Reserved = 512,
            Bit10Reserved = 1024,
            Bit11Reserved = 2048,
            Bit12Reserved = 4096,
            Bit13Reserved = 8192,
            Bit14Reserved = 16384,
            Bit15Reserved = 32768,
            Bit16Reserved = 65536,
            Bit17Reserved = 131072,
            Bit18Reserved = 262144,
            Bit19Reserved = 524288,
            Bit20Reserved = 1048576,
            Bit21Reserved = 2097152,
            Bit22Reserved = 4194304,
            Bit23Reserved = 8388608,
            Bit24Reserved = 16777216,
            Bit25Reserved = 33554432,
            Bit26Reserved = 67108864,
            Bit27Reserved = 134217728,
            Bit28Reserved = 268435456,
            Stream3 = 536870912,
            Stream2 = 1073741824,
            Stream1 = 2147483648,
        }

        /// <summary>
        /// One-byte payload of id 29, read by TagFireDetectionTag. There are three exclusive
        /// levels, 0 No, 1 Standard and 2 Expert, not combinable bits.
        /// </summary>
        public enum FireDetectionTagEnum
        {
            No = 0,
            Standard = 1,
            Expert = 2,
        }

        /// <summary>
        /// Bit layout of the four-byte payload of id 27, read by TagMaxDecResolutionTag. Only bits
        /// 29 to 31 are named: BufferedRecording, DualRecording and StandardRecording. A0 00 00 00
        /// is StandardRecording plus BufferedRecording.
        /// </summary>
        public enum RecorderModeFlagsBitmask : uint
        {
            Bit0Reserved = 1,
            Bit1Reserved = 2,
            Bit2Reserved = 4,
            Bit3Reserved = 8,
            Bit4Reserved = 16,
            Bit5Reserved = 32,
            Bit6Reserved = 64,
            Bit7Reserved = 128,
            Bit8Reserved = 256,
            Bit9Reserved = 512,
            Bit10Reserved = 1024,
            Bit11Reserved = 2048,
            Bit12Reserved = 4096,
            Bit13Reserved = 8192,
            Bit14Reserved = 16384,
            Bit15Reserved = 32768,
            Bit16Reserved = 65536,
            Bit17Reserved = 131072,
            Bit18Reserved = 262144,
            Bit19Reserved = 524288,
            Bit20Reserved = 1048576,
            Bit21Reserved = 2097152,
            Bit22Reserved = 4194304,
            Bit23Reserved = 8388608,
            Bit24Reserved = 16777216,
            Bit25Reserved = 33554432,
            Bit26Reserved = 67108864,
            Bit27Reserved = 134217728,
            Bit28Reserved = 268435456,
            BufferedRecording = 536870912,
            DualRecording = 1073741824,
            StandardRecording = 2147483648,
        }

        /// <summary>
        /// Four-byte payload of id 22, read big-endian by TagFontSupportTag. Only bit 31
        /// (0x80000000), the first payload byte's top bit, has a name; every lower bit is reserved.
        /// </summary>
        public enum FontSupportTagBitmask : uint
        {
            Bit0Reserved = 1,
            Bit1Reserved = 2,
            Bit2Reserved = 4,
            Bit3Reserved = 8,
            Bit4Reserved = 16,
            Bit5Reserved = 32,
            Bit6Reserved = 64,
            Bit7Reserved = 128,
            Bit8Reserved = 256,
            Bit9Reserved = 512,
            Bit10Reserved = 1024,
            Bit11Reserved = 2048,
            Bit12Reserved = 4096,
            Bit13Reserved = 8192,
            Bit14Reserved = 16384,
            Bit15Reserved = 32768,
            Bit16Reserved = 65536,
            Bit17Reserved = 131072,
            Bit18Reserved = 262144,
            Bit19Reserved = 524288,
            Bit20Reserved = 1048576,
            Bit21Reserved = 2097152,
            Bit22Reserved = 4194304,
            Bit23Reserved = 8388608,
            Bit24Reserved = 16777216,
            Bit25Reserved = 33554432,
            Bit26Reserved = 67108864,
            Bit27Reserved = 134217728,
            Bit28Reserved = 268435456,
            Bit29Reserved = 536870912,
            Bit30Reserved = 1073741824,
            FullIxdalinSansChsRegularTtfSupportAllChineseSignsIncludedInUtf16 = 2147483648,
        }

        /// <summary>
        /// Four-byte payload of id 20, read big-endian by TagReplayTag. Named bits are
        /// TranscodedReplay 0x20000000, LocalReplay 0x40000000 and SpanReplay 0x80000000, so 60 00
        /// 00 00 means Local plus Transcoded.
        /// </summary>
        public enum ReplayTagBitmask : uint
        {
            Bit0Reserved = 1,
            Bit1Reserved = 2,
            Bit2Reserved = 4,
            Bit3Reserved = 8,
            Bit4Reserved = 16,
            Bit5Reserved = 32,
            Bit6Reserved = 64,
            Bit7Reserved = 128,
            Bit8Reserved = 256,
            Bit9Reserved = 512,
            Bit10Reserved = 1024,
            Bit11Reserved = 2048,
            Bit12Reserved = 4096,
            Bit13Reserved = 8192,
            Bit14Reserved = 16384,
            Bit15Reserved = 32768,
            Bit16Reserved = 65536,
            Bit17Reserved = 131072,
            Bit18Reserved = 262144,
            Bit19Reserved = 524288,
            Bit20Reserved = 1048576,
            Bit21Reserved = 2097152,
            Bit22Reserved = 4194304,
            Bit23Reserved = 8388608,
            Bit24Reserved = 16777216,
            Bit25Reserved = 33554432,
            Bit26Reserved = 67108864,
            Bit27Reserved = 134217728,
            Bit28Reserved = 268435456,
            TranscodedReplay = 536870912,
            LocalReplay = 1073741824,
            SpanReplay = 2147483648,
        }

        /// <summary>
        /// One-byte payload of id 13, read by TagPlatformTypeTag. These are single values, not
        /// bits. The numbering skips 8 and jumps to Other at 255, so bytes 8 and 18 to 254 cast to
        /// unnamed values.
        /// </summary>
        public enum PlatformTypeTagEnum
        {
            Cpp3 = 1,
            Cpp4 = 2,
            CppEnc = 3,
            Cpp5 = 4,
            Cpp6 = 5,
            Cpp7 = 6,
            Cpp73 = 7,
            Cpp13 = 9,
            Cpp141 = 10,
            Cpp142 = 11,
            Cpp14m = 12,
            Cpp142Smarc = 13,
            Cpp143 = 14,
            Cpp141Smarc = 15,
            Cpp161Smarc = 16,
            Cpp15 = 17,
            Other = 255,
        }

        /// <summary>
        /// One-byte payload of id 9, read by TagAudioOptionsTag. It is a bitmask over the low byte
        /// with bits 0 and 1 reserved. Example: 0x98 is LineIn (128) plus Loudspeaker (16) plus
        /// InternalMic (8).
        /// </summary>
        public enum AudioOptionsTagBitmask
        {
            Bit0Reserved = 1,
            Bit1Reserved = 2,
            ExternalMic = 4,
            InternalMic = 8,
            Loudspeaker = 16,
            MicAny = 32,
            LineOut = 64,
            LineIn = 128,
        }

        /// <summary>
        /// One-byte payload of id 34, read by TagAmbientLightDetectTag. No is 0 and Yes is 1.
        /// </summary>
        public enum AmbientLightDetectTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 10, read by TagEptzTrackerTag. Only 0 and 1 are named.
        /// </summary>
        public enum EptzTrackerTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// One-byte payload of id 45, read by TagCMountLensType. FixAttachedLens is 0, so an unread
        /// instance reports it.
        /// </summary>
        public enum CMountLensTypeEnum
        {
            FixAttachedLens = 0,
            ChangeableLens = 1,
        }

        /// <summary>
        /// One-byte payload of id 16, read by TagVoutTag. No is 0 and Yes is 1.
        /// </summary>
        public enum VoutTagEnum
        {
            No = 0,
            Yes = 1,
        }

        /// <summary>
        /// Record count taken from the first four bytes, unsigned big-endian. It is not checked
        /// against the bytes left, so a count larger than the records present makes _read throw
        /// partway through the loop.
        /// </summary>
        private uint _tagCount;
        /// <summary>
        /// Items in stream order, duplicates included. Lookups such as IsInForcePasswordMode see
        /// only the first item with a given id.
        /// </summary>
        private List<TaggedItem> _tags;
        /// <summary>
        /// Enclosing struct given to the constructor. It is null when the reply is parsed on its
        /// own, as FromFile does.
        /// </summary>
        private KaitaiStruct m_parent;

        /// <summary>
        /// Stores the parent, then parses at once, so every public member is filled when the
        /// constructor returns. The same object is passed to each TaggedItem as both parent and
        /// root, and that is how nested tags reach it through M_Root.
        /// </summary>
        public ConfDeviceCapabilitiesResponse(KaitaiStream p__io, KaitaiStruct p__parent = null) : base(p__io)
        {
            m_parent = p__parent;
            _read();
        }

        public void _read()
        {
            // The count comes first on the wire and decides how many records follow.
            _tagCount = m_io.ReadU4be();
            // The list is created before the loop, so Tags is an empty list, not null, when the
            // count is 0.
            _tags = new List<TaggedItem>();
            // Records are read back to back. Each TaggedItem consumes exactly 4 + Length bytes, so
            // the next record starts right after the previous payload whatever its nested type
            // reads.
            for (var i = 0; i < TagCount; i++)
            {
                // The root is given as both parent and root of the item, which lets nested tags
                // reach this object without walking up through TaggedItem.
                var M_Tags = new TaggedItem(m_io, this, this);
                // TaggedItem's constructor does not read, so _read must run here before the item
                // is stored. Skipping it would add an empty item and leave the stream unmoved.
                M_Tags._read();
                _tags.Add(M_Tags);
            }
        }

        /// <summary>
        /// Count as read. It equals Tags.Count once the constructor has returned.
        /// </summary>
        public uint TagCount { get { return _tagCount; } }
        public List<TaggedItem> Tags { get { return _tags; } }
        public KaitaiStruct M_Parent { get { return m_parent; } }
        /// <summary>
        /// True only when the first item with id 36 holds a TagIsInForcePwdMode whose Value is
        /// exactly Yes (byte 1). Any other case gives false: no such item, a byte of 0 or 2, or
        /// that item's Data having another type.
        /// </summary>
        public bool IsInForcePasswordMode
        {
            get
            {
                // FirstOrDefault walks Tags in stream order. TagId is widened to int for the
                // comparison with the enum value 36.
                var tag = Tags?.FirstOrDefault(item => item.TagId == (int)TagTypes.IsInForcePwdMode) as TaggedItem;
                // The as-cast yields null rather than throwing when Data holds another type or a
                // raw byte array.
                var data = tag?.Data as TagIsInForcePwdMode;
                // Lifted equality on a nullable enum: a null Value compares unequal to Yes, so no
                // separate null check is needed.
                return data?.Value == IsInForcePwdModeEnum.Yes;
            }
        }
        /// <summary>
        /// Payload type for id 12: one byte cast to BestFaceTagEnum. Like every nested Tag type, it
        /// holds one value plus links to its owning TaggedItem and to the root. Nothing is read
        /// until _read is called, and TaggedItem does that right after construction.
        /// </summary>
        public class TagBestFaceTag : KaitaiStruct
        {
            private BestFaceTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            /// <summary>
            /// Builds an instance over the file. Unlike the root FromFile it does not call _read,
            /// so Value stays at its default (0, No) until the caller reads.
            /// </summary>
            public static TagBestFaceTag FromFile(string fileName)
            {
                return new TagBestFaceTag(new KaitaiStream(fileName));
            }

            /// <summary>
            /// Only stores the links. When built outside TaggedItem, parent and root are null, and
            /// so are M_Parent and M_Root.
            /// </summary>
            public TagBestFaceTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            /// <summary>
            /// Reads from the sliced payload stream, not the outer one. A payload longer than one
            /// byte is never read past its first byte, but TaggedItem has already moved the outer
            /// stream over all of it.
            /// </summary>
            public void _read()
            {
                _value = (BestFaceTagEnum)m_io.ReadU1();
            }
            public BestFaceTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 68: four bytes read big-endian into VcaOverlayBitmask, so the first
        /// payload byte carries the named bits 25 to 31. Example: 50 00 00 00 gives 0x50000000,
        /// which is On plus Vehicles.
        /// </summary>
        public class TagVcaOverlay : KaitaiStruct
        {
            private VcaOverlayBitmask _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagVcaOverlay FromFile(string fileName)
            {
                return new TagVcaOverlay(new KaitaiStream(fileName));
            }

            public TagVcaOverlay(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                // Needs at least four payload bytes. With a Length below 4 the read runs past the
                // end of the sliced stream and throws, which aborts the whole parse of the reply.
                _value = (VcaOverlayBitmask)m_io.ReadU4be();
            }
            public VcaOverlayBitmask Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 26: one byte kept as a number from 0 to 255, with no enum to
        /// interpret it.
        /// </summary>
        public class TagDptzStaticCapsTag : KaitaiStruct
        {
            private byte _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagDptzStaticCapsTag FromFile(string fileName)
            {
                return new TagDptzStaticCapsTag(new KaitaiStream(fileName));
            }

            public TagDptzStaticCapsTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = m_io.ReadU1();
            }
            public byte Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 10: one byte cast to EptzTrackerTagEnum. A Length of 0 makes its
        /// _read throw, because the sliced stream is empty.
        /// </summary>
        public class TagEptzTrackerTag : KaitaiStruct
        {
            private EptzTrackerTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagEptzTrackerTag FromFile(string fileName)
            {
                return new TagEptzTrackerTag(new KaitaiStream(fileName));
            }

            public TagEptzTrackerTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (EptzTrackerTagEnum)m_io.ReadU1();
            }
            public EptzTrackerTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 39: one byte as PoeBaseClassTagEnum. Example: 04 gives Class4 and FF
        /// gives NoPoE, while 07 gives an unnamed value 7.
        /// </summary>
        public class TagPoeBaseClassTag : KaitaiStruct
        {
            private PoeBaseClassTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagPoeBaseClassTag FromFile(string fileName)
            {
                return new TagPoeBaseClassTag(new KaitaiStream(fileName));
            }

            public TagPoeBaseClassTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (PoeBaseClassTagEnum)m_io.ReadU1();
            }
            public PoeBaseClassTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 5: one byte kept as a count. In the class-level example, payload 03
        /// gives Value 3. Counts above 255 cannot be carried, since only one byte is read.
        /// </summary>
        public class TagNbrVideoInTag : KaitaiStruct
        {
            private byte _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagNbrVideoInTag FromFile(string fileName)
            {
                return new TagNbrVideoInTag(new KaitaiStream(fileName));
            }

            public TagNbrVideoInTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = m_io.ReadU1();
            }
            public byte Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 17: one byte as HeaterTagEnum. Value reads No both for a payload of
        /// 00 and for an instance whose _read was never called.
        /// </summary>
        public class TagHeaterTag : KaitaiStruct
        {
            private HeaterTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagHeaterTag FromFile(string fileName)
            {
                return new TagHeaterTag(new KaitaiStream(fileName));
            }

            public TagHeaterTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (HeaterTagEnum)m_io.ReadU1();
            }
            public HeaterTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 46: one byte as TcEncH265TagEnum. Byte 01 gives Yes.
        /// </summary>
        public class TagTcEncH265Tag : KaitaiStruct
        {
            private TcEncH265TagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagTcEncH265Tag FromFile(string fileName)
            {
                return new TagTcEncH265Tag(new KaitaiStream(fileName));
            }

            public TagTcEncH265Tag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (TcEncH265TagEnum)m_io.ReadU1();
            }
            public TcEncH265TagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 70: one byte as SupportCbsLicensingTagEnum. Extra payload bytes are
        /// skipped by TaggedItem, not by this reader.
        /// </summary>
        public class TagSupportCbsLicensingTag : KaitaiStruct
        {
            private SupportCbsLicensingTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagSupportCbsLicensingTag FromFile(string fileName)
            {
                return new TagSupportCbsLicensingTag(new KaitaiStream(fileName));
            }

            public TagSupportCbsLicensingTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (SupportCbsLicensingTagEnum)m_io.ReadU1();
            }
            public SupportCbsLicensingTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 9: one byte as AudioOptionsTagBitmask. Example: payload 98 gives
        /// LineIn, Loudspeaker and InternalMic set together. Bits 0 and 1 are reserved.
        /// </summary>
        public class TagAudioOptionsTag : KaitaiStruct
        {
            private AudioOptionsTagBitmask _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagAudioOptionsTag FromFile(string fileName)
            {
                return new TagAudioOptionsTag(new KaitaiStream(fileName));
            }

            public TagAudioOptionsTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (AudioOptionsTagBitmask)m_io.ReadU1();
            }
            public AudioOptionsTagBitmask Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 49: one byte as AwsS3SupportEnum. It is independent of the four-byte
        /// account bitmask of id 54.
        /// </summary>
        public class TagAwsS3Support : KaitaiStruct
        {
            private AwsS3SupportEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagAwsS3Support FromFile(string fileName)
            {
                return new TagAwsS3Support(new KaitaiStream(fileName));
            }

            public TagAwsS3Support(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (AwsS3SupportEnum)m_io.ReadU1();
            }
            public AwsS3SupportEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 66: one byte as SupportReferenceImageCheckTagEnum. An empty payload
        /// makes _read throw.
        /// </summary>
        public class TagSupportReferenceImageCheckTag : KaitaiStruct
        {
            private SupportReferenceImageCheckTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagSupportReferenceImageCheckTag FromFile(string fileName)
            {
                return new TagSupportReferenceImageCheckTag(new KaitaiStream(fileName));
            }

            public TagSupportReferenceImageCheckTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (SupportReferenceImageCheckTagEnum)m_io.ReadU1();
            }
            public SupportReferenceImageCheckTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 52: one byte as CloudWatchSupportEnum. Only 00 and 01 map to named
        /// members.
        /// </summary>
        public class TagCloudWatchSupport : KaitaiStruct
        {
            private CloudWatchSupportEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagCloudWatchSupport FromFile(string fileName)
            {
                return new TagCloudWatchSupport(new KaitaiStream(fileName));
            }

            public TagCloudWatchSupport(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (CloudWatchSupportEnum)m_io.ReadU1();
            }
            public CloudWatchSupportEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 44: one byte as WifiTagEnum. 02 gives AsAccessPoint, and 03 gives an
        /// unnamed value rather than both modes.
        /// </summary>
        public class TagWifiTag : KaitaiStruct
        {
            private WifiTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagWifiTag FromFile(string fileName)
            {
                return new TagWifiTag(new KaitaiStream(fileName));
            }

            public TagWifiTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (WifiTagEnum)m_io.ReadU1();
            }
            public WifiTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 53: one byte kept as a plain number, with no enum attached.
        /// </summary>
        public class TagCalibrationLineDependencies : KaitaiStruct
        {
            private byte _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagCalibrationLineDependencies FromFile(string fileName)
            {
                return new TagCalibrationLineDependencies(new KaitaiStream(fileName));
            }

            public TagCalibrationLineDependencies(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = m_io.ReadU1();
            }
            public byte Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 2: one byte as PtzCameraTagEnum. 01 is FullPtz and 02 is ZoomOnly.
        /// </summary>
        public class TagPtzCameraTag : KaitaiStruct
        {
            private PtzCameraTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagPtzCameraTag FromFile(string fileName)
            {
                return new TagPtzCameraTag(new KaitaiStream(fileName));
            }

            public TagPtzCameraTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (PtzCameraTagEnum)m_io.ReadU1();
            }
            public PtzCameraTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 63: one byte as TransDataOveripAvailTagEnum. 00 gives No.
        /// </summary>
        public class TagTransDataOveripAvailTag : KaitaiStruct
        {
            private TransDataOveripAvailTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagTransDataOveripAvailTag FromFile(string fileName)
            {
                return new TagTransDataOveripAvailTag(new KaitaiStream(fileName));
            }

            public TagTransDataOveripAvailTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (TransDataOveripAvailTagEnum)m_io.ReadU1();
            }
            public TransDataOveripAvailTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 3: one byte as RoiCameraTagEnum. 01 gives Yes.
        /// </summary>
        public class TagRoiCameraTag : KaitaiStruct
        {
            private RoiCameraTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagRoiCameraTag FromFile(string fileName)
            {
                return new TagRoiCameraTag(new KaitaiStream(fileName));
            }

            public TagRoiCameraTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (RoiCameraTagEnum)m_io.ReadU1();
            }
            public RoiCameraTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 69: one byte as SupportBrightnessCheckTagEnum. Only the first
        /// payload byte matters.
        /// </summary>
        public class TagSupportBrightnessCheckTag : KaitaiStruct
        {
            private SupportBrightnessCheckTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagSupportBrightnessCheckTag FromFile(string fileName)
            {
                return new TagSupportBrightnessCheckTag(new KaitaiStream(fileName));
            }

            public TagSupportBrightnessCheckTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (SupportBrightnessCheckTagEnum)m_io.ReadU1();
            }
            public SupportBrightnessCheckTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 72: one byte kept as a count from 0 to 255.
        /// </summary>
        public class TagNumberOfExternalUsbPorts : KaitaiStruct
        {
            private byte _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagNumberOfExternalUsbPorts FromFile(string fileName)
            {
                return new TagNumberOfExternalUsbPorts(new KaitaiStream(fileName));
            }

            public TagNumberOfExternalUsbPorts(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = m_io.ReadU1();
            }
            public byte Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 15: one byte as FpgaTagEnum. 00 and 01 are the named values.
        /// </summary>
        public class TagFpgaTag : KaitaiStruct
        {
            private FpgaTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagFpgaTag FromFile(string fileName)
            {
                return new TagFpgaTag(new KaitaiStream(fileName));
            }

            public TagFpgaTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (FpgaTagEnum)m_io.ReadU1();
            }
            public FpgaTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 35: one byte as SupportSudoUrlEnum. An unread instance reports No.
        /// </summary>
        public class TagSupportSudoUrl : KaitaiStruct
        {
            private SupportSudoUrlEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagSupportSudoUrl FromFile(string fileName)
            {
                return new TagSupportSudoUrl(new KaitaiStream(fileName));
            }

            public TagSupportSudoUrl(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (SupportSudoUrlEnum)m_io.ReadU1();
            }
            public SupportSudoUrlEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 45: one byte as CMountLensTypeEnum. 01 gives ChangeableLens.
        /// </summary>
        public class TagCMountLensType : KaitaiStruct
        {
            private CMountLensTypeEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagCMountLensType FromFile(string fileName)
            {
                return new TagCMountLensType(new KaitaiStream(fileName));
            }

            public TagCMountLensType(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (CMountLensTypeEnum)m_io.ReadU1();
            }
            public CMountLensTypeEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 33: one byte kept as a raw number. No enum is applied even though
        /// TagTypes names the id.
        /// </summary>
        public class TagPirTag : KaitaiStruct
        {
            private byte _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagPirTag FromFile(string fileName)
            {
                return new TagPirTag(new KaitaiStream(fileName));
            }

            public TagPirTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = m_io.ReadU1();
            }
            public byte Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 32: one byte as ClusteredDeviceTagEnum. 01 gives Yes.
        /// </summary>
        public class TagClusteredDeviceTag : KaitaiStruct
        {
            private ClusteredDeviceTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagClusteredDeviceTag FromFile(string fileName)
            {
                return new TagClusteredDeviceTag(new KaitaiStream(fileName));
            }

            public TagClusteredDeviceTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (ClusteredDeviceTagEnum)m_io.ReadU1();
            }
            public ClusteredDeviceTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 7: one byte kept as a count. The matching output count is id 8, read
        /// by TagNbrAudioOutTag.
        /// </summary>
        public class TagNbrAudioInTag : KaitaiStruct
        {
            private byte _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagNbrAudioInTag FromFile(string fileName)
            {
                return new TagNbrAudioInTag(new KaitaiStream(fileName));
            }

            public TagNbrAudioInTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = m_io.ReadU1();
            }
            public byte Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 11: four bytes read big-endian as an unsigned number. Example: 00 00
        /// 01 00 gives 256. Compare id 31, which reads one byte.
        /// </summary>
        public class TagImagePipeFeatureTagOld : KaitaiStruct
        {
            private uint _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagImagePipeFeatureTagOld FromFile(string fileName)
            {
                return new TagImagePipeFeatureTagOld(new KaitaiStream(fileName));
            }

            public TagImagePipeFeatureTagOld(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = m_io.ReadU4be();
            }
            public uint Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 30: one byte as FwUploadSignatureTagEnum. 01 gives
        /// OnlySignedFirmwareAccepted, and 00 or an unread instance gives UnsignedFirmwareAccepted.
        /// </summary>
        public class TagFwUploadSignatureTag : KaitaiStruct
        {
            private FwUploadSignatureTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagFwUploadSignatureTag FromFile(string fileName)
            {
                return new TagFwUploadSignatureTag(new KaitaiStream(fileName));
            }

            public TagFwUploadSignatureTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (FwUploadSignatureTagEnum)m_io.ReadU1();
            }
            public FwUploadSignatureTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 75: four bytes read big-endian as BlurringFeaturesBitmask. Example:
        /// C0 00 00 00 sets Level (bit 31) and Color (bit 30).
        /// </summary>
        public class TagBlurringFeatures : KaitaiStruct
        {
            private BlurringFeaturesBitmask _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagBlurringFeatures FromFile(string fileName)
            {
                return new TagBlurringFeatures(new KaitaiStream(fileName));
            }

            public TagBlurringFeatures(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (BlurringFeaturesBitmask)m_io.ReadU4be();
            }
            public BlurringFeaturesBitmask Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// One record of the reply: id, length and the parsed payload. The constructor stores links
        /// only, and _read consumes 4 + Length bytes from the outer stream. Length bounds what the
        /// nested type may see, so a payload type that reads less than Length never misaligns the
        /// next record. A type that reads more throws.
        /// </summary>
        public class TaggedItem : KaitaiStruct
        {
            /// <summary>
            /// Two-byte big-endian id that selects the payload type. 0 to 65535 are possible, but
            /// only 1 to 22 and 24 to 80 have cases.
            /// </summary>
            private ushort _tagId;
            /// <summary>
            /// Two-byte big-endian byte count of the payload, at most 65535. It is trusted as given
            /// and decides how far the outer stream moves.
            /// </summary>
            private ushort _length;
            /// <summary>
            /// Holds a nested Tag object for ids with a case, or a byte array for all others.
            /// </summary>
            private object _data;
            /// <summary>
            /// The root reply, passed down unchanged to every nested Tag created by _read.
            /// </summary>
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse m_parent;
            /// <summary>
            /// Payload bytes kept for ids with a case. For unknown ids it stays null, because the
            /// bytes go to _data instead.
            /// </summary>
            private byte[] __raw_data;

            /// <summary>
            /// Reads nothing. An item built this way has a null root, so any nested Tag it later
            /// creates also gets a null M_Root.
            /// </summary>
            public static TaggedItem FromFile(string fileName)
            {
                return new TaggedItem(new KaitaiStream(fileName));
            }

            /// <summary>
            /// Only stores parent and root. The root's _read passes itself for both.
            /// </summary>
            public TaggedItem(KaitaiStream p__io, ConfDeviceCapabilitiesResponse p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            /// <summary>
            /// Reads id and length, then dispatches on the id. Every known id takes the same three
            /// steps: copy Length bytes, wrap them in a new stream, then build and read the nested
            /// type over that stream. Example: id 23 with Length 3 takes the default branch, and
            /// Data becomes a three-byte array.
            /// </summary>
            public void _read()
            {
                // Big-endian, so bytes 00 24 give id 36.
                _tagId = m_io.ReadU2be();
                // Read before any payload byte. Example: 00 01 announces a one-byte payload.
                _length = m_io.ReadU2be();
                // Dispatches on the numeric id with literals that mirror TagTypes. Order does not
                // matter, since the cases are exclusive.
                switch (TagId)
                {
                    // Id 14, one byte, BicomDome. This case shows the pattern every known id
                    // follows.
                    case 14:
                        {
                            // Takes exactly Length bytes from the outer stream whatever the nested
                            // type will read. This keeps the next record aligned and throws if
                            // fewer bytes remain.
                            __raw_data = m_io.ReadBytes(Length);
                            // A separate stream over just the payload, so the nested read cannot
                            // run into the next record.
                            var io___raw_data = new KaitaiStream(__raw_data);
                            // The item is passed as parent, and the root is passed through so the
                            // nested type can reach both.
                            _data = new TagBicomDomeTag(io___raw_data, this, m_root);
                            ((TagBicomDomeTag)_data)._read();
                            break;
                        }
                    // Id 61, one byte, read as RetailAnalyticsTagEnum.
                    case 61:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagRetailAnalyticsTag(io___raw_data, this, m_root);
                            ((TagRetailAnalyticsTag)_data)._read();
                            break;
                        }
                    // Id 10, one byte, read as EptzTrackerTagEnum.
                    case 10:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagEptzTrackerTag(io___raw_data, this, m_root);
                            ((TagEptzTrackerTag)_data)._read();
                            break;
                        }
                    // Id 17, one byte, read as HeaterTagEnum.
                    case 17:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagHeaterTag(io___raw_data, this, m_root);
                            ((TagHeaterTag)_data)._read();
                            break;
                        }
                    // Id 47, one byte, read as NetDynamicEnum.
                    case 47:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagNetDynamic(io___raw_data, this, m_root);
                            ((TagNetDynamic)_data)._read();
                            break;
                        }
                    // Id 73, one byte kept as a number. Longer payloads lose everything after
                    // their first byte.
                    case 73:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagIvaPacksList(io___raw_data, this, m_root);
                            ((TagIvaPacksList)_data)._read();
                            break;
                        }
                    // Id 4, one byte, read as AutotrackerTagEnum.
                    case 4:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagAutotrackerTag(io___raw_data, this, m_root);
                            ((TagAutotrackerTag)_data)._read();
                            break;
                        }
                    // Id 42 reads four bytes, so its Length must be at least 4 or the nested read
                    // throws.
                    case 42:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagIscsiSupport(io___raw_data, this, m_root);
                            ((TagIscsiSupport)_data)._read();
                            break;
                        }
                    // Id 46, one byte, read as TcEncH265TagEnum.
                    case 46:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagTcEncH265Tag(io___raw_data, this, m_root);
                            ((TagTcEncH265Tag)_data)._read();
                            break;
                        }
                    // Id 39, one byte, read as PoeBaseClassTagEnum, where 255 means NoPoE.
                    case 39:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagPoeBaseClassTag(io___raw_data, this, m_root);
                            ((TagPoeBaseClassTag)_data)._read();
                            break;
                        }
                    // Id 60, one byte, enabled state, kept apart from id 59.
                    case 60:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagDeveloperModeEnabled(io___raw_data, this, m_root);
                            ((TagDeveloperModeEnabled)_data)._read();
                            break;
                        }
                    case 24:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagPtzOnClientTag(io___raw_data, this, m_root);
                            ((TagPtzOnClientTag)_data)._read();
                            break;
                        }
                    case 35:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagSupportSudoUrl(io___raw_data, this, m_root);
                            ((TagSupportSudoUrl)_data)._read();
                            break;
                        }
                    // Id 6, one byte kept as a count.
                    case 6:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagNbrTranscoderTag(io___raw_data, this, m_root);
                            ((TagNbrTranscoderTag)_data)._read();
                            break;
                        }
                    case 62:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagRawFirImageTag(io___raw_data, this, m_root);
                            ((TagRawFirImageTag)_data)._read();
                            break;
                        }
                    // Id 20 reads four big-endian bytes as ReplayTagBitmask, so it needs a Length
                    // of 4.
                    case 20:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagReplayTag(io___raw_data, this, m_root);
                            ((TagReplayTag)_data)._read();
                            break;
                        }
                    case 32:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagClusteredDeviceTag(io___raw_data, this, m_root);
                            ((TagClusteredDeviceTag)_data)._read();
                            break;
                        }
                    case 7:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagNbrAudioInTag(io___raw_data, this, m_root);
                            ((TagNbrAudioInTag)_data)._read();
                            break;
                        }
                    // Id 1, one byte, read as DeviceTypeTagEnum.
                    case 1:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagDeviceTypeTag(io___raw_data, this, m_root);
                            ((TagDeviceTypeTag)_data)._read();
                            break;
                        }
                    case 55:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagDynSceneCtrlOptionsTag(io___raw_data, this, m_root);
                            ((TagDynSceneCtrlOptionsTag)_data)._read();
                            break;
                        }
                    // Id 27 reads four bytes into RecorderModeFlagsBitmask, so it needs a Length
                    // of 4.
                    case 27:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagMaxDecResolutionTag(io___raw_data, this, m_root);
                            ((TagMaxDecResolutionTag)_data)._read();
                            break;
                        }
                    case 77:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagSupportStealthMode(io___raw_data, this, m_root);
                            ((TagSupportStealthMode)_data)._read();
                            break;
                        }
                    // Id 13, one byte, read as PlatformTypeTagEnum.
                    case 13:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagPlatformTypeTag(io___raw_data, this, m_root);
                            ((TagPlatformTypeTag)_data)._read();
                            break;
                        }
                    case 52:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagCloudWatchSupport(io___raw_data, this, m_root);
                            ((TagCloudWatchSupport)_data)._read();
                            break;
                        }
                    case 56:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagSupportReferenceOrientation(io___raw_data, this, m_root);
                            ((TagSupportReferenceOrientation)_data)._read();
                            break;
                        }
                    case 45:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagCMountLensType(io___raw_data, this, m_root);
                            ((TagCMountLensType)_data)._read();
                            break;
                        }
                    case 66:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagSupportReferenceImageCheckTag(io___raw_data, this, m_root);
                            ((TagSupportReferenceImageCheckTag)_data)._read();
                            break;
                        }
                    // Id 11 reads four bytes as a plain unsigned number.
                    case 11:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagImagePipeFeatureTagOld(io___raw_data, this, m_root);
                            ((TagImagePipeFeatureTagOld)_data)._read();
                            break;
                        }
                    // Id 67 reads four bytes as StreamPriorityStreamsBitmask.
                    case 67:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagStreamPriorityStreams(io___raw_data, this, m_root);
                            ((TagStreamPriorityStreams)_data)._read();
                            break;
                        }
                    case 69:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagSupportBrightnessCheckTag(io___raw_data, this, m_root);
                            ((TagSupportBrightnessCheckTag)_data)._read();
                            break;
                        }
                    case 12:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagBestFaceTag(io___raw_data, this, m_root);
                            ((TagBestFaceTag)_data)._read();
                            break;
                        }
                    case 59:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagDeveloperModeAllowed(io___raw_data, this, m_root);
                            ((TagDeveloperModeAllowed)_data)._read();
                            break;
                        }
                    case 58:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagEncBaseOperationModeType(io___raw_data, this, m_root);
                            ((TagEncBaseOperationModeType)_data)._read();
                            break;
                        }
                    case 3:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagRoiCameraTag(io___raw_data, this, m_root);
                            ((TagRoiCameraTag)_data)._read();
                            break;
                        }
                    // Id 5, one byte kept as a video input count.
                    case 5:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagNbrVideoInTag(io___raw_data, this, m_root);
                            ((TagNbrVideoInTag)_data)._read();
                            break;
                        }
                    case 33:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagPirTag(io___raw_data, this, m_root);
                            ((TagPirTag)_data)._read();
                            break;
                        }
                    case 19:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagNtcipTag(io___raw_data, this, m_root);
                            ((TagNtcipTag)_data)._read();
                            break;
                        }
                    case 63:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagTransDataOveripAvailTag(io___raw_data, this, m_root);
                            ((TagTransDataOveripAvailTag)_data)._read();
                            break;
                        }
                    case 51:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagImuTag(io___raw_data, this, m_root);
                            ((TagImuTag)_data)._read();
                            break;
                        }
                    case 48:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagKinesisSupport(io___raw_data, this, m_root);
                            ((TagKinesisSupport)_data)._read();
                            break;
                        }
                    // Id 78 reads four bytes as DeviceOptimizationProfilesBitmask.
                    case 78:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagDeviceOptimizationProfiles(io___raw_data, this, m_root);
                            ((TagDeviceOptimizationProfiles)_data)._read();
                            break;
                        }
                    case 53:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagCalibrationLineDependencies(io___raw_data, this, m_root);
                            ((TagCalibrationLineDependencies)_data)._read();
                            break;
                        }
                    case 15:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagFpgaTag(io___raw_data, this, m_root);
                            ((TagFpgaTag)_data)._read();
                            break;
                        }
                    case 8:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagNbrAudioOutTag(io___raw_data, this, m_root);
                            ((TagNbrAudioOutTag)_data)._read();
                            break;
                        }
                    case 38:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagCoderSpecEncProf(io___raw_data, this, m_root);
                            ((TagCoderSpecEncProf)_data)._read();
                            break;
                        }
                    case 40:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagSodDetectionTag(io___raw_data, this, m_root);
                            ((TagSodDetectionTag)_data)._read();
                            break;
                        }
                    case 64:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagUpnpSupportTag(io___raw_data, this, m_root);
                            ((TagUpnpSupportTag)_data)._read();
                            break;
                        }
                    // Id 65 reads four bytes as SmartSearchOptionsTagBitmask.
                    case 65:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagSmartSearchOptionsTag(io___raw_data, this, m_root);
                            ((TagSmartSearchOptionsTag)_data)._read();
                            break;
                        }
                    // Id 44, one byte, read as WifiTagEnum with three exclusive states.
                    case 44:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagWifiTag(io___raw_data, this, m_root);
                            ((TagWifiTag)_data)._read();
                            break;
                        }
                    case 76:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagSupportAutoCalibration(io___raw_data, this, m_root);
                            ((TagSupportAutoCalibration)_data)._read();
                            break;
                        }
                    case 79:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagVideoSourceType(io___raw_data, this, m_root);
                            ((TagVideoSourceType)_data)._read();
                            break;
                        }
                    case 57:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagIsSastSystem(io___raw_data, this, m_root);
                            ((TagIsSastSystem)_data)._read();
                            break;
                        }
                    // Id 9, one byte, read as AudioOptionsTagBitmask.
                    case 9:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagAudioOptionsTag(io___raw_data, this, m_root);
                            ((TagAudioOptionsTag)_data)._read();
                            break;
                        }
                    case 21:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagGb28181Tag(io___raw_data, this, m_root);
                            ((TagGb28181Tag)_data)._read();
                            break;
                        }
                    case 37:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagIsPtzInVcd(io___raw_data, this, m_root);
                            ((TagIsPtzInVcd)_data)._read();
                            break;
                        }
                    // Id 41, one byte, read as VideoLineDuoBitmask.
                    case 41:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagVideoLineDuo(io___raw_data, this, m_root);
                            ((TagVideoLineDuo)_data)._read();
                            break;
                        }
                    case 72:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagNumberOfExternalUsbPorts(io___raw_data, this, m_root);
                            ((TagNumberOfExternalUsbPorts)_data)._read();
                            break;
                        }
                    case 71:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagAudioaiTag(io___raw_data, this, m_root);
                            ((TagAudioaiTag)_data)._read();
                            break;
                        }
                    // Id 36 produces the TagIsInForcePwdMode that IsInForcePasswordMode looks for.
                    case 36:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagIsInForcePwdMode(io___raw_data, this, m_root);
                            ((TagIsInForcePwdMode)_data)._read();
                            break;
                        }
                    case 70:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagSupportCbsLicensingTag(io___raw_data, this, m_root);
                            ((TagSupportCbsLicensingTag)_data)._read();
                            break;
                        }
                    case 28:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagMaxSubviewsTag(io___raw_data, this, m_root);
                            ((TagMaxSubviewsTag)_data)._read();
                            break;
                        }
                    case 74:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagBlurringSupported(io___raw_data, this, m_root);
                            ((TagBlurringSupported)_data)._read();
                            break;
                        }
                    case 16:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagVoutTag(io___raw_data, this, m_root);
                            ((TagVoutTag)_data)._read();
                            break;
                        }
                    case 18:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagSerialPortTag(io___raw_data, this, m_root);
                            ((TagSerialPortTag)_data)._read();
                            break;
                        }
                    case 80:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagProfile0Enabled(io___raw_data, this, m_root);
                            ((TagProfile0Enabled)_data)._read();
                            break;
                        }
                    // Id 68 reads four bytes as VcaOverlayBitmask.
                    case 68:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagVcaOverlay(io___raw_data, this, m_root);
                            ((TagVcaOverlay)_data)._read();
                            break;
                        }
                    case 26:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagDptzStaticCapsTag(io___raw_data, this, m_root);
                            ((TagDptzStaticCapsTag)_data)._read();
                            break;
                        }
                    // Id 31 reads a single byte, unlike the four-byte id 11.
                    case 31:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagImagePipeFeatureTag(io___raw_data, this, m_root);
                            ((TagImagePipeFeatureTag)_data)._read();
                            break;
                        }
                    case 49:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagAwsS3Support(io___raw_data, this, m_root);
                            ((TagAwsS3Support)_data)._read();
                            break;
                        }
                    case 2:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagPtzCameraTag(io___raw_data, this, m_root);
                            ((TagPtzCameraTag)_data)._read();
                            break;
                        }
                    case 34:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagAmbientLightDetectTag(io___raw_data, this, m_root);
                            ((TagAmbientLightDetectTag)_data)._read();
                            break;
                        }
                    // Id 54 reads four bytes as AccountTypeSupportBitmask.
                    case 54:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagAccountTypeSupport(io___raw_data, this, m_root);
                            ((TagAccountTypeSupport)_data)._read();
                            break;
                        }
                    case 29:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagFireDetectionTag(io___raw_data, this, m_root);
                            ((TagFireDetectionTag)_data)._read();
                            break;
                        }
                    // Id 75 reads four bytes as BlurringFeaturesBitmask.
                    case 75:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagBlurringFeatures(io___raw_data, this, m_root);
                            ((TagBlurringFeatures)_data)._read();
                            break;
                        }
                    case 25:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagVirtualLinesTag(io___raw_data, this, m_root);
                            ((TagVirtualLinesTag)_data)._read();
                            break;
                        }
                    // Id 43 reads two big-endian bytes, the only two-byte payload type. It needs a
                    // Length of 2.
                    case 43:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagIndividualEncoderOperationModeConfig(io___raw_data, this, m_root);
                            ((TagIndividualEncoderOperationModeConfig)_data)._read();
                            break;
                        }
                    case 50:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagRcpUdpPayloadEncryption(io___raw_data, this, m_root);
                            ((TagRcpUdpPayloadEncryption)_data)._read();
                            break;
                        }
                    // Id 22 reads four bytes as FontSupportTagBitmask.
                    case 22:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagFontSupportTag(io___raw_data, this, m_root);
                            ((TagFontSupportTag)_data)._read();
                            break;
                        }
                    case 30:
                        {
                            __raw_data = m_io.ReadBytes(Length);
                            var io___raw_data = new KaitaiStream(__raw_data);
                            _data = new TagFwUploadSignatureTag(io___raw_data, this, m_root);
                            ((TagFwUploadSignatureTag)_data)._read();
                            break;
                        }
                    // Ids 0, 23 and 81 to 65535 land here. The payload is still consumed, so an
                    // unknown record does not break parsing of the ones after it.
                    default:
                        {
                            // Data becomes the raw byte array itself, and M_RawData stays null for
                            // this item. Length 0 gives an empty array.
                            _data = m_io.ReadBytes(Length);
                            break;
                        }
                }
            }
            /// <summary>
            /// Id as read, compared by IsInForcePasswordMode after widening to int.
            /// </summary>
            public ushort TagId { get { return _tagId; } }
            /// <summary>
            /// Payload size as read, not the number of bytes the nested type used.
            /// </summary>
            public ushort Length { get { return _length; } }
            /// <summary>
            /// Test the runtime type before use: a nested Tag for known ids, a byte array
            /// otherwise.
            /// </summary>
            public object Data { get { return _data; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse M_Parent { get { return m_parent; } }
            /// <summary>
            /// For known ids this is the full payload, including any bytes the nested type skipped.
            /// </summary>
            public byte[] M_RawData { get { return __raw_data; } }
        }
        /// <summary>
        /// Payload type for id 19: one byte as NtcipTagEnum. 01 gives Yes.
        /// </summary>
        public class TagNtcipTag : KaitaiStruct
        {
            private NtcipTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagNtcipTag FromFile(string fileName)
            {
                return new TagNtcipTag(new KaitaiStream(fileName));
            }

            public TagNtcipTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (NtcipTagEnum)m_io.ReadU1();
            }
            public NtcipTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 28: one byte kept as a number from 0 to 255.
        /// </summary>
        public class TagMaxSubviewsTag : KaitaiStruct
        {
            private byte _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagMaxSubviewsTag FromFile(string fileName)
            {
                return new TagMaxSubviewsTag(new KaitaiStream(fileName));
            }

            public TagMaxSubviewsTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = m_io.ReadU1();
            }
            public byte Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 38: one byte as CoderSpecEncProfEnum. 00 gives No.
        /// </summary>
        public class TagCoderSpecEncProf : KaitaiStruct
        {
            private CoderSpecEncProfEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagCoderSpecEncProf FromFile(string fileName)
            {
                return new TagCoderSpecEncProf(new KaitaiStream(fileName));
            }

            public TagCoderSpecEncProf(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (CoderSpecEncProfEnum)m_io.ReadU1();
            }
            public CoderSpecEncProfEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 1: one byte as DeviceTypeTagEnum. Example: 02 gives Camera, while 07
        /// gives an unnamed value.
        /// </summary>
        public class TagDeviceTypeTag : KaitaiStruct
        {
            private DeviceTypeTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagDeviceTypeTag FromFile(string fileName)
            {
                return new TagDeviceTypeTag(new KaitaiStream(fileName));
            }

            public TagDeviceTypeTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (DeviceTypeTagEnum)m_io.ReadU1();
            }
            public DeviceTypeTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 42: four bytes read big-endian as IscsiSupportBitmask. Example: 80
        /// 00 00 00 sets bit 31 only.
        /// </summary>
        public class TagIscsiSupport : KaitaiStruct
        {
            private IscsiSupportBitmask _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagIscsiSupport FromFile(string fileName)
            {
                return new TagIscsiSupport(new KaitaiStream(fileName));
            }

            public TagIscsiSupport(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (IscsiSupportBitmask)m_io.ReadU4be();
            }
            public IscsiSupportBitmask Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 61: one byte as RetailAnalyticsTagEnum. Only the first byte of the
        /// payload is read.
        /// </summary>
        public class TagRetailAnalyticsTag : KaitaiStruct
        {
            private RetailAnalyticsTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagRetailAnalyticsTag FromFile(string fileName)
            {
                return new TagRetailAnalyticsTag(new KaitaiStream(fileName));
            }

            public TagRetailAnalyticsTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (RetailAnalyticsTagEnum)m_io.ReadU1();
            }
            public RetailAnalyticsTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 79: one byte as VideoSourceTypeEnum. 01 gives ThermalVideo.
        /// </summary>
        public class TagVideoSourceType : KaitaiStruct
        {
            private VideoSourceTypeEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagVideoSourceType FromFile(string fileName)
            {
                return new TagVideoSourceType(new KaitaiStream(fileName));
            }

            public TagVideoSourceType(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (VideoSourceTypeEnum)m_io.ReadU1();
            }
            public VideoSourceTypeEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 16: one byte as VoutTagEnum. 01 gives Yes.
        /// </summary>
        public class TagVoutTag : KaitaiStruct
        {
            private VoutTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagVoutTag FromFile(string fileName)
            {
                return new TagVoutTag(new KaitaiStream(fileName));
            }

            public TagVoutTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (VoutTagEnum)m_io.ReadU1();
            }
            public VoutTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 40: one byte as SodDetectionTagEnum. An empty payload throws.
        /// </summary>
        public class TagSodDetectionTag : KaitaiStruct
        {
            private SodDetectionTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagSodDetectionTag FromFile(string fileName)
            {
                return new TagSodDetectionTag(new KaitaiStream(fileName));
            }

            public TagSodDetectionTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (SodDetectionTagEnum)m_io.ReadU1();
            }
            public SodDetectionTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 43: two bytes read big-endian. Example: 00 01 gives
        /// IndividualEncoderConfigurationMode. A one-byte payload throws, because the sliced stream
        /// ends too soon.
        /// </summary>
        public class TagIndividualEncoderOperationModeConfig : KaitaiStruct
        {
            private IndividualEncoderOperationModeConfigEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagIndividualEncoderOperationModeConfig FromFile(string fileName)
            {
                return new TagIndividualEncoderOperationModeConfig(new KaitaiStream(fileName));
            }

            public TagIndividualEncoderOperationModeConfig(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (IndividualEncoderOperationModeConfigEnum)m_io.ReadU2be();
            }
            public IndividualEncoderOperationModeConfigEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 20: four bytes read big-endian as ReplayTagBitmask. Example: 80 00
        /// 00 00 gives SpanReplay alone.
        /// </summary>
        public class TagReplayTag : KaitaiStruct
        {
            private ReplayTagBitmask _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagReplayTag FromFile(string fileName)
            {
                return new TagReplayTag(new KaitaiStream(fileName));
            }

            public TagReplayTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (ReplayTagBitmask)m_io.ReadU4be();
            }
            public ReplayTagBitmask Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 22: four bytes read big-endian as FontSupportTagBitmask, where only
        /// bit 31 has a name.
        /// </summary>
        public class TagFontSupportTag : KaitaiStruct
        {
            private FontSupportTagBitmask _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagFontSupportTag FromFile(string fileName)
            {
                return new TagFontSupportTag(new KaitaiStream(fileName));
            }

            public TagFontSupportTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (FontSupportTagBitmask)m_io.ReadU4be();
            }
            public FontSupportTagBitmask Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 67: four bytes read big-endian as StreamPriorityStreamsBitmask. 40
        /// 00 00 00 gives Stream2 alone.
        /// </summary>
        public class TagStreamPriorityStreams : KaitaiStruct
        {
            private StreamPriorityStreamsBitmask _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagStreamPriorityStreams FromFile(string fileName)
            {
                return new TagStreamPriorityStreams(new KaitaiStream(fileName));
            }

            public TagStreamPriorityStreams(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (StreamPriorityStreamsBitmask)m_io.ReadU4be();
            }
            public StreamPriorityStreamsBitmask Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 27. It reads four big-endian bytes into RecorderModeFlags and,
        /// unlike the other Tag types, exposes no Value property.
        /// </summary>
        public class TagMaxDecResolutionTag : KaitaiStruct
        {
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagMaxDecResolutionTag FromFile(string fileName)
            {
                return new TagMaxDecResolutionTag(new KaitaiStream(fileName));
            }

            public TagMaxDecResolutionTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                // Needs four payload bytes. Example: 20 00 00 00 gives BufferedRecording.
                _recorderModeFlags = (RecorderModeFlagsBitmask)m_io.ReadU4be();
            }
            private RecorderModeFlagsBitmask _recorderModeFlags;
            public RecorderModeFlagsBitmask RecorderModeFlags { get { return _recorderModeFlags; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 25: one byte kept as a plain number.
        /// </summary>
        public class TagVirtualLinesTag : KaitaiStruct
        {
            private byte _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagVirtualLinesTag FromFile(string fileName)
            {
                return new TagVirtualLinesTag(new KaitaiStream(fileName));
            }

            public TagVirtualLinesTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = m_io.ReadU1();
            }
            public byte Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 64: one byte as UpnpSupportTagEnum. 01 gives Yes.
        /// </summary>
        public class TagUpnpSupportTag : KaitaiStruct
        {
            private UpnpSupportTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagUpnpSupportTag FromFile(string fileName)
            {
                return new TagUpnpSupportTag(new KaitaiStream(fileName));
            }

            public TagUpnpSupportTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (UpnpSupportTagEnum)m_io.ReadU1();
            }
            public UpnpSupportTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 76: one byte as SupportAutoCalibrationEnum. 00 gives No.
        /// </summary>
        public class TagSupportAutoCalibration : KaitaiStruct
        {
            private SupportAutoCalibrationEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagSupportAutoCalibration FromFile(string fileName)
            {
                return new TagSupportAutoCalibration(new KaitaiStream(fileName));
            }

            public TagSupportAutoCalibration(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (SupportAutoCalibrationEnum)m_io.ReadU1();
            }
            public SupportAutoCalibrationEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 13: one byte as PlatformTypeTagEnum. Example: 09 gives Cpp13 and FF
        /// gives Other, while 08 matches no member.
        /// </summary>
        public class TagPlatformTypeTag : KaitaiStruct
        {
            private PlatformTypeTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagPlatformTypeTag FromFile(string fileName)
            {
                return new TagPlatformTypeTag(new KaitaiStream(fileName));
            }

            public TagPlatformTypeTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (PlatformTypeTagEnum)m_io.ReadU1();
            }
            public PlatformTypeTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 36, read by IsInForcePasswordMode. One byte as IsInForcePwdModeEnum:
        /// 01 makes that property true, and 00 or 02 make it false.
        /// </summary>
        public class TagIsInForcePwdMode : KaitaiStruct
        {
            private IsInForcePwdModeEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagIsInForcePwdMode FromFile(string fileName)
            {
                return new TagIsInForcePwdMode(new KaitaiStream(fileName));
            }

            public TagIsInForcePwdMode(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (IsInForcePwdModeEnum)m_io.ReadU1();
            }
            public IsInForcePwdModeEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 18: one byte as SerialPortTagEnum. Only 00 and 01 are named.
        /// </summary>
        public class TagSerialPortTag : KaitaiStruct
        {
            private SerialPortTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagSerialPortTag FromFile(string fileName)
            {
                return new TagSerialPortTag(new KaitaiStream(fileName));
            }

            public TagSerialPortTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (SerialPortTagEnum)m_io.ReadU1();
            }
            public SerialPortTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 29: one byte as FireDetectionTagEnum. 02 gives Expert, one level
        /// rather than two bits.
        /// </summary>
        public class TagFireDetectionTag : KaitaiStruct
        {
            private FireDetectionTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagFireDetectionTag FromFile(string fileName)
            {
                return new TagFireDetectionTag(new KaitaiStream(fileName));
            }

            public TagFireDetectionTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (FireDetectionTagEnum)m_io.ReadU1();
            }
            public FireDetectionTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 58: one byte as EncBaseOperationModeTypeEnum. 02 gives Limit.
        /// </summary>
        public class TagEncBaseOperationModeType : KaitaiStruct
        {
            private EncBaseOperationModeTypeEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagEncBaseOperationModeType FromFile(string fileName)
            {
                return new TagEncBaseOperationModeType(new KaitaiStream(fileName));
            }

            public TagEncBaseOperationModeType(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (EncBaseOperationModeTypeEnum)m_io.ReadU1();
            }
            public EncBaseOperationModeTypeEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 34: one byte as AmbientLightDetectTagEnum. 01 gives Yes.
        /// </summary>
        public class TagAmbientLightDetectTag : KaitaiStruct
        {
            private AmbientLightDetectTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagAmbientLightDetectTag FromFile(string fileName)
            {
                return new TagAmbientLightDetectTag(new KaitaiStream(fileName));
            }

            public TagAmbientLightDetectTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (AmbientLightDetectTagEnum)m_io.ReadU1();
            }
            public AmbientLightDetectTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 47: one byte as NetDynamicEnum. 00 gives No.
        /// </summary>
        public class TagNetDynamic : KaitaiStruct
        {
            private NetDynamicEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagNetDynamic FromFile(string fileName)
            {
                return new TagNetDynamic(new KaitaiStream(fileName));
            }

            public TagNetDynamic(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (NetDynamicEnum)m_io.ReadU1();
            }
            public NetDynamicEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 80: one byte as Profile0EnabledEnum. 01 gives Enabled, and an unread
        /// instance reports Disabled.
        /// </summary>
        public class TagProfile0Enabled : KaitaiStruct
        {
            private Profile0EnabledEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagProfile0Enabled FromFile(string fileName)
            {
                return new TagProfile0Enabled(new KaitaiStream(fileName));
            }

            public TagProfile0Enabled(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (Profile0EnabledEnum)m_io.ReadU1();
            }
            public Profile0EnabledEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 4: one byte as AutotrackerTagEnum. 01 gives Yes.
        /// </summary>
        public class TagAutotrackerTag : KaitaiStruct
        {
            private AutotrackerTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagAutotrackerTag FromFile(string fileName)
            {
                return new TagAutotrackerTag(new KaitaiStream(fileName));
            }

            public TagAutotrackerTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (AutotrackerTagEnum)m_io.ReadU1();
            }
            public AutotrackerTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 6: one byte kept as a count from 0 to 255.
        /// </summary>
        public class TagNbrTranscoderTag : KaitaiStruct
        {
            private byte _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagNbrTranscoderTag FromFile(string fileName)
            {
                return new TagNbrTranscoderTag(new KaitaiStream(fileName));
            }

            public TagNbrTranscoderTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = m_io.ReadU1();
            }
            public byte Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 73. It reads only a single byte, so any further payload bytes are
        /// skipped by TaggedItem and reachable only through the item's M_RawData.
        /// </summary>
        public class TagIvaPacksList : KaitaiStruct
        {
            private byte _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagIvaPacksList FromFile(string fileName)
            {
                return new TagIvaPacksList(new KaitaiStream(fileName));
            }

            public TagIvaPacksList(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = m_io.ReadU1();
            }
            public byte Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 56: one byte as SupportReferenceOrientationEnum. 01 gives Yes.
        /// </summary>
        public class TagSupportReferenceOrientation : KaitaiStruct
        {
            private SupportReferenceOrientationEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagSupportReferenceOrientation FromFile(string fileName)
            {
                return new TagSupportReferenceOrientation(new KaitaiStream(fileName));
            }

            public TagSupportReferenceOrientation(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (SupportReferenceOrientationEnum)m_io.ReadU1();
            }
            public SupportReferenceOrientationEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 77: one byte as SupportStealthModeEnum. 00 gives No.
        /// </summary>
        public class TagSupportStealthMode : KaitaiStruct
        {
            private SupportStealthModeEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagSupportStealthMode FromFile(string fileName)
            {
                return new TagSupportStealthMode(new KaitaiStream(fileName));
            }

            public TagSupportStealthMode(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (SupportStealthModeEnum)m_io.ReadU1();
            }
            public SupportStealthModeEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 74: one byte as BlurringSupportedEnum. Read it together with id 75
        /// for the feature bits.
        /// </summary>
        public class TagBlurringSupported : KaitaiStruct
        {
            private BlurringSupportedEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagBlurringSupported FromFile(string fileName)
            {
                return new TagBlurringSupported(new KaitaiStream(fileName));
            }

            public TagBlurringSupported(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (BlurringSupportedEnum)m_io.ReadU1();
            }
            public BlurringSupportedEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 62: one byte as RawFirImageTagEnum. Only 00 and 01 are named.
        /// </summary>
        public class TagRawFirImageTag : KaitaiStruct
        {
            private RawFirImageTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagRawFirImageTag FromFile(string fileName)
            {
                return new TagRawFirImageTag(new KaitaiStream(fileName));
            }

            public TagRawFirImageTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (RawFirImageTagEnum)m_io.ReadU1();
            }
            public RawFirImageTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 78: four bytes read big-endian as DeviceOptimizationProfilesBitmask.
        /// 20 00 00 00 gives IvaOptimzed alone.
        /// </summary>
        public class TagDeviceOptimizationProfiles : KaitaiStruct
        {
            private DeviceOptimizationProfilesBitmask _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagDeviceOptimizationProfiles FromFile(string fileName)
            {
                return new TagDeviceOptimizationProfiles(new KaitaiStream(fileName));
            }

            public TagDeviceOptimizationProfiles(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (DeviceOptimizationProfilesBitmask)m_io.ReadU4be();
            }
            public DeviceOptimizationProfilesBitmask Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 24: one byte as PtzOnClientTagEnum. 01 gives Necessary.
        /// </summary>
        public class TagPtzOnClientTag : KaitaiStruct
        {
            private PtzOnClientTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagPtzOnClientTag FromFile(string fileName)
            {
                return new TagPtzOnClientTag(new KaitaiStream(fileName));
            }

            public TagPtzOnClientTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (PtzOnClientTagEnum)m_io.ReadU1();
            }
            public PtzOnClientTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 71: one byte as AudioaiTagEnum. 01 gives Yes.
        /// </summary>
        public class TagAudioaiTag : KaitaiStruct
        {
            private AudioaiTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagAudioaiTag FromFile(string fileName)
            {
                return new TagAudioaiTag(new KaitaiStream(fileName));
            }

            public TagAudioaiTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (AudioaiTagEnum)m_io.ReadU1();
            }
            public AudioaiTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 51: one byte kept as a plain number, with no enum applied.
        /// </summary>
        public class TagImuTag : KaitaiStruct
        {
            private byte _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagImuTag FromFile(string fileName)
            {
                return new TagImuTag(new KaitaiStream(fileName));
            }

            public TagImuTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = m_io.ReadU1();
            }
            public byte Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 65: four bytes read big-endian as SmartSearchOptionsTagBitmask. 30
        /// 00 00 00 gives BestFace plus LineCrossing.
        /// </summary>
        public class TagSmartSearchOptionsTag : KaitaiStruct
        {
            private SmartSearchOptionsTagBitmask _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagSmartSearchOptionsTag FromFile(string fileName)
            {
                return new TagSmartSearchOptionsTag(new KaitaiStream(fileName));
            }

            public TagSmartSearchOptionsTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (SmartSearchOptionsTagBitmask)m_io.ReadU4be();
            }
            public SmartSearchOptionsTagBitmask Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 31: one byte kept as a number, unlike the four-byte reader for id
        /// 11.
        /// </summary>
        public class TagImagePipeFeatureTag : KaitaiStruct
        {
            private byte _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagImagePipeFeatureTag FromFile(string fileName)
            {
                return new TagImagePipeFeatureTag(new KaitaiStream(fileName));
            }

            public TagImagePipeFeatureTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = m_io.ReadU1();
            }
            public byte Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 21: one byte as Gb28181TagEnum. 01 gives Gb28181Supported.
        /// </summary>
        public class TagGb28181Tag : KaitaiStruct
        {
            private Gb28181TagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagGb28181Tag FromFile(string fileName)
            {
                return new TagGb28181Tag(new KaitaiStream(fileName));
            }

            public TagGb28181Tag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (Gb28181TagEnum)m_io.ReadU1();
            }
            public Gb28181TagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 8: one byte kept as a count, the counterpart of id 7.
        /// </summary>
        public class TagNbrAudioOutTag : KaitaiStruct
        {
            private byte _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagNbrAudioOutTag FromFile(string fileName)
            {
                return new TagNbrAudioOutTag(new KaitaiStream(fileName));
            }

            public TagNbrAudioOutTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = m_io.ReadU1();
            }
            public byte Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 14: one byte as BicomDomeTagEnum. 01 gives Yes.
        /// </summary>
        public class TagBicomDomeTag : KaitaiStruct
        {
            private BicomDomeTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagBicomDomeTag FromFile(string fileName)
            {
                return new TagBicomDomeTag(new KaitaiStream(fileName));
            }

            public TagBicomDomeTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (BicomDomeTagEnum)m_io.ReadU1();
            }
            public BicomDomeTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 60: one byte as DeveloperModeEnabledEnum. It is independent of the
        /// allowed flag in id 59.
        /// </summary>
        public class TagDeveloperModeEnabled : KaitaiStruct
        {
            private DeveloperModeEnabledEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagDeveloperModeEnabled FromFile(string fileName)
            {
                return new TagDeveloperModeEnabled(new KaitaiStream(fileName));
            }

            public TagDeveloperModeEnabled(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (DeveloperModeEnabledEnum)m_io.ReadU1();
            }
            public DeveloperModeEnabledEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 54: four bytes read big-endian as AccountTypeSupportBitmask.
        /// Example: 41 00 00 00 gives Ftp plus File, and 00 00 00 00 matches no member.
        /// </summary>
        public class TagAccountTypeSupport : KaitaiStruct
        {
            private AccountTypeSupportBitmask _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagAccountTypeSupport FromFile(string fileName)
            {
                return new TagAccountTypeSupport(new KaitaiStream(fileName));
            }

            public TagAccountTypeSupport(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (AccountTypeSupportBitmask)m_io.ReadU4be();
            }
            public AccountTypeSupportBitmask Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 41: one byte as VideoLineDuoBitmask. Example: 40 gives Line2 alone
        /// and C0 gives both lines.
        /// </summary>
        public class TagVideoLineDuo : KaitaiStruct
        {
            private VideoLineDuoBitmask _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagVideoLineDuo FromFile(string fileName)
            {
                return new TagVideoLineDuo(new KaitaiStream(fileName));
            }

            public TagVideoLineDuo(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (VideoLineDuoBitmask)m_io.ReadU1();
            }
            public VideoLineDuoBitmask Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 37: one byte as IsPtzInVcdEnum. 00 gives No.
        /// </summary>
        public class TagIsPtzInVcd : KaitaiStruct
        {
            private IsPtzInVcdEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagIsPtzInVcd FromFile(string fileName)
            {
                return new TagIsPtzInVcd(new KaitaiStream(fileName));
            }

            public TagIsPtzInVcd(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (IsPtzInVcdEnum)m_io.ReadU1();
            }
            public IsPtzInVcdEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 59: one byte as DeveloperModeAllowedEnum. 01 gives Yes.
        /// </summary>
        public class TagDeveloperModeAllowed : KaitaiStruct
        {
            private DeveloperModeAllowedEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagDeveloperModeAllowed FromFile(string fileName)
            {
                return new TagDeveloperModeAllowed(new KaitaiStream(fileName));
            }

            public TagDeveloperModeAllowed(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (DeveloperModeAllowedEnum)m_io.ReadU1();
            }
            public DeveloperModeAllowedEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 57: one byte as IsSastSystemEnum. Bytes other than 00 and 01 stay
        /// unnamed.
        /// </summary>
        public class TagIsSastSystem : KaitaiStruct
        {
            private IsSastSystemEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagIsSastSystem FromFile(string fileName)
            {
                return new TagIsSastSystem(new KaitaiStream(fileName));
            }

            public TagIsSastSystem(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (IsSastSystemEnum)m_io.ReadU1();
            }
            public IsSastSystemEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 48: one byte as KinesisSupportEnum. It is independent of the Kinesis
        /// bit in id 54.
        /// </summary>
        public class TagKinesisSupport : KaitaiStruct
        {
            private KinesisSupportEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagKinesisSupport FromFile(string fileName)
            {
                return new TagKinesisSupport(new KaitaiStream(fileName));
            }

            public TagKinesisSupport(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (KinesisSupportEnum)m_io.ReadU1();
            }
            public KinesisSupportEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 50: one byte as RcpUdpPayloadEncryptionEnum. 01 gives Yes.
        /// </summary>
        public class TagRcpUdpPayloadEncryption : KaitaiStruct
        {
            private RcpUdpPayloadEncryptionEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagRcpUdpPayloadEncryption FromFile(string fileName)
            {
                return new TagRcpUdpPayloadEncryption(new KaitaiStream(fileName));
            }

            public TagRcpUdpPayloadEncryption(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (RcpUdpPayloadEncryptionEnum)m_io.ReadU1();
            }
            public RcpUdpPayloadEncryptionEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Payload type for id 55: one byte as DynSceneCtrlOptionsTagEnum, a single yes/no despite
        /// the plural name. 00 gives No.
        /// </summary>
        public class TagDynSceneCtrlOptionsTag : KaitaiStruct
        {
            private DynSceneCtrlOptionsTagEnum _value;
            private ConfDeviceCapabilitiesResponse m_root;
            private ConfDeviceCapabilitiesResponse.TaggedItem m_parent;

            public static TagDynSceneCtrlOptionsTag FromFile(string fileName)
            {
                return new TagDynSceneCtrlOptionsTag(new KaitaiStream(fileName));
            }

            public TagDynSceneCtrlOptionsTag(KaitaiStream p__io, ConfDeviceCapabilitiesResponse.TaggedItem p__parent = null, ConfDeviceCapabilitiesResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                _value = (DynSceneCtrlOptionsTagEnum)m_io.ReadU1();
            }
            public DynSceneCtrlOptionsTagEnum Value { get { return _value; } }
            public ConfDeviceCapabilitiesResponse M_Root { get { return m_root; } }
            public ConfDeviceCapabilitiesResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
    }
}
