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
        Iscsi = 7
    }

    public enum DeviceStatus
    {
        Unknown = 0,
        Unreachable = 1,
        Online = 2,
        Authenticated = 3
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
