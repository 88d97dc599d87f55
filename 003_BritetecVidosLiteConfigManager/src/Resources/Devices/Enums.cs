using System;
using System.Collections;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public enum DTPlatform
    {
        Unknown = 0,
        CPP3 = 1,
        CPP4 = 2,
        CPP_ENC = 3,
        CPP5 = 4,
        CPP6 = 5, //Andromeda
        CPP7 = 6, //VideoJet X10
        CPP7_3 = 7, //VEDA
        CPP13 = 9, // VIP X1600 XFM 4
        CPP14 = 10,
        CPP15 = 17,
        CPP16 = 16, //VIP X1xGA
        AUTODOME = 18, // Linux camera platforms (DeviceTypes.IsLinuxDevice)
        FLEXIDOME = 19,
        // platforms the layout rules name (values are this build's choice; RAM_I..ISRJABA_21xx is a range)
        VIPX1_ENC_XF = 20,
        STREAM_DECODER = 21,
        CPP = 22,
        CPP9 = 23,
        CPP9extended = 24,
        CPP16extended = 25,
        MAYA = 26,
        MAYA10W = 27,
        Apollo = 28,
        RAM_I = 30,
        RAM_II = 31,
        RAM_III = 32,
        ISRJABA_21xx = 33,
        Other = 255,
        VideoJet = 256,
        VideoJetDecoder = 257,

        // add type range for CPP devices that are not supported yet
        CPP0 = 1000,
        CPPXXX = 1999,

        // high level platform types
        DivarAnalog = 2000,
        DivarAN3k5k = 2001,
        DiBos = 2002,
        Bvms = 2003,
        VRM_Proxy = 2004,
        Onvif = 2005,
        ISCSI = 2006,
        VRM = 2007,
        DEC = 2008,

    }

    /// <summary>
    /// The seal byte of the device's SoftwareSealStatus value (RcppDevice.CheckSeal); written for
    /// this build, the byte values are this build's choice.
    /// </summary>
    public enum SealStatus : byte
    {
        Unknown = 0,
        Disabled = 1,
        Enabled = 2,
        Broken = 3,
    }

    public enum DeviceClassEn
    {
        Unknown = 0x55,
        FixedCamera = 0x46,
        MovingCamera = 0x44,
        MultiSensorCamera = 0x4D,
        PanoramicCamera = 0x50,
        Encoder = 0x45,
    }

    public enum DeviceClassType
    {
        Unknown = 0,
        Rcpp = 1,
        Divar = 2,
        DivarAN3k5k = 3,
        DiBos = 4,
        Bvms = 5,
        Onvif = 6,
        Iscsi = 7,
        // names 004 NetworkScanRcpPlusDevices uses for the same classes (003 copy: Unknown, Iscsi, Onvif)
        None = Unknown,
        Ipas_Storage = Iscsi,
        Ipas_Network = Onvif
    }

    public enum DeviceStatus
    {
        Invalid = -1, // not yet known; Device.Status reads it as Unreachable
        Unknown = 0,
        Unreachable = 1,
        Online = 2,
        Authenticated = 3,
        // names 004 RcppDevice uses: the status before any answer (003 copy: Unknown), and the outcome of the
        // privilege-level check (003 copy: Authenticated, or reachable without the rights)
        Timeout = Unknown,
        AuthorizationOk = Authenticated,
        AuthorizationFailed = Online
    }

    public enum FirmwareUpdateState
    {
        /// <summary>
        /// Initial state.
        /// </summary>
        None = 0,
        /// <summary>
        /// Setup completed.
        /// </summary>
        Inited,
        /// <summary>
        /// Firmware server has been informed about the upload.
        /// </summary>
        Queued,
        /// <summary>
        /// Upload has started.
        /// </summary>
        Running,
        /// <summary>
        /// Uploaded software is booting.
        /// </summary>
        Booting,
        /// <summary>
        /// New version is available for installation.
        /// </summary>
        Available,
        /// <summary>
        /// Upload succesfully completed.
        /// </summary>
        Done,
        /// <summary>
        /// An error occured.
        /// </summary>
        Error,
        /// <summary>
        /// Upload was manually aborted.
        /// </summary>
        Aborted,

        // Other names the program uses for the same states (FirmwareUpdateQueue, FirmwareUploadDialog, Device,
        // NetworkScanRcpPlusDevices); the order of the states above is what their comparisons rely on.
        Idle = None,
        Init = Inited,
        Waiting = Inited,
        Preparing = Running,
        Upgrading = Booting,
        Success = Done,
    }

    [Flags]
    public enum DTProtocol : uint
    {
        Unknown = 0,

        /// <summary>
        /// Protocol used by CPP4 like devices, DIVAR DVR and DiBos.
        /// </summary>
        RcpPlus = 0x00000001,

        /// <summary>
        /// Protocol used by CPP3, CPP4 like devices with X-Fixation accessory installed.
        /// Please note that the X-Fixation accessory is also accessible with its own IP address.
        /// In this case the X-Fixation accessory can be used with the RCP+ protocol.
        /// </summary>
        BiCom = 0x00000002,

        /// <summary>
        /// BiCom protocol handling for ESeries V2 devices.
        /// </summary>
        ESeries = 0x00000004,
    }

    [Flags]
    public enum DeviceFeature
    {
        //Note: the VideoSettings still support RCP Commands, do NOT use this enum for decission making !!
        None = 0,
        Transcoder = 1,
        Thermal = 2,
        Encoder = 4, //Encoder and decoder can be distinguished using PlatformTypeEn
        Decoder = 8,
        Camera = 16,
        PTZ = 32,
        VCA = 64,
        WLAN = 128,
    }

    public delegate ArrayList GetDeviceListEvent();
}
