/*
 * Defines named operation codes as compile-time constants of the OpCode type, each cast from a hex
 * literal. Nothing here runs: every member is a const, so the class holds no state and needs no
 * call order. C# allows const fields of user-defined types only for enums, so OpCode must be an
 * enum, and the casts let this class name values the enum itself may not declare. Names ending in
 * _r and _w come in pairs whose values differ only in the lowest bit. A few values appear under
 * two names, which matters wherever values are matched back to names.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    using Britetec.RcpPlus;

    /// <summary>
    /// The class is internal and not static, but it has no instance members, so an instance would
    /// carry nothing; members are read as RcppOpCodes.NAME. Each const is inlined into the code
    /// that uses it when that code compiles. Because the class is internal, that code sits in the
    /// same assembly, so a changed value takes effect when the assembly is rebuilt. Enum.ToString
    /// on an OpCode value yields names that OpCode itself declares, never the names given here.
    /// </summary>
    internal class RcppOpCodes
    {
        /// <summary>
        /// NONE is 0x30, with every digit above the low byte at zero. It is not the default value:
        /// default(OpCode) and a fresh OpCode field are 0, not 0x30. Code that wants NONE as a
        /// starting value must assign it explicitly, and a zero value will not compare equal to it.
        /// </summary>
        public const OpCode NONE = (OpCode)0x30;

        /// <summary>
        /// Constants without an _r or _w suffix stand alone. Most end in 0x30, but some, such as
        /// CONF_BOARD_RESET (0x8110031), CONF_DEFAULTS (0x93D0031) and CONF_BICOM_COMMAND
        /// (0x9A50C31), end in 0x31. So the lowest digit of an unsuffixed constant cannot be
        /// inferred from its name and must be read from its literal.
        /// </summary>
        public const OpCode CONF_DEVICE_CAPABILITIES = (OpCode)0xB600C30;
        public const OpCode CONF_SOFTWARE_VERSION = (OpCode)0x2F1030;
        /// <summary>
        /// 0xFF100C30 is larger than int.MaxValue (0x7FFFFFFF). Constant conversions are checked at
        /// compile time, so OpCode's underlying type must be wide enough to hold it. Storing this
        /// value in an int needs an unchecked cast, and because the top bit is set, the int comes
        /// out negative.
        /// </summary>
        public const OpCode CONF_CAPABILITY_LIST = (OpCode)0xFF100C30;
        public const OpCode CONF_BOARD_RESET = (OpCode)0x8110031;
        public const OpCode CONF_DEFAULTS = (OpCode)0x93D0031;
        public const OpCode CONF_FACTORY_DEFAULTS = (OpCode)0x9A00031;
        /// <summary>
        /// The subcomponent list (0xAA50C30) and the command (0x9A50C31) are separate values, not
        /// an _r/_w pair. Their upper digits differ, and only the command ends in 0x31.
        /// </summary>
        public const OpCode CONF_BICOM_SUBCOMPONENTS_LIST = (OpCode)0xAA50C30;
        public const OpCode CONF_APP_OPTION = (OpCode)0x9E00C30;
        /// <summary>
        /// CONF_APP_OPTION_EXT (0xC4A0C30) shares no digits above the low byte with CONF_APP_OPTION
        /// (0x9E00C30). An extended variant here is a separate code, not one derived from its base
        /// name.
        /// </summary>
        public const OpCode CONF_APP_OPTION_EXT = (OpCode)0xC4A0C30;
        public const OpCode CONF_BICOM_COMMAND = (OpCode)0x9A50C31;
        public const OpCode CONF_NBR_OF_EXT_ETH_COPPER_PORTS = (OpCode)0xA290830;
        public const OpCode CONF_NBR_OF_EXT_ETH_PORTS = (OpCode)0xA280830;
        public const OpCode CONF_BACKPLANE_TYPE = (OpCode)0xA780830;
        public const OpCode CONF_SWITCH_MAC_IS_SET = (OpCode)0xA9D0830;
        /// <summary>
        /// The temperature, fan and power constants that follow are read-only singles with no _w
        /// partner. CONF_TEMP_SENS (0x9C50830) and CONF_NBR_OF_TEMP_SENS (0x9C40830) differ only in
        /// the third digit from the top, so a typo between them still compiles and gives a
        /// valid-looking code.
        /// </summary>
        public const OpCode CONF_TEMP_SENS = (OpCode)0x9C50830;
        public const OpCode CONF_TEMP_SENS_MAX = (OpCode)0x9C00830;
        public const OpCode CONF_FAN_SPEED = (OpCode)0x9D60830;
        public const OpCode CONF_POWER_SUPPLY = (OpCode)0x9DD0830;
        public const OpCode CONF_SANITY_CHECK = (OpCode)0x9DA0C30;
        public const OpCode CONF_SERIAL_NUMBER = (OpCode)0xAE70C30;
        public const OpCode CONF_NBR_OF_TEMP_SENS = (OpCode)0x9C40830;
        public const OpCode CONF_NBR_OF_FANS = (OpCode)0x9D50830;
        public const OpCode CONF_CPU_COUNT = (OpCode)0xA090830;
        public const OpCode CONF_CPU_LOAD = (OpCode)0xA0A0C30;
        public const OpCode CONF_CPU_LOAD_CODER_INST = (OpCode)0xA7D0C30;
        /// <summary>
        /// The name CONF_ETH_LINK_TROUGHPUT is spelled this way in the code and must be used
        /// exactly as written. Its neighbour CONF_ETH_LINK_STATUS has a different byte below the
        /// top digits (0x01 rather than 0x08).
        /// </summary>
        public const OpCode CONF_ETH_LINK_TROUGHPUT = (OpCode)0xA800830;
        public const OpCode CONF_ETH_LINK_STATUS = (OpCode)0xA240130;
        public const OpCode CONF_WLAN_LINK_QUALITY = (OpCode)0xB1C0430;
        public const OpCode CONF_RECORDING_STATUS = (OpCode)0xA9B0C30;
        public const OpCode CONF_BACKUP_RECORDING_STATUS = (OpCode)0xBB40C30;
        /// <summary>
        /// 0xD1050830 also exceeds int.MaxValue, unlike the seven-digit values around it. Every
        /// literal here whose top digit is D, E or F behaves the same way when read as a signed
        /// 32-bit number.
        /// </summary>
        public const OpCode CONF_CONFIGURED_CAMERAS = (OpCode)0xD1050830;
        public const OpCode CONF_DEVICE_TYPE_IDS = (OpCode)0xB070C30;
        public const OpCode CONF_COMMERCIAL_TYPE_NUMBER = (OpCode)0xBE71030;
        public const OpCode CONF_SECURITY_COPROC_VERSION = (OpCode)0xB930830;
        public const OpCode CONF_ALARM_INPUT_CAPABILITIES = (OpCode)0xC6A0C30;
        public const OpCode CONF_ROI_OPTIONS = (OpCode)0xC7E0C30;
        public const OpCode CONF_ACCESS_OPTION = (OpCode)0xC7F0130;
        /// <summary>
        /// The folder and FTP constants end in 0x31 even without a _w suffix, while most unsuffixed
        /// neighbours end in 0x30. Replacing one of these with a similar-looking _r code would
        /// change the lowest bit.
        /// </summary>
        public const OpCode CONF_ACCOUNTS_DELETE_FOLDER = (OpCode)0xB6F0C31;
        public const OpCode CONF_ACCOUNTS_CREATE_FOLDER = (OpCode)0xB6C0C31;
        public const OpCode CONF_FTP_PWD = (OpCode)0xB1B1031;
        public const OpCode CONF_FTP_CDUP = (OpCode)0xB1F1031;

        /// <summary>
        /// The active and loaded config constants differ only in one digit (0xA3F0830 versus
        /// 0xA3D0830), and neither has a _w partner.
        /// </summary>
        public const OpCode CONF_ACTIVE_VIPROC_CONFIG = (OpCode)0xA3F0830;
        public const OpCode CONF_LOADED_VIPROC_CONFIG = (OpCode)0xA3D0830;

        /// <summary>
        /// This is the first _r/_w pair. The _w value 0xA660C31 is the _r value 0xA660C30 with the
        /// lowest bit set. That holds for every pair in this class: for any _r constant here,
        /// OR-ing it with 1 gives its _w partner, and clearing bit 0 of the _w value gives the _r
        /// value back.
        /// </summary>
        public const OpCode CONF_VIPROC_WEEKLY_SCHEDULE_r = (OpCode)0xA660C30;
        public const OpCode CONF_VIPROC_WEEKLY_SCHEDULE_w = (OpCode)0xA660C31;
        public const OpCode CONF_VIPROC_HOLIDAYS_SCHEDULE_r = (OpCode)0xA670C30;
        public const OpCode CONF_VIPROC_HOLIDAYS_SCHEDULE_w = (OpCode)0xA670C31;
        public const OpCode CONF_VIPROC_ALARM = (OpCode)0x8070C30;
        public const OpCode CONF_VIPROC_SCENE_r = (OpCode)0xA3B0830;
        /// <summary>
        /// CONF_START_VIPROC_CONFIG_EDITING has the same value, 0xA380831, as
        /// CONF_START_VIPROC_CONFIG_EDITING_w further down. CONF_STOP_VIPROC_CONFIG_EDITING and
        /// CONF_STOP_VIPROC_CONFIG_EDITING_w share 0xA390831. A switch over OpCode may list only
        /// one name from each pair, because duplicate case labels are a compile error.
        /// </summary>
        public const OpCode CONF_START_VIPROC_CONFIG_EDITING = (OpCode)0xA380831;
        public const OpCode CONF_STOP_VIPROC_CONFIG_EDITING = (OpCode)0xA390831;

        /// <summary>
        /// These three state constants have 00 in the byte above the low byte (for example
        /// 0x1C00030), unlike the 08 and 0C of the neighbouring groups. They are unsuffixed reads
        /// with no write form.
        /// </summary>
        public const OpCode CONF_INPUT_PIN_STATE = (OpCode)0x1C00030;
        public const OpCode CONF_VIRTUAL_ALARM_STATE = (OpCode)0xA8B0030;
        public const OpCode CONF_NIGHT_MODE_STATE = (OpCode)0xAA20030;
        
        public const OpCode CONF_VIPROC_ID = (OpCode)0x8030830;

        public const OpCode CONF_REFERENCE_IMAGE_CHECK_INFO_MESSAGE = (OpCode)0xB420C30;

        /// <summary>
        /// Each UPnP pair follows the lowest-bit rule: 0xB5A0C30 reads and 0xB5A0C31 writes. The
        /// search pair below does the same with 0xB590C30 and 0xB590C31.
        /// </summary>
        public const OpCode CONF_UPNP_TCP_FWD_r = (OpCode)0xB5A0C30;
        public const OpCode CONF_UPNP_TCP_FWD_w = (OpCode)0xB5A0C31;

        public const OpCode CONF_UPNP_SEARCH_IP_CONN_SERVICE_r = (OpCode)0xB590C30;
        public const OpCode CONF_UPNP_SEARCH_IP_CONN_SERVICE_w = (OpCode)0xB590C31;
        public const OpCode CONF_CLUSTER_GROUP_SETTING_r = (OpCode)0x9CA0C30;
        public const OpCode CONF_CLUSTER_GROUP_SETTING_w = (OpCode)0x9CA0C31;
        public const OpCode CONF_CLUSTER_ID_r = (OpCode)0x9CB0830;
        public const OpCode CONF_CLUSTER_ID_w = (OpCode)0x9CB0831;
        public const OpCode CONF_ADD_REMOTE_DEVICE_r = (OpCode)0xB520C30;
        public const OpCode CONF_ADD_REMOTE_DEVICE_w = (OpCode)0xB520C31;
        public const OpCode CONF_SERIAL_PORT_APP_VAL_r = (OpCode)0x1F10130;
        public const OpCode CONF_SERIAL_PORT_APP_VAL_w = (OpCode)0x1F10131;
        public const OpCode CONF_RECORD_MODE_SPANS_r = (OpCode)0x9F60130;
        public const OpCode CONF_RECORD_MODE_SPANS_w = (OpCode)0x9F60131;
        public const OpCode CONF_MANAGING_VRM_r = (OpCode)0xAEB0C30;
        public const OpCode CONF_MANAGING_VRM_w = (OpCode)0xAEB0C31;
        public const OpCode CONF_HD_PARTITION_PROP_r = (OpCode)0x90B0C30;
        public const OpCode CONF_HD_PARTITION_PROP_w = (OpCode)0x90B0C31;
        /// <summary>
        /// CONF_HD_PARTITION_RECORDING (0xA030830) is an unsuffixed single placed among _r/_w
        /// pairs. Its value is unrelated to CONF_HD_PARTITION_PROP (0x90B0C30 and 0x90B0C31), so it
        /// is not a third member of that pair.
        /// </summary>
        public const OpCode CONF_HD_PARTITION_RECORDING = (OpCode)0xA030830;
        public const OpCode CONF_HD_PARTITION_PROP_SECONDARY_r = (OpCode)0xA4E0C30;
        public const OpCode CONF_HD_PARTITION_PROP_SECONDARY_w = (OpCode)0xA4E0C31;
        /// <summary>
        /// The start and stop pairs for the primary and secondary manager are four distinct code
        /// families: 0x913, 0xA46, 0x914 and 0xA47 in the upper digits. The secondary forms are not
        /// offsets of the primary ones, so each must be looked up by name.
        /// </summary>
        public const OpCode CONF_HD_MGR_START_r = (OpCode)0x9130030;
        public const OpCode CONF_HD_MGR_START_w = (OpCode)0x9130031;
        public const OpCode CONF_HD_MGR_START_SECONDARY_r = (OpCode)0xA460030;
        public const OpCode CONF_HD_MGR_START_SECONDARY_w = (OpCode)0xA460031;
        public const OpCode CONF_HD_MGR_STOP_r = (OpCode)0x9140030;
        public const OpCode CONF_HD_MGR_STOP_w = (OpCode)0x9140031;
        /// <summary>
        /// The two recording-status constants are read-only. The secondary one, 0xAAF0C30, is the
        /// primary one, 0xAAE0C30, plus 0x10000, which is a coincidence of these two values, not a
        /// rule of the class.
        /// </summary>
        public const OpCode CONF_HD_MGR_REC_STATUS = (OpCode)0xAAE0C30;
        public const OpCode CONF_HD_MGR_REC_STATUS_SECONDARY = (OpCode)0xAAF0C30;
        public const OpCode CONF_HD_MGR_STOP_SECONDARY_r = (OpCode)0xA470030;
        public const OpCode CONF_HD_MGR_STOP_SECONDARY_w = (OpCode)0xA470031;
        public const OpCode CONF_STORAGE_REPORT_r = (OpCode)0x9CF0C30;
        public const OpCode CONF_STORAGE_REPORT_w = (OpCode)0x9CF0C31;
        /// <summary>
        /// The literal 0xAF0130 has only six digits, because leading zeros are dropped; the value
        /// is 0x00AF0130. Literals in this class vary in width, so values must be compared
        /// numerically, never by the length or text of the hex string.
        /// </summary>
        public const OpCode CONF_DHCP_VAL_r = (OpCode)0xAF0130;
        public const OpCode CONF_DHCP_VAL_w = (OpCode)0xAF0131;
        public const OpCode CONF_IP_STR_r = (OpCode)0x7C1030;
        public const OpCode CONF_IP_STR_w = (OpCode)0x7C1031;
        public const OpCode CONF_SUBNET_MASK_r = (OpCode)0x7D1030;
        public const OpCode CONF_SUBNET_MASK_w = (OpCode)0x7D1031;
        public const OpCode CONF_GATEWAY_IP_STR_r = (OpCode)0x7F1030;
        public const OpCode CONF_GATEWAY_IP_STR_w = (OpCode)0x7F1031;
        /// <summary>
        /// The IPv6 address, gateway and prefix-length pairs are separate codes from the IPv4 ones
        /// above. The prefix length uses 01 in the byte above the low byte (0xB050130), where the
        /// string pairs use 10.
        /// </summary>
        public const OpCode CONF_IP_V6_STR_r = (OpCode)0xB061030;
        public const OpCode CONF_IP_V6_STR_w = (OpCode)0xB061031;
        public const OpCode CONF_GATEWAY_IP_V6_STRING_r = (OpCode)0xB111030;
        public const OpCode CONF_GATEWAY_IP_V6_STRING_w = (OpCode)0xB111031;
        public const OpCode CONF_IP_V6_PREFIX_LEN_r = (OpCode)0xB050130;
        public const OpCode CONF_IP_V6_PREFIX_LEN_w = (OpCode)0xB050131;
        /// <summary>
        /// CONF_STATELESS_IP_V6_STRINGS has no suffix and no _w value, so nothing here writes it.
        /// </summary>
        public const OpCode CONF_STATELESS_IP_V6_STRINGS = (OpCode)0xD151030;
        public const OpCode CONF_DNS_SERVER_IP_STRING_r = (OpCode)0xB491030;
        public const OpCode CONF_DNS_SERVER_IP_STRING_w = (OpCode)0xB491031;
        public const OpCode CONF_REC_MGNT_r = (OpCode)0xA890130;
        public const OpCode CONF_REC_MGNT_w = (OpCode)0xA890131;
        public const OpCode CONF_REC_SPAN_MGR_r = (OpCode)0xA360C30;
        public const OpCode CONF_REC_SPAN_MGR_w = (OpCode)0xA360C31;
        /// <summary>
        /// The iSCSI target-password pair is followed by CONF_ISCSI_INITIATOR_NAME_r, which has no
        /// _w partner. An _r suffix in this class does not promise that a write form exists.
        /// </summary>
        public const OpCode CONF_ISCSI_TARGET_PWD_r = (OpCode)0x9CE1030;
        public const OpCode CONF_ISCSI_TARGET_PWD_w = (OpCode)0x9CE1031;
        public const OpCode CONF_ISCSI_INITIATOR_NAME_r = (OpCode)0x9D81030;
        public const OpCode CONF_ISCSI_AUTH_r = (OpCode)0xAB00C30;
        public const OpCode CONF_ISCSI_AUTH_w = (OpCode)0xAB00C31;
        /// <summary>
        /// 0xD0200C30 and 0xD0200C31 both exceed int.MaxValue. The lowest-bit rule still holds,
        /// because setting bit 0 does not touch the high bits.
        /// </summary>
        public const OpCode CONF_CONFIGURED_FOR_RECORDING_r = (OpCode)0xD0200C30;
        public const OpCode CONF_CONFIGURED_FOR_RECORDING_w = (OpCode)0xD0200C31;
        public const OpCode CONF_VID_H264_ENC_BASE_OPERATION_MODE_CAPS_r = (OpCode)0xAF90C30;
        public const OpCode CONF_VID_H264_ENC_BASE_OPERATION_MODE_CAPS_w = (OpCode)0xAF90C31;
        /// <summary>
        /// The H264 base-operation-mode caps pair (0xAF9) and the mode pair (0xAD3) are unrelated
        /// families, as are CONFIG (0xAD2) and CONFIG_BULK (0xAD9). The bulk form is its own code,
        /// not a flag added to the single one.
        /// </summary>
        public const OpCode CONF_VIDEO_H264_ENC_BASE_OPERATION_MODE_r = (OpCode)0xAD30C30;
        public const OpCode CONF_VIDEO_H264_ENC_BASE_OPERATION_MODE_w = (OpCode)0xAD30C31;
        public const OpCode CONF_VIDEO_H264_ENC_CONFIG_r = (OpCode)0xAD20C30;
        public const OpCode CONF_VIDEO_H264_ENC_CONFIG_w = (OpCode)0xAD20C31;
        public const OpCode CONF_VIDEO_H264_ENC_CONFIG_BULK_r = (OpCode)0xAD90C30;
        public const OpCode CONF_VIDEO_H264_ENC_CONFIG_BULK_w = (OpCode)0xAD90C31;
        public const OpCode CONF_VIDEO_H264_ENC_CURRENT_PROFILE = (OpCode)0xAD40C30;
        public const OpCode CONF_JPEG_STREAM_SETUP_r = (OpCode)0xAD50C30;
        public const OpCode CONF_JPEG_STREAM_SETUP_w = (OpCode)0xAD50C31;
        public const OpCode CONF_VIN_BASE_FRAMERATE_r = (OpCode)0xAD60830;
        public const OpCode CONF_VIN_BASE_FRAMERATE_w = (OpCode)0xAD60831;
        /// <summary>
        /// The plain input-format pair (0x504…) and the EX pair (0xB10…) have distinct upper
        /// digits. The EX options and verbose constants are read-only singles.
        /// </summary>
        public const OpCode CONF_VIDEO_INPUT_FORMAT_r = (OpCode)0x5040830;
        public const OpCode CONF_VIDEO_INPUT_FORMAT_w = (OpCode)0x5040831;
        public const OpCode CONF_VIDEO_INPUT_FORMAT_EX_OPTIONS = (OpCode)0xB9B0C30;
        public const OpCode CONF_VIDEO_INPUT_FORMAT_EX_VERBOSE = (OpCode)0xBFB0C30;
        public const OpCode CONF_VIDEO_INPUT_FORMAT_EX_r = (OpCode)0xB100C30;
        public const OpCode CONF_VIDEO_INPUT_FORMAT_EX_w = (OpCode)0xB100C31;
        public const OpCode CONF_HD_RECORD_PROFILES_r = (OpCode)0xA0D0C30;
        public const OpCode CONF_HD_RECORD_PROFILES_w = (OpCode)0xA0D0C31;
        public const OpCode CONF_HD_RECORD_PROFILES_SECONDARY_r = (OpCode)0xA910C30;
        public const OpCode CONF_HD_RECORD_PROFILES_SECONDARY_w = (OpCode)0xA910C31;
        /// <summary>
        /// The V2 record-profile pairs (0xAD0 and 0xAD1) are new codes, not derived from the V1
        /// pairs (0xA0D and 0xA91). Switching between V1 and V2 means choosing different constants,
        /// not changing a bit.
        /// </summary>
        public const OpCode CONF_HD_RECORD_PROFILES_V2_r = (OpCode)0xAD00C30;
        public const OpCode CONF_HD_RECORD_PROFILES_V2_w = (OpCode)0xAD00C31;
        public const OpCode CONF_HD_RECORD_PROFILES_V2_SECONDARY_r = (OpCode)0xAD10C30;
        public const OpCode CONF_HD_RECORD_PROFILES_V2_SECONDARY_w = (OpCode)0xAD10C31;
        public const OpCode CONF_HD_RECORD_SCHEDULE_r = (OpCode)0xA0B0C30;
        public const OpCode CONF_HD_RECORD_SCHEDULE_w = (OpCode)0xA0B0C31;
        public const OpCode CONF_HD_RECORD_SCHEDULE_SECONDARY_r = (OpCode)0xA490C30;
        public const OpCode CONF_HD_RECORD_SCHEDULE_SECONDARY_w = (OpCode)0xA490C31;
        public const OpCode CONF_HD_RECORD_HOLIDAYS_r = (OpCode)0xA0C0C30;
        public const OpCode CONF_HD_RECORD_HOLIDAYS_w = (OpCode)0xA0C0C31;
        public const OpCode CONF_HDD_RECORD_ENCRYPTION_r = (OpCode)0xC800830;
        public const OpCode CONF_HDD_RECORD_ENCRYPTION_w = (OpCode)0xC800831;
        public const OpCode CONF_EVENT_SCRIPT_r = (OpCode)0x9F30C30;
        public const OpCode CONF_EVENT_SCRIPT_w = (OpCode)0x9F30C31;
        public const OpCode CONF_MPEG4_DEFAULTS_r = (OpCode)0x6010030;
        public const OpCode CONF_MPEG4_DEFAULTS_w = (OpCode)0x6010031;
        public const OpCode CONF_STREAMING_GATEWAY_CONFIG_r = (OpCode)0xB240C30;
        public const OpCode CONF_STREAMING_GATEWAY_CONFIG_w = (OpCode)0xB240C31;
        /// <summary>
        /// 0x191430 is 0x00191430. Like the relay-name pair below, it uses 14 in the byte above the
        /// low byte.
        /// </summary>
        public const OpCode CONF_CAMNAME_r = (OpCode)0x191430;
        public const OpCode CONF_CAMNAME_w = (OpCode)0x191431;
        public const OpCode CONF_TIME_STAMP_VAL_r = (OpCode)0x850130;
        public const OpCode CONF_TIME_STAMP_VAL_w = (OpCode)0x850131;
        public const OpCode CONF_TIME_STAMP_RESOLUTION_r = (OpCode)0xA7F0130;
        public const OpCode CONF_TIME_STAMP_RESOLUTION_w = (OpCode)0xA7F0131;
        public const OpCode CONF_ALARM_CONNECT_TO_IP_STR_r = (OpCode)0x811030;
        public const OpCode CONF_ALARM_CONNECT_TO_IP_STR_w = (OpCode)0x811031;
        public const OpCode CONF_REMOTE_PASSWORD_r = (OpCode)0x10C1030;
        public const OpCode CONF_REMOTE_PASSWORD_w = (OpCode)0x10C1031;
        public const OpCode CONF_RELAY_OUTPUT_STATE_r = (OpCode)0x1C10030;
        public const OpCode CONF_RELAY_OUTPUT_STATE_w = (OpCode)0x1C10031;
        public const OpCode CONF_RELAIS_NAME_r = (OpCode)0x1091430;
        public const OpCode CONF_RELAIS_NAME_w = (OpCode)0x1091431;
        public const OpCode CONF_RELAIS_SWITCH_r = (OpCode)0x940030;
        public const OpCode CONF_RELAIS_SWITCH_w = (OpCode)0x940031;
        public const OpCode CONF_PRIV_MSK_r = (OpCode)0xAB70C30;
        public const OpCode CONF_PRIV_MSK_w = (OpCode)0xAB70C31;
        public const OpCode CONF_MPEG4_BANDWIDTH_KBPS_r = (OpCode)0x6070830;
        public const OpCode CONF_MPEG4_BANDWIDTH_KBPS_w = (OpCode)0x6070831;
        public const OpCode CONF_MPEG4_BANDWIDTH_KBPS_SOFT_LIMIT_r = (OpCode)0x6120830;
        public const OpCode CONF_MPEG4_BANDWIDTH_KBPS_SOFT_LIMIT_w = (OpCode)0x6120831;
        public const OpCode CONF_MPEG4_RESOLUTION_r = (OpCode)0x6080830;
        public const OpCode CONF_MPEG4_RESOLUTION_w = (OpCode)0x6080831;
        public const OpCode CONF_MPEG4_NAME_COLLECTION_r = (OpCode)0x6021030;
        public const OpCode CONF_MPEG4_NAME_COLLECTION_w = (OpCode)0x6021031;
        /// <summary>
        /// From here down to CONF_MPEG4_INTRA_FRAME_DISTANCE_r, apart from one unsuffixed options
        /// constant, every name carries _r and none has a _w partner. Only
        /// CONF_MPEG4_CURRENT_PARAMS, after them, has both forms.
        /// </summary>
        public const OpCode CONF_VIDEO_BITRATE_AVERAGING_PERIOD_r = (OpCode)0x6220830;
        public const OpCode CONF_VIDEO_ENC_P_REF_LIST_SIZE_r = (OpCode)0x6270130;
        public const OpCode CONF_VIDEO_QUALITY_r = (OpCode)0xA820830;

        /// <summary>
        /// The three encoder-profile constants are read-only, with unrelated upper digits: 0xCE1,
        /// 0xB2E and 0xCB9.
        /// </summary>
        public const OpCode CONF_ADAPT_ENC_PROFILE_BITRATES_r = (OpCode)0xCE10C30;
        public const OpCode CONF_ENC_PROFILE_BASIC_PARAMS_r = (OpCode)0xB2E0C30;
        public const OpCode CONF_ENC_PROFILE_PARAMS_r = (OpCode)0xCB90C30;

        public const OpCode CONF_JPEG_BANDWIDTH_KBPS_r = (OpCode)0x61D0830;

        /// <summary>
        /// CONF_MPEG4_AVC_BITRATE_OPTIMIZATION_r (0xC370C30) and the unsuffixed options constant
        /// (0xC490C30) are separate codes. The options value is not the _r value with a bit
        /// changed.
        /// </summary>
        public const OpCode CONF_MPEG4_AVC_BITRATE_OPTIMIZATION_r = (OpCode)0xC370C30;
        public const OpCode CONF_MPEG4_AVC_BITRATE_OPTIMIZATION_OPTIONS = (OpCode)0xC490C30;
        public const OpCode CONF_MPEG4_AVC_CABAC_r = (OpCode)0xAA60130;
        public const OpCode CONF_MPEG4_AVC_CHROMA_QUANT_OFF_r = (OpCode)0x61A0430;
        public const OpCode CONF_MPEG4_AVC_CODING_MODE_r = (OpCode)0xA450130;
        public const OpCode CONF_MPEG4_AVC_DEBLOCKING_ALPHA_r = (OpCode)0x6180430;
        public const OpCode CONF_MPEG4_AVC_DEBLOCKING_BETA_r = (OpCode)0x6190430;
        public const OpCode CONF_MPEG4_AVC_DEBLOCKING_ENABLE_r = (OpCode)0x6170030;
        public const OpCode CONF_MPEG4_AVC_DELTA_IPQUANT_r = (OpCode)0x6210430;
        public const OpCode CONF_MPEG4_AVC_GOP_STRUCTURE_r = (OpCode)0xA940130;
        public const OpCode CONF_MPEG4_AVC_I_FRAME_QUANT_r = (OpCode)0x6150830;
        public const OpCode CONF_MPEG4_AVC_P_FRAME_QUANT_r = (OpCode)0x6160830;
        public const OpCode CONF_MPEG4_AVC_P_FRAME_QUANT_MIN_r = (OpCode)0x6200830;
        public const OpCode CONF_MPEG4_AVC_QUANT_ADJ_REGION_1_r = (OpCode)0x6240430;
        public const OpCode CONF_MPEG4_AVC_QUANT_ADJ_REGION_2_r = (OpCode)0x6250430;
        public const OpCode CONF_MPEG4_FRAME_SKIP_RATIO_r = (OpCode)0x6060830;
        public const OpCode CONF_MPEG4_INTRA_FRAME_DISTANCE_r = (OpCode)0x6040830;
        /// <summary>
        /// This pair closes the run of read-only _r constants above it, and it follows the
        /// lowest-bit rule: 0x6000830 and 0x6000831.
        /// </summary>
        public const OpCode CONF_MPEG4_CURRENT_PARAMS_r = (OpCode)0x6000830;
        public const OpCode CONF_MPEG4_CURRENT_PARAMS_w = (OpCode)0x6000831;

        /// <summary>
        /// The V2 account-settings pair (0xCC0…) is a different code from the V1 pair (0xB5E…).
        /// Each version keeps its own _r/_w lowest-bit relation.
        /// </summary>
        public const OpCode CONF_ACCOUNT_SETTINGS_r = (OpCode)0xB5E0C30;
        public const OpCode CONF_ACCOUNT_SETTINGS_w = (OpCode)0xB5E0C31;
        public const OpCode CONF_ACCOUNT_SETTINGS_V2_r = (OpCode)0xCC00C30;
        public const OpCode CONF_ACCOUNT_SETTINGS_V2_w = (OpCode)0xCC00C31;
        public const OpCode CONF_CLOUD_WATCH_SETTINGS_r = (OpCode)0xCD60C30;
        public const OpCode CONF_CLOUD_WATCH_SETTINGS_w = (OpCode)0xCD60C31;
        public const OpCode CONF_FTP_SERVER_IP_STR_r = (OpCode)0x11A1030;
        public const OpCode CONF_FTP_SERVER_IP_STR_w = (OpCode)0x11A1031;
        /// <summary>
        /// The UTC offset pair uses 04 in the byte above the low byte (0x31F0430), unlike the 08
        /// and 10 of the NTP pairs that follow.
        /// </summary>
        public const OpCode CONF_UTC_ZONEOFFSET_r = (OpCode)0x31F0430;
        public const OpCode CONF_UTC_ZONEOFFSET_w = (OpCode)0x31F0431;
        public const OpCode CONF_NTP_SERVER_IP_STR_r = (OpCode)0x24F1030;
        public const OpCode CONF_NTP_SERVER_IP_STR_w = (OpCode)0x24F1031;
        public const OpCode CONF_NTP_SYNC_MODE_r = (OpCode)0x31E0830;
        public const OpCode CONF_NTP_SYNC_MODE_w = (OpCode)0x31E0831;
        public const OpCode CONF_DAY_LIGHT_SAVE_TIME_TABLE_r = (OpCode)0x9870C30;
        public const OpCode CONF_DAY_LIGHT_SAVE_TIME_TABLE_w = (OpCode)0x9870C31;
        public const OpCode CONF_PREPARE_FOR_RECORDING_r = (OpCode)0xB510C30;
        public const OpCode CONF_PREPARE_FOR_RECORDING_w = (OpCode)0xB510C31;
        public const OpCode CONF_VIPROC_MODE_r = (OpCode)0xA650130;
        public const OpCode CONF_VIPROC_MODE_w = (OpCode)0xA650131;
        public const OpCode CONF_VIPROC_DLL_NAME_r = (OpCode)0x8041030;
        public const OpCode CONF_VIPROC_DLL_NAME_w = (OpCode)0x8041031;
        public const OpCode CONF_VIPROC_CONFIG_NAME_r = (OpCode)0xA401430;
        public const OpCode CONF_VIPROC_CONFIG_NAME_w = (OpCode)0xA401431;
        public const OpCode CONF_VIPROC_DLL_NAME_LIST_r = (OpCode)0x8081030;
        public const OpCode CONF_VIPROC_DLL_NAME_LIST_w = (OpCode)0x8081031;
        public const OpCode CONF_VIPROC_ALARM_EXT_AGGREGATION_TIME_r = (OpCode)0xBA70C30;
        public const OpCode CONF_VIPROC_ALARM_EXT_AGGREGATION_TIME_w = (OpCode)0xBA70C31;
        public const OpCode CONF_VIPROC_ALARM_MASK_r = (OpCode)0xA230C30;
        public const OpCode CONF_VIPROC_ALARM_MASK_w = (OpCode)0xA230C31;
        public const OpCode CONF_VIPROC_DETECTOR_PARAMS_r = (OpCode)0xC960C30;
        public const OpCode CONF_VIPROC_DETECTOR_PARAMS_w = (OpCode)0xC960C31;

        public const OpCode CONF_RAW_IMAGE = (OpCode)0xC980C30;

        public const OpCode CONF_VCA_INPUT_FORMAT = (OpCode)0xCA70C30;

        public const OpCode CONF_BACKUP_MAX_KBPS_r = (OpCode)0xAF50830;
        public const OpCode CONF_BACKUP_MAX_KBPS_w = (OpCode)0xAF50831;

        /// <summary>
        /// The two port pairs use 02 in the byte above the low byte (0x9540230 and 0xA0E0230), as
        /// do the multicast port pairs further down.
        /// </summary>
        public const OpCode CONF_LOCAL_HTTP_PORT_r = (OpCode)0x9540230;
        public const OpCode CONF_LOCAL_HTTP_PORT_w = (OpCode)0x9540231;
        public const OpCode CONF_LOCAL_HTTPS_PORT_r = (OpCode)0xA0E0230;
        public const OpCode CONF_LOCAL_HTTPS_PORT_w = (OpCode)0xA0E0231;
        public const OpCode CONF_VIDEO_ENCODER_STATUS_r = (OpCode)0x9DF0C30;
        public const OpCode CONF_VIDEO_ENCODER_STATUS_w = (OpCode)0x9DF0C31;

        /// <summary>
        /// The Dropbox auth-address pair, the unsuffixed status (0xB820130) and the V2 pair
        /// (0xC7B…) are three unrelated codes. The status has no write form.
        /// </summary>
        public const OpCode CONF_DROPBOX_AUTH_ADDR_r = (OpCode)0xB811030;
        public const OpCode CONF_DROPBOX_AUTH_ADDR_w = (OpCode)0xB811031;
        public const OpCode CONF_DROPBOX_AUTH_STATUS = (OpCode)0xB820130;
        public const OpCode CONF_DROPBOX_AUTH_V2_r = (OpCode)0xC7B1030;
        public const OpCode CONF_DROPBOX_AUTH_V2_w = (OpCode)0xC7B1031;

        public const OpCode CONF_ACCOUNT_LOGIN_TEST = (OpCode)0xB360430;
        public const OpCode CONF_OSD_POS_r = (OpCode)0xAE00C30;
        public const OpCode CONF_OSD_POS_w = (OpCode)0xAE00C31;
        public const OpCode CONF_MAX_RECORDING_RETENTION_TIME_r = (OpCode)0xB5B0C30;
        public const OpCode CONF_MAX_RECORDING_RETENTION_TIME_w = (OpCode)0xB5B0C31;
        public const OpCode CONF_MODE_AUTO_TRACKER_r = (OpCode)0xB400130;
        public const OpCode CONF_MODE_AUTO_TRACKER_w = (OpCode)0xB400131;

        /// <summary>
        /// CONF_AUTO_TRACKER_TRACK_OBJECT_POS_w has no _r partner here. Its value 0xC280C31 ends in
        /// 1, as every _w value does.
        /// </summary>
        public const OpCode CONF_AUTO_TRACKER_TRACK_OBJECT_POS_w = (OpCode)0xC280C31;
        public const OpCode CONF_DEVICE_GUID_r = (OpCode)0xB220C30;
        public const OpCode CONF_DEVICE_GUID_w = (OpCode)0xB220C31;

        public const OpCode CONF_AUDIO_AAC_BITRATE_r = (OpCode)0xB9A0830;
        public const OpCode CONF_AUDIO_AAC_BITRATE_w = (OpCode)0xB9A0831;

        /// <summary>
        /// 0xC0030 is 0x000C0030, one of the shortest literals in the class. It still follows the
        /// lowest-bit rule with its _w partner, 0xC0031.
        /// </summary>
        public const OpCode CONF_AUDIO_ON_OFF_r = (OpCode)0xC0030;
        public const OpCode CONF_AUDIO_ON_OFF_w = (OpCode)0xC0031;

        public const OpCode CONF_AUDIO_REC_FORMAT_r = (OpCode)0xAE90130;
        public const OpCode CONF_AUDIO_REC_FORMAT_w = (OpCode)0xAE90131;

        public const OpCode CONF_PASSWORD_SETTINGS_r = (OpCode)0x28B1030;
        public const OpCode CONF_PASSWORD_SETTINGS_w = (OpCode)0x28B1031;

        /// <summary>
        /// The start and stop values repeat CONF_START_VIPROC_CONFIG_EDITING and
        /// CONF_STOP_VIPROC_CONFIG_EDITING above, so those names are interchangeable.
        /// CONF_CONTINUE_VIPROC_CONFIG_EDITING_w has its own value, 0xA3A0831. In numeric order
        /// that is start (0xA38), stop (0xA39), then continue (0xA3A).
        /// </summary>
        public const OpCode CONF_START_VIPROC_CONFIG_EDITING_w = (OpCode)0xA380831;
        public const OpCode CONF_CONTINUE_VIPROC_CONFIG_EDITING_w = (OpCode)0xA3A0831;
        public const OpCode CONF_STOP_VIPROC_CONFIG_EDITING_w = (OpCode)0xA390831;

        /// <summary>
        /// These three unsuffixed constants end in 0x31, 0x30 and 0x30 respectively, so only the
        /// first has the low bit set.
        /// </summary>
        public const OpCode CONF_VIPROC_SAVE_REFERENCE_IMAGE = (OpCode)0x8050031;
        public const OpCode CONF_VIPROC_REFERENCE_IMAGE_FILENAME = (OpCode)0x8061030;
        public const OpCode CONF_NUMBER_OF_VIPROC_CONFIGS = (OpCode)0xA3C0830;

        public const OpCode CONF_CAMNAME_LINES_r = (OpCode)0xBB11430;
        public const OpCode CONF_CAMNAME_LINES_w = (OpCode)0xBB11431;

        public const OpCode CONF_STREAM_SECURITY_V2_r = (OpCode)0xBB80C30;
        public const OpCode CONF_STREAM_SECURITY_V2_w = (OpCode)0xBB80C31;

        public const OpCode CONF_STREAM_SECURITY_OPTIONS_r = (OpCode)0xBB90C30;
        public const OpCode CONF_STREAM_SECURITY_OPTIONS_w = (OpCode)0xBB90C31;

        /// <summary>
        /// The options constant (0xBB60C30) sits beside a _r/_w pair with different upper digits
        /// (0xBB20830 and 0xBB20831), so options cannot be derived from the pair.
        /// </summary>
        public const OpCode CONF_SOFT_VARIANT_ID_OPTIONS = (OpCode)0xBB60C30;
        public const OpCode CONF_SOFT_VARIANT_ID_r = (OpCode)0xBB20830;
        public const OpCode CONF_SOFT_VARIANT_ID_w = (OpCode)0xBB20831;

        public const OpCode CONF_FORMAT_FS_SPAN_r = (OpCode)0x9E60C30;
        public const OpCode CONF_FORMAT_FS_SPAN_w = (OpCode)0x9E60C31;

        public const OpCode CONF_REMOTE_REC_DEVICE_r = (OpCode)0xA851030;
        public const OpCode CONF_REMOTE_REC_DEVICE_w = (OpCode)0xA851031;

        public const OpCode CONF_STORAGE_LIST_r = (OpCode)0xA370C30;
        public const OpCode CONF_STORAGE_LIST_w = (OpCode)0xA370C31;

        public const OpCode CONF_STORAGE_MEDIUM_AVAIL = (OpCode)0x9D40C30;

        /// <summary>
        /// The WPS setup constant has only a _w form. The status and link-test constants are
        /// unsuffixed reads ending in 0x30.
        /// </summary>
        public const OpCode CONF_WLAN_WPS_SETUP_w = (OpCode)0xBC41031;
        public const OpCode CONF_WLAN_WPS_STATUS = (OpCode)0xBC50130;

        public const OpCode CONF_WLAN_LINK_TEST = (OpCode)0xB230430;

        public const OpCode CONF_ENC_CURRENT_RESOLUTION = (OpCode)0xB4B0C30;
        public const OpCode CONF_ENC_DYN_SCENE_CTRL_OPTIONS = (OpCode)0xCB70C30;
        public const OpCode CONF_ENC_STAMPING_PROPERTIES = (OpCode)0xBB30C30;

        public const OpCode CONF_STAMP_r = (OpCode)0xC710C30;
        public const OpCode CONF_STAMP_w = (OpCode)0xC710C31;
        public const OpCode CONF_SYSTEM_DATETIME_r = (OpCode)0xAFD1030;
        public const OpCode CONF_SYSTEM_DATETIME_w = (OpCode)0xAFD1031;
        public const OpCode CONF_SYSTEM_DATETIME_V2_r = (OpCode)0xBA81030;
        public const OpCode CONF_SYSTEM_DATETIME_V2_w = (OpCode)0xBA81031;
        /// <summary>
        /// These two names lack the CONF_ prefix but follow the same pair rule: 0xD0271430 and
        /// 0xD0271431. Both exceed int.MaxValue.
        /// </summary>
        public const OpCode TIME_ZONE_STRING_r = (OpCode)0xD0271430;
        public const OpCode TIME_ZONE_STRING_w = (OpCode)0xD0271431;

        /// <summary>
        /// Each mask family, for privacy and VCA, pairs an unsuffixed options code with _r/_w
        /// polygon and dome-position pairs. The options value never equals either member of its
        /// polygon pair.
        /// </summary>
        public const OpCode CONF_PRIV_MSK_OPTIONS = (OpCode)0xBD70C30;
        public const OpCode CONF_PRIV_MSK_POLY_r = (OpCode)0xBD80C30;
        public const OpCode CONF_PRIV_MSK_POLY_w = (OpCode)0xBD80C31;
        public const OpCode CONF_PRIV_MASK_DOME_PTZ_POS_r = (OpCode)0xC480C30;
        public const OpCode CONF_PRIV_MASK_DOME_PTZ_POS_w = (OpCode)0xC480C31;
        public const OpCode CONF_VCA_MSK_OPTIONS = (OpCode)0xC6F0C30;
        public const OpCode CONF_VCA_MSK_POLY_r = (OpCode)0xC6E0C30;
        public const OpCode CONF_VCA_MSK_POLY_w = (OpCode)0xC6E0C31;
        public const OpCode CONF_VCA_MASK_DOME_PTZ_POS_r = (OpCode)0xC700C30;
        public const OpCode CONF_VCA_MASK_DOME_PTZ_POS_w = (OpCode)0xC700C31;
        public const OpCode CONF_VIDEO_STATIC_SCENE_REGIONS_r = (OpCode)0x6230C30;
        public const OpCode CONF_VIDEO_STATIC_SCENE_REGIONS_w = (OpCode)0x6230C31;

        /// <summary>
        /// CONF_CAMERA_POSITION_ALL (0xD13…) is a separate code from CONF_CAMERA_POSITION (0xBDF…),
        /// not the single-position code with a flag added.
        /// </summary>
        public const OpCode CONF_CAMERA_POSITION_OPTIONS = (OpCode)0xBE00C30;
        public const OpCode CONF_CAMERA_POSITION_r = (OpCode)0xBDF0C30;
        public const OpCode CONF_CAMERA_POSITION_w = (OpCode)0xBDF0C31;
        public const OpCode CONF_CAMERA_POSITION_ALL_r = (OpCode)0xD130C30;
        public const OpCode CONF_CAMERA_POSITION_ALL_w = (OpCode)0xD130C31;

        public const OpCode CONF_CAMERA_ORIENTATION_r = (OpCode)0xBE50C30;
        public const OpCode CONF_CAMERA_ORIENTATION_w = (OpCode)0xBE50C31;
        public const OpCode CONF_CAMERA_SURROUNDING_OPTIONS = (OpCode)0xBE20C30;
        public const OpCode CONF_CAMERA_SURROUNDING_r = (OpCode)0xBE10C30;
        public const OpCode CONF_CAMERA_SURROUNDING_w = (OpCode)0xBE10C31;

        public const OpCode CONF_GOP_STRUCTURE_OPTIONS_r = (OpCode)0xBEF0C30;
        public const OpCode CONF_GOP_STRUCTURE_OPTIONS_w = (OpCode)0xBEF0C31;

        public const OpCode CONF_NBR_OF_MANIPULATION_ALARMS = (OpCode)0xAF10830;
        public const OpCode CONF_VIRTUAL_LINES = (OpCode)0xBF40C30;
        public const OpCode CONF_LED_CAPS = (OpCode)0xBF80830;

        public const OpCode CONF_VIPROC_CUSTOM_PARAMETERS_r = (OpCode)0x8020C30;
        public const OpCode CONF_VIPROC_CUSTOM_PARAMETERS_w = (OpCode)0x8020C31;
        public const OpCode CONF_VIPROC_FIRE_PARAMETERS_r = (OpCode)0xC0C0C30;
        public const OpCode CONF_VIPROC_FIRE_PARAMETERS_w = (OpCode)0xC0C0C31;
        public const OpCode CONF_VCA_SUGGESTED_FIREMASK = (OpCode)0xC310C30;
        public const OpCode CONF_VIPROC_CUSTOM_PARAMETERS_TAGS_r = (OpCode)0xBAC0C30;
        public const OpCode CONF_VIPROC_CUSTOM_PARAMETERS_TAGS_w = (OpCode)0xBAC0C31;
        public const OpCode CONF_VIPROC_TAGGED_CONFIG_r = (OpCode)0xA420C30;
        public const OpCode CONF_VIPROC_TAGGED_CONFIG_w = (OpCode)0xA420C31;

        public const OpCode CONF_VCD_OPERATOR_PARAMS_r = (OpCode)0xA1B0C30;
        public const OpCode CONF_VCD_OPERATOR_PARAMS_w = (OpCode)0xA1B0C31;

        /// <summary>
        /// In the certificate group, only CONF_CERTIFICATE and CONF_CERTIFICATE_USAGE have both _r
        /// and _w. The request has only a _w form (0xBEC0C31), and options, list, usage options,
        /// request options and progress are unsuffixed reads.
        /// </summary>
        public const OpCode CONF_CERTIFICATE_r = (OpCode)0xBE90C30;
        public const OpCode CONF_CERTIFICATE_w = (OpCode)0xBE90C31;
        public const OpCode CONF_CERTIFICATE_OPTIONS = (OpCode)0xBEA0C30;
        public const OpCode CONF_CERTIFICATE_LIST = (OpCode)0xBEB0C30;
        public const OpCode CONF_CERTIFICATE_USAGE_OPTIONS = (OpCode)0xBF30C30;
        public const OpCode CONF_CERTIFICATE_REQUEST_OPTIONS = (OpCode)0xBED0C30;
        public const OpCode CONF_CERTIFICATE_REQUEST_PROGRESS = (OpCode)0xBF00C30;
        public const OpCode CONF_CERTIFICATE_USAGE_r = (OpCode)0xBF20C30;
        public const OpCode CONF_CERTIFICATE_USAGE_w = (OpCode)0xBF20C31;
        public const OpCode CONF_CERTIFICATE_REQUEST_w = (OpCode)0xBEC0C31;

        public const OpCode CONF_SNMP_TRAP_LIST_r = (OpCode)0xA110C30;
        public const OpCode CONF_SNMP_TRAP_LIST_w = (OpCode)0xA110C31;

        /// <summary>
        /// Both enforcement and password-policy pairs use 00 in the byte above the low byte
        /// (0xC670030 and 0xC880030).
        /// </summary>
        public const OpCode CONF_ACCESS_PROTECTION_ENFORCEMENT_r = (OpCode)0xC670030;
        public const OpCode CONF_ACCESS_PROTECTION_ENFORCEMENT_w = (OpCode)0xC670031;
        public const OpCode CONF_ACCESS_PASSWORD_POLICY_r = (OpCode)0xC880030;
        public const OpCode CONF_ACCESS_PASSWORD_POLICY_w = (OpCode)0xC880031;

        /// <summary>
        /// In the SD-card group, CONF_NBR_OF_SD_CARD_SLOTS_r has no _w partner, while the enable
        /// and threshold constants come in pairs.
        /// </summary>
        public const OpCode CONF_SD_CARD_LIFE_SPAN_STATUS = (OpCode)0xC5A0C30;
        public const OpCode CONF_SD_CARD_LIFE_SPAN_ENABLE_r = (OpCode)0xC9C0030;
        public const OpCode CONF_SD_CARD_LIFE_SPAN_ENABLE_w = (OpCode)0xC9C0031;
        public const OpCode CONF_SD_CARD_LIFE_SPAN_ALARM_THRESHOLD_r = (OpCode)0xC870130;
        public const OpCode CONF_SD_CARD_LIFE_SPAN_ALARM_THRESHOLD_w = (OpCode)0xC870131;
        public const OpCode CONF_NBR_OF_SD_CARD_SLOTS_r = (OpCode)0xCB20830;

        /// <summary>
        /// The video and audio multicast groups use unrelated codes (0x1B4… and 0xCD2… for
        /// addresses), so changing one medium's address or port never shares a code with the other.
        /// </summary>
        public const OpCode CONF_MULTICAST_VIDEO_GROUP_IP_STR_r = (OpCode)0x1B41030;
        public const OpCode CONF_MULTICAST_VIDEO_GROUP_IP_STR_w = (OpCode)0x1B41031;
        public const OpCode CONF_MULTICAST_AUDIO_GROUP_IP_STR_r = (OpCode)0xCD21030;
        public const OpCode CONF_MULTICAST_AUDIO_GROUP_IP_STR_w = (OpCode)0xCD21031;
        public const OpCode CONF_MULTICAST_VIDEO_PORT_r = (OpCode)0x2860230;
        public const OpCode CONF_MULTICAST_VIDEO_PORT_w = (OpCode)0x2860231;
        public const OpCode CONF_MULTICAST_AUDIO_PORT_r = (OpCode)0x1B20230;
        public const OpCode CONF_MULTICAST_AUDIO_PORT_w = (OpCode)0x1B20231;
        public const OpCode CONF_MULTICAST_TTL_r = (OpCode)0x2670130;
        public const OpCode CONF_MULTICAST_TTL_w = (OpCode)0x2670131;
        public const OpCode CONF_IGMP_VERSION_r = (OpCode)0x9E50130;
        public const OpCode CONF_IGMP_VERSION_w = (OpCode)0x9E50131;
        public const OpCode CONF_VIDEO_ENC_STREAMING_r = (OpCode)0x99A0830;
        public const OpCode CONF_VIDEO_ENC_STREAMING_w = (OpCode)0x99A0831;
        public const OpCode CONF_GETPROFILE_ALGO_PRESET_NAME_LIST = (OpCode)0xC6C0C30;
        public const OpCode CONF_PREDEFINED_MOUNTING_LIST = (OpCode)0xC761030;
        public const OpCode CONF_CAMERA_CALIBRATION_r = (OpCode)0xC340C30;
        public const OpCode CONF_CAMERA_CALIBRATION_w = (OpCode)0xC340C31;

        /// <summary>
        /// CONF_ADV_USER_SETTINGS_w has no _r partner. The list and options constants beside it are
        /// separate unsuffixed values with their own upper digits.
        /// </summary>
        public const OpCode CONF_ADV_USER_SETTINGS_w = (OpCode)0xBDA0C31;
        public const OpCode CONF_ADV_USER_SETTINGS_LIST = (OpCode)0xBDC0C30;
        public const OpCode CONF_ADV_USER_OPTIONS = (OpCode)0xBD90C30;
        public const OpCode CONF_USER_AUTH_MODE_r = (OpCode)0xBE30C30;
        public const OpCode CONF_USER_AUTH_MODE_w = (OpCode)0xBE30C31;

        public const OpCode CONF_BOOT_STATE = (OpCode)0x9E30830;

        public const OpCode CONF_NETWORK_SERVICES_r = (OpCode)0xC620C30;
        public const OpCode CONF_NETWORK_SERVICES_w = (OpCode)0xC620C31;

        public const OpCode CONF_SYSLOG_LOG_LEVEL_r = (OpCode)0xC5E0130;
        public const OpCode CONF_SYSLOG_LOG_LEVEL_w = (OpCode)0xC5E0131;
        public const OpCode CONF_DEBUG_EN_PRINT_STRINGS_r = (OpCode)0xC5B1030;
        public const OpCode CONF_DEBUG_EN_PRINT_STRINGS_w = (OpCode)0xC5B1031;

        public const OpCode CONF_SNMP_SRV_PORT_r = (OpCode)0xA250230;
        public const OpCode CONF_SNMP_SRV_PORT_w = (OpCode)0xA250231;
        public const OpCode CONF_SNMP_SERVER_MODE_r = (OpCode)0xC4E0130;
        public const OpCode CONF_SNMP_SERVER_MODE_w = (OpCode)0xC4E0131;
        public const OpCode CONF_SNMP_USER_PROFILE_r = (OpCode)0xC4F0C30;
        public const OpCode CONF_SNMP_USER_PROFILE_w = (OpCode)0xC4F0C31;

        /// <summary>
        /// The keyboard-config and camera-mapping pairs start with E2 and exceed int.MaxValue. The
        /// password and connect-parameter pairs between them are seven-digit values that fit in an
        /// int.
        /// </summary>
        public const OpCode CONF_KBD_CONFIG_r = (OpCode)0xE21A0C30;
        public const OpCode CONF_KBD_CONFIG_w = (OpCode)0xE21A0C31;
        public const OpCode CONF_KBD_PASSWORD_CAMERA_r = (OpCode)0xA341030;
        public const OpCode CONF_KBD_PASSWORD_CAMERA_w = (OpCode)0xA341031;
        public const OpCode CONF_KBD_PASSWORD_r = (OpCode)0xA691030;
        public const OpCode CONF_KBD_PASSWORD_w = (OpCode)0xA691031;
        public const OpCode CONF_KBD_CONNECT_PARAMS_r = (OpCode)0xA330C30;
        public const OpCode CONF_KBD_CONNECT_PARAMS_w = (OpCode)0xA330C31;
        public const OpCode CONF_KBD_CONFIG_CAMERA_MAPPING_r = (OpCode)0xE2540C30;
        public const OpCode CONF_KBD_CONFIG_CAMERA_MAPPING_w = (OpCode)0xE2540C31;
        /// <summary>
        /// Both licensed-channel constants are unsuffixed reads with 04 in the byte above the low
        /// byte, such as 0xE21F0430.
        /// </summary>
        public const OpCode CONF_KBD_LICENSED_CHANNELS = (OpCode)0xE21F0430;
        public const OpCode CONF_KBD_LICENSED_CHANNELS_IN_DECODER_GROUP = (OpCode)0xE2230430;
        public const OpCode CONF_DECODER_GROUP_r = (OpCode)0xE21D0C30;
        public const OpCode CONF_DECODER_GROUP_w = (OpCode)0xE21D0C31;
        /// <summary>
        /// NUMBER_OF_DECODERS has no CONF_ prefix. Its pair, 0xE20B0430 and 0xE20B0431, follows the
        /// same lowest-bit rule as the CONF_ pairs.
        /// </summary>
        public const OpCode NUMBER_OF_DECODERS_r = (OpCode)0xE20B0430;
        public const OpCode NUMBER_OF_DECODERS_w = (OpCode)0xE20B0431;

        public const OpCode CONF_CONFIG_SEALING_ENABLED_r = (OpCode)0xC8A0130;
        public const OpCode CONF_CONFIG_SEALING_ENABLED_w = (OpCode)0xC8A0131;

        public const OpCode CONF_SOCKET_KNOCKER_MODE_r = (OpCode)0xB5C0830;
        public const OpCode CONF_SOCKET_KNOCKER_MODE_w = (OpCode)0xB5C0831;
        public const OpCode CONF_SOCKET_KNOCKER_STATUS = (OpCode)0xB980C30;

        /// <summary>
        /// The commission constant has only a _w form, 0xC720C31. The remote-portal constant is an
        /// unsuffixed read.
        /// </summary>
        public const OpCode CONF_CBS_STATUS_r = (OpCode)0xC730C30;
        public const OpCode CONF_CBS_STATUS_w = (OpCode)0xC730C31;
        public const OpCode CONF_REMOTE_PORTAL_INFO = (OpCode)0xD000C30;
        public const OpCode CONF_CBS_COMMISSION_w = (OpCode)0xC720C31;

        public const OpCode CONF_CONFIG_SEALING_STATUS = (OpCode)0xC8C0C30;
        public const OpCode CONF_WLAN_OPERATING_MODE = (OpCode)0xAC70130;
        public const OpCode CONF_FW_MIN_VERSION = (OpCode)0xBAB0830;
        /// <summary>
        /// 0xFF110C30 is the largest value in the class, and together with CONF_CAPABILITY_LIST at
        /// 0xFF100C30 the two are the only values whose top digits are FF.
        /// </summary>
        public const OpCode CONF_RCP_CODER_LIST = (OpCode)0xFF110C30;
        public const OpCode CONF_SECURE_BOOT_SETTINGS = (OpCode)0xD070830;
        public const OpCode CONF_ISCSI_MULTIPATH_STATE = (OpCode)0xC140C30;

        public const OpCode CONF_H264_ENC_BASE_OP_MODE_CAPS_VERBOSE = (OpCode)0xC7C0C30;
        public const OpCode CONF_NBR_OF_ENC_STREAMS = (OpCode)0xCB10830;
        public const OpCode CONF_ENC_PROFILE_RESOLUTION_OPTIONS = (OpCode)0xC990C30;
        public const OpCode CONF_SYSTEM_LOAD = (OpCode)0xCB50C30;
        public const OpCode CONF_RECOMMENDED_JPEG_POSTING_RESOLUTIONS = (OpCode)0xD090C30;
        public const OpCode CONF_SAST_CLOUD_CONNECTION = (OpCode)0xCFA0030;
        public const OpCode CONF_AUPROC_NAME_r = (OpCode)0xA7C1430;
        public const OpCode CONF_AUPROC_NAME_w = (OpCode)0xA7C1431;
        public const OpCode CONF_AUPROC_CONFIG_r = (OpCode)0xA7A0C30;
        public const OpCode CONF_AUPROC_CONFIG_w = (OpCode)0xA7A0C31;
        public const OpCode CONF_AUPROC_ALARM = (OpCode)0xA790C30;
        public const OpCode CONF_AUPROC_MEL = (OpCode)0xA7B0C30;
        public const OpCode CONF_SNMP_WRITE_COMMUNITY_r = (OpCode)0xB171030;
        public const OpCode CONF_SNMP_WRITE_COMMUNITY_w = (OpCode)0xB171031;
        public const OpCode CONF_SNMP_V3_ENGINEID = (OpCode)0xD101030;
        public const OpCode CONF_LICENSE_LOCK_CODE = (OpCode)0xD1B1030;
        /// <summary>
        /// The install and uninstall constants have only _w forms, ending in 0x31. The feature list
        /// and system-info file are unsuffixed reads ending in 0x30.
        /// </summary>
        public const OpCode CONF_THALES_LIC_INSTALL_w = (OpCode)0xD1C1031;
        public const OpCode CONF_THALES_LIC_UNINSTALL_w = (OpCode)0xD211031;
        public const OpCode CONF_THALES_FEATURE_LIST = (OpCode)0xD1D1030;
        public const OpCode CONF_SYSTEM_INFO_FILE = (OpCode)0xD1E1030;
        /// <summary>
        /// CONF_APP_OPTION_SET_r has the same value, 0x9E21030, as APP_OPTION_SET_r further down. A
        /// reverse lookup keyed by value, such as a Dictionary built from these constants with Add,
        /// would throw on the second of the two.
        /// </summary>
        public const OpCode CONF_APP_OPTION_SET_r = (OpCode)0x9E21030;

        /// <summary>
        /// The unsuffixed options code (0xD0E0C30) has no numeric link to the standard pair
        /// (0x7000130 and 0x7000131).
        /// </summary>
        public const OpCode CONF_VIDEO_OUT_STANDARD_OPTIONS = (OpCode)0xD0E0C30;
        public const OpCode CONF_VIDEO_OUT_STANDARD_r = (OpCode)0x7000130;
        public const OpCode CONF_VIDEO_OUT_STANDARD_w = (OpCode)0x7000131;
        public const OpCode CONF_VIDEO_OUT_DISPLAY_FORMAT_r = (OpCode)0x70A0230;
        public const OpCode CONF_VIDEO_OUT_DISPLAY_FORMAT_w = (OpCode)0x70A0231;
        public const OpCode CONF_VIDEO_OUT_CROPPING_r = (OpCode)0x70C0130;
        public const OpCode CONF_VIDEO_OUT_CROPPING_w = (OpCode)0x70C0131;

        public const OpCode CONF_AUXILIARY_POWER = (OpCode)0xC550830;
        public const OpCode CONF_USB_PORT_PLUG_STATUS = (OpCode)0xD250830;

        /// <summary>
        /// The IPv4 and IPv6 enable pairs have unrelated upper digits (0xCF0 and 0xD18).
        /// </summary>
        public const OpCode CONF_IPV4_ENABLE_r = (OpCode)0xCF00830;
        public const OpCode CONF_IPV4_ENABLE_w = (OpCode)0xCF00831;
        public const OpCode CONF_IPV6_ENABLE_r = (OpCode)0xD180830;
        public const OpCode CONF_IPV6_ENABLE_w = (OpCode)0xD180831;

        public const OpCode CONF_STD_MEDIA_ENCAPSULATION_PROTOKOL_r = (OpCode)0x3090130;
        public const OpCode CONF_STD_MEDIA_ENCAPSULATION_PROTOKOL_w = (OpCode)0x3090131;

        /// <summary>
        /// CONF_APPLY_NETWORK_SETTINGS_w has only a _w form. CONF_SENSOR_ORIENTATION is an
        /// unsuffixed read.
        /// </summary>
        public const OpCode CONF_APPLY_NETWORK_SETTINGS_w = (OpCode)0xCBE0831;
        public const OpCode CONF_SENSOR_ORIENTATION = (OpCode)0xC390C30;

        /// <summary>
        /// The EXT shaper pair (0xD31…0C3x) is a separate code from the plain pair (0xD16…083x),
        /// with a different byte above the low byte as well.
        /// </summary>
        public const OpCode CONF_TRAFFIC_SHAPER_LIMIT_r = (OpCode)0xD160830;
        public const OpCode CONF_TRAFFIC_SHAPER_LIMIT_w = (OpCode)0xD160831;
        public const OpCode CONF_TRAFFIC_SHAPER_LIMIT_EXT_r = (OpCode)0xD310C30;
        public const OpCode CONF_TRAFFIC_SHAPER_LIMIT_EXT_w = (OpCode)0xD310C31;

        /// <summary>
        /// The audio maximum constants are unsuffixed reads. Each level below has its own _r/_w
        /// pair, and CONF_AUDIO_INPUT_LEVEL_r, written 0xA0830, is 0x000A0830.
        /// </summary>
        public const OpCode CONF_AUDIO_OPTIONS = (OpCode)0x9BF0830;
        public const OpCode CONF_AUDIO_INPUT_MAX = (OpCode)0x9BA0830;
        public const OpCode CONF_AUDIO_OUTPUT_MAX = (OpCode)0x9BB0830;
        public const OpCode CONF_AUDIO_MIC_MAX = (OpCode)0x9BD0830;
        public const OpCode CONF_AUDIO_MIC_INTERNAL_MAX = (OpCode)0xD340830;
        public const OpCode CONF_AUDIO_MIC_EXTERNAL_MAX = (OpCode)0xD350830;
        public const OpCode CONF_AUDIO_INPUT_LEVEL_r = (OpCode)0xA0830;
        public const OpCode CONF_AUDIO_INPUT_LEVEL_w = (OpCode)0xA0831;
        public const OpCode CONF_AUDIO_OUTPUT_LEVEL_r = (OpCode)0x9B70830;
        public const OpCode CONF_AUDIO_OUTPUT_LEVEL_w = (OpCode)0x9B70831;
        public const OpCode CONF_AUDIO_MIC_LEVEL_r = (OpCode)0x9BC0830;
        public const OpCode CONF_AUDIO_MIC_LEVEL_w = (OpCode)0x9BC0831;
        public const OpCode CONF_AUDIO_MIC_INTERNAL_LEVEL_r = (OpCode)0xD320830;
        public const OpCode CONF_AUDIO_MIC_INTERNAL_LEVEL_w = (OpCode)0xD320831;
        public const OpCode CONF_AUDIO_MIC_EXTERNAL_LEVEL_r = (OpCode)0xD330830;
        public const OpCode CONF_AUDIO_MIC_EXTERNAL_LEVEL_w = (OpCode)0xD330831;

        public const OpCode CONF_WEBGUI_ENABLED_r = (OpCode)0xD420030;
        public const OpCode CONF_WEBGUI_ENABLED_w = (OpCode)0xD420031;

        /// <summary>
        /// The LLDP options constant (0xD470830) stands apart from its pair (0xCA20830 and
        /// 0xCA20831).
        /// </summary>
        public const OpCode CONF_HOST_NAME_r = (OpCode)0xCDA1430;
        public const OpCode CONF_HOST_NAME_w = (OpCode)0xCDA1431;
        public const OpCode CONF_LLDP_ENABLE_TLVS_OPTIONS = (OpCode)0xD470830;
        public const OpCode CONF_LLDP_ENABLE_TLVS_r = (OpCode)0xCA20830;
        public const OpCode CONF_LLDP_ENABLE_TLVS_w = (OpCode)0xCA20831;
        public const OpCode CONF_LINKED_DEVICE_IP_STRING_r = (OpCode)0xD4A1030;
        public const OpCode CONF_LINKED_DEVICE_IP_STRING_w = (OpCode)0xD4A1031;
        public const OpCode CONF_LINKED_DEVICE_PASSWORD_r = (OpCode)0xD4C1030;
        public const OpCode CONF_LINKED_DEVICE_PASSWORD_w = (OpCode)0xD4C1031;
        public const OpCode CONF_LINKED_DEVICE_PORT_r = (OpCode)0xD4B0230;
        public const OpCode CONF_LINKED_DEVICE_PORT_w = (OpCode)0xD4B0231;
        public const OpCode CONF_LINKED_DEVICE_PROTOCOL_r = (OpCode)0xD4E0230;
        public const OpCode CONF_LINKED_DEVICE_PROTOCOL_w = (OpCode)0xD4E0231;
        public const OpCode CONF_LINKED_DEVICE_USER_r = (OpCode)0xD4D1030;
        public const OpCode CONF_LINKED_DEVICE_USER_w = (OpCode)0xD4D1031;
        /// <summary>
        /// In the linked-device group, BIND has only a _w form and GET_INFO only a _r form, while
        /// DISCOVER has both.
        /// </summary>
        public const OpCode CONF_LINKED_DEVICE_BIND_w = (OpCode)0xD510C31;
        public const OpCode CONF_LINKED_DEVICE_DISCOVER_r = (OpCode)0xD500C30;
        public const OpCode CONF_LINKED_DEVICE_DISCOVER_w = (OpCode)0xD500C31;
        public const OpCode CONF_LINKED_DEVICE_GET_INFO_r = (OpCode)0xD520C30;

        public const OpCode CONF_DEVICE_OPTIMIZATION_PROFILE_OPTIONS = (OpCode)0xD580830;

        /// <summary>
        /// The two progress pairs share the upper digits 0x701 but differ in the byte above the low
        /// byte: 01 for the _toctet pair and 08 for the _tdword pair. They are four distinct
        /// values, and the lowest-bit rule links each _r with its own _w.
        /// </summary>
        public const OpCode CONF_UPLOAD_PROGRESS_r_toctet = (OpCode)0x7010130;
        public const OpCode CONF_UPLOAD_PROGRESS_w_toctet = (OpCode)0x7010131;
        public const OpCode CONF_UPLOAD_PROGRESS_r_tdword = (OpCode)0x7010830;
        public const OpCode CONF_UPLOAD_PROGRESS_w_tdword = (OpCode)0x7010831;
        /// <summary>
        /// These three status constants end in 0x20, not 0x30 or 0x31, and run 0x300020, 0x310020
        /// and 0x320020. That places them apart from the read and write codes in the same low-byte
        /// way as the connection constants at the end.
        /// </summary>
        public const OpCode CONF_UPLOAD_CONNECTING = (OpCode)0x300020;
        public const OpCode CONF_UPLOAD_COMPLETED = (OpCode)0x310020;
        public const OpCode CONF_UPLOAD_FAILED = (OpCode)0x320020;

        /// <summary>
        /// Every VRM constant in this group starts with D0 and exceeds int.MaxValue.
        /// </summary>
        public const OpCode VRM_SUBMODEL_TYPE = (OpCode)0xD03F0130;
        public const OpCode VRM_DEVICE_TYPE_GUI = (OpCode)0xD0401030;
        public const OpCode VRM_CONFIG_LOGIN = (OpCode)0xD0021431;
        public const OpCode VRM_LICENSE_INFORMATION_r = (OpCode)0xD0100C30;
        public const OpCode VRM_LICENSE_INFORMATION_w = (OpCode)0xD0100C31;
        public const OpCode VRM_TRACK_LIST = (OpCode)0xD0070C30;
        /// <summary>
        /// Subscribe, unsubscribe and set end in 0x31 without a _w suffix, while VRM_CONFIG_EVENT,
        /// their unsuffixed neighbour, ends in 0x30.
        /// </summary>
        public const OpCode VRM_CONFIG_SUBSCRIBE = (OpCode)0xD0001431;
        public const OpCode VRM_CONFIG_UNSUBSCRIBE = (OpCode)0xD0011431;
        public const OpCode VRM_CONFIG_SET = (OpCode)0xD0041431;
        public const OpCode VRM_CONFIG_EVENT = (OpCode)0xD0051430;
        public const OpCode VRM_JOB_INFORMATION = (OpCode)0xD0120C30;
        public const OpCode VRM_SERVER_STATUS = (OpCode)0xD01F0C30;
        public const OpCode VRM_RECORDING_ENCRYPTION_ENABLE_r = (OpCode)0xD0A50130;
        public const OpCode VRM_RECORDING_ENCRYPTION_ENABLE_w = (OpCode)0xD0A50131;
        public const OpCode VRM_CAMERA_DETAILS_r = (OpCode)0xD02E0C30;
        public const OpCode VRM_CAMERA_LIST_r = (OpCode)0xD02A0C30;
        public const OpCode VRM_CAMERA_DETAILS_w = (OpCode)0xD02E0C31;
        public const OpCode VRM_REPLACE_DEVICE_w = (OpCode)0xD0A40C31;

        public const OpCode CONF_STEALTH_MODE_r = (OpCode)0xD2F0830;

        public const OpCode CONF_STREAMING_GATEWAY_DEVICES_r = (OpCode)0xD1100C30;
        public const OpCode CONF_STREAMING_GATEWAY_DEVICES_w = (OpCode)0xD1100C31;

        public const OpCode VRM_CONNECTION_DROPPED = (OpCode)0x110020; //RcppSDK_ConnectionDroppped
        public const OpCode VRM_UPDATE_MESSAGE_BACKUPJOB = (OpCode)0xD00E0C30;
        public const OpCode VRM_FORMAT_FS_SPAN_STATUS = (OpCode)0x9F50C30;

        public const OpCode MW_SHOW_TEXT_OVERLAYS_w = (OpCode)0xE2190431;

        /// <summary>
        /// The SSD capability read and the write-protection, encryption and USB-mode pairs all
        /// start with E2, so as signed 32-bit numbers they are negative.
        /// </summary>
        public const OpCode SSD_CAPABILITIES = (OpCode)0xE2260830;
        public const OpCode SSD_WRITE_PROTECTION_MODE_r = (OpCode)0xE2270830;
        public const OpCode SSD_WRITE_PROTECTION_MODE_w = (OpCode)0xE2270831;
        public const OpCode SSD_ENCRYPTION_MODE_r = (OpCode)0xE2280830;
        public const OpCode SSD_ENCRYPTION_MODE_w = (OpCode)0xE2280831;
        public const OpCode USB_MODE_r = (OpCode)0xE2290830;
        public const OpCode USB_MODE_w = (OpCode)0xE2290831;

        /// <summary>
        /// The layout list is an unsuffixed read. The layout itself is an _r/_w pair one step
        /// higher in the upper digits (0x9A2 against 0x9A1).
        /// </summary>
        public const OpCode DECODER_LAYOUT_LIST = (OpCode)0x9A10C30;
        public const OpCode DECODER_LAYOUT_r = (OpCode)0x9A20C30;
        public const OpCode DECODER_LAYOUT_w = (OpCode)0x9A20C31;

        public const OpCode KBD_CONNECT_CAMERA_r = (OpCode)0xE2110C30;
        public const OpCode KBD_CONNECT_CAMERA_w = (OpCode)0xE2110C31;
        public const OpCode KBD_CONNECT_SALVO_r = (OpCode)0xE2120C30;
        public const OpCode KBD_CONNECT_SALVO_w = (OpCode)0xE2120C31;
        /// <summary>
        /// RECONNECT has no prefix and uses 04 in the byte above the low byte, as HTD_PERMISSIONS
        /// and HTD_PROFILE below do.
        /// </summary>
        public const OpCode RECONNECT_r = (OpCode)0xE20A0430;
        public const OpCode RECONNECT_w = (OpCode)0xE20A0431;

        public const OpCode HTD_PERMISSIONS_r = (OpCode)0xE2370430;
        public const OpCode HTD_PERMISSIONS_w = (OpCode)0xE2370431;
        public const OpCode HTD_SETTINGS_r = (OpCode)0xE2380C30;
        public const OpCode HTD_SETTINGS_w = (OpCode)0xE2380C31;
        public const OpCode HTD_GLOBAL_SETTINGS_r = (OpCode)0xE2390C30;
        public const OpCode HTD_GLOBAL_SETTINGS_w = (OpCode)0xE2390C31;
        public const OpCode HTD_PROFILE_r = (OpCode)0xE23A0430;
        public const OpCode HTD_PROFILE_w = (OpCode)0xE23A0431;

        public const OpCode BANNER_LIST_r = (OpCode)0xE2410C30;
        public const OpCode BANNER_LIST_w = (OpCode)0xE2410C31;

        /// <summary>
        /// The banner-salvo config pair (0xE246) and the connect pair (0xE240) are distinct codes.
        /// Neither is the other with a bit changed.
        /// </summary>
        public const OpCode CONFIG_BANNER_SALVOS_r = (OpCode)0xE2460C30;
        public const OpCode CONFIG_BANNER_SALVOS_w = (OpCode)0xE2460C31;
        public const OpCode CONNECT_BANNER_SALVO_r = (OpCode)0xE2400C30;
        public const OpCode CONNECT_BANNER_SALVO_w = (OpCode)0xE2400C31;
        /// <summary>
        /// APP_OPTION_SET_r repeats CONF_APP_OPTION_SET_r. APP_OPTION_SET_w, 0x9E21031, has no
        /// CONF_ counterpart here, so the only write form of this code is under this name.
        /// </summary>
        public const OpCode APP_OPTION_SET_r = (OpCode)0x9E21030;
        public const OpCode APP_OPTION_SET_w = (OpCode)0x9E21031;

        public const OpCode CONF_VIDEO_LINE_DEWARPING_MODE_CAPS = (OpCode)0xBF70C30;

        public const OpCode VOCS_CONFIG_r = (OpCode)0xE2330C30;
        public const OpCode VOCS_CONFIG_w = (OpCode)0xE2330C31;

        /// <summary>
        /// VOCS_CONFIG2 (0xE257…) is a different code from VOCS_CONFIG (0xE233…), not a second
        /// value of it.
        /// </summary>
        public const OpCode VOCS_CONFIG2_r = (OpCode)0xE2570C30;
        public const OpCode VOCS_CONFIG2_w = (OpCode)0xE2570C31;

        public const OpCode MONITOR_ORDER_CCONFIG_r = (OpCode)0xE2070C30;
        public const OpCode MONITOR_ORDER_CCONFIG_w = (OpCode)0xE2070C31;

        /// <summary>
        /// The startup and runtime info constants are unsuffixed reads with consecutive upper
        /// digits, 0xE262 and 0xE263.
        /// </summary>
        public const OpCode CONF_STARTUP_INFO = (OpCode)0xE2621030;
        public const OpCode CONF_RUNTIME_INFO = (OpCode)0xE2631030;

        public const OpCode DEVICE_IP_ADDRESS_r = (OpCode)0xD0520C30;
        public const OpCode DEVICE_IP_ADDRESS_w = (OpCode)0xD0520C31;

        /// <summary>
        /// CONF_SOFTWARE_VERSION_FORMATTED (0xCD41030) shares no digits above the low byte with
        /// CONF_SOFTWARE_VERSION (0x2F1030).
        /// </summary>
        public const OpCode CONF_SOFTWARE_VERSION_FORMATTED = (OpCode)0xCD41030;

        /// <summary>
        /// The four connection constants run 0x100020, 0x110020, 0x120020 and 0x130020, all ending
        /// in 0x20 like the upload status codes. Because they are consecutive, any code that
        /// matches ranges of these values must account for all four.
        /// </summary>
        public const OpCode RcppSDK_ConnectionEstablished = (OpCode)0x100020;
        /// <summary>
        /// RcppSDK_ConnectionDropped has the same value, 0x110020, as VRM_CONNECTION_DROPPED. A
        /// switch can name only one of them, and a value-to-name lookup will find just one of the
        /// two.
        /// </summary>
        public const OpCode RcppSDK_ConnectionDropped = (OpCode)0x110020;
        public const OpCode RcppSDK_ConnectionFailed = (OpCode)0x120020;
        public const OpCode RcppSDK_ConnectionRejected = (OpCode)0x130020;
    }
#pragma warning restore SA1201 // Elements should appear in the correct order
}
