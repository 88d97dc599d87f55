/*
 * Enums for firmware upload: the hardware platform, the progress state of an upload, and the
 * target code of a firmware file, each starting with an unknown value.
 */
namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    /// <summary>
    /// Hardware platform of a firmware
    /// </summary>
    public enum FirmwarePlatform
    {
        /// <summary>
        /// Unknown is zero, so an unset platform reads as Unknown. Values are implicit, so CPP3 is
        /// 1 and CPP_ENC is 16; inserting a member renumbers every later one, which changes any
        /// stored number.
        /// </summary>
        Unknown,
        CPP3,
        CPP4,
        CPP5,
        CPP6,
        CPP6E,
        CPP7,
        CPP7_3,
        CPP13_fixed,
        CPP13_moving,
        CPP14_1,
        CPP14_2,
        CPP14_3,
        CPP14_M,
        CPP15,
        CPP16,
        CPP_ENC
    }

    /// <summary>
    /// Progress state of a firmware upload
    /// </summary>
    public enum FirmwareUploadStatusEn
    {
        /// <summary>
        /// Unknown is zero, the value before any status is set; Completed (5) and Failed (6) come
        /// after the step values.
        /// </summary>
        Unknown,
        Connecting,
        UploadingFile,
        UpdatingDevice,
        Reboot,
        Completed,
        Failed
    }

    /// <summary>
    /// Target platform of a firmware file
    /// </summary>
    public enum UploadTarget
    {
        /// <summary>
        /// Codes are explicit and grouped by their upper hex digits: 0x0xx for the first entries
        /// and the stacked file, 0x1xx ARM, 0x2xx TI Linux, 0x3xx Intel Linux, 0x4xx Ambarella
        /// Linux, 0x5xx Android and 0x6xx the remaining Linux targets. Any int casts to this type,
        /// so Enum.IsDefined is needed to tell whether a code has a name.
        /// </summary>
        UPLOAD_TARGET_UNKNOWN                                   = 0x000,
        /// <summary>
        /// Listed second but numerically 0x010, above the 0x001 to 0x006 entries that follow;
        /// declaration order is not numeric order here.
        /// </summary>
        UPLOAD_TARGET_STACKED_FILE                              = 0x010,
        UPLOAD_TARGET_VJ1000                                    = 0x001,
        UPLOAD_TARGET_VIP_X                                     = 0x002,
        UPLOAD_TARGET_VIP_X_V2                                  = 0x003,
        UPLOAD_TARGET_VIP_X_VARIANT                             = 0x004,
        UPLOAD_TARGET_VIP_X_NEGLIST                             = 0x005,
        UPLOAD_TARGET_VIP_X_WITH_BW_LIST                        = 0x006,
        UPLOAD_TARGET_ARM_PLATFORM_IPBACKEND                    = 0x100,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA                    = 0x101,
        UPLOAD_TARGET_ARM_PLATFORM_AMBA_WITH_NEGLIST            = 0x102,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_A5                 = 0x103,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_A5_WITH_APP1_EXT   = 0x105,
        /// <summary>
        /// The AES variants of this family take 0x113 to 0x116, away from their base codes, and
        /// 0x117 holds S2E.
        /// </summary>
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_A5_AES             = 0x113,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2                 = 0x104,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2_WITH_BW_LIST    = 0x106,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2_AES             = 0x114,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2E                = 0x117,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2Lx               = 0x107,
        UPLOAD_TARGET_ARM_PLATFORM_BOOTLOADER_S2L_              = 0x108,
        UPLOAD_TARGET_ARM_PLATFORM_BOOTLOADER_S2LM              = 0x109,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2Lx_AES           = 0x115,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S3Lx               = 0x110,
        UPLOAD_TARGET_ARM_PLATFORM_BOOTLOADER_S3L_              = 0x111,
        UPLOAD_TARGET_ARM_PLATFORM_BOOTLOADER_S3LM              = 0x112,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S3Lx_AES           = 0x116,
        UPLOAD_TARGET_TI_LINUX_PLATFORM                         = 0x200,
        UPLOAD_TARGET_TI_LINUX_PLATFORM_V2                      = 0x201,
        UPLOAD_TARGET_TI_LINUX_PLATFORM_V2_WITH_BW_LIST         = 0x202,
        UPLOAD_TARGET_TI_LINUX_PLATFORM_V2_AES                  = 0x203,
        UPLOAD_TARGET_INTEL_LINUX_PLATFORM                      = 0x300,
        UPLOAD_TARGET_INTEL_LINUX_PLATFORM_WITH_BW_LIST         = 0x301,
        UPLOAD_TARGET_INTEL_LINUX_PLATFORM_AES                  = 0x302,
        UPLOAD_TARGET_AMBARELLA_LINUX_PLATFORM                  = 0x400,
        UPLOAD_TARGET_AMBARELLA_LINUX_PLATFORM_AES              = 0x401,
        UPLOAD_TARGET_ANDROID_GOOGLE_NEXUS_PLATFORM             = 0x500,
        UPLOAD_TARGET_ANDROID_GOOGLE_PIXEL_XL_PLATFORM          = 0x501,
        UPLOAD_TARGET_ANDROID_CPP11Q                            = 0x502,
        UPLOAD_TARGET_ANDROID_CPP13_AVP_OPEN_BOOT               = 0x503,
        UPLOAD_TARGET_ANDROID_CPP13_DOME                        = 0x504,
        UPLOAD_TARGET_ANDROID_CPP13_PIKE                        = 0x505,
        UPLOAD_TARGET_ANDROID_CPP13_AVP_SECURE_BOOT             = 0x506,
        UPLOAD_TARGET_LINUX_CV2                                 = 0x600,
        UPLOAD_TARGET_LINUX_CV22                                = 0x601,
        UPLOAD_TARGET_LINUX_S6Lm                                = 0x602,
        UPLOAD_TARGET_LINUX_CV22_SMARC                          = 0x603,
        UPLOAD_TARGET_LINUX_CV25                                = 0x604,
        UPLOAD_TARGET_LINUX_CV22_COMMON                         = 0x605,
        UPLOAD_TARGET_LINUX_CV5                                 = 0x606,
        UPLOAD_TARGET_LINUX_CV72                                = 0x607,
        /// <summary>
        /// LINUX_COMMON is 0x610, leaving a gap after CV72 at 0x607.
        /// </summary>
        UPLOAD_TARGET_LINUX_COMMON                              = 0x610
    }
}
