/*
 * Shared constant tables and small enums: dotted device-proxy identifiers, manufacturer names,
 * icon ids for grid cells, message levels, monitoring encoders and user-kind bit values. None of
 * it holds state or runs code.
 */
namespace Britetec.VidosLite.ConfigManager
{
    // This Source File only provides Enumerations that are used throug the whole application

    public struct PhotonFlowProgID
    {
        /// <summary>
        /// Const strings are copied into each calling assembly when that assembly is compiled, so
        /// changing a value means rebuilding those assemblies too.
        /// </summary>
        public const string DiBos = "GCA.DiBos.DeviceProxy";
        public const string Divar600 = "GCA.Divar600.DeviceProxy";
        public const string Divar700 = "GCA.Divar700.DeviceProxy";
        public const string DVR5000 = "GCA.DVR5000.DeviceProxy";
        public const string ONVIF = "GCA.ONVIF.DeviceProxy";
        public const string RTSP = "GCA.RTSP.DeviceProxy";
        public const string VIP = "GCA.VIP.DeviceProxy";
    }

    public struct Manufacturer
    {
        public const string Ixdalin = "Ixdalin";
        public const string Sony = "Sony";
        public const string Panasonic = "Panasonic";
        public const string AXIS = "AXIS";
    }

    /// <summary>
    /// Icons with associated numeric ids to show them in grid columns, for example
    /// </summary>
    public enum IconEnum
    {
        /// <summary>
        /// Numbering is implicit: None is 0, Error is 1 and so on up to Ok at 7, so reordering the
        /// members shifts every stored id.
        /// </summary>
        None, Error, Info, Locked, Unlocked, Help, Remove, Ok
    }

    public enum MsgType
    {
        Debug, Error, Info
    }

    /// <summary>
    /// Values for MPEG or JPEG monitoring
    /// </summary>
    public enum MonitorEncoder
    {
        MPEG, JPEG
    }

    /// <summary>
    /// Defining different users outside of, but aware of the Configuration Manager
    /// </summary>
    public enum VJAuthenticationUserEnum
    {
        /// <summary>
        /// Bit values 1, 2 and 4 let AllUsers be 1 | 2 | 4 = 7.
        /// </summary>
        None = 0, // undefined
        User = 1, // still defined but unknown to us
        Service = 2,
        Live = 4,
        AllUsers = User | Service | Live
    };
}
