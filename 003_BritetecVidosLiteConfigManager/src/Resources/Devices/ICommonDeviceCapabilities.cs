using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public interface ICommonDeviceCapabilities : IReflectionAware
    {
        /// <summary>
        /// returns the number of video inputs of the device
        /// </summary>
        int VideoInputCount { get; }
        /// <summary>
        /// returns the number of video inputs of the device without virtual cameras
        /// </summary>
        int VideoInputCountNonVirtual { get; }
        /// <summary>
        /// returns the number of video outputs of the device - if known, otherwise returns 0
        /// </summary>
        int VideoOutputCount { get; }

        /// <summary>
        /// returns the number of audio inputs of the device
        /// </summary>
        int AudioInputCount { get; }
        /// <summary>
        /// returns the number of audio outputs of the device - if known, otherwise returns 0
        /// </summary>
        int AudioOutputCount { get; }
        bool AudioLineIn { get; }
        bool AudioLineOut { get; }
        bool AudioMic { get; }
        bool AudioLoudspeaker { get; }
        /// <summary>
        /// returns the number of digital inputs of the device - if known, otherwise returns 0
        /// </summary>
        int DigitalInputCount { get; }
        /// <summary>
        /// returns the number of digital outputs of the device - if known, otherwise returns 0
        /// </summary>
        int DigitalOutputCount { get; }

        /// <summary>
        /// returns the number of transcoders - if known, otherwise returns 0
        /// </summary>
        int TranscoderCount { get; }
        /// <summary>
        /// returns the number of Recording streams (MPEG4/H264 compression) - if known, otherwise returns 0
        /// </summary>
        int RecordingStreamCount { get; }

        /// <summary>
        /// identifies whichtype of device is being used by the client
        /// </summary>
        CommonDeviceCapabilities.DeviceCategoryEn DeviceCategory { get; }
        /// <summary>
        /// Identifies default HTTP port of the device
        /// </summary>
        ushort HTTPPort { get; }
        /// <summary>
        /// Identifies default HTTPS port of the device
        /// </summary>
        ushort HTTPSPort { get; }

        /// <summary>
        /// Identifies whether device has a serial port
        /// </summary>
        bool SerialPort { get; }

        /// <summary>
        /// Indicates if a device requires a FIP password
        /// </summary>
        bool IsInForcePwdMode { get; }

        /// <summary>
        /// Indicates if the device hasHD recording capability
        /// </summary>
        bool IsHD { get; }

        /// <summary>
        /// tries to convert the device capabilities to RCP capabilities
        /// </summary>
        /// <param name="caps"></param>
        /// <returns>true if conversion succeeded, else false</returns>
        bool TryGetRcpp(out ConfDeviceCapabilities caps);
        bool TryGetBiCom(out BiComDeviceProperties caps);
        bool TryGetCommon(out ConfCapabilityList list);
    }
}
