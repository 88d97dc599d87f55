/*
 * Parses a device capability record into typed properties: a 32-bit entry count followed by
 * entries that each hold a 16-bit tag, a 16-bit length and that many value bytes. Set is the
 * single parsing entry point, called by the two data constructors. It stores the record as hex
 * text in AsciiHex, walks the entries and writes each known tag into a property or hands its bytes
 * to a nested object's Set method. GetTags reads AsciiHex again later to list the tag codes
 * present, and the static GetPropertyList uses reflection to list readable property names. Image
 * pipe features are applied last, after every other entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Holds one parsed capability record. Most properties have private setters and change only
    /// while Set walks a record. A property whose tag is absent keeps its initial value, so the
    /// defaults below are the answer for devices that do not report that tag.
    /// </summary>
    public class ConfDeviceCapabilities : IReflectionAware
    {
        /// <summary>
        /// Read from the first value byte of the DeviceType tag. Code 7 has no member, so a device
        /// reporting 7 ends up with an unnamed enum value, not Other.
        /// </summary>
        public enum DeviceTypeEn
        {
            Other = 0,
            Encoder = 1,
            Camera = 2,
            Transcoder = 3,
            VRM = 4,
            Decoder = 5,
            StreamingGateway = 6,
            /// <summary>
            /// IP disk.
            /// </summary>
            Storage = 8,
        }

        /// <summary>
        /// The raw platform code, taken from one value byte. Codes 8 and 18 to 254 have no member.
        /// Other is 255 and is also the initial value of PlatformTypeRaw when no PlatformType tag
        /// arrives.
        /// </summary>
        public enum PlatformTypeEn : int
        {
            CPP3 = 1,
            CPP4 = 2,
            CPP_ENC = 3,
            CPP5 = 4,
            CPP6 = 5,
            CPP7 = 6,
            CPP7_3 = 7,
            CPP13 = 9,
            CPP14_1 = 10,
            CPP14_2 = 11,
            CPP14_m = 12,
            CPP14_2_SMARC = 13,
            CPP14_3 = 14,
            CPP14_1_SMARC = 15,
            CPP16 = 16,
            CPP15 = 17,
            Other = 255
        }

        /// <summary>
        /// Wire tag codes matched by the switch in Set. Members are numbered implicitly from
        /// DeviceType = 1, so each code is the member's position: PtzCamera is 2,
        /// ImagePipeFeaturesOld 11 and ImagePipeFeatures 31. Inserting or reordering a member
        /// before ISCSISupport shifts every later code, and Set would then read the wrong tag into
        /// a property.
        /// </summary>
        public enum TagsEn
        {
            DeviceType = 1,
            PtzCamera,
            RoiCamera,
            AutoTracker,
            NbrVideoIn,
            NbrTranscoder,
            NbrAudioIn,
            NbrAudioOut,
            AudioOptions,
            EPtz,
            ImagePipeFeaturesOld,
            BestFace,
            PlatformType,
            BicomDome,
            FPGA,
            Vout,
            Heater,
            SerialPort,
            NTCIP,
            Replay,
            GB28181,
            FontSupport,
            Recorder,
            PtzOnClient,
            VirtualLines,
            DptzStaticCaps,
            MaxDecResolution,
            MaxSubviews,
            FireDetection,
            FWUploadSignature,
            ImagePipeFeatures,
            ClusteredDevice,
            PIR,
            AmbientLightDetect,
            SupportSudoUrl,
            IsInForcePwdMode,
            IsPTZInVCD,
            CoderSpecEncProf,
            PoeBaseClass,
            SodDetectionAvailable,
            /// <summary>
            /// Pinned to 42, so code 41 has no member and falls through the switch in Set. The
            /// members after it count on from here, which makes
            /// IndividualEncoderOperationModeConfig 43 and LinkedDeviceSupport 81.
            /// </summary>
            ISCSISupport = 42,
            IndividualEncoderOperationModeConfig,
            WiFi,
            CMount,
            TcEncH265,
            NetDynamic,
            AmazonKinesis,
            AmazonS3,
            RcpUdpPayloadEncryption,
            ImuTag,
            CloudWatchSupport,
            CalibrationLineDependencies,
            AccountTypeSupport,
            DynSceneCtrlOptionsTag,
            SupportReferenceOrientation,
            IsSastSystem,
            EncBaseOperationModeType,
            DeveloperModeAllowed,
            DeveloperModeEnabled,
            RetailAanalytics,
            RawFirImage,
            TransDataOverIPAvail,
            UPNPSupport,
            SmartSearchOptions,
            SupportReferenceImageCheck,
            StreamPriorityStreams,
            VcaOverlay,
            SupportBrightnessCheck,
            SupportCBSLicensing,
            AudioAI,
            NumberOfExternalUsbPorts,
            IVAPackList,
            BlurringSupported,
            BlurringFeatures,
            SupportAutoCalibration,
            SupportStealthMode,
            DeviceOptimizationProfiles,
            VideoSourceType,
            Profile0Enabled,
            LinkedDeviceSupport
        }

        /// <summary>
        /// Bit flags read from the ISCSISupport value. A value of 0x3 means both NetApp_E2800 and
        /// Multipathing, and 0 matches no member.
        /// </summary>
        public enum IscsiSupportEn
        {
            [Description("NetApp E2800")]
            NetApp_E2800 = 0x1,

            [Description("Multipathing")]
            Multipathing = 0x2,
        }

        /// <summary>
        /// Cast from one value byte. No_PoE (0xff) is also the initial value of PoeBaseClass, so a
        /// device without the tag reads as having no PoE.
        /// </summary>
        public enum PoeBaseClassEn
        {
            [Description("Class 0")]
            Class_0 = 0x0,

            [Description("Class 1")]
            Class_1 = 0x1,

            [Description("Class 2")]
            Class_2 = 0x2,

            [Description("Class 3")]
            Class_3 = 0x3,

            [Description("Class 4")]
            Class_4 = 0x4,

            [Description("No PoE")]
            No_PoE = 0xff,
        }

        /// <summary>
        /// Backed by byte because Set casts the first value byte of the WiFi tag directly to it.
        /// </summary>
        public enum WiFiEn : byte
        {
            [Description("No")]
            No = 0x0,

            [Description("Station")]
            Station = 0x1,

            [Description("Access point")]
            AccesPoint = 0x2,
        }

        /// <summary>
        /// One bit per stream, so a value of 0x5 sets Stream1 and Stream3. The tag is read as a
        /// 32-bit value, so higher bits without members are kept as well.
        /// </summary>
        public enum StreamPriorityStreamsEn
        {
            Stream4 = 0x8,
            Stream3 = 0x4,
            Stream2 = 0x2,
            Stream1 = 0x1,
        }

        /// <summary>
        /// Bit flags read from the SmartSearchOptions tag. For example, 0x0C combines BestFace
        /// (0x8) and LineCrossing (0x4).
        /// </summary>
        public enum SmartSearchOptionsEn
        {
            TextSearchInAlarmlayer = 0x20,
            RecordedAlarms = 0x10,
            BestFace = 0x8,
            LineCrossing = 0x4,
            ObjectInField = 0x2,
            AnyMotion = 0x1,
        }

        /// <summary>
        /// Bit flags read from the VcaOverlay tag. For example, 0x21 gives On together with
        /// Persons.
        /// </summary>
        public enum VcaOverlayEn : byte
        {
            On = 0x1, /* Functionality supported. */
            PrivacyMode = 0x2,
            BlurredCPP13 = 0x4,
            BlurredCPP14 = 0x8,
            Vehicles = 0x10,
            Persons = 0x20,
        }

        /// <summary>
        /// Values 0 to 2 in order, taken from the first byte of the FireDetection value.
        /// </summary>
        public enum FireDetectionEn : byte
        {
            No = 0,
            StandardMode,
            ExpertMode,
        }
        /// <summary>
        /// Bit flags read from the AccountTypeSupport tag. NoType is 0x1 rather than 0 and is the
        /// property's initial value. A tag value of 0x22 replaces it with FTP and AwsS3, which
        /// drops NoType.
        /// </summary>
        public enum AccountTypeSupportEn
        {
            NoType = 0x1,
            FTP = 0x2,
            Dropbox = 0x4,
            SMB = 0x8,
            Record = 0x10,
            AwsS3 = 0x20,
            Kinesis = 0x40,
            file = 0x80,
        }

        /// <summary>
        /// Read through GetInt, so a 1-, 2- or 4-byte value works and any other length gives
        /// OpticalVideo (0).
        /// </summary>
        public enum VideoSourceTypeEn
        {
            OpticalVideo = 0,
            ThermalVideo = 1,
        }

        /// <summary>
        /// Bit flags, so 0x3 means Balanced and StreamOptimized.
        /// </summary>
        public enum DeviceOptimizationProfilesEn
        {
            Balanced = 0x01,
            StreamOptimized = 0x02,
            IvaOptimzed = 0x04,
        }

        /// <summary>
        /// Platform codes 10 to 14 (CPP14_1 through CPP14_3). When Set reads one of them it
        /// replaces PlatformType with DTPlatform.CPP14, while PlatformTypeRaw keeps the exact code.
        /// CPP14_1_SMARC (15) is not in the set, so it keeps its own number. The set is static, so
        /// every instance sees the same contents.
        /// </summary>
        public static HashSet<int> CPP4PlatformTypes = new HashSet<int>() { (int)PlatformTypeEn.CPP14_1, (int)PlatformTypeEn.CPP14_2, (int)PlatformTypeEn.CPP14_m, (int)PlatformTypeEn.CPP14_2_SMARC, (int)PlatformTypeEn.CPP14_3 };

        /// <summary>
        /// Bit flags, so 0x5 gives Level and PixelizationLevel.
        /// </summary>
        public enum BlurringFeaturesEn
        {
            PixelizationLevel = 0x4,
            Color = 0x2,
            Level = 0x1,
        }

        /// <summary>
        /// Copy of the FontSupport tag's value bytes. It stays null until that tag arrives, and
        /// FontSupport examines only its first byte.
        /// </summary>
        private byte[] m_fontSupport;

        /// <summary>
        /// Recomputed on every read by parsing AsciiHex again, so it reflects the last record
        /// passed to Set.
        /// </summary>
        public string Tags { get { return GetTags(); } }

        public DeviceTypeEn DeviceType { get; private set; }

        public bool PtzCamera { get; private set; }

        public bool RoiCamera { get; private set; }

        public bool AutoTracker { get; private set; }

        public int NbrVideoIn { get; private set; }

        public int NbrTranscoder { get; private set; }

        public int NbrAudioIn { get; private set; }

        public int NbrAudioOut { get; private set; }

        public bool E_PTZ { get; private set; }

        /// <summary>
        /// The record as hex text. Set fills it from whichever input it got, and GetTags parses it
        /// again. It stays empty until Set runs with a non-null input.
        /// </summary>
        public string AsciiHex { get; private set; } = "";

        public BiComDeviceCapabilities BiComDeviceCapabilities { get; } = new BiComDeviceCapabilities();

        public ImagePipeFeaturesCollection ImagePipeFeaturesCollection { get; } = new ImagePipeFeaturesCollection();

        public AudioOptions AudioOptions { get; } = new AudioOptions();

        public bool BestFace { get; private set; }

        /// <summary>
        /// Platform after collapsing: codes in CPP4PlatformTypes become DTPlatform.CPP14, and other
        /// codes are the same number cast to DTPlatform.
        /// </summary>
        public DTPlatform PlatformType { get; private set; } = DTPlatform.Other;

        /// <summary>
        /// Exact platform code as sent, without the collapsing applied to PlatformType.
        /// </summary>
        public PlatformTypeEn PlatformTypeRaw { get; private set; } = PlatformTypeEn.Other;

        public bool BicomDome { get; private set; }

        public bool FPGA { get; private set; }

        public bool Vout { get; private set; }

        public bool Heater { get; private set; }

        public bool SerialPort { get; private set; }

        public bool NTCIP { get; private set; }

        /// <summary>
        /// Filled by GetUInt, so 1, 2 or 4 value bytes are accepted and other lengths leave 0.
        /// </summary>
        public uint Replay { get; private set; }

        public Recorder Recorder { get; } = new Recorder();

        /// <summary>
        /// The raw first value byte, which is not interpreted here.
        /// </summary>
        public byte GB28181 { get; private set; }

        /// <summary>
        /// ASCII is always listed, and UTF-16 is added only when a FontSupport tag arrived with a
        /// nonzero first byte. A value of 01 yields "ASCII, UTF-16", while no tag or 00 yields
        /// "ASCII".
        /// </summary>
        public string FontSupport
        {
            get
            {
                StringBuilder sb = new StringBuilder("ASCII");

                if (m_fontSupport != null && m_fontSupport.Length > 0 && m_fontSupport[0] != 0)
                    sb.Append(", UTF-16");

                return sb.ToString();
            }
        }

        public bool PtzOnClient { get; private set; }

        public int VirtualLines { get; private set; }

        public DptzStaticCaps DptzStaticCaps { get; } = new DptzStaticCaps();

        public MaxDecResolution MaxDecResolution { get; } = new MaxDecResolution();

        public int MaxSubviews { get; private set; }

        public FireDetectionEn FireDetection { get; private set; }

        public bool FWUploadSignature { get; private set; }

        public bool ClusteredDevice { get; private set; }

        /// <summary>
        /// Filled by GetInt, so an unsupported value length leaves 0.
        /// </summary>
        public int PIR { get; private set; }

        public PoeBaseClassEn PoeBaseClass { get; private set; } = PoeBaseClassEn.No_PoE;

        public bool AmbientLightDetect { get; private set; }

        public bool SupportSudoUrl { get; private set; }

        /// <summary>
        /// Unlike the other scalar capabilities, this setter is public, so a caller can change the
        /// value after parsing. Set still overwrites it when the tag is present.
        /// </summary>
        public bool IsInForcePwdMode { get; set; }

        public bool IsPTZInVCD { get; private set; }

        public bool CoderSpecEncProf { get; private set; }

        public bool SodDetectionAvailable { get; private set; }

        public IscsiSupportEn ISCSISupport { get; private set; }

        public short IndividualEncoderOperationModeConfig { get; private set; } = 0;

        public WiFiEn WiFi { get; private set; } = WiFiEn.No;

        public bool CMount { get; private set; } = false;

        public bool TcEncoderH265 { get; private set; }

        public bool NetDynamic { get; private set; }

        public bool AmazonKinesis { get; private set; }

        public bool AmazonS3 { get; private set; }

        public bool RcpUdpPayloadEncryption { get; private set; }

        public int ImuTag { get; private set; }

        public bool CloudWatchSupport { get; private set; }

        public CalibrationLineDependencies CalibrationLineDependencies { get; } = new CalibrationLineDependencies();

        public AccountTypeSupportEn AccountTypeSupport { get; private set; } = AccountTypeSupportEn.NoType;

        public bool DynSceneCtrlOptionsTag { get; private set; } = false;

        public bool SupportReferenceOrientation { get; private set; } = false;

        public bool IsSastSystem { get; private set; }

        public int EncBaseOperationModeType { get; private set; }

        /// <summary>
        /// Starts true, so a device that sends no SupportReferenceImageCheck tag is treated as
        /// supporting the check. Only a tag can turn it off.
        /// </summary>
        public bool SupportReferenceImageCheck { get; private set; } = true;

        /// <summary>
        /// Same default as SupportReferenceImageCheck: true unless a tag says otherwise.
        /// </summary>
        public bool SupportBrightnessCheck { get; private set; } = true;

        public bool DeveloperModeAllowed { get; private set; }

        public bool DeveloperModeEnabled { get; private set; }

        public bool RetailAanalytics { get; private set; }

        public bool RawFirImage { get; private set; }

        public bool TransDataOverIPAvail { get; private set; }

        public bool UPNPSupport { get; private set; }

        public SmartSearchOptionsEn SmartSearchOptions { get; private set; }

        public StreamPriorityStreamsEn StreamPriorityStreams { get; private set; }

        public VcaOverlayEn VcaOverlay { get; private set; }

        public bool SupportCBSLicensing { get; private set; }

        public bool AudioAI { get; private set; }

        public int NumberOfExternalUsbPorts { get; private set; }

        public IVAPackList IVAPackList { get; private set; } = new IVAPackList();

        public bool BlurringSupported { get; private set; }

        public BlurringFeaturesEn BlurringFeatures { get; private set; }

        public bool SupportAutoCalibration { get; private set; }

        public bool SupportStealthMode { get; private set; }

        public DeviceOptimizationProfilesEn DeviceOptimizationProfiles { get; private set; }

        public VideoSourceTypeEn VideoSourceType { get; private set; }

        public bool Profile0Enabled { get; private set; }

        public bool LinkedDeviceSupport { get; private set; }

        /// <summary>
        /// Leaves every property at its initial value and AsciiHex empty, so Tags returns an empty
        /// string until Set is called.
        /// </summary>
        public ConfDeviceCapabilities()
        {
        }

        /// <summary>
        /// Takes the record as hex text. Set converts it for parsing and keeps the text as
        /// AsciiHex.
        /// </summary>
        public ConfDeviceCapabilities(string asciiHex, bool parseImagePipeFeatures)
        {
            Set(null, asciiHex, parseImagePipeFeatures);
        }

        /// <summary>
        /// Takes raw bytes, and Set derives AsciiHex from them. parseImagePipeFeatures forces the
        /// image pipe feature entry to be captured even when item 1 already has a raw value.
        /// </summary>
        public ConfDeviceCapabilities(byte[] arr, bool parseImagePipeFeatures)
        {
            Set(arr, null, parseImagePipeFeatures);
        }

        /// <summary>
        /// Adds together one contribution per capability: booleans give 1 when true, counts and
        /// enum values give their numeric value, and nested objects give their own hash codes.
        /// Because it is a plain sum, it ignores which property carries a value: PtzCamera alone
        /// true and RoiCamera alone true both add the same 1. AsciiHex and PlatformTypeRaw do not
        /// enter the sum.
        /// </summary>
        public override int GetHashCode()
        {
            return
                0
                + (int)DeviceType
                + (PtzCamera ? 0x01 : 0x00)
                + (RoiCamera ? 0x01 : 0x00)
                + (AutoTracker ? 0x01 : 0x00)
                + NbrVideoIn
                + NbrTranscoder
                + NbrAudioIn
                + NbrAudioOut
                + AudioOptions.GetHashCode()
                + (E_PTZ ? 0x01 : 0x00)
                + (BiComDeviceCapabilities.RawValue != null ? BiComDeviceCapabilities.RawValue.GetHashCode() : 0)
                + ImagePipeFeaturesCollection.GeCollectiontHashCode()
                + (BestFace ? 0x01 : 0x00)
                + (int)PlatformType
                + (BicomDome ? 0x01 : 0x00)
                + (FPGA ? 0x01 : 0x00)
                + (Vout ? 0x01 : 0x00)
                + (Heater ? 0x01 : 0x00)
                + (SerialPort ? 0x01 : 0x00)
                + (NTCIP ? 0x01 : 0x00)
                + GB28181
                + (m_fontSupport != null ? m_fontSupport.GetHashCode() : 0)
                + (Recorder != null ? Recorder.GetHashCode() : 0)
                + (PtzOnClient ? 0x01 : 0x00)
                + VirtualLines
                + DptzStaticCaps.GetHashCode()
                + MaxDecResolution.GetHashCode()
                + MaxSubviews
                + (byte)FireDetection
                + (FWUploadSignature ? 0x01 : 0x00)
                + (ClusteredDevice ? 0x01 : 0x00)
                + PIR
                + (AmbientLightDetect ? 0x01 : 0x00)
                + (SupportSudoUrl ? 0x01 : 0x00)
                + (IsInForcePwdMode ? 0x01 : 0x00)
                + (IsPTZInVCD ? 0x01 : 0x00)
                + (CoderSpecEncProf ? 0x01 : 0x00)
                + (PoeBaseClass.GetHashCode())
                + (SodDetectionAvailable ? 0x01 : 0x00)
                + ISCSISupport.GetHashCode()
                + IndividualEncoderOperationModeConfig
                + WiFi.GetHashCode()
                + (CMount ? 0x01 : 0x00)
                + (TcEncoderH265 ? 0x01 : 0x00)
                + (NetDynamic ? 0x01 : 0x00)
                + (AmazonKinesis ? 0x01 : 0x00)
                + (AmazonS3 ? 0x01 : 0x00)
                + (RcpUdpPayloadEncryption ? 0x01 : 0x00)
                + ImuTag
                + (CloudWatchSupport ? 0x01 : 0x00)
                + CalibrationLineDependencies.GetHashCode()
                + AccountTypeSupport.GetHashCode()
                + (DynSceneCtrlOptionsTag ? 0x01 : 0x00)
                + (SupportReferenceOrientation ? 0x01 : 0x00)
                + (IsSastSystem ? 0x01 : 0x00)
                + EncBaseOperationModeType.GetHashCode()
                + (DeveloperModeAllowed ? 0x01 : 0x00)
                + (DeveloperModeEnabled ? 0x01 : 0x00)
                + (RetailAanalytics ? 0x01 : 0x00)
                + (RawFirImage ? 0x01 : 0x00)
                + (TransDataOverIPAvail ? 0x01 : 0x00)
                + (UPNPSupport ? 0x01 : 0x00)
                + SmartSearchOptions.GetHashCode()
                + (SupportReferenceImageCheck ? 0x01 : 0x00)
                + (SupportBrightnessCheck ? 0x01 : 0x00)
                + StreamPriorityStreams.GetHashCode()
                + VcaOverlay.GetHashCode()
                + (SupportCBSLicensing ? 0x01 : 0x00)
                + (AudioAI ? 0x01 : 0x00)
                + NumberOfExternalUsbPorts
                + IVAPackList.GetHashCode()
                + (BlurringSupported ? 0x01 : 0x00)
                + BlurringFeatures.GetHashCode()
                + SupportAutoCalibration.GetHashCode()
                + SupportStealthMode.GetHashCode()
                + DeviceOptimizationProfiles.GetHashCode()
                + (int)VideoSourceType
                + (Profile0Enabled ? 0x01 : 0x00)
                + (LinkedDeviceSupport ? 0x01 : 0x00)
                ;
        }

        /// <summary>
        /// Returns the readable property names as dotted paths. With the default flag every entry
        /// starts with "DevCap.", as in "DevCap.DeviceType"; with includeRootClassName false the
        /// same entry is just "DeviceType".
        /// </summary>
        public static List<string> GetPropertyList(bool includeRootClassName = true)
        {
            var properties = new List<string>();
            GetPropertyList(typeof(ConfDeviceCapabilities).GetProperties(), includeRootClassName ? "DevCap." : "", ref properties);

            return properties;
        }

        /// <summary>
        /// Walks one level of properties and appends names to the list shared by every recursive
        /// call. A null array adds nothing.
        /// </summary>
        private static void GetPropertyList(PropertyInfo[] propertyInfoArr, string namePrefix, ref List<string> properties)
        {
            if (propertyInfoArr == null)
                return;

            foreach (PropertyInfo pi in propertyInfoArr)
            {
                // Write-only properties cannot be shown, so they never enter the list.
                if (!pi.CanRead)
                    continue;

                // Outside expert mode the raw-data names are hidden. The check runs at every
                // depth, so a nested type's RawValue is dropped as well as the root's AsciiHex and
                // Tags.
                if (!Britetec.VidosLite.ConfigManager.Settings.Settings.ExpertMode)
                {
                    string s = pi.Name;

                    if (s == "AsciiHex" || s == "RawValue" || s == "Tags")
                        continue;
                }

                // Only these six types are expanded, with their type name added to the prefix. For
                // example, AudioOptions yields "DevCap.AudioOptions." followed by each of its
                // readable property names. Any other property, including BiComDeviceCapabilities
                // and ImagePipeFeaturesCollection, is added as a single name.
                if (pi.PropertyType == typeof(AudioOptions))
                {
                    GetPropertyList(typeof(AudioOptions).GetProperties(), namePrefix + "AudioOptions.", ref properties);
                }
                else if (pi.PropertyType == typeof(Recorder))
                {
                    GetPropertyList(typeof(Recorder).GetProperties(), namePrefix + "Recorder.", ref properties);
                }
                else if (pi.PropertyType == typeof(DptzStaticCaps))
                {
                    GetPropertyList(typeof(DptzStaticCaps).GetProperties(), namePrefix + "DptzStaticCaps.", ref properties);
                }
                else if (pi.PropertyType == typeof(MaxDecResolution))
                {
                    GetPropertyList(typeof(MaxDecResolution).GetProperties(), namePrefix + "MaxDecResolution.", ref properties);
                }
                else if (pi.PropertyType == typeof(IVAPackList))
                {
                    GetPropertyList(typeof(IVAPackList).GetProperties(), namePrefix + "IVAPackList.", ref properties);
                }
                else if (pi.PropertyType == typeof(CalibrationLineDependencies))
                {
                    GetPropertyList(typeof(CalibrationLineDependencies).GetProperties(), namePrefix + "CalibrationLineDependencies.", ref properties);
                }
                else
                {
                    properties.Add(namePrefix + pi.Name);
                }
            }
        }

        /// <summary>
        /// Lists the tag codes present in AsciiHex without interpreting their values. The header
        /// count is printed in brackets, then each tag code in ascending order: a record with count
        /// 3 and tags 13, 1 and 5 gives "[3] , 1, 5, 13". It returns an empty string for empty
        /// text, fewer than four bytes, or a count of zero or less.
        /// </summary>
        public string GetTags()
        {
            if (AsciiHex.Length == 0)
                return "";

            byte[] arr = Ut.ParseAsciiHexToByteArr(AsciiHex);

            if (arr == null || arr.Length < 4)
                return "";

            int pos = 0;
            // The first four bytes are the entry count. The loop below never runs more than this
            // many times, even if more bytes follow.
            int len = ConvertArray.ToInt32(arr, pos);
            if (len <= 0)
                return "";

            List<short> sortedTagCodes = new List<short>();
            pos += 4;

            for (int i = 0; i < len; ++i)
            {
                // At least three bytes must remain from pos before the tag is read, and again
                // before its length is read. Otherwise the listing ends early with the tags found
                // so far, while the bracketed count still shows the header value.
                if (arr.Length <= pos + 2)
                    break;

                short tag = ConvertArray.ToInt16(arr, pos);
                pos += 2;

                if (arr.Length <= pos + 2)
                    break;

                short tagLen = ConvertArray.ToInt16(arr, pos);
                // Skips the length field and the value in one step, so an entry with zero length
                // advances only past its header.
                pos += 2 + tagLen;

                sortedTagCodes.Add(tag);
            }

            // Sorting makes the listing independent of the order in which the device sent its
            // entries.
            sortedTagCodes.Sort();

            StringBuilder sb = new StringBuilder();
            sb.Append("[" + len.ToString() + "] ");

            foreach (var tag in sortedTagCodes)
                sb.Append(", " + tag.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Fills the properties from one record. A byte array takes precedence and its hex text
        /// becomes AsciiHex; otherwise the hex text is stored and converted. Properties are not
        /// reset first, so a second call keeps values from the first record wherever the second
        /// lacks that tag. Unknown tag codes fall through the switch and are stepped over by their
        /// length.
        /// </summary>
        public void Set(byte[] arr, string asciiHex, bool parseImagePipeFeatures)
        {
            if (arr != null)
            {
                AsciiHex = ConvertArray.ToBinAscii(arr);
            }
            else if (asciiHex != null)
            {
                AsciiHex = asciiHex;
                arr = Ut.ParseAsciiHexToByteArr(asciiHex);
            }

            // With both inputs null, or a conversion result that is null or shorter than the count
            // field, nothing is parsed and earlier values stay.
            if (arr == null || arr.Length < 4)
                return;

            int pos = 0;
            int len = ConvertArray.ToInt32(arr, pos);
            if (len <= 0)
                return;

            // rawImagePipeFeatures holds the chosen image pipe value until the loop ends. buffer
            // is reused for the per-entry copies handed to nested objects.
            byte[] rawImagePipeFeatures = null;
            byte[] buffer = null;
            pos += 4;

            // Example with a count of 2, a DeviceType entry of length 1 and a NbrVideoIn entry of
            // length 2. pos starts at 4, and reading the first tag and length brings it to 8. One
            // value byte moves it to 9, the second header brings it to 13, and the walk ends at
            // 15.
            for (int i = 0; i < len; ++i)
            {
                // Each header half is read only if at least three bytes remain from pos. A shorter
                // tail ends the loop, and the properties already set are kept.
                if (arr.Length <= pos + 2)
                    break;

                short tag = ConvertArray.ToInt16(arr, pos);
                pos += 2;

                if (arr.Length <= pos + 2)
                    break;

                short tagLen = ConvertArray.ToInt16(arr, pos);
                pos += 2;

                // An entry with no value is skipped before the switch. This keeps the cases from
                // reading the next entry's header bytes as a value. pos is already past this
                // entry's header, so nothing is lost.
                if (tagLen == 0)
                    continue;

                switch (tag)
                {
                    case (short)TagsEn.DeviceType:
                        // Single-byte reads like this one use only the first value byte. Longer
                        // values are still stepped over in full by the pos += tagLen after the
                        // switch.
                        DeviceType = (DeviceTypeEn)arr[pos];
                        break;

                    case (short)TagsEn.PtzCamera:
                        PtzCamera = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.RoiCamera:
                        RoiCamera = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.AutoTracker:
                        AutoTracker = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.NbrVideoIn:
                        // Count values may be 1, 2 or 4 bytes long, and GetInt returns 0 for any
                        // other length.
                        NbrVideoIn = GetInt(arr, pos, tagLen);
                        break;

                    case (short)TagsEn.NbrTranscoder:
                        NbrTranscoder = GetInt(arr, pos, tagLen);
                        break;

                    case (short)TagsEn.NbrAudioIn:
                        NbrAudioIn = GetInt(arr, pos, tagLen);
                        break;

                    case (short)TagsEn.NbrAudioOut:
                        NbrAudioOut = GetInt(arr, pos, tagLen);
                        break;

                    case (short)TagsEn.AudioOptions:
                        // AudioOptions decodes the unsigned value itself. The object stays the
                        // same instance, and only its options change.
                        AudioOptions.SetOptions(GetUInt(arr, pos, tagLen));
                        break;

                    case (short)TagsEn.EPtz:
                        E_PTZ = GetBool(arr, pos);
                        break;

                    // Both feature tags share one slot. The value is captured only when item 1 of
                    // the collection exists and still has no raw value, or when the caller asked
                    // for parsing.
                    case (short)TagsEn.ImagePipeFeatures:
                    case (short)TagsEn.ImagePipeFeaturesOld:
                        var feature = ImagePipeFeaturesCollection.GetItem(1);
                        if ((feature != null && feature.RawValue == null) || parseImagePipeFeatures)
                        {
                            // The new tag always overwrites, and ImagePipeFeaturesOld is taken
                            // only if nothing was captured yet. A record with both tags therefore
                            // keeps the ImagePipeFeatures value whichever comes first.
                            if (tag != (short)TagsEn.ImagePipeFeaturesOld || rawImagePipeFeatures == null)
                            {
                                // Parse this after the device origin is available. Otherwise ignore it
                                rawImagePipeFeatures = new byte[tagLen];
                                ConvertArray.Copy(ref rawImagePipeFeatures, 0, tagLen, arr, pos);
                            }
                        }
                        break;

                    case (short)TagsEn.BestFace:
                        BestFace = GetBool(arr, pos);
                        break;

                    // The same byte is stored twice: exactly in PlatformTypeRaw and, after
                    // collapsing, in PlatformType. Byte 12 (CPP14_m), for example, gives
                    // PlatformTypeRaw CPP14_m and PlatformType DTPlatform.CPP14.
                    case ((short)TagsEn.PlatformType):
                        PlatformTypeRaw = (PlatformTypeEn)arr[pos];
                        PlatformType = (DTPlatform)arr[pos];

                        if (CPP4PlatformTypes.Contains((int)PlatformType))
                            PlatformType = DTPlatform.CPP14;
                        break;

                    case ((short)TagsEn.BicomDome):
                        BicomDome = GetBool(arr, pos);
                        break;

                    case ((short)TagsEn.FPGA):
                        FPGA = GetBool(arr, pos);
                        break;

                    case ((short)TagsEn.Vout):
                        Vout = GetBool(arr, pos);
                        break;

                    case ((short)TagsEn.Heater):
                        Heater = GetBool(arr, pos);
                        break;

                    case ((short)TagsEn.SerialPort):
                        SerialPort = GetBool(arr, pos);
                        break;

                    case ((short)TagsEn.NTCIP):
                        NTCIP = GetBool(arr, pos);
                        break;

                    case ((short)TagsEn.Replay):
                        Replay = GetUInt(arr, pos, tagLen);
                        break;

                    case ((short)TagsEn.GB28181):
                        GB28181 = arr[pos];
                        break;

                    case ((short)TagsEn.FontSupport):
                        // The bytes are kept whole rather than decoded, and FontSupport looks at
                        // them on each read.
                        m_fontSupport = new byte[tagLen];
                        ConvertArray.Copy(ref m_fontSupport, 0, tagLen, arr, pos);
                        break;

                    // Each nested capability object gets its own copy of exactly tagLen bytes
                    // starting at offset 0, so its Set method never sees the rest of the record.
                    case (short)TagsEn.Recorder:
                        buffer = new byte[tagLen];
                        ConvertArray.Copy(ref buffer, 0, tagLen, arr, pos);
                        Recorder.Set(buffer);
                        break;

                    case (short)TagsEn.PtzOnClient:
                        PtzOnClient = GetBool(arr, pos);
                        break;


                    case (short)TagsEn.VirtualLines:
                        VirtualLines = GetInt(arr, pos, tagLen);
                        break;

                    case (short)TagsEn.DptzStaticCaps:
                        buffer = new byte[tagLen];
                        ConvertArray.Copy(ref buffer, 0, tagLen, arr, pos);
                        DptzStaticCaps.Set(buffer);
                        break;

                    case (short)TagsEn.MaxDecResolution:
                        buffer = new byte[tagLen];
                        ConvertArray.Copy(ref buffer, 0, tagLen, arr, pos);
                        MaxDecResolution.Set(buffer);
                        break;

                    case (short)TagsEn.MaxSubviews:
                        MaxSubviews = GetInt(arr, pos, tagLen);
                        break;

                    case (short)TagsEn.FireDetection:
                        FireDetection = (FireDetectionEn)arr[pos];
                        break;

                    case (short)TagsEn.FWUploadSignature:
                        FWUploadSignature = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.ClusteredDevice:
                        ClusteredDevice = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.PIR:
                        PIR = GetInt(arr, pos, tagLen);
                        break;

                    case (short)TagsEn.AmbientLightDetect:
                        AmbientLightDetect = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.SupportSudoUrl:
                        SupportSudoUrl = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.IsInForcePwdMode:
                        IsInForcePwdMode = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.IsPTZInVCD:
                        IsPTZInVCD = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.CoderSpecEncProf:
                        CoderSpecEncProf = GetBool(arr, pos);
                        break;
                    case (short)TagsEn.PoeBaseClass:
                        PoeBaseClass = (PoeBaseClassEn)arr[pos];
                        break;
                    case (short)TagsEn.SodDetectionAvailable:
                        SodDetectionAvailable = GetBool(arr, pos);
                        break;
                    case (short)TagsEn.ISCSISupport:
                        // Flag values are copied into a buffer of exactly tagLen bytes and read as
                        // an unsigned 32-bit number, so 0x3 gives NetApp_E2800 with Multipathing.
                        // The same pattern, reusing valueBuff, serves the other flag tags further
                        // down.
                        byte[] valueBuff = new byte[tagLen];
                        ConvertArray.Copy(ref valueBuff, 0, tagLen, arr, pos);
                        ISCSISupport = (IscsiSupportEn)ConvertArray.ToUInt32(valueBuff, 0);// Flags.
                        break;
                    case (short)TagsEn.IndividualEncoderOperationModeConfig:
                        // Read as unsigned and then narrowed to short for the property.
                        IndividualEncoderOperationModeConfig = (short)GetUInt(arr, pos, tagLen);
                        break;
                    case (short)TagsEn.WiFi:
                        // Only the first value byte decides the mode, so 0x2 gives AccesPoint.
                        WiFi = (WiFiEn)arr[pos];
                        break;
                    case (short)TagsEn.CMount:
                        CMount = GetBool(arr, pos);
                        break;
                    case (short)TagsEn.TcEncH265:
                        TcEncoderH265 = GetBool(arr, pos);
                        break;
                    case (short)TagsEn.NetDynamic:
                        NetDynamic = GetBool(arr, pos);
                        break;
                    case (short)TagsEn.AmazonKinesis:
                        AmazonKinesis = GetBool(arr, pos);
                        break;
                    case (short)TagsEn.AmazonS3:
                        AmazonS3 = GetBool(arr, pos);
                        break;
                    case (short)TagsEn.RcpUdpPayloadEncryption:
                        RcpUdpPayloadEncryption = GetBool(arr, pos);
                        break;
                    case (short)TagsEn.ImuTag:
                        ImuTag = GetInt(arr, pos, tagLen);
                        break;
                    case (short)TagsEn.CloudWatchSupport:
                        CloudWatchSupport = GetBool(arr, pos);
                        break;
                    case (short)TagsEn.CalibrationLineDependencies:
                        buffer = new byte[tagLen];
                        ConvertArray.Copy(ref buffer, 0, tagLen, arr, pos);
                        CalibrationLineDependencies.Set(buffer);
                        break;
                    case (short)TagsEn.AccountTypeSupport:
                        valueBuff = new byte[tagLen];
                        ConvertArray.Copy(ref valueBuff, 0, tagLen, arr, pos);
                        // Replaces the initial NoType with whatever the device reports, so 0x22
                        // gives FTP and AwsS3.
                        AccountTypeSupport = (AccountTypeSupportEn)ConvertArray.ToUInt32(valueBuff, 0);
                        break;
                    case (short)TagsEn.DynSceneCtrlOptionsTag:
                        DynSceneCtrlOptionsTag = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.SupportReferenceOrientation:
                        SupportReferenceOrientation = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.EncBaseOperationModeType:
                        EncBaseOperationModeType = GetInt(arr, pos, tagLen);
                        break;

                    case (short)TagsEn.IsSastSystem:
                        IsSastSystem = GetBool(arr, pos);
                        break;
                    case (short)TagsEn.DeveloperModeAllowed:

                        DeveloperModeAllowed = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.DeveloperModeEnabled:
                        DeveloperModeEnabled = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.RetailAanalytics:
                        RetailAanalytics = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.RawFirImage:
                        RawFirImage = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.TransDataOverIPAvail:
                        TransDataOverIPAvail = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.UPNPSupport:
                        UPNPSupport = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.SmartSearchOptions:
                        valueBuff = new byte[tagLen];
                        ConvertArray.Copy(ref valueBuff, 0, tagLen, arr, pos);
                        SmartSearchOptions = (SmartSearchOptionsEn)ConvertArray.ToUInt32(valueBuff, 0);
                        break;

                    case (short)TagsEn.SupportReferenceImageCheck:
                        SupportReferenceImageCheck = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.StreamPriorityStreams:
                        valueBuff = new byte[tagLen];
                        ConvertArray.Copy(ref valueBuff, 0, tagLen, arr, pos);
                        StreamPriorityStreams = (StreamPriorityStreamsEn)ConvertArray.ToUInt32(valueBuff, 0);
                        break;

                    case (short)TagsEn.VcaOverlay:
                        valueBuff = new byte[tagLen];
                        ConvertArray.Copy(ref valueBuff, 0, tagLen, arr, pos);
                        VcaOverlay = (VcaOverlayEn)ConvertArray.ToUInt32(valueBuff, 0);
                        break;

                    case (short)TagsEn.SupportBrightnessCheck:
                        SupportBrightnessCheck = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.SupportCBSLicensing:
                        SupportCBSLicensing = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.AudioAI:
                        AudioAI = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.NumberOfExternalUsbPorts:
                        NumberOfExternalUsbPorts = GetInt(arr, pos, tagLen);
                        break;

                    case (short)TagsEn.IVAPackList:
                        buffer = new byte[tagLen];
                        ConvertArray.Copy(ref buffer, 0, tagLen, arr, pos);
                        IVAPackList.Set(buffer);
                        break;

                    case (short)TagsEn.BlurringSupported:
                        BlurringSupported = GetBool(arr, pos);
                        break;

                    case (byte)TagsEn.BlurringFeatures:
                        valueBuff = new byte[tagLen];
                        ConvertArray.Copy(ref valueBuff, 0, tagLen, arr, pos);
                        BlurringFeatures = (BlurringFeaturesEn)ConvertArray.ToUInt32(valueBuff, 0);
                        break;

                    case (short)TagsEn.SupportAutoCalibration:
                        SupportAutoCalibration = GetBool(arr, pos);
                        break;

                    case (byte)TagsEn.SupportStealthMode:
                        SupportStealthMode = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.DeviceOptimizationProfiles:
                        valueBuff = new byte[tagLen];
                        ConvertArray.Copy(ref valueBuff, 0, tagLen, arr, pos);
                        DeviceOptimizationProfiles = (DeviceOptimizationProfilesEn)ConvertArray.ToUInt32(valueBuff, 0);
                        break;

                    case (short)TagsEn.VideoSourceType:
                        // Converted through GetInt, so an unsupported length gives OpticalVideo
                        // rather than an error.
                        VideoSourceType = (VideoSourceTypeEn)GetInt(arr, pos, tagLen);
                        break;

                    case (short)TagsEn.Profile0Enabled:
                        Profile0Enabled = GetBool(arr, pos);
                        break;

                    case (short)TagsEn.LinkedDeviceSupport:
                        LinkedDeviceSupport = GetBool(arr, pos);
                        break;
                }

                // Advances past the value for every tag, handled or not, which is what lets
                // unknown codes be skipped.
                pos += tagLen;
            }

            // The captured value is applied only after the loop, so every other entry, including
            // PlatformType, has been read first wherever it sits in the record. Nothing happens if
            // the collection has no item 1.
            if (rawImagePipeFeatures != null)
            {
                // Set origin of the platform after this is available.
                var feat = ImagePipeFeaturesCollection.GetItem(1);
                if (feat != null)
                    feat.Set(rawImagePipeFeatures);
            }
        }

        /// <summary>
        /// Every single-flag tag goes through here and reads only the byte at pos.
        /// </summary>
        private bool GetBool(byte[] arr, int pos)
        {
            return ConvertArray.ToBool(arr, pos);
        }

        /// <summary>
        /// Reads a signed count from a 1-, 2- or 4-byte value. A 1-byte value is taken unsigned,
        /// from 0 to 255. Lengths such as 3 or 8 give 0 without touching arr.
        /// </summary>
        private int GetInt(byte[] arr, int pos, int len)
        {
            switch (len)
            {
                case 1:
                    return arr[pos];
                case 2:
                    return ConvertArray.ToInt16(arr, pos);
                case 4:
                    return ConvertArray.ToInt32(arr, pos);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Unsigned counterpart of GetInt with the same length rule. A 2-byte value covers 0 to
        /// 65535, and unsupported lengths give 0.
        /// </summary>
        private uint GetUInt(byte[] arr, int pos, int len)
        {
            switch (len)
            {
                case 1:
                    return arr[pos];
                case 2:
                    return ConvertArray.ToUInt16(arr, pos);
                case 4:
                    return ConvertArray.ToUInt32(arr, pos);
                default:
                    return 0;
            }
        }
    }
}
