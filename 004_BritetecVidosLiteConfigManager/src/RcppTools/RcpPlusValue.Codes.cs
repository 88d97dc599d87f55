/*
 * Holds two groups of numeric constants of the partial RcpPlusValue class: 16-bit tags that say
 * which device value an opcode addresses, and status codes that an RCP+ reply or the client
 * library reports. Callers compare these constants with numbers they take from an opcode or a
 * reply, and nothing here parses or converts anything. Because they are const, their values are
 * compiled into the code that uses them, so changing one needs that code rebuilt.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public partial class RcpPlusValue
    {
        /// <summary>Tag codes (upper 16 bits of an opcode) that RcppDevice.ProcessChangedRcpPlusValue dispatches on.</summary>
        public static class RcpCommands
        {
            /// <summary>
            /// A tag is the upper half of a 32-bit opcode. For the opcode 0x0A0D0C30, 0x0A0D0C30
            /// &gt;&gt; 16 gives 0x0A0D, which equals HD_RECORD_CAM_PROFILES below.
            /// </summary>
            public const ushort LOCAL_CAMERA_NAME = 0x19;
            public const ushort SYSTEM_NAME = 0x24;
            public const ushort EIP_HW_VERSION = 0x2E;
            public const ushort EIP_SW_VERSION = 0x2F;
            public const ushort DP_CAMERA_NAME = 0x7C;
            public const ushort NET_MAC_ADDRESS = 0xBC;
            public const ushort HD_PARTITION_FILE_INFO = 0x901;
            public const ushort HD_PARTITION_PROP_CAM = 0x90B;
            public const ushort HD_PARTITION_GEO = 0x90D;
            public const ushort HD_RECORDER_TIMETABLE = 0x90E;
            public const ushort HD_ALARM_TIMETABLE = 0x910;
            public const ushort IP_PORT_HTTP = 0x954;
            public const ushort CPP_CLUSTER_GROUP_LINK_SETTINGS = 0x9CA;
            public const ushort CPP_CLUSTER_ID = 0x9CB;
            public const ushort CPP_STORAGE_COMPLETE_REPORT = 0x9CF;
            public const ushort HD_CLIP_PROP = 0x9FB;
            /// <summary>
            /// 0xA0B, 0xA0C and 0xA0D are consecutive tags. Their names match the schedule, holiday
            /// and profile classes, but only the numbers here tie a changed value to its handler.
            /// </summary>
            public const ushort HD_RECORD_SCHEDULE = 0xA0B;
            public const ushort HD_RECORD_HOLIDAYS = 0xA0C;
            public const ushort HD_RECORD_CAM_PROFILES = 0xA0D;
            public const ushort IP_PORT_HTTPS = 0xA0E;
            /// <summary>
            /// The secondary variants have tags of their own (0xA49, 0xA4E, 0xB06). A test that
            /// compares only with the primary tag does not match them.
            /// </summary>
            public const ushort HD_RECORD_SCHEDULE_SECONDARY = 0xA49;
            public const ushort HD_PARTITION_PROP_CAM_SECONDARY = 0xA4E;
            public const ushort SUBCOMPONENT_LIST = 0xAA5;
            public const ushort DP_CAMERA_NAME_SECONDARY = 0xB06;
            public const ushort LOCAL_CAMERA_FE_OPTICS_CONF = 0xB07;
            public const ushort EXT_CAPABILITIES_XML_FILE_LIST = 0xB52;
            public const ushort NET_DEVICE_ACCESS_CAPABILITIES = 0xB60;
            public const ushort EIP_INITIAL_VALUES_RX = 0xBB2;
            public const ushort CPP_CTN = 0xBE7;
            public const ushort STORED_CERTIFICATES = 0xBE9;
            public const ushort LOCAL_VIRTUAL_LINES = 0xBF4;
            public const ushort INVENTORY_DEVICE_SEAL_STATE = 0xC8A;
            /// <summary>
            /// Every tag is a ushort, so it fits the 16 bits left after the shift; 0xFF10 is the
            /// largest listed.
            /// </summary>
            public const ushort AUTOMATION_CLASS_GUI_INFO = 0xD01F;
            public const ushort AUTOMATION_TYPE_GUI_INFO = 0xD040;
            public const ushort DEVICE_ACCESS = 0xD0A4;
            public const ushort VSG_CONFIG = 0xD105;
            public const ushort CPP_CREATE_CUSTOM_DEVICE = 0xE21D;
            public const ushort LOCAL_DEVCAPABILITIES = 0xFF10;
        }

        /// <summary>Status codes of RCP+ replies (RCPP_ERR_*) and of the client library (RCPPSDK_ERR_*), as RcppDevice.GetErrorString reads them.</summary>
        public static class RcpErrors
        {
            /// <summary>
            /// The RCPP_ERR_* codes all lie below 0x100 and the RCPPSDK_ERR_* codes start at 0x101.
            /// The prefix can therefore be read from the value range alone.
            /// </summary>
            public const int RCPP_ERR_VERSION = 0x10;
            public const int RCPP_ERR_NOT_REGISTERED = 0x20;
            public const int RCPP_ERR_CLIENTID = 0x21;
            public const int RCPP_ERR_METHOD = 0x30;
            public const int RCPP_ERR_CMD = 0x40;
            public const int RCPP_ERR_ACCESS_TYPE = 0x50;
            public const int RCPP_ERR_DATA_TYPE = 0x60;
            public const int RCPP_ERR_WRITE = 0x70;
            public const int RCPP_ERR_BIG_PACKET = 0x80;
            public const int RCPP_ERR_READ_NOT_SUPPORTED = 0x90;
            public const int RCPP_ERR_AUTH_LEVEL = 0xA0;
            public const int RCPP_ERR_SESSION_ID = 0xB0;
            public const int RCPP_ERR_TRY_LATER = 0xC0;
            public const int RCPP_ERR_TIMEOUT = 0xD0;
            public const int RCPP_ERR_NO_LICENCE = 0xE0;
            /// <summary>
            /// 0xF0 and 0xF1 are the only reply codes not on a multiple of 0x10.
            /// </summary>
            public const int RCPP_ERR_COMMAND_SPECIFIC = 0xF0;
            public const int RCPP_ERR_ADDR_FORMAT = 0xF1;
            public const int RCPPSDK_ERR_RESPONSE_TO = 0x101;
            public const int RCPPSDK_ERR_BAD_PARAM = 0x102;
            public const int RCPPSDK_ERR_WCALLOC = 0x103;
            public const int RCPPSDK_ERR_INV_ADDRESS = 0x104;
            public const int RCPPSDK_ERR_WCFIND = 0x105;
            public const int RCPPSDK_ERR_PKT_SIZE = 0x106;
            public const int RCPPSDK_ERR_CONN_RESET = 0x107;
            public const int RCPPSDK_ERR_QUERY = 0x108;
            public const int RCPPSDK_ERR_WOULD_BLOCK = 0x109;
            /// <summary>
            /// This is hexadecimal 0x110, so it follows 0x109; the values 0x10A to 0x10F are not
            /// used.
            /// </summary>
            public const int RCPPSDK_ERR_CERTIFICATE = 0x110;
            public const int RCPPSDK_ERR_I_SESSION_END = 0x121;
            public const int RCPPSDK_ERR_I_APPL_DISCONN = 0x122;
            public const int RCPPSDK_ERR_I_CONN_REL = 0x123;
            public const int RCPPSDK_ERR_I_SESSION_TO = 0x124;
            public const int RCPPSDK_ERR_I_CONN_SUSP = 0x125;
            public const int RCPPSDK_ERR_SOCKET = 0x131;
            public const int RCPPSDK_ERR_SHRTKEY_INQ = 0x132;
            public const int RCPPSDK_ERR_TLS = 0x140;
            public const int RCPPSDK_ERR_TLS_TMPKEY = 0x141;
            public const int RCPPSDK_ERR_TLS_NO_CPHRSPEC = 0x142;
            public const int RCPPSDK_ERR_TLS_NO_CLICERT = 0x143;
            public const int RCPPSDK_ERR_TLS_WRONG_CLICERT = 0x144;
            public const int RCPPSDK_ERR_REP_RW_ERROR = 0x201;
            public const int RCPPSDK_ERR_REP_WR_ERROR = 0x202;
            public const int RCPPSDK_ERR_VAL_NULL = 0x210;
            public const int RCPPSDK_ERR_DEV_LOCKED = 0x211;
            public const int RCPPSDK_ERR_CMD = 0x240;
            public const int RCPPSDK_ERR_NOT_ENCRYPTED = 0x250;
            /// <summary>
            /// From 0xF000 on, the codes pair up: each value from 0xF001 to 0xF006 names two
            /// constants, and only 0xF000, 0xF007 and 0xF008 stand alone. A lookup from a number
            /// back to a name cannot tell such a pair apart, and one switch cannot use both members
            /// of a pair as case labels.
            /// </summary>
            public const int RCPPSDK_ERR_CERT_CMD_ERROR_FAIL = 0xF000;
            public const int RCPPSDK_ERR_CERT_CMD_ERROR_INV_ARGS = 0xF001;
            public const int RCPPSDK_ERR_DEV_INVALID_CREDENTIALS = 0xF001;
            public const int RCPPSDK_ERR_CERT_ALREADY_EXISTS = 0xF002;
            public const int RCPPSDK_ERR_DEV_INVALID_CONNECTION_INFO = 0xF002;
            public const int RCPPSDK_ERR_CERT_INV_FORMAT = 0xF003;
            public const int RCPPSDK_ERR_DEV_NOT_FOUND = 0xF003;
            public const int RCPPSDK_ERR_DEV_RCPP = 0xF004;
            public const int RCPPSDK_ERR_KEY_NO_MATCH = 0xF004;
            public const int RCPPSDK_ERR_DEV_NO_LICENSE_AVAIL = 0xF005;
            public const int RCPPSDK_ERR_TOO_MANY_KEYS_ADDED = 0xF005;
            public const int RCPPSDK_ERR_DEV_ALREADY_MANAGED = 0xF006;
            public const int RCPPSDK_ERR_NO_CERT_SPACE = 0xF006;
            public const int RCPPSDK_ERR_DEV_DB_MODIFICATION_FAIL = 0xF007;
            public const int RCPPSDK_ERR_DEV_INCOMPATIBLE_TYPE = 0xF008;
        }
    }
}
