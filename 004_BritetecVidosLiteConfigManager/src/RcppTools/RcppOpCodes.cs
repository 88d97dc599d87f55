/*
 * Gives each device command or event a name as a compile-time constant of the library's OpCode
 * enum, so calling code compares and passes names instead of bare 32-bit values. Most settings
 * come as a pair of names ending in _r and _w, and the usual pair shares its upper three bytes
 * while the read value ends in 0x30 and the write value ends in 0x31. For example, CONF_DHCP_VAL_r
 * is 0x00AF0130 and CONF_DHCP_VAL_w is 0x00AF0131. Unsuffixed names mostly end in 0x30, a few
 * one-way commands end in 0x31, and the connection and upload events end in 0x0020. The class
 * keeps no state and its values need no call order.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Has no access modifier, so it is internal to this assembly. Its members are const, so the
    /// compiler copies each value into every place that uses it, and a changed value reaches those
    /// places only when they are recompiled. Because these are plain fields and not enum members,
    /// two names may hold the same value. Such names compile side by side here, but both cannot be
    /// case labels in one switch on OpCode, because the compiler rejects duplicate case values.
    /// </summary>
    class RcppOpCodes
    {
        /// <summary>
        /// The upper three bytes are zero and the low byte is 0x30. So NONE is not default(OpCode),
        /// which is zero, and an OpCode field that was never assigned does not compare equal to
        /// NONE.
        /// </summary>
        public const OpCode NONE = (OpCode)0x00000030;

        /// <summary>
        /// The device information codes from here on carry no _r or _w suffix and mostly end in
        /// 0x30, the same low byte as the read half of a pair. The few marked [w] end in 0x31 and
        /// have no partner ending in 0x30.
        /// </summary>
        public const OpCode CONF_DEVICE_CAPABILITIES = (OpCode)0x0B600C30;
        /// <summary>
        /// Has the same upper half, 0x002F, as the constant below, and only the third byte differs:
        /// 0x10 here and 0x08 there. The same 0x08 third byte appears in
        /// CONF_UPLOAD_PROGRESS_r_tdword, whose name links it to the dword form, so choosing
        /// between these two names chooses the form of the reply.
        /// </summary>
        public const OpCode CONF_SOFTWARE_VERSION = (OpCode)0x002F1030;
        public const OpCode CONF_SOFTWARE_VERSION_T_DWORD = (OpCode)0x002F0830;  // []
        /// <summary>
        /// The top byte is 0xFF, as in CONF_RCP_CODER_LIST (0xFF110C30). Values above 0x7FFFFFFF
        /// such as this one compile in a const cast only because OpCode's underlying type can hold
        /// unsigned 32-bit values. An enum based on int would reject the cast at compile time.
        /// </summary>
        public const OpCode CONF_CAPABILITY_LIST = (OpCode)0xFF100C30;
        /// <summary>
        /// The three reset-style codes from here end in 0x31 and no name in the class pairs them
        /// with a 0x30 value, so each exists only as a one-way write.
        /// </summary>
        public const OpCode CONF_BOARD_RESET = (OpCode)0x08110031;  // [w]
        public const OpCode CONF_DEFAULTS = (OpCode)0x093D0031;  // [w]
        public const OpCode CONF_FACTORY_DEFAULTS = (OpCode)0x09A00031;  // [w]
        /// <summary>
        /// This is not the read twin of CONF_BICOM_COMMAND. Its upper half is 0x0AA5 and the
        /// command's is 0x09A5, so adding one to this value gives 0x0AA50C31, which is not the
        /// command.
        /// </summary>
        public const OpCode CONF_BICOM_SUBCOMPONENTS_LIST = (OpCode)0x0AA50C30;
        public const OpCode CONF_APP_OPTION = (OpCode)0x09E00C30;
        /// <summary>
        /// The extended option code sits at upper half 0x0C4A and the plain one at 0x09E0, so
        /// neither can be computed from the other. A caller that needs both sends two separate
        /// requests.
        /// </summary>
        public const OpCode CONF_APP_OPTION_EXT = (OpCode)0x0C4A0C30;
        public const OpCode CONF_BICOM_COMMAND = (OpCode)0x09A50C31;  // [w]
        /// <summary>
        /// The port, backplane, sensor, fan, power and CPU codes that follow have no write names
        /// anywhere in the class. Sending a write for any of them would need a value that this
        /// table does not define.
        /// </summary>
        public const OpCode CONF_NBR_OF_EXT_ETH_COPPER_PORTS = (OpCode)0x0A290830;
        public const OpCode CONF_NBR_OF_EXT_ETH_PORTS = (OpCode)0x0A280830;
        public const OpCode CONF_BACKPLANE_TYPE = (OpCode)0x0A780830;
        public const OpCode CONF_SWITCH_MAC_IS_SET = (OpCode)0x0A9D0830;
        public const OpCode CONF_TEMP_SENS = (OpCode)0x09C50830;
        public const OpCode CONF_TEMP_SENS_MAX = (OpCode)0x09C00830;
        public const OpCode CONF_FAN_SPEED = (OpCode)0x09D60830;
        public const OpCode CONF_POWER_SUPPLY = (OpCode)0x09DD0830;
        public const OpCode CONF_SANITY_CHECK = (OpCode)0x09DA0C30;
        public const OpCode CONF_SERIAL_NUMBER = (OpCode)0x0AE70C30;
        /// <summary>
        /// The sensor and fan counts are separate codes from the readings above them.
        /// CONF_NBR_OF_TEMP_SENS (0x09C4) sits one step below CONF_TEMP_SENS_MAX (0x09C0) only by
        /// value order, not by any rule the code enforces.
        /// </summary>
        public const OpCode CONF_NBR_OF_TEMP_SENS = (OpCode)0x09C40830;
        public const OpCode CONF_NBR_OF_FANS = (OpCode)0x09D50830;
        public const OpCode CONF_CPU_COUNT = (OpCode)0x0A090830;
        public const OpCode CONF_CPU_LOAD = (OpCode)0x0A0A0C30;
        public const OpCode CONF_CPU_LOAD_CODER_INST = (OpCode)0x0A7D0C30;
        public const OpCode CONF_ETH_LINK_TROUGHPUT = (OpCode)0x0A800830;
        /// <summary>
        /// The third byte here is 0x01, not the 0x08 or 0x0C of the neighbouring status codes. The
        /// protocol layer therefore treats this value as a different item from one that shares its
        /// upper half with another third byte.
        /// </summary>
        public const OpCode CONF_ETH_LINK_STATUS = (OpCode)0x0A240130;
        public const OpCode CONF_WLAN_LINK_QUALITY = (OpCode)0x0B1C0430;
        public const OpCode CONF_RECORDING_STATUS = (OpCode)0x0A9B0C30;
        public const OpCode CONF_BACKUP_RECORDING_STATUS = (OpCode)0x0BB40C30;
        /// <summary>
        /// The top byte is 0xD1, which this class shares only with CONF_STREAMING_GATEWAY_DEVICES_r
        /// and _w (0xD110). Like the other codes above 0x7FFFFFFF, it depends on OpCode's
        /// unsigned-capable underlying type.
        /// </summary>
        public const OpCode CONF_CONFIGURED_CAMERAS = (OpCode)0xD1050830;
        public const OpCode CONF_DEVICE_TYPE_IDS = (OpCode)0x0B070C30;
        public const OpCode CONF_COMMERCIAL_TYPE_NUMBER = (OpCode)0x0BE71030;
        public const OpCode CONF_SECURITY_COPROC_VERSION = (OpCode)0x0B930830;
        public const OpCode CONF_ALARM_INPUT_CAPABILITIES = (OpCode)0x0C6A0C30;
        public const OpCode CONF_ROI_OPTIONS = (OpCode)0x0C7E0C30;
        public const OpCode CONF_ACCESS_OPTION = (OpCode)0x0C7F0130;
        /// <summary>
        /// The folder delete and create codes are one-way writes. Their upper halves are 0x0B6F and
        /// 0x0B6C, so they are not a read-and-write pair of each other either.
        /// </summary>
        public const OpCode CONF_ACCOUNTS_DELETE_FOLDER = (OpCode)0x0B6F0C31;  // [w]
        public const OpCode CONF_ACCOUNTS_CREATE_FOLDER = (OpCode)0x0B6C0C31;  // [w]
        public const OpCode CONF_FTP_PWD = (OpCode)0x0B1B1031;
        public const OpCode CONF_FTP_CDUP = (OpCode)0x0B1F1031;  // [w]
        /// <summary>
        /// The active and loaded configuration codes are read-only and differ only in the second
        /// byte, 0x3F against 0x3D. CONF_NUMBER_OF_VIPROC_CONFIGS (0x0A3C) sits just below them in
        /// the same range.
        /// </summary>
        public const OpCode CONF_ACTIVE_VIPROC_CONFIG = (OpCode)0x0A3F0830;
        public const OpCode CONF_LOADED_VIPROC_CONFIG = (OpCode)0x0A3D0830;
        /// <summary>
        /// The weekly and holiday schedules are adjacent pairs at 0x0A66 and 0x0A67. For each, the
        /// _w value is the _r value plus one: 0x0A660C30 becomes 0x0A660C31.
        /// </summary>
        public const OpCode CONF_VIPROC_WEEKLY_SCHEDULE_r = (OpCode)0x0A660C30; // []
        public const OpCode CONF_VIPROC_WEEKLY_SCHEDULE_w = (OpCode)0x0A660C31; // [w]
        public const OpCode CONF_VIPROC_HOLIDAYS_SCHEDULE_r = (OpCode)0x0A670C30;  // []
        public const OpCode CONF_VIPROC_HOLIDAYS_SCHEDULE_w = (OpCode)0x0A670C31;  // [w]
        public const OpCode CONF_VIPROC_ALARM = (OpCode)0x08070C30;
        /// <summary>
        /// Only a read name exists for the scene code. No constant with upper half 0x0A3B ends in
        /// 0x31.
        /// </summary>
        public const OpCode CONF_VIPROC_SCENE_r = (OpCode)0x0A3B0830;  // []
        /// <summary>
        /// Holds the same value as CONF_START_VIPROC_CONFIG_EDITING_w, and the stop code below
        /// holds the same value as CONF_STOP_VIPROC_CONFIG_EDITING_w. Either name sends the
        /// identical command, but one switch may list only one name from each pair.
        /// </summary>
        public const OpCode CONF_START_VIPROC_CONFIG_EDITING = (OpCode)0x0A380831;  // [w]
        public const OpCode CONF_STOP_VIPROC_CONFIG_EDITING = (OpCode)0x0A390831;  // [w]
        /// <summary>
        /// These three state codes use third byte 0x00 and have no write partners here. The relay
        /// output state further down, at 0x01C1, sits next to the input pin state at 0x01C0.
        /// </summary>
        public const OpCode CONF_INPUT_PIN_STATE = (OpCode)0x01C00030;
        public const OpCode CONF_VIRTUAL_ALARM_STATE = (OpCode)0x0A8B0030;
        public const OpCode CONF_NIGHT_MODE_STATE = (OpCode)0x0AA20030;
        public const OpCode CONF_VIPROC_ID = (OpCode)0x08030830;
        public const OpCode CONF_REFERENCE_IMAGE_CHECK_INFO_MESSAGE = (OpCode)0x0B420C30;
        /// <summary>
        /// Each UPnP, cluster and remote-device setting has its own pair. Within a pair only the
        /// low byte changes, for example 0x0B5A0C30 for the read and 0x0B5A0C31 for the write.
        /// </summary>
        public const OpCode CONF_UPNP_TCP_FWD_r = (OpCode)0x0B5A0C30;  // []
        public const OpCode CONF_UPNP_TCP_FWD_w = (OpCode)0x0B5A0C31;  // [w]
        public const OpCode CONF_UPNP_SEARCH_IP_CONN_SERVICE_r = (OpCode)0x0B590C30;  // []
        public const OpCode CONF_UPNP_SEARCH_IP_CONN_SERVICE_w = (OpCode)0x0B590C31;  // [w]
        public const OpCode CONF_CLUSTER_GROUP_SETTING_r = (OpCode)0x09CA0C30;  // []
        public const OpCode CONF_CLUSTER_GROUP_SETTING_w = (OpCode)0x09CA0C31;  // [w]
        /// <summary>
        /// The cluster ID pair uses third byte 0x08, while the cluster group setting above uses
        /// 0x0C. The two are unrelated items, even though their upper halves, 0x09CB and 0x09CA,
        /// are adjacent.
        /// </summary>
        public const OpCode CONF_CLUSTER_ID_r = (OpCode)0x09CB0830;  // []
        public const OpCode CONF_CLUSTER_ID_w = (OpCode)0x09CB0831;  // [w]
        public const OpCode CONF_ADD_REMOTE_DEVICE_r = (OpCode)0x0B520C30;  // []
        public const OpCode CONF_ADD_REMOTE_DEVICE_w = (OpCode)0x0B520C31;  // [w]
        /// <summary>
        /// The serial-port value and record-mode span pairs use third byte 0x01. Their write values
        /// still follow the plus-one rule, so 0x01F10130 becomes 0x01F10131.
        /// </summary>
        public const OpCode CONF_SERIAL_PORT_APP_VAL_r = (OpCode)0x01F10130; //[]
        public const OpCode CONF_SERIAL_PORT_APP_VAL_w = (OpCode)0x01F10131; //[w]
        public const OpCode CONF_RECORD_MODE_SPANS_r = (OpCode)0x09F60130; // []
        public const OpCode CONF_RECORD_MODE_SPANS_w = (OpCode)0x09F60131; // [w]
        public const OpCode CONF_MANAGING_VRM_r = (OpCode)0x0AEB0C30; // []
        public const OpCode CONF_MANAGING_VRM_w = (OpCode)0x0AEB0C31; // [w]
        public const OpCode CONF_HD_PARTITION_PROP_r = (OpCode)0x090B0C30; // []
        public const OpCode CONF_HD_PARTITION_PROP_w = (OpCode)0x090B0C31; // [w]
        /// <summary>
        /// This partition recording code is read-only and uses third byte 0x08. The partition
        /// property pairs around it use 0x0C.
        /// </summary>
        public const OpCode CONF_HD_PARTITION_RECORDING = (OpCode)0x0A030830; // []
        /// <summary>
        /// The secondary partition properties sit at 0x0A4E. That is not a fixed distance from any
        /// primary code, so the secondary code must be named explicitly and cannot be derived.
        /// </summary>
        public const OpCode CONF_HD_PARTITION_PROP_SECONDARY_r = (OpCode)0x0A4E0C30; // []
        public const OpCode CONF_HD_PARTITION_PROP_SECONDARY_w = (OpCode)0x0A4E0C31; // [w]
        
        /// <summary>
        /// Start and stop each have read and write codes for primary and secondary. The primary
        /// codes are at 0x0913 and 0x0914 and the secondary at 0x0A46 and 0x0A47, so no single
        /// offset maps one set onto the other.
        /// </summary>
        public const OpCode CONF_HD_MGR_START_r = (OpCode)0x09130030;
        public const OpCode CONF_HD_MGR_START_w = (OpCode)0x09130031;
        public const OpCode CONF_HD_MGR_START_SECONDARY_r = (OpCode)0x0A460030;
        public const OpCode CONF_HD_MGR_START_SECONDARY_w = (OpCode)0x0A460031;

        public const OpCode CONF_HD_MGR_STOP_r = (OpCode)0x09140030;
        public const OpCode CONF_HD_MGR_STOP_w = (OpCode)0x09140031;
        /// <summary>
        /// The recording status codes are read-only and adjacent, 0x0AAE for primary and 0x0AAF for
        /// secondary, and both use third byte 0x0C.
        /// </summary>
        public const OpCode CONF_HD_MGR_REC_STATUS = (OpCode)0x0AAE0C30;
        public const OpCode CONF_HD_MGR_REC_STATUS_SECONDARY = (OpCode)0x0AAF0C30;
        public const OpCode CONF_HD_MGR_STOP_SECONDARY_r = (OpCode)0x0A470030;
        public const OpCode CONF_HD_MGR_STOP_SECONDARY_w = (OpCode)0x0A470031;

        /// <summary>
        /// The storage report pair follows the usual rule: read 0x09CF0C30, write 0x09CF0C31.
        /// </summary>
        public const OpCode CONF_STORAGE_REPORT_r = (OpCode)0x09CF0C30; // []
        public const OpCode CONF_STORAGE_REPORT_w = (OpCode)0x09CF0C31; // [w]


        /// <summary>
        /// Each network setting is its own pair, so writing an address and writing its mask are
        /// separate requests. CONF_APPLY_NETWORK_SETTINGS_w further down is a separate write-only
        /// code.
        /// </summary>
        public const OpCode CONF_DHCP_VAL_r = (OpCode)0x00AF0130;
        public const OpCode CONF_DHCP_VAL_w = (OpCode)0x00AF0131;
        /// <summary>
        /// The IPv4 address, mask and gateway sit at upper halves 0x007C, 0x007D and 0x007F, all
        /// with third byte 0x10. The IPv6 address, gateway and DNS server codes in the 0x0B range
        /// use the same 0x10 byte.
        /// </summary>
        public const OpCode CONF_IP_STR_r = (OpCode)0x007C1030;
        public const OpCode CONF_IP_STR_w = (OpCode)0x007C1031;
        public const OpCode CONF_SUBNET_MASK_r = (OpCode)0x007D1030;
        public const OpCode CONF_SUBNET_MASK_w = (OpCode)0x007D1031;
        public const OpCode CONF_GATEWAY_IP_STR_r = (OpCode)0x007F1030;
        public const OpCode CONF_GATEWAY_IP_STR_w = (OpCode)0x007F1031;
        public const OpCode CONF_IP_V6_STR_r = (OpCode)0x0B061030;  // []
        public const OpCode CONF_IP_V6_STR_w = (OpCode)0x0B061031;  // [w]
        public const OpCode CONF_GATEWAY_IP_V6_STRING_r = (OpCode)0x0B111030;  // []
        public const OpCode CONF_GATEWAY_IP_V6_STRING_w = (OpCode)0x0B111031;  // [w]
        /// <summary>
        /// The IPv6 prefix length uses third byte 0x01, unlike the 0x10 of the IPv6 string codes
        /// above it. It is a separate item and not a field inside the address value.
        /// </summary>
        public const OpCode CONF_IP_V6_PREFIX_LEN_r = (OpCode)0x0B050130;  // []
        public const OpCode CONF_IP_V6_PREFIX_LEN_w = (OpCode)0x0B050131;   // [w]
        public const OpCode CONF_STATELESS_IP_V6_STRINGS = (OpCode)0x0D151030;  // [w]
        public const OpCode CONF_DNS_SERVER_IP_STRING_r = (OpCode)0x0B491030;  // []
        public const OpCode CONF_DNS_SERVER_IP_STRING_w = (OpCode)0x0B491031;  // [w]
        /// <summary>
        /// The recording management pair uses third byte 0x01. The span manager pair below, at
        /// 0x0A36, uses 0x0C, so these are two different items.
        /// </summary>
        public const OpCode CONF_REC_MGNT_r = (OpCode)0x0A890130;  // []
        public const OpCode CONF_REC_MGNT_w = (OpCode)0x0A890131;  // [w]
        
        public const OpCode CONF_REC_SPAN_MGR_r = (OpCode)0x0A360C30;  // []
        public const OpCode CONF_REC_SPAN_MGR_w = (OpCode)0x0A360C31;  // [w]

        /// <summary>
        /// The iSCSI target password pair uses third byte 0x10, and only a read name exists for the
        /// initiator name. The authentication pair at 0x0AB0 uses 0x0C.
        /// </summary>
        public const OpCode CONF_ISCSI_TARGET_PWD_r = (OpCode)0x09CE1030;  // []
        public const OpCode CONF_ISCSI_TARGET_PWD_w = (OpCode)0x09CE1031;  // [w]

        public const OpCode CONF_ISCSI_INITIATOR_NAME_r = (OpCode)0x09D81030;  // []

        public const OpCode CONF_ISCSI_AUTH_r = (OpCode)0x0AB00C30;  // []
        public const OpCode CONF_ISCSI_AUTH_w = (OpCode)0x0AB00C31;  // [w]

        /// <summary>
        /// The top byte is 0xD0, the range this class otherwise uses for the VRM_ names, and the
        /// value is above 0x7FFFFFFF.
        /// </summary>
        public const OpCode CONF_CONFIGURED_FOR_RECORDING_r = (OpCode)0xD0200C30; // []
        public const OpCode CONF_CONFIGURED_FOR_RECORDING_w = (OpCode)0xD0200C31; // [w]

        /// <summary>
        /// The H.264 capability, mode, configuration and bulk configuration codes sit at 0x0AF9,
        /// 0x0AD3, 0x0AD2 and 0x0AD9. Each has a read and write pair that differs only in the low
        /// byte.
        /// </summary>
        public const OpCode CONF_VID_H264_ENC_BASE_OPERATION_MODE_CAPS_r = (OpCode)0x0AF90C30;  // []
        public const OpCode CONF_VID_H264_ENC_BASE_OPERATION_MODE_CAPS_w = (OpCode)0x0AF90C31;  // [w]
        public const OpCode CONF_VIDEO_H264_ENC_BASE_OPERATION_MODE_r = (OpCode)0x0AD30C30;  // []
        public const OpCode CONF_VIDEO_H264_ENC_BASE_OPERATION_MODE_w = (OpCode)0x0AD30C31;  // [w]
        public const OpCode CONF_VIDEO_H264_ENC_CONFIG_r = (OpCode)0x0AD20C30;  // []
        public const OpCode CONF_VIDEO_H264_ENC_CONFIG_w = (OpCode)0x0AD20C31;  // [w]
        public const OpCode CONF_VIDEO_H264_ENC_CONFIG_BULK_r = (OpCode)0x0AD90C30;  // []
        public const OpCode CONF_VIDEO_H264_ENC_CONFIG_BULK_w = (OpCode)0x0AD90C31;  // [w]
        public const OpCode CONF_VIDEO_H264_ENC_CURRENT_PROFILE = (OpCode)0x0AD40C30;  // [w]

        // New JPEG parameters (as of T-Box 8.00.0001)
        public const OpCode CONF_JPEG_STREAM_SETUP_r = (OpCode)0x0AD50C30;  // []
        /// <summary>
        /// The JPEG stream setup pair sits at 0x0AD5 with third byte 0x0C. The base frame-rate pair
        /// at 0x0AD6 uses 0x08.
        /// </summary>
        public const OpCode CONF_JPEG_STREAM_SETUP_w = (OpCode)0x0AD50C31;  // [w]
        public const OpCode CONF_VIN_BASE_FRAMERATE_r = (OpCode)0x0AD60830; // []
        public const OpCode CONF_VIN_BASE_FRAMERATE_w = (OpCode)0x0AD60831; // [w]

        /// <summary>
        /// The plain input format pair uses 0x0504 with third byte 0x08. The extended pair uses
        /// 0x0B10 with 0x0C, and the options and verbose codes have no write names.
        /// </summary>
        public const OpCode CONF_VIDEO_INPUT_FORMAT_r = (OpCode)0x05040830;
        public const OpCode CONF_VIDEO_INPUT_FORMAT_w = (OpCode)0x05040831;
        public const OpCode CONF_VIDEO_INPUT_FORMAT_EX_OPTIONS = (OpCode)0x0B9B0C30;
        public const OpCode CONF_VIDEO_INPUT_FORMAT_EX_VERBOSE = (OpCode)0x0BFB0C30;
        public const OpCode CONF_VIDEO_INPUT_FORMAT_EX_r = (OpCode)0x0B100C30;  // []
        public const OpCode CONF_VIDEO_INPUT_FORMAT_EX_w = (OpCode)0x0B100C31;  // [w]
        /// <summary>
        /// There are four record-profile pairs: base 0x0A0D, secondary 0x0A91, V2 0x0AD0 and V2
        /// secondary 0x0AD1. The step from base to secondary differs between the two versions, so
        /// each code has to be named directly.
        /// </summary>
        public const OpCode CONF_HD_RECORD_PROFILES_r = (OpCode)0x0A0D0C30;  // []
        public const OpCode CONF_HD_RECORD_PROFILES_w = (OpCode)0x0A0D0C31;  // [w]
        public const OpCode CONF_HD_RECORD_PROFILES_SECONDARY_r = (OpCode)0x0A910C30;  // []
        public const OpCode CONF_HD_RECORD_PROFILES_SECONDARY_w = (OpCode)0x0A910C31;  // [w]
        public const OpCode CONF_HD_RECORD_PROFILES_V2_r = (OpCode)0x0AD00C30;  // []
        public const OpCode CONF_HD_RECORD_PROFILES_V2_w = (OpCode)0x0AD00C31;  // [w]
        public const OpCode CONF_HD_RECORD_PROFILES_V2_SECONDARY_r = (OpCode)0x0AD10C30;  // []
        public const OpCode CONF_HD_RECORD_PROFILES_V2_SECONDARY_w = (OpCode)0x0AD10C31;  // [w]
        /// <summary>
        /// The schedule pairs sit at 0x0A0B and 0x0A49 for primary and secondary. The holiday pair
        /// at 0x0A0C has no secondary name here.
        /// </summary>
        public const OpCode CONF_HD_RECORD_SCHEDULE_r = (OpCode)0x0A0B0C30;  // []
        public const OpCode CONF_HD_RECORD_SCHEDULE_w = (OpCode)0x0A0B0C31;  // [w]
        public const OpCode CONF_HD_RECORD_SCHEDULE_SECONDARY_r = (OpCode)0x0A490C30;  // []
        public const OpCode CONF_HD_RECORD_SCHEDULE_SECONDARY_w = (OpCode)0x0A490C31;  // [w]
        public const OpCode CONF_HD_RECORD_HOLIDAYS_r = (OpCode)0x0A0C0C30;  // []
        public const OpCode CONF_HD_RECORD_HOLIDAYS_w = (OpCode)0x0A0C0C31;  // [w]
        /// <summary>
        /// The recording encryption pair uses third byte 0x08. The event script pair below uses
        /// 0x0C.
        /// </summary>
        public const OpCode CONF_HDD_RECORD_ENCRYPTION_r = (OpCode)0x0C800830;  // []
        public const OpCode CONF_HDD_RECORD_ENCRYPTION_w = (OpCode)0x0C800831;  // [w]
        public const OpCode CONF_EVENT_SCRIPT_r = (OpCode)0x09F30C30;  // []
        public const OpCode CONF_EVENT_SCRIPT_w = (OpCode)0x09F30C31;  // [w]
        /// <summary>
        /// The MPEG-4 defaults pair uses third byte 0x00, as do the audio on/off, relay output
        /// state and relay switch pairs.
        /// </summary>
        public const OpCode CONF_MPEG4_DEFAULTS_r = (OpCode)0x06010030;  // []
        public const OpCode CONF_MPEG4_DEFAULTS_w = (OpCode)0x06010031;  // [w]
        public const OpCode CONF_STREAMING_GATEWAY_CONFIG_r = (OpCode)0x0B240C30;  // []
        public const OpCode CONF_STREAMING_GATEWAY_CONFIG_w = (OpCode)0x0B240C31;  // [w]
        /// <summary>
        /// Third byte 0x14 also appears in the relay name, configuration name, name-lines, audio
        /// processor name, host name, time zone and VRM configuration codes. The IP-string codes
        /// use 0x10.
        /// </summary>
        public const OpCode CONF_CAMNAME_r = (OpCode)0x00191430;
        public const OpCode CONF_CAMNAME_w = (OpCode)0x00191431;
        /// <summary>
        /// The timestamp on/off and resolution pairs both use third byte 0x01 but sit at different
        /// upper halves, 0x0085 and 0x0A7F.
        /// </summary>
        public const OpCode CONF_TIME_STAMP_VAL_r = (OpCode)0x00850130;  // []
        public const OpCode CONF_TIME_STAMP_VAL_w = (OpCode)0x00850131;  // [w]
        public const OpCode CONF_TIME_STAMP_RESOLUTION_r = (OpCode)0x0A7F0130;  // []
        public const OpCode CONF_TIME_STAMP_RESOLUTION_w = (OpCode)0x0A7F0131;  // [w]
        public const OpCode CONF_ALARM_CONNECT_TO_IP_STR_r = (OpCode)0x00811030;  // []
        public const OpCode CONF_ALARM_CONNECT_TO_IP_STR_w = (OpCode)0x00811031;  // [w]
        /// <summary>
        /// The remote password pair uses third byte 0x10 and has no [] or [w] marks. It still
        /// follows the plus-one rule from 0x010C1030 to 0x010C1031.
        /// </summary>
        public const OpCode CONF_REMOTE_PASSWORD_r = (OpCode)0x010C1030;
        public const OpCode CONF_REMOTE_PASSWORD_w = (OpCode)0x010C1031;
        /// <summary>
        /// Three relay-related pairs follow. The output state is at 0x01C1, the name at 0x0109 and
        /// the switch at 0x0094, so they cannot be derived from each other.
        /// </summary>
        public const OpCode CONF_RELAY_OUTPUT_STATE_r = (OpCode)0x01C10030; // []
        public const OpCode CONF_RELAY_OUTPUT_STATE_w = (OpCode)0x01C10031; // [w]
        public const OpCode CONF_RELAIS_NAME_r = (OpCode)0x01091430;  // []
        public const OpCode CONF_RELAIS_NAME_w = (OpCode)0x01091431;  // [w]
        public const OpCode CONF_RELAIS_SWITCH_r = (OpCode)0x00940030;  // []
        public const OpCode CONF_RELAIS_SWITCH_w = (OpCode)0x00940031;  // [w]
        /// <summary>
        /// The rectangle privacy mask pair is at 0x0AB7. The polygon variant and its options are
        /// separate codes further down, at 0x0BD8 and 0x0BD7.
        /// </summary>
        public const OpCode CONF_PRIV_MSK_r = (OpCode)0x0AB70C30;  // []
        public const OpCode CONF_PRIV_MSK_w = (OpCode)0x0AB70C31;  // [w]
        /// <summary>
        /// The bandwidth, soft limit and resolution pairs all use third byte 0x08 in the 0x06xx
        /// range. The name collection pair uses 0x10.
        /// </summary>
        public const OpCode CONF_MPEG4_BANDWIDTH_KBPS_r = (OpCode)0x06070830;  // []
        public const OpCode CONF_MPEG4_BANDWIDTH_KBPS_w = (OpCode)0x06070831;  // [w]
        public const OpCode CONF_MPEG4_BANDWIDTH_KBPS_SOFT_LIMIT_r = (OpCode)0x06120830;  // []
        public const OpCode CONF_MPEG4_BANDWIDTH_KBPS_SOFT_LIMIT_w = (OpCode)0x06120831;  // [w]
        public const OpCode CONF_MPEG4_RESOLUTION_r = (OpCode)0x06080830;  // []
        public const OpCode CONF_MPEG4_RESOLUTION_w = (OpCode)0x06080831;  // [w]
        public const OpCode CONF_MPEG4_NAME_COLLECTION_r = (OpCode)0x06021030;  // []
        public const OpCode CONF_MPEG4_NAME_COLLECTION_w = (OpCode)0x06021031;  // [w]
        /// <summary>
        /// The averaging period and reference list size codes are read-only, with third bytes 0x08
        /// and 0x01 respectively.
        /// </summary>
        public const OpCode CONF_VIDEO_BITRATE_AVERAGING_PERIOD_r = (OpCode)0x06220830;
        public const OpCode CONF_VIDEO_ENC_P_REF_LIST_SIZE_r = (OpCode)0x06270130;
        
        /// <summary>
        /// Only read names exist for these quality, bitrate and profile parameter codes in the
        /// 0x0A82, 0x0CE1, 0x0B2E and 0x0CB9 ranges.
        /// </summary>
        public const OpCode CONF_VIDEO_QUALITY_r = (OpCode)0x0A820830;  // []
        public const OpCode CONF_ADAPT_ENC_PROFILE_BITRATES_r = (OpCode)0x0CE10C30;

        public const OpCode CONF_ENC_PROFILE_BASIC_PARAMS_r = (OpCode)0x0B2E0C30;
        
        public const OpCode CONF_ENC_PROFILE_PARAMS_r = (OpCode)0x0CB90C30;  // []
        public const OpCode CONF_JPEG_BANDWIDTH_KBPS_r = (OpCode)0x061D0830;
        
        /// <summary>
        /// Every AVC tuning code from here has only a read name. Most sit in the 0x06xx range, but
        /// coding mode, GOP structure, CABAC and bitrate optimisation sit in the 0x0Axx and 0x0Cxx
        /// ranges.
        /// </summary>
        public const OpCode CONF_MPEG4_AVC_BITRATE_OPTIMIZATION_r = (OpCode)0x0C370C30;  // []
        public const OpCode CONF_MPEG4_AVC_BITRATE_OPTIMIZATION_OPTIONS = (OpCode)0x0C490C30;
        public const OpCode CONF_MPEG4_AVC_CABAC_r = (OpCode)0x0AA60130;  // []
        public const OpCode CONF_MPEG4_AVC_CHROMA_QUANT_OFF_r = (OpCode)0x061A0430;  // []
        public const OpCode CONF_MPEG4_AVC_CODING_MODE_r = (OpCode)0x0A450130;  // []
        public const OpCode CONF_MPEG4_AVC_DEBLOCKING_ALPHA_r = (OpCode)0x06180430;  // []
        public const OpCode CONF_MPEG4_AVC_DEBLOCKING_BETA_r = (OpCode)0x06190430;  // []
        public const OpCode CONF_MPEG4_AVC_DEBLOCKING_ENABLE_r = (OpCode)0x06170030;  // []
        public const OpCode CONF_MPEG4_AVC_DELTA_IPQUANT_r = (OpCode)0x06210430;  // []
        public const OpCode CONF_MPEG4_AVC_GOP_STRUCTURE_r = (OpCode)0x0A940130;  // []
        public const OpCode CONF_MPEG4_AVC_I_FRAME_QUANT_r = (OpCode)0x06150830;  // []
        public const OpCode CONF_MPEG4_AVC_P_FRAME_QUANT_r = (OpCode)0x06160830;  // []
        public const OpCode CONF_MPEG4_AVC_P_FRAME_QUANT_MIN_r = (OpCode)0x06200830;  // []
        public const OpCode CONF_MPEG4_AVC_QUANT_ADJ_REGION_1_r = (OpCode)0x06240430;  // []
        public const OpCode CONF_MPEG4_AVC_QUANT_ADJ_REGION_2_r = (OpCode)0x06250430;  // []
        public const OpCode CONF_MPEG4_FRAME_SKIP_RATIO_r = (OpCode)0x06060830;  // []
        public const OpCode CONF_MPEG4_INTRA_FRAME_DISTANCE_r = (OpCode)0x06040830;  // []
        /// <summary>
        /// These current parameters are the only pair in the MPEG-4 run with a write name: read
        /// 0x06000830, write 0x06000831.
        /// </summary>
        public const OpCode CONF_MPEG4_CURRENT_PARAMS_r = (OpCode)0x06000830; // []
        public const OpCode CONF_MPEG4_CURRENT_PARAMS_w = (OpCode)0x06000831; // [w]

        /// <summary>
        /// The first account settings pair is at 0x0B5E and the V2 pair at 0x0CC0. Both use third
        /// byte 0x0C, and neither value is derived from the other.
        /// </summary>
        public const OpCode CONF_ACCOUNT_SETTINGS_r = (OpCode)0x0B5E0C30; // []
        public const OpCode CONF_ACCOUNT_SETTINGS_w = (OpCode)0x0B5E0C31; // [w]

        public const OpCode CONF_ACCOUNT_SETTINGS_V2_r = (OpCode)0x0CC00C30;
        public const OpCode CONF_ACCOUNT_SETTINGS_V2_w = (OpCode)0x0CC00C31;
        
        /// <summary>
        /// The watch-settings pair follows the plus-one rule at 0x0CD6.
        /// </summary>
        public const OpCode CONF_CLOUD_WATCH_SETTINGS_r = (OpCode)0x0CD60C30;
        public const OpCode CONF_CLOUD_WATCH_SETTINGS_w = (OpCode)0x0CD60C31;

        /// <summary>
        /// The FTP server, NTP server and time zone offset pairs use different third bytes: 0x10
        /// for the two server strings, 0x04 for the offset and 0x08 for the sync mode.
        /// </summary>
        public const OpCode CONF_FTP_SERVER_IP_STR_r = (OpCode)0x011A1030;  // []
        public const OpCode CONF_FTP_SERVER_IP_STR_w = (OpCode)0x011A1031;  // [w]
        public const OpCode CONF_UTC_ZONEOFFSET_r = (OpCode)0x031F0430;  // []
        public const OpCode CONF_UTC_ZONEOFFSET_w = (OpCode)0x031F0431;  // [w]
        public const OpCode CONF_NTP_SERVER_IP_STR_r = (OpCode)0x024F1030;  // []
        public const OpCode CONF_NTP_SERVER_IP_STR_w = (OpCode)0x024F1031;  // [w]
        public const OpCode CONF_NTP_SYNC_MODE_r = (OpCode)0x031E0830;  // []
        public const OpCode CONF_NTP_SYNC_MODE_w = (OpCode)0x031E0831;  // [w]
        /// <summary>
        /// The daylight saving table pair uses third byte 0x0C at 0x0987.
        /// </summary>
        public const OpCode CONF_DAY_LIGHT_SAVE_TIME_TABLE_r = (OpCode)0x09870C30;  // []
        public const OpCode CONF_DAY_LIGHT_SAVE_TIME_TABLE_w = (OpCode)0x09870C31;  // [w]
        /// <summary>
        /// The prepare-for-recording pair is at 0x0B51, next to the add-remote-device pair at
        /// 0x0B52.
        /// </summary>
        public const OpCode CONF_PREPARE_FOR_RECORDING_r = (OpCode)0x0B510C30;
        public const OpCode CONF_PREPARE_FOR_RECORDING_w = (OpCode)0x0B510C31;
        /// <summary>
        /// The VIPROC mode, library name, configuration name, library list, aggregation time, alarm
        /// mask and detector parameter pairs each use their own upper half. So writing one item
        /// never changes another through a shared code.
        /// </summary>
        public const OpCode CONF_VIPROC_MODE_r = (OpCode)0x0A650130; // []
        public const OpCode CONF_VIPROC_MODE_w = (OpCode)0x0A650131; // [w]
        public const OpCode CONF_VIPROC_DLL_NAME_r = (OpCode)0x08041030; // []
        public const OpCode CONF_VIPROC_DLL_NAME_w = (OpCode)0x08041031; // [w]
        public const OpCode CONF_VIPROC_CONFIG_NAME_r = (OpCode)0x0A401430; // []
        public const OpCode CONF_VIPROC_CONFIG_NAME_w = (OpCode)0x0A401431; // [w]
        public const OpCode CONF_VIPROC_DLL_NAME_LIST_r = (OpCode)0x08081030; // []
        public const OpCode CONF_VIPROC_DLL_NAME_LIST_w = (OpCode)0x08081031; // [w]
        public const OpCode CONF_VIPROC_ALARM_EXT_AGGREGATION_TIME_r = (OpCode)0x0BA70C30; // []
        public const OpCode CONF_VIPROC_ALARM_EXT_AGGREGATION_TIME_w = (OpCode)0x0BA70C31; // [w]
        public const OpCode CONF_VIPROC_ALARM_MASK_r = (OpCode)0x0A230C30;  // []
        public const OpCode CONF_VIPROC_ALARM_MASK_w = (OpCode)0x0A230C31;  // [w]
        public const OpCode CONF_VIPROC_DETECTOR_PARAMS_r = (OpCode)0x0C960C30; // []
        public const OpCode CONF_VIPROC_DETECTOR_PARAMS_w = (OpCode)0x0C960C31; // [w]
        public const OpCode CONF_RAW_IMAGE = (OpCode)0x0C980C30;  // [w]
        public const OpCode CONF_VCA_INPUT_FORMAT = (OpCode)0x0CA70C30;  // [w]
        /// <summary>
        /// The backup limit uses third byte 0x08. The two web port pairs that follow use 0x02, a
        /// byte shared with the multicast, SNMP and linked-device port codes.
        /// </summary>
        public const OpCode CONF_BACKUP_MAX_KBPS_r = (OpCode)0x0AF50830;  // []
        public const OpCode CONF_BACKUP_MAX_KBPS_w = (OpCode)0x0AF50831;  // [w]
        public const OpCode CONF_LOCAL_HTTP_PORT_r = (OpCode)0x09540230;  // []
        public const OpCode CONF_LOCAL_HTTP_PORT_w = (OpCode)0x09540231;  // [w]
        public const OpCode CONF_LOCAL_HTTPS_PORT_r = (OpCode)0x0A0E0230;  // []
        public const OpCode CONF_LOCAL_HTTPS_PORT_w = (OpCode)0x0A0E0231;  // [w]
        public const OpCode CONF_VIDEO_ENCODER_STATUS_r = (OpCode)0x09DF0C30;  // []
        public const OpCode CONF_VIDEO_ENCODER_STATUS_w = (OpCode)0x09DF0C31;  // []
        /// <summary>
        /// The first authentication address pair is at 0x0B81, with a read-only status at 0x0B82.
        /// The V2 pair sits at 0x0C7B and uses third byte 0x10.
        /// </summary>
        public const OpCode CONF_DROPBOX_AUTH_ADDR_r = (OpCode)0x0B811030;  // []
        public const OpCode CONF_DROPBOX_AUTH_ADDR_w = (OpCode)0x0B811031;  // [w]
        public const OpCode CONF_DROPBOX_AUTH_STATUS = (OpCode)0x0B820130;  // []
        public const OpCode CONF_DROPBOX_AUTH_V2_r = (OpCode)0x0C7B1030;  // []
        public const OpCode CONF_DROPBOX_AUTH_V2_w = (OpCode)0x0C7B1031;  // [w]

        public const OpCode CONF_ACCOUNT_LOGIN_TEST = (OpCode)0x0B360430; // [w]
        /// <summary>
        /// The OSD position pair is at 0x0AE0 and the retention time pair at 0x0B5B. Both follow
        /// the plus-one rule.
        /// </summary>
        public const OpCode CONF_OSD_POS_r = (OpCode)0x0AE00C30;  // []
        public const OpCode CONF_OSD_POS_w = (OpCode)0x0AE00C31;  // [w]
        public const OpCode CONF_MAX_RECORDING_RETENTION_TIME_r = (OpCode)0x0B5B0C30;
        public const OpCode CONF_MAX_RECORDING_RETENTION_TIME_w = (OpCode)0x0B5B0C31;
        /// <summary>
        /// The auto tracker mode is a read and write pair. Tracking an object position has only a
        /// write name at 0x0C28.
        /// </summary>
        public const OpCode CONF_MODE_AUTO_TRACKER_r = (OpCode)0x0B400130;
        public const OpCode CONF_MODE_AUTO_TRACKER_w = (OpCode)0x0B400131;
        public const OpCode CONF_AUTO_TRACKER_TRACK_OBJECT_POS_w = (OpCode)0x0C280C31;
        /// <summary>
        /// The device GUID and AAC bitrate pairs follow the plus-one rule, at 0x0B22 and 0x0B9A
        /// respectively.
        /// </summary>
        public const OpCode CONF_DEVICE_GUID_r = (OpCode)0x0B220C30;  // []
        public const OpCode CONF_DEVICE_GUID_w = (OpCode)0x0B220C31;  // [w]
        public const OpCode CONF_AUDIO_AAC_BITRATE_r = (OpCode)0x0B9A0830;
        public const OpCode CONF_AUDIO_AAC_BITRATE_w = (OpCode)0x0B9A0831;

        /// <summary>
        /// The audio on/off pair uses third byte 0x00 and the record format pair uses 0x01. The
        /// password settings pair uses 0x10.
        /// </summary>
        public const OpCode CONF_AUDIO_ON_OFF_r = (OpCode)0x000C0030;
        public const OpCode CONF_AUDIO_ON_OFF_w = (OpCode)0x000C0031;
        public const OpCode CONF_AUDIO_REC_FORMAT_r = (OpCode)0x0AE90130;
        public const OpCode CONF_AUDIO_REC_FORMAT_w = (OpCode)0x0AE90131;
        public const OpCode CONF_PASSWORD_SETTINGS_r = (OpCode)0x028B1030;
        public const OpCode CONF_PASSWORD_SETTINGS_w = (OpCode)0x028B1031;

        /// <summary>
        /// Start, stop and continue editing sit at consecutive upper halves 0x0A38, 0x0A39 and
        /// 0x0A3A, all ending in 0x31. Saving the reference image is also a write-only code, at
        /// 0x0805.
        /// </summary>
        public const OpCode CONF_START_VIPROC_CONFIG_EDITING_w = (OpCode)0x0A380831;
        public const OpCode CONF_CONTINUE_VIPROC_CONFIG_EDITING_w = (OpCode)0x0A3A0831;
        public const OpCode CONF_STOP_VIPROC_CONFIG_EDITING_w = (OpCode)0x0A390831;
        public const OpCode CONF_VIPROC_SAVE_REFERENCE_IMAGE = (OpCode)0x08050031;

        /// <summary>
        /// The reference image filename and configuration count are read-only. The name-lines,
        /// stream security, variant and format-span codes below are read and write pairs.
        /// </summary>
        public const OpCode CONF_VIPROC_REFERENCE_IMAGE_FILENAME = (OpCode)0x08061030;
        public const OpCode CONF_NUMBER_OF_VIPROC_CONFIGS = (OpCode)0x0A3C0830;
        public const OpCode CONF_CAMNAME_LINES_r = (OpCode)0x0BB11430;
        public const OpCode CONF_CAMNAME_LINES_w = (OpCode)0x0BB11431;
        public const OpCode CONF_STREAM_SECURITY_V2_r = (OpCode)0x0BB80C30;
        public const OpCode CONF_STREAM_SECURITY_V2_w = (OpCode)0x0BB80C31;
        public const OpCode CONF_STREAM_SECURITY_OPTIONS_r = (OpCode)0x0BB90C30;
        public const OpCode CONF_STREAM_SECURITY_OPTIONS_w = (OpCode)0x0BB90C31;
        /// <summary>
        /// The variant options code is read-only at 0x0BB6 with third byte 0x0C. The variant ID
        /// pair sits at 0x0BB2 with 0x08.
        /// </summary>
        public const OpCode CONF_SOFT_VARIANT_ID_OPTIONS = (OpCode)0x0BB60C30;
        public const OpCode CONF_SOFT_VARIANT_ID_r = (OpCode)0x0BB20830;
        public const OpCode CONF_SOFT_VARIANT_ID_w = (OpCode)0x0BB20831;
        public const OpCode CONF_FORMAT_FS_SPAN_r = (OpCode)0x09E60C30;
        public const OpCode CONF_FORMAT_FS_SPAN_w = (OpCode)0x09E60C31;
        /// <summary>
        /// The remote recording device pair uses third byte 0x10. The storage list pair below uses
        /// 0x0C.
        /// </summary>
        public const OpCode CONF_REMOTE_REC_DEVICE_r = (OpCode)0x0A851030;
        public const OpCode CONF_REMOTE_REC_DEVICE_w = (OpCode)0x0A851031;
        public const OpCode CONF_STORAGE_LIST_r = (OpCode)0x0A370C30;  // moved from Rcp.pdf
        public const OpCode CONF_STORAGE_LIST_w = (OpCode)0x0A370C31;  // moved from Rcp.pdf
        public const OpCode CONF_STORAGE_MEDIUM_AVAIL = (OpCode)0x09D40C30;

        /// <summary>
        /// WPS setup is write-only, at 0x0BC4 with third byte 0x10. Its status and the link test
        /// are read-only codes with third bytes 0x01 and 0x04.
        /// </summary>
        public const OpCode CONF_WLAN_WPS_SETUP_w = (OpCode)0x0BC41031;
        public const OpCode CONF_WLAN_WPS_STATUS = (OpCode)0x0BC50130;
        public const OpCode CONF_WLAN_LINK_TEST = (OpCode)0x0B230430;

        /// <summary>
        /// The encoder resolution, scene control options and stamping properties are read-only.
        /// Only the stamp itself, at 0x0C71, has a write name.
        /// </summary>
        public const OpCode CONF_ENC_CURRENT_RESOLUTION = (OpCode)0x0B4B0C30;
        public const OpCode CONF_ENC_DYN_SCENE_CTRL_OPTIONS = (OpCode)0x0CB70C30;
        public const OpCode CONF_ENC_STAMPING_PROPERTIES = (OpCode)0x0BB30C30;
        public const OpCode CONF_STAMP_r = (OpCode)0x0C710C30;  // []
        public const OpCode CONF_STAMP_w = (OpCode)0x0C710C31;  // [w]
        /// <summary>
        /// The first datetime pair is at 0x0AFD and the V2 pair at 0x0BA8, both with third byte
        /// 0x10. The time zone string pair uses 0x14 in the 0xD0 range.
        /// </summary>
        public const OpCode CONF_SYSTEM_DATETIME_r = (OpCode)0x0AFD1030;  // []
        public const OpCode CONF_SYSTEM_DATETIME_w = (OpCode)0x0AFD1031;  // [w]
        public const OpCode CONF_SYSTEM_DATETIME_V2_r = (OpCode)0x0BA81030;  // []
        public const OpCode CONF_SYSTEM_DATETIME_V2_w = (OpCode)0x0BA81031;  // [w]
        public const OpCode TIME_ZONE_STRING_r = (OpCode)0xD0271430;  // moved from Rcp.pdf
        public const OpCode TIME_ZONE_STRING_w = (OpCode)0xD0271431;  // moved from Rcp.pdf

        /// <summary>
        /// The polygon privacy mask has a read-only options code and a read and write pair. The
        /// dome position pair at 0x0C48 follows the plus-one rule.
        /// </summary>
        public const OpCode CONF_PRIV_MSK_OPTIONS = (OpCode)0x0BD70C30;  // []
        public const OpCode CONF_PRIV_MSK_POLY_r = (OpCode)0x0BD80C30;  // []
        public const OpCode CONF_PRIV_MSK_POLY_w = (OpCode)0x0BD80C31;  // [w]
        
        public const OpCode CONF_PRIV_MASK_DOME_PTZ_POS_r = (OpCode)0x0C480C30;  // []
        public const OpCode CONF_PRIV_MASK_DOME_PTZ_POS_w = (OpCode)0x0C480C31;  // []
        
        /// <summary>
        /// The VCA mask codes follow the same layout as the privacy masks just above: options at
        /// 0x0C6F, polygon at 0x0C6E and dome position at 0x0C70.
        /// </summary>
        public const OpCode CONF_VCA_MSK_OPTIONS = (OpCode)0x0C6F0C30;  // []
        public const OpCode CONF_VCA_MSK_POLY_r = (OpCode)0x0C6E0C30;  // []
        public const OpCode CONF_VCA_MSK_POLY_w = (OpCode)0x0C6E0C31;  // [w]
        public const OpCode CONF_VCA_MASK_DOME_PTZ_POS_r = (OpCode)0x0C700C30;  // []
        public const OpCode CONF_VCA_MASK_DOME_PTZ_POS_w = (OpCode)0x0C700C31;  // []
        public const OpCode CONF_VIDEO_STATIC_SCENE_REGIONS_r = (OpCode)0x06230C30;  // []
        public const OpCode CONF_VIDEO_STATIC_SCENE_REGIONS_w = (OpCode)0x06230C31;  // [w]
        /// <summary>
        /// The camera position, all-positions, orientation and surrounding codes each have their
        /// own pairs. The options codes at 0x0BE0 and 0x0BE2 have no write names.
        /// </summary>
        public const OpCode CONF_CAMERA_POSITION_OPTIONS = (OpCode)0x0BE00C30;  // moved from Rcp.pdf
        public const OpCode CONF_CAMERA_POSITION_r = (OpCode)0x0BDF0C30;  // moved from Rcp.pdf
        public const OpCode CONF_CAMERA_POSITION_w = (OpCode)0x0BDF0C31;  // []
        public const OpCode CONF_CAMERA_POSITION_ALL_r = (OpCode)0x0D130C30;  // []
        public const OpCode CONF_CAMERA_POSITION_ALL_w = (OpCode)0x0D130C31;  // [w]
        public const OpCode CONF_CAMERA_ORIENTATION_r = (OpCode)0x0BE50C30;  // moved from Rcp.pdf
        public const OpCode CONF_CAMERA_ORIENTATION_w = (OpCode)0x0BE50C31;  // []
        public const OpCode CONF_CAMERA_SURROUNDING_OPTIONS = (OpCode)0x0BE20C30;  // [w]
        public const OpCode CONF_CAMERA_SURROUNDING_r = (OpCode)0x0BE10C30;  // moved from Rcp.pdf
        public const OpCode CONF_CAMERA_SURROUNDING_w = (OpCode)0x0BE10C31;  // []
        /// <summary>
        /// The GOP structure options pair is at 0x0BEF. Manipulation alarm count and virtual lines
        /// have only the read pattern.
        /// </summary>
        public const OpCode CONF_GOP_STRUCTURE_OPTIONS_r = (OpCode)0x0BEF0C30;  // []
        public const OpCode CONF_GOP_STRUCTURE_OPTIONS_w = (OpCode)0x0BEF0C31;  // [w]
        public const OpCode CONF_NBR_OF_MANIPULATION_ALARMS = (OpCode)0x0AF10830;  // [w]
        public const OpCode CONF_VIRTUAL_LINES = (OpCode)0x0BF40C30;  // []
        
        public const OpCode CONF_LED_CAPS = (OpCode)0x0BF80830;  // []
        /// <summary>
        /// The custom and fire parameter pairs are at 0x0802 and 0x0C0C. The suggested fire mask is
        /// read-only at 0x0C31.
        /// </summary>
        public const OpCode CONF_VIPROC_CUSTOM_PARAMETERS_r = (OpCode)0x08020C30; // []
        public const OpCode CONF_VIPROC_CUSTOM_PARAMETERS_w = (OpCode)0x08020C31; // [w]
        public const OpCode CONF_VIPROC_FIRE_PARAMETERS_r = (OpCode)0x0C0C0C30; // []
        public const OpCode CONF_VIPROC_FIRE_PARAMETERS_w = (OpCode)0x0C0C0C31; // [w]
        public const OpCode CONF_VCA_SUGGESTED_FIREMASK = (OpCode)0x0C310C30; // []
        
        /// <summary>
        /// The tag, tagged configuration and operator parameter pairs each follow the plus-one
        /// rule, at 0x0BAC, 0x0A42 and 0x0A1B.
        /// </summary>
        public const OpCode CONF_VIPROC_CUSTOM_PARAMETERS_TAGS_r = (OpCode)0x0BAC0C30;  // []
        public const OpCode CONF_VIPROC_CUSTOM_PARAMETERS_TAGS_w = (OpCode)0x0BAC0C31; // [w]
        public const OpCode CONF_VIPROC_TAGGED_CONFIG_r = (OpCode)0x0A420C30; // []
        public const OpCode CONF_VIPROC_TAGGED_CONFIG_w = (OpCode)0x0A420C31; // [w]
        public const OpCode CONF_VCD_OPERATOR_PARAMS_r = (OpCode)0x0A1B0C30; // []
        public const OpCode CONF_VCD_OPERATOR_PARAMS_w = (OpCode)0x0A1B0C31; // [w]

        /// <summary>
        /// The certificate codes sit between 0x0BE9 and 0x0BF3. The request itself is write-only at
        /// 0x0BEC, and its options and progress are read-only at 0x0BED and 0x0BF0.
        /// </summary>
        public const OpCode CONF_CERTIFICATE_r = (OpCode)0x0BE90C30; // []

        public const OpCode CONF_CERTIFICATE_w = (OpCode)0x0BE90C31; // [w] 
        public const OpCode CONF_CERTIFICATE_OPTIONS = (OpCode)0x0BEA0C30; // []
        public const OpCode CONF_CERTIFICATE_LIST = (OpCode)0x0BEB0C30; // []

        public const OpCode CONF_CERTIFICATE_USAGE_OPTIONS = (OpCode)0x0BF30C30; // []
        public const OpCode CONF_CERTIFICATE_REQUEST_OPTIONS = (OpCode)0x0BED0C30; // []
        public const OpCode CONF_CERTIFICATE_REQUEST_PROGRESS = (OpCode)0x0BF00C30; // [w]

        public const OpCode CONF_CERTIFICATE_USAGE_r = (OpCode)0x0BF20C30; // []
        public const OpCode CONF_CERTIFICATE_USAGE_w = (OpCode)0x0BF20C31; // []
        public const OpCode CONF_CERTIFICATE_REQUEST_w = (OpCode)0x0BEC0C31; // [w]
        /// <summary>
        /// The SNMP trap list pair follows the plus-one rule at 0x0A11.
        /// </summary>
        public const OpCode CONF_SNMP_TRAP_LIST_r = (OpCode)0x0A110C30; // []
        public const OpCode CONF_SNMP_TRAP_LIST_w = (OpCode)0x0A110C31; // []
        
        /// <summary>
        /// The access protection and password policy pairs both use third byte 0x00.
        /// </summary>
        public const OpCode CONF_ACCESS_PROTECTION_ENFORCEMENT_r = (OpCode)0x0C670030; // []
        public const OpCode CONF_ACCESS_PROTECTION_ENFORCEMENT_w = (OpCode)0x0C670031;
        
        public const OpCode CONF_ACCESS_PASSWORD_POLICY_r = (OpCode)0x0C880030; // []
        public const OpCode CONF_ACCESS_PASSWORD_POLICY_w = (OpCode)0x0C880031;
        
        /// <summary>
        /// The SD card status and slot count are read-only. The lifespan enable and alarm threshold
        /// pairs are read and write, with third bytes 0x00 and 0x01.
        /// </summary>
        public const OpCode CONF_SD_CARD_LIFE_SPAN_STATUS = (OpCode)0x0C5A0C30; // []
        public const OpCode CONF_SD_CARD_LIFE_SPAN_ENABLE_r = (OpCode)0x0C9C0030; // []
        public const OpCode CONF_SD_CARD_LIFE_SPAN_ENABLE_w = (OpCode)0x0C9C0031;
        public const OpCode CONF_SD_CARD_LIFE_SPAN_ALARM_THRESHOLD_r = (OpCode)0x0C870130; // []
        public const OpCode CONF_SD_CARD_LIFE_SPAN_ALARM_THRESHOLD_w = (OpCode)0x0C870131;
        public const OpCode CONF_NBR_OF_SD_CARD_SLOTS_r = (OpCode)0x0CB20830; // []
        
        /// <summary>
        /// The video and audio multicast groups use third byte 0x10, the two ports use 0x02, and
        /// TTL and IGMP version use 0x01. Each setting is its own pair, so a group address and its
        /// port are written separately.
        /// </summary>
        public const OpCode CONF_MULTICAST_VIDEO_GROUP_IP_STR_r = (OpCode)0x01B41030; // []
        public const OpCode CONF_MULTICAST_VIDEO_GROUP_IP_STR_w = (OpCode)0x01B41031;
        public const OpCode CONF_MULTICAST_AUDIO_GROUP_IP_STR_r = (OpCode)0x0CD21030; // []
        public const OpCode CONF_MULTICAST_AUDIO_GROUP_IP_STR_w = (OpCode)0x0CD21031;
        public const OpCode CONF_MULTICAST_VIDEO_PORT_r = (OpCode)0x02860230; // []
        public const OpCode CONF_MULTICAST_VIDEO_PORT_w = (OpCode)0x02860231;
        public const OpCode CONF_MULTICAST_AUDIO_PORT_r = (OpCode)0x01B20230; // []
        public const OpCode CONF_MULTICAST_AUDIO_PORT_w = (OpCode)0x01B20231;
        public const OpCode CONF_MULTICAST_TTL_r = (OpCode)0x02670130; // []
        public const OpCode CONF_MULTICAST_TTL_w = (OpCode)0x02670131;
        public const OpCode CONF_IGMP_VERSION_r = (OpCode)0x09E50130;
        public const OpCode CONF_IGMP_VERSION_w = (OpCode)0x09E50131;
        /// <summary>
        /// The encoder streaming pair uses third byte 0x08 at 0x099A.
        /// </summary>
        public const OpCode CONF_VIDEO_ENC_STREAMING_r = (OpCode)0x099A0830; // []
        public const OpCode CONF_VIDEO_ENC_STREAMING_w = (OpCode)0x099A0831;
        
        /// <summary>
        /// The preset name list and mounting list are read-only, with third bytes 0x0C and 0x10.
        /// </summary>
        public const OpCode CONF_GETPROFILE_ALGO_PRESET_NAME_LIST = (OpCode)0x0C6C0C30;
        public const OpCode CONF_PREDEFINED_MOUNTING_LIST = (OpCode)0x0C761030;
        /// <summary>
        /// The calibration pair is at 0x0C34. The advanced user settings have a write name at
        /// 0x0BDA and read-only list and options codes at 0x0BDC and 0x0BD9.
        /// </summary>
        public const OpCode CONF_CAMERA_CALIBRATION_r = (OpCode)0x0C340C30; // []
        public const OpCode CONF_CAMERA_CALIBRATION_w = (OpCode)0x0C340C31; // []
        public const OpCode CONF_ADV_USER_SETTINGS_w = (OpCode)0x0BDA0C31;
        public const OpCode CONF_ADV_USER_SETTINGS_LIST = (OpCode)0x0BDC0C30;
        public const OpCode CONF_ADV_USER_OPTIONS = (OpCode)0x0BD90C30;
        /// <summary>
        /// The authentication mode pair follows the plus-one rule at 0x0BE3.
        /// </summary>
        public const OpCode CONF_USER_AUTH_MODE_r = (OpCode)0x0BE30C30;
        public const OpCode CONF_USER_AUTH_MODE_w = (OpCode)0x0BE30C31;

        /// <summary>
        /// The boot state is read-only. The services, syslog level, debug strings and SNMP pairs
        /// that follow each have their own upper half.
        /// </summary>
        public const OpCode CONF_BOOT_STATE = (OpCode)0x09E30830;
        public const OpCode CONF_NETWORK_SERVICES_r = (OpCode)0x0C620C30;
        public const OpCode CONF_NETWORK_SERVICES_w = (OpCode)0x0C620C31;
        public const OpCode CONF_SYSLOG_LOG_LEVEL_r = (OpCode)0x0C5E0130;
        public const OpCode CONF_SYSLOG_LOG_LEVEL_w = (OpCode)0x0C5E0131;
        public const OpCode CONF_DEBUG_EN_PRINT_STRINGS_r = (OpCode)0x0C5B1030;
        public const OpCode CONF_DEBUG_EN_PRINT_STRINGS_w = (OpCode)0x0C5B1031;
        public const OpCode CONF_SNMP_SRV_PORT_r = (OpCode)0x0A250230;
        public const OpCode CONF_SNMP_SRV_PORT_w = (OpCode)0x0A250231;
        public const OpCode CONF_SNMP_SERVER_MODE_r = (OpCode)0x0C4E0130;
        public const OpCode CONF_SNMP_SERVER_MODE_w = (OpCode)0x0C4E0131;
        public const OpCode CONF_SNMP_USER_PROFILE_r = (OpCode)0x0C4F0C30;
        public const OpCode CONF_SNMP_USER_PROFILE_w = (OpCode)0x0C4F0C31;
        
        /// <summary>
        /// The keyboard codes here sit in the 0xE2 range, above 0x7FFFFFFF, except the two password
        /// pairs at 0x0A34 and 0x0A69. The licensed channel codes use third byte 0x04 and have no
        /// write names.
        /// </summary>
        public const OpCode CONF_KBD_CONFIG_r = (OpCode)0xE21A0C30;
        public const OpCode CONF_KBD_CONFIG_w = (OpCode)0xE21A0C31;
        public const OpCode CONF_KBD_PASSWORD_CAMERA_r = (OpCode)0x0A341030;
        public const OpCode CONF_KBD_PASSWORD_CAMERA_w = (OpCode)0x0A341031;
        public const OpCode CONF_KBD_PASSWORD_r = (OpCode)0x0A691030;
        public const OpCode CONF_KBD_PASSWORD_w = (OpCode)0x0A691031;
        public const OpCode CONF_KBD_CONNECT_PARAMS_r = (OpCode)0x0A330C30;
        public const OpCode CONF_KBD_CONNECT_PARAMS_w = (OpCode)0x0A330C31;
        public const OpCode CONF_KBD_CONFIG_CAMERA_MAPPING_r = (OpCode)0xE2540C30;
        public const OpCode CONF_KBD_CONFIG_CAMERA_MAPPING_w = (OpCode)0xE2540C31;
        public const OpCode CONF_KBD_LICENSED_CHANNELS = (OpCode)0xE21F0430;
        public const OpCode CONF_KBD_LICENSED_CHANNELS_IN_DECODER_GROUP = (OpCode)0xE2230430;
        
        /// <summary>
        /// The decoder group pair uses third byte 0x0C and the decoder count pair uses 0x04, both
        /// in the 0xE2 range.
        /// </summary>
        public const OpCode CONF_DECODER_GROUP_r = (OpCode)0xE21D0C30;
        public const OpCode CONF_DECODER_GROUP_w = (OpCode)0xE21D0C31;
        public const OpCode NUMBER_OF_DECODERS_r = (OpCode)0xE20B0430;
        public const OpCode NUMBER_OF_DECODERS_w = (OpCode)0xE20B0431;

        /// <summary>
        /// The sealing enable pair is at 0x0C8A and its status is read-only at 0x0C8C. The socket
        /// knocker mode pair and its status sit at 0x0B5C and 0x0B98.
        /// </summary>
        public const OpCode CONF_CONFIG_SEALING_ENABLED_r = (OpCode)0x0C8A0130;
        public const OpCode CONF_CONFIG_SEALING_ENABLED_w = (OpCode)0x0C8A0131;
        public const OpCode CONF_SOCKET_KNOCKER_MODE_r = (OpCode)0x0B5C0830;
        public const OpCode CONF_SOCKET_KNOCKER_MODE_w = (OpCode)0x0B5C0831;
        public const OpCode CONF_SOCKET_KNOCKER_STATUS = (OpCode)0x0B980C30;
        /// <summary>
        /// The CBS status is a pair at 0x0C73, commissioning is write-only at 0x0C72, and the
        /// portal info is read-only.
        /// </summary>
        public const OpCode CONF_CBS_STATUS_r = (OpCode)0x0C730C30;
        public const OpCode CONF_CBS_STATUS_w = (OpCode)0x0C730C31;
        public const OpCode CONF_REMOTE_PORTAL_INFO = (OpCode)0x0D000C30;
        public const OpCode CONF_CBS_COMMISSION_w = (OpCode)0x0C720C31;
        public const OpCode CONF_CONFIG_SEALING_STATUS = (OpCode)0x0C8C0C30;
        /// <summary>
        /// The codes from here to the encoder stream count are read-only capability and status
        /// values with no write names in the class.
        /// </summary>
        public const OpCode CONF_WLAN_OPERATING_MODE = (OpCode)0x0AC70130;
        public const OpCode CONF_FW_MIN_VERSION	= (OpCode)0x0BAB0830;
        public const OpCode CONF_RCP_CODER_LIST = (OpCode)0xFF110C30;
        public const OpCode CONF_SECURE_BOOT_SETTINGS = (OpCode)0x0D070830;
        public const OpCode CONF_ISCSI_MULTIPATH_STATE = (OpCode)0x0C140C30;
        public const OpCode CONF_H264_ENC_BASE_OP_MODE_CAPS_VERBOSE = (OpCode)0x0C7C0C30;
        public const OpCode CONF_NBR_OF_ENC_STREAMS = (OpCode)0x0CB10830;
        
        /// <summary>
        /// The resolution options, system load, JPEG posting resolutions and cloud connection codes
        /// are read-only.
        /// </summary>
        public const OpCode CONF_ENC_PROFILE_RESOLUTION_OPTIONS = (OpCode)0x0C990C30;
        
        public const OpCode CONF_SYSTEM_LOAD = (OpCode)0x0CB50C30;
        public const OpCode CONF_RECOMMENDED_JPEG_POSTING_RESOLUTIONS = (OpCode)0x0D090C30;
        public const OpCode CONF_SAST_CLOUD_CONNECTION = (OpCode)0x0CFA0030;
        /// <summary>
        /// The audio processor name uses third byte 0x14 and its configuration uses 0x0C. The alarm
        /// and the final code in this group are read-only.
        /// </summary>
        public const OpCode CONF_AUPROC_NAME_r = (OpCode)0x0A7C1430;
        public const OpCode CONF_AUPROC_NAME_w = (OpCode)0x0A7C1431;
        public const OpCode CONF_AUPROC_CONFIG_r = (OpCode)0x0A7A0C30;
        public const OpCode CONF_AUPROC_CONFIG_w = (OpCode)0x0A7A0C31;
        public const OpCode CONF_AUPROC_ALARM = (OpCode)0x0A790C30;
        public const OpCode CONF_AUPROC_MEL = (OpCode)0x0A7B0C30;
        /// <summary>
        /// The SNMP write community pair uses third byte 0x10. The engine ID below is read-only.
        /// </summary>
        public const OpCode CONF_SNMP_WRITE_COMMUNITY_r = (OpCode)0x0B171030;
        public const OpCode CONF_SNMP_WRITE_COMMUNITY_w = (OpCode)0x0B171031;
        public const OpCode CONF_SNMP_V3_ENGINEID = (OpCode)0x0D101030;
        /// <summary>
        /// The lock code, feature list and system info file are read-only, while installing and
        /// uninstalling a licence are write-only at 0x0D1C and 0x0D21. An install therefore cannot
        /// be read back through its own code.
        /// </summary>
        public const OpCode CONF_LICENSE_LOCK_CODE = (OpCode)0x0D1B1030;
        public const OpCode CONF_THALES_LIC_INSTALL_w = (OpCode)0x0D1C1031;
        public const OpCode CONF_THALES_LIC_UNINSTALL_w = (OpCode)0x0D211031;
        public const OpCode CONF_THALES_FEATURE_LIST = (OpCode)0x0D1D1030;
        public const OpCode CONF_SYSTEM_INFO_FILE = (OpCode)0x0D1E1030;
        /// <summary>
        /// Holds the same value as APP_OPTION_SET_r further down, 0x09E21030. Both names send the
        /// same request, and one switch may use only one of them.
        /// </summary>
        public const OpCode CONF_APP_OPTION_SET_r = (OpCode)0x09E21030;
        /// <summary>
        /// The output standard options are read-only. The standard, display format and cropping
        /// pairs sit at 0x0700, 0x070A and 0x070C, with third bytes 0x01, 0x02 and 0x01.
        /// </summary>
        public const OpCode CONF_VIDEO_OUT_STANDARD_OPTIONS = (OpCode)0x0D0E0C30;
        public const OpCode CONF_VIDEO_OUT_STANDARD_r = (OpCode)0x07000130;
        public const OpCode CONF_VIDEO_OUT_STANDARD_w = (OpCode)0x07000131;
        public const OpCode CONF_VIDEO_OUT_DISPLAY_FORMAT_r = (OpCode)0x070A0230;
        public const OpCode CONF_VIDEO_OUT_DISPLAY_FORMAT_w = (OpCode)0x070A0231;
        public const OpCode CONF_VIDEO_OUT_CROPPING_r = (OpCode)0x070C0130;
        public const OpCode CONF_VIDEO_OUT_CROPPING_w = (OpCode)0x070C0131;
        /// <summary>
        /// The auxiliary power and USB plug status codes are read-only, with third byte 0x08.
        /// </summary>
        public const OpCode CONF_AUXILIARY_POWER = (OpCode)0x0C550830;
        public const OpCode CONF_USB_PORT_PLUG_STATUS = (OpCode)0x0D250830;
        /// <summary>
        /// The IPv4 and IPv6 enable pairs sit at 0x0CF0 and 0x0D18, and both use third byte 0x08.
        /// </summary>
        public const OpCode CONF_IPV4_ENABLE_r = (OpCode)0x0CF00830;
        public const OpCode CONF_IPV4_ENABLE_w = (OpCode)0x0CF00831;
        public const OpCode CONF_IPV6_ENABLE_r = (OpCode)0x0D180830;
        public const OpCode CONF_IPV6_ENABLE_w = (OpCode)0x0D180831;
        public const OpCode CONF_STD_MEDIA_ENCAPSULATION_PROTOKOL_r = (OpCode)0x03090130;
        public const OpCode CONF_STD_MEDIA_ENCAPSULATION_PROTOKOL_w = (OpCode)0x03090131;
        /// <summary>
        /// This write has no read twin in the class. Its upper half, 0x0CBE, is unrelated to any of
        /// the network setting codes.
        /// </summary>
        public const OpCode CONF_APPLY_NETWORK_SETTINGS_w = (OpCode)0x0CBE0831;
        public const OpCode CONF_SENSOR_ORIENTATION = (OpCode)0x0C390C30;
        /// <summary>
        /// The traffic shaper limit has a plain pair with third byte 0x08 at 0x0D16 and an extended
        /// pair with 0x0C at 0x0D31.
        /// </summary>
        public const OpCode CONF_TRAFFIC_SHAPER_LIMIT_r = (OpCode)0x0D160830;
        public const OpCode CONF_TRAFFIC_SHAPER_LIMIT_w = (OpCode)0x0D160831;
        public const OpCode CONF_TRAFFIC_SHAPER_LIMIT_EXT_r = (OpCode)0x0D310C30;
        public const OpCode CONF_TRAFFIC_SHAPER_LIMIT_EXT_w = (OpCode)0x0D310C31;
        /// <summary>
        /// The audio maximum values are read-only. Each level has its own pair, for example input
        /// level read 0x000A0830 and write 0x000A0831.
        /// </summary>
        public const OpCode CONF_AUDIO_OPTIONS = (OpCode)0x09BF0830;
        public const OpCode CONF_AUDIO_INPUT_MAX = (OpCode)0x09BA0830;
        public const OpCode CONF_AUDIO_OUTPUT_MAX = (OpCode)0x09BB0830;
        public const OpCode CONF_AUDIO_MIC_MAX = (OpCode)0x09BD0830;
        public const OpCode CONF_AUDIO_MIC_INTERNAL_MAX = (OpCode)0x0D340830;
        public const OpCode CONF_AUDIO_MIC_EXTERNAL_MAX = (OpCode)0x0D350830;
        public const OpCode CONF_AUDIO_INPUT_LEVEL_r = (OpCode)0x000A0830;
        public const OpCode CONF_AUDIO_INPUT_LEVEL_w = (OpCode)0x000A0831;
        public const OpCode CONF_AUDIO_OUTPUT_LEVEL_r = (OpCode)0x09B70830;
        public const OpCode CONF_AUDIO_OUTPUT_LEVEL_w = (OpCode)0x09B70831;
        public const OpCode CONF_AUDIO_MIC_LEVEL_r = (OpCode)0x09BC0830;
        public const OpCode CONF_AUDIO_MIC_LEVEL_w = (OpCode)0x09BC0831;
        public const OpCode CONF_AUDIO_MIC_INTERNAL_LEVEL_r = (OpCode)0x0D320830;
        public const OpCode CONF_AUDIO_MIC_INTERNAL_LEVEL_w = (OpCode)0x0D320831;
        public const OpCode CONF_AUDIO_MIC_EXTERNAL_LEVEL_r = (OpCode)0x0D330830;
        public const OpCode CONF_AUDIO_MIC_EXTERNAL_LEVEL_w = (OpCode)0x0D330831;
        /// <summary>
        /// The web GUI enable pair uses third byte 0x00 and the host name pair uses 0x14.
        /// </summary>
        public const OpCode CONF_WEBGUI_ENABLED_r = (OpCode)0x0D420030;
        public const OpCode CONF_WEBGUI_ENABLED_w = (OpCode)0x0D420031;
        public const OpCode CONF_HOST_NAME_r = (OpCode)0x0CDA1430;
        public const OpCode CONF_HOST_NAME_w = (OpCode)0x0CDA1431;
        /// <summary>
        /// The LLDP options code is read-only. The TLV enable pair follows the plus-one rule at
        /// 0x0CA2.
        /// </summary>
        public const OpCode CONF_LLDP_ENABLE_TLVS_OPTIONS = (OpCode)0x0D470830;
        public const OpCode CONF_LLDP_ENABLE_TLVS_r = (OpCode)0x0CA20830;
        public const OpCode CONF_LLDP_ENABLE_TLVS_w = (OpCode)0x0CA20831;
        /// <summary>
        /// Each linked-device field is its own pair: IP at 0x0D4A, port at 0x0D4B, password at
        /// 0x0D4C, user at 0x0D4D and protocol at 0x0D4E. Configuring a linked device therefore
        /// takes one write per field.
        /// </summary>
        public const OpCode CONF_LINKED_DEVICE_IP_STRING_r = (OpCode)0x0D4A1030;
        public const OpCode CONF_LINKED_DEVICE_IP_STRING_w = (OpCode)0x0D4A1031;
        
        public const OpCode CONF_LINKED_DEVICE_PASSWORD_r = (OpCode)0x0D4C1030;
        public const OpCode CONF_LINKED_DEVICE_PASSWORD_w = (OpCode)0x0D4C1031;
        public const OpCode CONF_LINKED_DEVICE_PORT_r = (OpCode)0x0D4B0230;
        public const OpCode CONF_LINKED_DEVICE_PORT_w = (OpCode)0x0D4B0231;
        public const OpCode CONF_LINKED_DEVICE_PROTOCOL_r = (OpCode)0x0D4E0230;
        public const OpCode CONF_LINKED_DEVICE_PROTOCOL_w = (OpCode)0x0D4E0231;
        public const OpCode CONF_LINKED_DEVICE_USER_r = (OpCode)0x0D4D1030;
        public const OpCode CONF_LINKED_DEVICE_USER_w = (OpCode)0x0D4D1031;
        /// <summary>
        /// Bind is write-only, discover is a read and write pair, and get-info is read-only, at
        /// 0x0D51, 0x0D50 and 0x0D52.
        /// </summary>
        public const OpCode CONF_LINKED_DEVICE_BIND_w = (OpCode)0x0D510C31;
        public const OpCode CONF_LINKED_DEVICE_DISCOVER_r = (OpCode)0x0D500C30;
        public const OpCode CONF_LINKED_DEVICE_DISCOVER_w = (OpCode)0x0D500C31;
        public const OpCode CONF_LINKED_DEVICE_GET_INFO_r = (OpCode)0x0D520C30;

        public const OpCode CONF_DEVICE_OPTIMIZATION_PROFILE_OPTIONS = (OpCode)0x0D580830;

        /// <summary>
        /// Both progress pairs share upper half 0x0701 and differ only in the third byte, 0x01 for
        /// the octet names and 0x08 for the dword names. The caller picks the form it wants to
        /// exchange.
        /// </summary>
        public const OpCode CONF_UPLOAD_PROGRESS_r_toctet = (OpCode)0x07010130;
        public const OpCode CONF_UPLOAD_PROGRESS_w_toctet = (OpCode)0x07010131;
        public const OpCode CONF_UPLOAD_PROGRESS_r_tdword = (OpCode)0x07010830;
        public const OpCode CONF_UPLOAD_PROGRESS_w_tdword = (OpCode)0x07010831;
        /// <summary>
        /// The three upload events end in 0x0020, not 0x30 or 0x31. Their upper halves, 0x0030,
        /// 0x0031 and 0x0032, are consecutive.
        /// </summary>
        public const OpCode CONF_UPLOAD_CONNECTING = (OpCode)0x00300020;
        public const OpCode CONF_UPLOAD_COMPLETED = (OpCode)0x00310020;
        public const OpCode CONF_UPLOAD_FAILED = (OpCode)0x00320020;

        /// <summary>
        /// The VRM_ codes sit in the 0xD0 range, above 0x7FFFFFFF. Login, subscribe, unsubscribe
        /// and set end in 0x31 with third byte 0x14, while the configuration event ends in 0x30.
        /// </summary>
        public const OpCode VRM_SUBMODEL_TYPE = (OpCode)0xD03F0130;
        public const OpCode VRM_DEVICE_TYPE_GUI = (OpCode)0xD0401030;
        public const OpCode VRM_CONFIG_LOGIN = (OpCode)0xD0021431;
        public const OpCode VRM_LICENSE_INFORMATION_r = (OpCode)0xD0100C30;
        public const OpCode VRM_LICENSE_INFORMATION_w = (OpCode)0xD0100C31;
        public const OpCode VRM_TRACK_LIST = (OpCode)0xD0070C30;
        public const OpCode VRM_CONFIG_SUBSCRIBE = (OpCode)0xD0001431;
        public const OpCode VRM_CONFIG_UNSUBSCRIBE = (OpCode)0xD0011431;
        public const OpCode VRM_CONFIG_SET = (OpCode)0xD0041431;
        public const OpCode VRM_CONFIG_EVENT = (OpCode)0xD0051430;
        public const OpCode VRM_JOB_INFORMATION = (OpCode)0xD0120C30;
        public const OpCode VRM_SERVER_STATUS = (OpCode)0xD01F0C30;
        /// <summary>
        /// The encryption enable pair is at 0xD0A5. The camera details pair at 0xD02E and the
        /// camera list read at 0xD02A are separate codes.
        /// </summary>
        public const OpCode VRM_RECORDING_ENCRYPTION_ENABLE_r = (OpCode)0xD0A50130;
        public const OpCode VRM_RECORDING_ENCRYPTION_ENABLE_w = (OpCode)0xD0A50131;
        public const OpCode VRM_CAMERA_DETAILS_r = (OpCode)0xD02E0C30;
        public const OpCode VRM_CAMERA_LIST_r = (OpCode)0xD02A0C30;
        public const OpCode VRM_CAMERA_DETAILS_w = (OpCode)0xD02E0C31;
        public const OpCode VRM_REPLACE_DEVICE_w = (OpCode)0xD0A40C31;
        /// <summary>
        /// These two items use 0x0D2F and 0xD110, not the 0xD0 range of the VRM_ names around them.
        /// </summary>
        public const OpCode CONF_STEALTH_MODE_r = (OpCode)0x0D2F0830;
        public const OpCode CONF_STREAMING_GATEWAY_DEVICES_r = (OpCode)0xD1100C30;
        public const OpCode CONF_STREAMING_GATEWAY_DEVICES_w = (OpCode)0xD1100C31;
        
        /// <summary>
        /// Holds the same value as RcppSDK_ConnectionDropped at the end of the class, 0x00110020,
        /// so the two names are interchangeable but cannot share one switch.
        /// </summary>
        public const OpCode VRM_CONNECTION_DROPPED = (OpCode)0x00110020;
        /// <summary>
        /// The backup job message and format status are read-only, at 0xD00E and 0x09F5.
        /// </summary>
        public const OpCode VRM_UPDATE_MESSAGE_BACKUPJOB = (OpCode)0xD00E0C30;
        public const OpCode VRM_FORMAT_FS_SPAN_STATUS = (OpCode)0x09F50C30;

        /// <summary>
        /// This write-only code uses third byte 0x04 in the 0xE2 range.
        /// </summary>
        public const OpCode MW_SHOW_TEXT_OVERLAYS_w = (OpCode)0xE2190431;

        /// <summary>
        /// The SSD capability code is read-only. The write protection and encryption pairs, like
        /// the USB mode pair below, follow the plus-one rule in the 0xE2 range.
        /// </summary>
        public const OpCode SSD_CAPABILITIES = (OpCode)0xE2260830;
        public const OpCode SSD_WRITE_PROTECTION_MODE_r = (OpCode)0xE2270830;
        public const OpCode SSD_WRITE_PROTECTION_MODE_w = (OpCode)0xE2270831;
        public const OpCode SSD_ENCRYPTION_MODE_r = (OpCode)0xE2280830;
        public const OpCode SSD_ENCRYPTION_MODE_w = (OpCode)0xE2280831;

        public const OpCode USB_MODE_r = (OpCode)0xE2290830;
        public const OpCode USB_MODE_w = (OpCode)0xE2290831;
        
        /// <summary>
        /// The layout list is read-only at 0x09A1. The layout pair at 0x09A2 sits just above it.
        /// </summary>
        public const OpCode DECODER_LAYOUT_LIST = (OpCode)0x09A10C30;
        public const OpCode DECODER_LAYOUT_r = (OpCode)0x09A20C30;  // supported upto T-Box ver. 6.25, later shifted by 3
        public const OpCode DECODER_LAYOUT_w = (OpCode)0x09A20C31;

        /// <summary>
        /// The camera and salvo connect pairs are adjacent at 0xE211 and 0xE212, and the reconnect
        /// pair at 0xE20A uses third byte 0x04.
        /// </summary>
        public const OpCode KBD_CONNECT_CAMERA_r = (OpCode)0xE2110C30;
        public const OpCode KBD_CONNECT_CAMERA_w = (OpCode)0xE2110C31;
        public const OpCode KBD_CONNECT_SALVO_r = (OpCode)0xE2120C30;
        public const OpCode KBD_CONNECT_SALVO_w = (OpCode)0xE2120C31;
        
        public const OpCode RECONNECT_r = (OpCode)0xE20A0430;
        public const OpCode RECONNECT_w = (OpCode)0xE20A0431;

        /// <summary>
        /// The permissions and profile pairs use third byte 0x04, while the settings and global
        /// settings pairs use 0x0C. All four sit at 0xE237 to 0xE23A.
        /// </summary>
        public const OpCode HTD_PERMISSIONS_r = (OpCode)0xE2370430;
        public const OpCode HTD_PERMISSIONS_w = (OpCode)0xE2370431;
        public const OpCode HTD_SETTINGS_r = (OpCode)0xE2380C30;
        public const OpCode HTD_SETTINGS_w = (OpCode)0xE2380C31;
        public const OpCode HTD_GLOBAL_SETTINGS_r = (OpCode)0xE2390C30;
        public const OpCode HTD_GLOBAL_SETTINGS_w = (OpCode)0xE2390C31;
        public const OpCode HTD_PROFILE_r = (OpCode)0xE23A0430;
        public const OpCode HTD_PROFILE_w = (OpCode)0xE23A0431;
        /// <summary>
        /// The banner list, banner salvo configuration and banner salvo connect pairs sit at
        /// 0xE241, 0xE246 and 0xE240.
        /// </summary>
        public const OpCode BANNER_LIST_r = (OpCode)0xE2410C30;
        public const OpCode BANNER_LIST_w = (OpCode)0xE2410C31;
        public const OpCode CONFIG_BANNER_SALVOS_r = (OpCode)0xE2460C30;
        public const OpCode CONFIG_BANNER_SALVOS_w = (OpCode)0xE2460C31;
        public const OpCode CONNECT_BANNER_SALVO_r = (OpCode)0xE2400C30;
        public const OpCode CONNECT_BANNER_SALVO_w = (OpCode)0xE2400C31;
        /// <summary>
        /// The read value matches CONF_APP_OPTION_SET_r. The write value, 0x09E21031, has no other
        /// name in the class.
        /// </summary>
        public const OpCode APP_OPTION_SET_r = (OpCode)0x09E21030;
        public const OpCode APP_OPTION_SET_w = (OpCode)0x09E21031;

        /// <summary>
        /// The dewarping capability code is read-only at 0x0BF7.
        /// </summary>
        public const OpCode CONF_VIDEO_LINE_DEWARPING_MODE_CAPS = (OpCode)0x0BF70C30;

        /// <summary>
        /// The two VOCS configuration pairs sit at 0xE233 and 0xE257. The second is a separate
        /// item, not an offset of the first.
        /// </summary>
        public const OpCode VOCS_CONFIG_r = (OpCode)0xE2330C30;
        public const OpCode VOCS_CONFIG_w = (OpCode)0xE2330C31;

        public const OpCode VOCS_CONFIG2_r = (OpCode)0xE2570C30;
        public const OpCode VOCS_CONFIG2_w = (OpCode)0xE2570C31;

        /// <summary>
        /// The monitor order pair follows the plus-one rule at 0xE207.
        /// </summary>
        public const OpCode MONITOR_ORDER_CCONFIG_r = (OpCode)0xE2070C30;
        public const OpCode MONITOR_ORDER_CCONFIG_w = (OpCode)0xE2070C31;

        /// <summary>
        /// The startup and runtime info codes are adjacent read-only codes at 0xE262 and 0xE263,
        /// with third byte 0x10.
        /// </summary>
        public const OpCode CONF_STARTUP_INFO = (OpCode)0xE2621030;
        public const OpCode CONF_RUNTIME_INFO = (OpCode)0xE2631030;

        /// <summary>
        /// The device IP address pair sits in the 0xD0 range at 0xD052.
        /// </summary>
        public const OpCode DEVICE_IP_ADDRESS_r = (OpCode)0xD0520C30;
        public const OpCode DEVICE_IP_ADDRESS_w = (OpCode)0xD0520C31;

        /// <summary>
        /// The formatted version code shares no bytes with CONF_SOFTWARE_VERSION (0x002F1030), so
        /// the two must be requested separately.
        /// </summary>
        public const OpCode CONF_SOFTWARE_VERSION_FORMATTED = (OpCode)0x0CD41030;

        /// <summary>
        /// The four connection events end in 0x0020 with consecutive upper halves 0x0010 to 0x0013,
        /// so established, dropped, failed and rejected are told apart by that half alone.
        /// </summary>
        public const OpCode RcppSDK_ConnectionEstablished = (OpCode)0x00100020;
        public const OpCode RcppSDK_ConnectionDropped = (OpCode)0x00110020;
        public const OpCode RcppSDK_ConnectionFailed = (OpCode)0x00120020;
        public const OpCode RcppSDK_ConnectionRejected = (OpCode)0x00130020;
    }
}
