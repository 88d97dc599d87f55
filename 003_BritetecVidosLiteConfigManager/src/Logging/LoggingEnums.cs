/*
 * Bit-flag enums that select which device I/O, discovery details, file loggers, destinations and
 * categories get logged, plus keys for logging event settings. Flags are combined with bitwise OR
 * and tested with AND.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Logging
{
    /// <summary>
    /// Bits from 0x01 to 0x20 on a ulong base; None is zero.
    /// </summary>
    [Flags]
    public enum DeviceIO : ulong
    {
        None            = 0x00,
        NetRead         = 0x01,
        NetReceived     = 0x02,
        NetWrite        = 0x04,
        NetWritten      = 0x08,
        NetMessage      = 0x10,
        ContentRCPP     = 0x20
    }

    // Members None to All come from the 004 copy of this enum (in 004 Logging/CmLog.cs, left out);
    // they take bits of their own so they do not clash with the 003 members.
    [Flags]
    public enum DiscoveryDetails
    {
        None                = 0x00,
        DeviceDetails       = 0x02,
        IncrementZombieTTL  = 0x04,
        RemoveZombieDevice  = 0x08,
        DeviceExists        = 0x10,
        NewDevice           = 0x20,
        StatusChangesOnly   = 0x40,
        Verbose             = 0x80,
        ToFile              = 0x100,
        Actives             = 0x200,
        Responses           = 0x400,
        Configrequests      = 0x800,
        /// <summary>
        /// Status is 0x200 | 0x400 | 0x800 = 0xE00.
        /// </summary>
        Status              = Actives | Responses | Configrequests,
        /// <summary>
        /// All is 0xFC0, StatusChangesOnly through Configrequests; it leaves out DeviceDetails,
        /// IncrementZombieTTL, RemoveZombieDevice, DeviceExists and NewDevice (0x02 to 0x20).
        /// </summary>
        All                 = StatusChangesOnly | Verbose | ToFile | Actives | Responses | Configrequests
    }

    [Flags]
    public enum FileLogger : uint
    {
        None                    = 0x00,
        HTTPWriteToFile         = 0x01,
        ONVIFWriteToFile        = 0x02,
        DiscoveryWriteToFile    = 0x04
    }

    [Flags]
    public enum LogDestinationType
    {
        /// <summary>
        /// No member uses 0x01; destinations start at 0x02.
        /// </summary>
        None            = 0x00,
        OutputDialog    = 0x02,
        AppLogFile      = 0x04
    }

    /// <summary>
    /// The ulong base lets categories use bits up to 63. Several names share one value, and for
    /// those Enum.ToString may print any of them.
    /// </summary>
    [Flags]
    public enum LoggingCategory : ulong
    {
        None                    = 0x0UL,
        Error                   = 0x1UL,
        DeviceIO                = 0x2UL,
        System                  = 0x4UL,
        Script                  = 0x8UL,
        DynLayout               = 0x10UL,
        DiscoveryRCPP           = 0x40UL,
        DiscoveryONVIF          = 0x80UL,
        DiscoveryVSDK           = 0x100UL,
        DiscoveryESeries        = 0x200UL,
        DiscoveryDivar          = 0x400UL,
        DiscoveryUdp            = 0x800UL,
        SettingsDownUpload      = 0x1000UL,
        Recording               = 0x2000UL,
        LiveVideo               = 0x4000UL,
        BoolEngineScript        = 0x8000UL,
        Database                = 0x10000UL,
        RemoteControl           = 0x20000UL,
        Performance             = 0x40000UL,
        ConfigService           = 0x80000UL,
        ConfigControl           = 0x100000UL,
        VCA                     = 0x200000UL,
        Device                  = 0x800000UL,
        Divar                   = 0x2000000UL,
        TestProcessor           = 0x4000000UL,
        Telemetry               = 0x8000000UL,
        TelemetryVerbose        = 0x10000000UL,
        NetworkDataTransferTask = 0x20000000UL,
        WebView2                = 0x40000000UL,
        WebServer               = 0x80000000UL,
        RTPStreaming            = 0x100000000UL,
        FirmwareUpload          = 0x200000000UL,
        FirmwareDownload        = 0x400000000UL,
        /// <summary>
        /// Debug is 0xFFFFFFFFFF, bits 0 to 39: it covers every category from Error to
        /// FirmwareDownload but none from HTTPClient (bit 40) upward.
        /// </summary>
        Debug                   = 0xFFFFFFFFFFUL,
        HTTPClient              = 0x10000000000UL,
        ContentHTTP             = 0x20000000000UL,
        ONVIF                   = 0x40000000000UL,
        ONVIFEvents             = 0x80000000000UL,
        ONVIFEventsManager      = 0x100000000000UL,
        /// <summary>
        /// Oauth2, SensitiveFirst and ConfigManagerDeviceDiscovery are all bit 48, the lowest bit
        /// of Sensitive.
        /// </summary>
        Oauth2                  = 0x1000000000000UL,
        SensitiveFirst          = 0x1000000000000UL,
        ConfigManagerDeviceDiscovery = 0x1000000000000UL,
        ContentDatabase         = 0x2000000000000UL,
        ContentDiscoveryUDP     = 0x4000000000000UL,
        /// <summary>
        /// CBSLicensing, SensitiveLast and ConfigManagerCloudUpdate all equal bit 51.
        /// </summary>
        CBSLicensing            = 0x8000000000000UL,
        SensitiveLast           = 0x8000000000000UL,
        ConfigManagerCloudUpdate = 0x8000000000000UL,
        /// <summary>
        /// Sensitive spans bits 48 to 59, of which only bits 48 to 51 carry names; (category &amp;
        /// Sensitive) != 0 tests whether a category falls in this band.
        /// </summary>
        Sensitive               = 0x0FFF000000000000UL,
        BeyondSensitiveFirst    = 0x1000000000000000UL,
        BeyondSensitiveLast     = 0x8000000000000000UL,
        /// <summary>
        /// BeyondSensitive spans bits 60 to 63, above Sensitive, with First at bit 60 and Last at
        /// bit 63.
        /// </summary>
        BeyondSensitive         = 0xF000000000000000UL
    }

    /// <summary>
    /// The base type is long, but the values are implicit: 0, 1 and 2.
    /// </summary>
    public enum LoggingEventSettingsEn : long
    {
        WriteToNetLogFile,
        NetLogFilePath,
        RcppLoggingFilter
    }
}
