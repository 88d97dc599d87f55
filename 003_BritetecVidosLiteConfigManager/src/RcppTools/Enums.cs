/*
 * Declares the shared numeric codes and contracts of the device configuration tools. These are tag
 * and type codes for device values, status and progress codes, and value sets for settings, along
 * with interfaces for a recording-status control, URLs, a typed input stream and a value
 * collection. Nothing here runs logic. Each enum member is a fixed integer, so changing a number
 * changes every cast, comparison or switch that uses it, while renaming a member leaves the values
 * alone. Where values are implicit they count up from the member before, so inserting a member
 * shifts every one after it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Single-bit mask over a uint settings word; test it with (flags &amp; Encryption) != 0 so
    /// that any other bits set in the word do not disturb the check.
    /// </summary>
    public enum ConfAccountSettingsFlagsEn : uint
    {
        Encryption = 0x00000001 /* 1 = Use encryption, 0 = No encryption */
    }

    /// <summary>
    /// Byte-sized, and No is 0, so an unset or default value reads as No.
    /// </summary>
    public enum ConfCameraPositionTagEn : byte
    {
        No = 0,
        Local = 1,
        Wgs1984 = 2,
        LocalString = 3,
        Wgs1984String = 4
    }

    public enum ConfCameraSurroundingTagEn : byte
    {
        No = 0,
        Parallel = 1,
        /// <summary>
        /// Value 2 has no member here, so a byte 2 cast to this type is unnamed and Enum.IsDefined
        /// returns false for it.
        /// </summary>
        ParallelString = 3,
    }

    /// <summary>
    /// Bit values 1, 2, 4 and 8 can be ORed into one entry type; AnyType sets all eight low bits,
    /// so AnyType &amp; x is nonzero for every other member.
    /// </summary>
    public enum ConfCertificateEntryTypeEn : uint
    {
        Certificate = 0x00000001,
        SigningRequest = 0x00000002,
        PrivateKey = 0x00000004,
        EncryptedKey = 0x00000008,
        AnyType = 0x000000FF
    };

    public enum ConfCertificateFormatEn : uint
    {
        Base64PEM = 0x00000000,
    };

    public enum ConfCertificateRequestKeyTypeEn : uint
    {
        RSA1024bit = 0x00000000,
        RSA2048bit = 0x00000001,
        EllipticCurveP256 = 0x00000002
    };

    /// <summary>
    /// int-based: the progress steps 25, 50 and 100 stay below 128, the error codes run from 129 to
    /// 137, and None is 255.
    /// </summary>
    public enum ConfCertificateRequestProgressStatusEn
    {
        GeneratingRequest = 25,
        SendingRequest = 50,
        RequestCompletedSuccessfully = 100,
        GeneralError = 129,
        FileAlreadyExistsError = 130,
        NoFreeKeyEntryError = 131,
        NoStorageSpaceError = 132,
        ServerError = 133,
        DecryptError = 134,
        EntryNotfoundError = 135,
        NoCertificateFoundForKeyError = 136,
        ErrorParsingTheKeyStructureOrKeyTypeNotSupported = 137,
        None = 0xff
    };

    /// <summary>
    /// Underlying type is short; None's 0xff is 255, which fits a short without a sign change.
    /// </summary>
    public enum ConfCertificateRequestProgressTagEn : short
    {
        CommandTypeAndStatus = 0,
        Label = 1,
        NewLabel = 2,
        None = 0xff
    };

    /// <summary>
    /// Its three non-None values (0, 3, 4) match the like-named members of
    /// ConfCertificateRequestTypeEn, so a numeric cast between the two keeps the meaning; 5 (SCEP)
    /// has no member here.
    /// </summary>
    public enum ConfCertificateRequestProgressTypeEn
    {
        CreatePKCS10CSR = 0x00000000,
        CreateSelfSignedCertificate = 0x00000003,
        DecryptPrivatekey = 0x00000004,
        None = 0xff
    };

    /// <summary>
    /// The ushort tags 0 to 14 are contiguous, None is 255, and 15 to 254 stay unnamed.
    /// </summary>
    public enum ConfCertificateRequestTagEn : ushort
    {
        CertificateKeyLabel = 0,
        KeyType = 1,
        Type = 2,
        CAServerIP = 3,
        CAServerPort = 4,
        CommonName = 5,
        OrganizationName = 6,
        OrganizationalUnitName = 7,
        LocalityName = 8,
        CountryName = 9,
        StateOrProvinceName = 10,
        Password = 11,
        ASN1Extension = 12,
        ServicePath = 13,
        ChallengePassword = 14,
        None = 0xFF
    };

    public enum ConfCertificateRequestTypeEn : uint
    {
        CreatePKCS10CSR = 0x00000000,
        CreateSelfSignedCertificate = 0x00000003,
        DecryptPrivateKey = 0x00000004,
        SCEP = 0x00000005,
    };

    public enum ConfCertificateTagEn : ushort
    {
        CertificateSigningRequestKeyLabel = 0,
        Format = 1,
        CertificateData = 2,
        EntryType = 3,
        None = 0xFF
    };

    public enum ConfCertificateUsageTagEn : ushort
    {
        CertUsageID = 0,
        CertificateKeyLabel = 1,
        None = 255
    };

    /// <summary>
    /// Each state is its own bit (1 to 64), so states can be ORed, e.g. MainIP | Offline = 3;
    /// without a [Flags] attribute, ToString prints such a combination as a bare number.
    /// </summary>
    public enum ConfIscsiMultipathStateConnectionStateEn
    {
        CheckFailed = 64,
        Closing = 32,
        NonOptimized = 16,
        AlternatePathUnoptimized = 8,
        AlternatePathOptimized = 4,
        MainIP = 2,
        Offline = 1,
    };

    /// <summary>
    /// GroupTag is 0x8000, with only bit 15 set, which keeps it apart from the small tag numbers 1
    /// to 6.
    /// </summary>
    public enum ConfIscsiMultipathStateTagsEn
    {
        GroupTag = 0x8000,
        MainPathIP = 1,
        ConnectedIP = 2,
        ConnectionState = 3,
        NoActiveConnection = 4,
        TargetIndex = 5,
        MultipathSupport = 6
    };

    public enum ConfNetworkServicesTagEn : ushort
    {
        /// <summary>
        /// ListEntry is 32768 (0x8000), the same bit-15 value as
        /// ConfIscsiMultipathStateTagsEn.GroupTag, while the field tags run from 1 to 4.
        /// </summary>
        ListEntry = 32768,
        NumericalID = 1,
        Label = 2,
        Enable = 3,
        UdpTcpPort = 4
    }

    /// <summary>
    /// All is 0 and the regions run from 1 to 10, so default(ConfStampRegionIDEn) is All.
    /// </summary>
    public enum ConfStampRegionIDEn
    {
        All = 0,
        Time = 1,
        Name = 2,
        Alarm = 3,
        Info = 4,
        Spinner = 5,
        Title = 6,
        Telemetry = 7,
        Feedback = 8,
        SeperateLogo = 9,
        CustomStamp = 10
    };

    public enum ConfStampTagIDEn
    {
        /// <summary>
        /// Starts at 1; 0 has no member, so default(ConfStampTagIDEn) is an unnamed value.
        /// </summary>
        Visbility = 1,
        Position = 2,
        Text = 3,
        FontSize = 4,
        TransparentBackground = 5,
        Color = 6,
    };

    /// <summary>
    /// Icon (0) is the default; IRecordingStatusControl.DisplayModeParent takes this type.
    /// </summary>
    public enum DisplayModeEn
    {
        Icon = 0,
        LedBar = 1
    }

    // GetValueViewItemsDelegate: the copy built is 004 RcppTools/RcppValueView.cs

    public enum HDPartitionPropAudioType
    {
        None = 0x00,
        G711 = 0x01,
        Mpeg2ProgramStream = 0x02,
        /// <summary>
        /// Unknown is 0xFF, not the next code after 2, so 3 to 254 stay unnamed.
        /// </summary>
        Unknown = 0xFF
    };

    public enum HDPartitionPropStorageType
    {
        Linear = 0x00,
        Ring = 0x01,
        Unknown = 0xFF
    };

    public enum HDPartitionPropVideoType
    {
        None = 0x00,
        Mpeg2 = 0x01,
        Mpeg2ProgramStream = 0x02,
        Mpeg4_H263 = 0x03,
        Mpeg4_H264 = 0x04,
        Unknown = 0xFF
    };

    public interface IConfKbdConfig
    {
        /// <summary>
        /// Line, Coder, Preset and URLLength are bytes, so each ranges from 0 to 255.
        /// </summary>
        byte Line { get; set; }
        byte Coder { get; set; }
        byte Preset { get; set; }
        byte URLLength { get; set; }
        string URL { get; set; }
        Url GetUrl();
    }

    public interface IRTRcpInputStream
    {
        int read(byte[] buffer, int index, int count);
        byte readOctet();
        bool readFlag();
        ushort readUShort();
        ulong readULong();
        int readInt();
        string readWString();
        string readString();
        int available();
    }

    /// <summary>
    /// InitLEDs takes the LED grid as columns and rows, and OnStatusReadGUI passes a cumulative
    /// LedStatusEn together with a two-dimensional int array; DisplayModeParent can only be set.
    /// </summary>
    public interface IRecordingStatusControl
    {
        DisplayModeEn DisplayModeParent { set; }
        RecordingStatusLogic Logic { get; }

        void SetIcon();
        void ClearParentControls();
        void ClearParent();
        void InitLEDs(int ledCols, int ledRows);

        void SetToolTipTitle(string title);

        void OnStatusReadGUI(LedStatusEn ledStatusCumulative, int[,] outLeds);

        void OnReadDoneParent();

        void OnSpanSwitchDoneParent();

        void Stop();

        void Start();
    }

    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public interface IUrl
    {
        string ID { get; }
        string URL { get; }
        string Host { get; }
        string Protocol { get; }
        string Username { get; }
        string IpAddress { get; }
        ushort Port { get; }
        /// <summary>
        /// The password and the full URL are exposed as SecureString next to the plain-string URL,
        /// and Clone returns the concrete Url type rather than IUrl.
        /// </summary>
        SecureString SecurePassword { get; }
        string IpAddressV4 { get; }
        string IpAddressV6 { get; }
        string DomainName { get; }
        SecureString SecureURL { get; }
        Url Clone();
    }

    public interface IValueCollection
    {
        /// <summary>
        /// Keyed by ValueOptions, so each distinct key holds one RWValueItem; the error messages
        /// are a HashSet, so repeated text is kept only once.
        /// </summary>
        Dictionary<Britetec.VidosLite.ConfigManager.Utility.ValueOptions, RWValueItem> RWValueItems { get; }
        HashSet<string> RWValueItemsErrorMessages { get; }
        /// <summary>
        /// vo defaults to null and error to false, so callers may pass only id and val.
        /// </summary>
        bool ProcessValue(string id, object val, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo = null, bool error = false);
    }

    public enum ImageId
    {
        /// <summary>
        /// IDLE is 0 and the default; the values run from 0 to 4 in listed order.
        /// </summary>
        IDLE,
        ON,
        OFF,
        REC,
        UNKNOWN,
    }

    /// <summary>
    /// Byte-sized, and Unknown is 0, so default(LedStatusEn) is Unknown.
    /// </summary>
    public enum LedStatusEn : byte
    {
        Unknown = 0,
        Inactive = 1,
        Recording = 2,
        Error = 3,
        SchedulerActive = 4,
        Multiple = 5,
        MultiPath = 6
    }

    public enum OrientationCalibrationEn : byte
    {
        No = 0,
        PanOnly = 1,
        FullSupport = 2
    }

    /// <summary>
    /// Values 0 to 2 equal those of OrientationCalibrationEn, so a cast between the two keeps No,
    /// PanOnly and FullSupport; 3 and 4 exist only here.
    /// </summary>
    public enum OrientationCalibrationTagEn : byte
    {
        No = 0,
        PanOnly = 1,
        FullSupport = 2,
        PanOnlyString = 3,
        FullSupportString = 4
    }

    /// <summary>
    /// The values after No are powers of two, so they can be ORed, e.g. ObjectBased | BlockBased =
    /// 5; 3 has no member.
    /// </summary>
    public enum PresetAlgorithmType : byte
    {
        No = 0,
        ObjectBased = 1,
        FlowBased = 2,
        BlockBased = 4

    }

    public enum RMAction
    {
        StartRecording,
        StopRecording
    }

    public enum RcpPlusValueEvent
    {
        Received,
        Transmitted,
        ReceiveError,
        TransmitError
    }

    /// <summary>
    /// The codes are not contiguous: 0, 1 and 2, then 4, 8, 12, 16 and 20 (0x04 to 0x14 in steps of
    /// 4), with None at 0xFF; any other int is unnamed.
    /// </summary>
    public enum RcppDataType
    {
        Flag = 0x00,
        TOctet = 0x01,
        TWord = 0x02,
        TInt = 0x04,
        TDWord = 0x08,
        POctet = 0x0C,
        PString = 0x10,
        PUnicode = 0x14,
        None = 0xFF
    }

    /// <summary>
    /// uint bit selectors from 0x01 to 0x10 that combine, e.g. Ipv4Address | Ipv4Gateway = 0x05.
    /// </summary>
    public enum RcppDeviceIpAddressSelectorEn : uint
    {
        Ipv4Address = 0x00000001,
        Ipv4SubnetMask = 0x00000002,
        Ipv4Gateway = 0x00000004,
        Ipv6Address = 0x00000008,
        Ipv6Gateway = 0x00000010
    }

    public enum RcppUser
    {
        Unknown,
        User,
        Service,
        Live
    }

    public enum SensorOrientationTagEn : ushort
    {
        None = 0,
        Pan = 1,
        Tilt = 2,
        Roll = 3,
        Rotate = 4,
        Vector = 5,
        CurrentRoll = 6, // value chosen: the code gives none
    }

    /// <summary>
    /// Implicit values 0 to 4: Off is 0 and therefore the default, while Unknown is 4, not 0.
    /// </summary>
    public enum StorageClass
    {
        Off,
        Local,
        VRM,
        Buffered,
        Unknown
    };

    /// <summary>
    /// int-based, but every value is at most 0xFF10 (65296), so (ushort)tag loses nothing, as
    /// IDevice.GetDeviceValue(ushort) needs. Members are not listed in numeric order, so their
    /// position says nothing about their value.
    /// </summary>
    public enum TagCode
    {
        UnitName = 36,
        HardwareVersion = 46,
        SoftwareVersion = 47,
        CameraName = 0x0019, // 25
        SubnetStr = 0x007D, // 125
        GatewayIpStr = 0x007F, // 127
        IpStr = 0x007C, // 124
        IpV6Str = 0x0B06, // new in 6.08.0002
        ApplyNetSettings = 0x0CBE, // 3262
        MacAddress = 0x00BC, // 188
        DeviceCapability = 0xFF10, // 65296
        DeviceCapabilities = 0x0B60, // 2912
        EncStampingProperties = 0x0BB3, // 2995
        Mpeg2BandwidthKbps = 0x0505, // 1285
        Mpeg2Resolution = 0x0507, // 1287
        Mpeg2Name = 0x0508, // 1288
        Mpeg4Name = 0x0602, // 1538
        Mpeg4BandwidthKbps = 0x0607, // 1543
        Mpeg4BandwidthKbpsSoftLimit = 0x0612, // 1554
        Mpeg4Resolution = 0x0608, // 1544
        HDMaxNumberOfPartitions = 0x0900, // 2304
        HDPartitionFileInfo = 0x0901, // 2305
        HDPartitionProp = 0x090B, // 2315
        HDPartitionPropSecondary = 0x0A4E, // used in MediaStreamer
        HDSizeMB = 0x090C, // 2316
        HDPartitionGeo = 0x090D, // 2317
        HDRecorderTimetable = 0x090E, // 2318
        HDAlarmTimetable = 0x0910, // 2320
        HDMgrStart = 0x0913, // 2323
        HDMgrStartSecondary = 0x0A46, // used in MediaStreamer
        HDMgrStop = 0x0914, // 2324
        HDMgrStopSecondary = 0x0A47, // used in MediaStreamer
        HDAlarmPreSec = 0x0918, // 2328 old device 2322
        HDAlarmPostSec = 0x0912, // 2322 old device 2326
        HDAlarmMotion = 0x0916, // 2326
        HDAlarmInput = 0x0917, // 2327
        HDMaxAlarmTracksPerPartition = 0x0919, // 2329
        HDAlarmMotion_Vjx00 = 0x0921, // 2337
        HDTimeRecordingIntraOnly = 0x0928, // 2344
        HDTimeRecordingPostQuality = 0x097F, // 2431
        HDTimePostSec = 0x0980, // 2432
        HDAlarmRecordingIntraOnly = 0x0929,// 2345
        HDAlarmRecordingPostQuality = 0x097E, // 2430
        HDAlarmSelect = 0x0981, // 2433
        HDSupportMpeg2IfrmRecording = 0x093A, // 2362
        HDRecordSchedule = 0x0A0B, // 2571
        HDRecordScheduleSecondary = 0x0A49, // used in MediaStreamer
        HDRecordHolidays = 0x0A0C, // 2572
        HDRecordProfiles = 0x0A0D, // 2573
        HDRecordProfilesV2 = 0x0AD0, // 2768
        HDRecordProfilesSecondary = 0x0A91, // used in MediaStreamer
        HDRecordProfilesSecondaryV2 = 0x0AD1, // used in MediaStreamer
        ViprocHolidaysSchedule = 0x0A67, // 2663
        VideoMaxParamsetCnt = 0x0983, // 2435
        StorageReport = 0x09CF, // 2511
        StorageMediumType = 0x09D3, // 2515
        DateYear = 0x002A, // 42
        DateMonth = 0x0029, // 41
        DateDay = 0x0028, // 40
        TimeHrs = 0x002D, // 45
        TimeMin = 0x002C, // 44
        TimeSec = 0x002B, // 43
        DatetimeFormat = 0x01E9, // 489
        OemDeviceName = 0x097C, // 2428
        TempSens = 0x09C5, // 2501
        ClusterGroupSettings = 0x09CA, // 2506
        ClusterID = 0x09CB, // 2507
        MonitorName = 0x028A, // 650    monitor name for group 1 (Group - 0x000x)
        VideoOutStandard = 0x0700, // 1792
        DecoderLayout = 0x09A2, // 2466
        VideoOutMonitorSpec = 0x0708, // 1800
        DayLightSaveTimeTable = 0x0987, // 2439 - Daylight time saving table
        SpanPartitionPropAlarm = 0x09FB, // 2555; Alarm partition type for the active span.
        RecordModeSpans = 0x09F6, // 2550
        VrmProxyCameraList = 0xD100,	//53504
        VrmProxyMaxCameraCount = 0xD104,	//53508
        VrmProxyConfiguredCameras = 0xD105,	//53509
        DecoderGroup = 0xE21D, // 57885; New in FW 5.53; Only available for VIP X 600
        BiComSubcomponentsList = 0xAA5,
        ManagingVRM = 0xAEB, // 2795; Needed for determining vrm proxy usage when using the RCP+ protocol.
        AddRemoteDevice = 0xB52, // 2898 Non acknowledged read command that does not return any value.
        LocalHttpPort = 0x0954, // 2388
        LocalHttpsPort = 0x0A0E, // 2574
        Device_Type_Gui = 0xD040,	//53312
        Submodel_Type = 0xD03F, // 53311
        DeviceTypeIDs = 0xB07,	// 2823
        CTN = 0x0BE7,	//3047
        VrmServerStatus = 0xD01F, // 53279
        VirtualLines = 0xBF4, // 3060
        SealStatus = 0xC8A, // 3210
    }

    /// <summary>
    /// Byte-sized, and UdpUnicast is 0, so it is the default.
    /// </summary>
    public enum VSGCameraConnectionTypeEn : byte
    {
        UdpUnicast = 0,
        UdpMulticast = 1,
        TCP = 2
    }

    public enum VSGConfigurationModeEn
    {
        Complete,
        Partial,
    }

    /// <summary>
    /// Values are implicit after None = 0: Onvif 1, Jpeg 2, Ixdalin 3 and Rtsp 4; inserting a
    /// member mid-list renumbers every one after it.
    /// </summary>
    public enum VSGDeviceProtocolEn : byte
    {
        None = 0,
        Onvif,
        Jpeg,
        Ixdalin,
        Rtsp
    }

    /// <summary>
    /// The group tags are 0x1000, 0x2000, 0x2100, 0x2200 and 0x2300. Each child adds a low offset
    /// to its group, e.g. CameraID 8449 = Camera + 1 and OnvifProfileToken 8464 = Camera + 0x10. So
    /// tag &amp; 0xFF00 yields the group for every device, camera, input and relay child.
    /// </summary>
    public enum VSGDevicesTagEn : ushort
    {
        ConfigurationMode = 4096,
        // device info
        Device = 8192,
        DeviceId = 8193, // hostname, ip-address
        DeviceUrl = 8194,
        DeviceName = 8195,
        DeviceProtocol = 8196, // VSGDeviceProtocolEn
        SubscribeToEvent = 8197, // for ONVIF device, subscribe Event Service to device, default true, requires FW 8.00 or higher
        // camera info
        Camera = 8448,
        Input = 8704,
        Relay = 8960,
        CameraID = 8449, // port number ITcpChannel
        CameraConnectionType = 8450,
        OnvifProfileToken = 8464,
        OnvifVideoToken = 8465,
        JpegFrameRate = 8480,
        RcpLineNumber = 8496,
        RcpStreamNumber = 8497,
        InputID = 8705, // port number ITcpChannel
        InputProfileToken = 8720,
        RelayID = 8961, // port number ITcpChannel
        RelayProfileToken = 8976,
    }

    public delegate void ValueChangedDelegate(IRecordingStatusControl idc);
}
