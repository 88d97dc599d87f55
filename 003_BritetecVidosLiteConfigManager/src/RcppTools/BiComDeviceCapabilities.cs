/*
 * Decodes a device capability block into 36 four-bit values, two per byte across bytes 0 to 17.
 * Set stores a copy with every 4-byte group reversed, so each property's byte index refers to the
 * reordered array. Each getter reads its nibble through the base GetByte on demand, and a
 * capability whose byte is absent reads as 0.
 */
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class BiComDeviceCapabilities : BiComCapabilitiesBase, IReflectionAware
    {
        /// <summary>
        /// The second argument selects the nibble: 0 is the low half and 4 the high half. For
        /// example, received bytes {0x00,0x00,0x00,0x21} are stored as {0x21,0x00,0x00,0x00}, so
        /// Defog reads 1 and DefogIntensities reads 2.
        /// </summary>
        public byte Defog { get { return GetByte(0, 0); } }
        public byte DefogIntensities { get { return GetByte(0, 4); } }
        public byte SharpnessMode { get { return GetByte(1, 0); } }
        public byte SharpnessLevel { get { return GetByte(1, 4); } }
        public byte DayNearFocusLimit { get { return GetByte(2, 0); } }
        public byte NightNearFocusLimit { get { return GetByte(2, 4); } }
        public byte ConfigurableNumberOfSectors { get { return GetByte(3, 0); } }
        public byte PictureProfiles { get { return GetByte(3, 4); } }
        public byte StabilizationMode { get { return GetByte(4, 0); } }
        public byte HighSensitivityMode { get { return GetByte(4, 4); } }
        public byte DigitalZoomMode { get { return GetByte(5, 0); } }
        public byte WhiteBalanceMode { get { return GetByte(5, 4); } }
        public byte AutoFocusRegionCommand { get { return GetByte(6, 0); } }
        public byte GammaSchemes { get { return GetByte(6, 4); } }
        public byte ColorNightModePriority { get { return GetByte(7, 0); } }
        public byte ShutterLimit { get { return GetByte(7, 4); } }
        public byte OpticalZoomLimit { get { return GetByte(8, 0); } }
        public byte HardPanLimits { get { return GetByte(8, 4); } }
        public byte PresetAEregion { get { return GetByte(9, 0); } }
        public byte BlackLineEnhancement { get { return GetByte(9, 4); } }
        public byte FineEdge { get { return GetByte(10, 0); } }
        public byte CameraBlockFwUploading { get { return GetByte(10, 4); } }
        public byte PanZeroOffset { get { return GetByte(11, 0); } }
        public byte iDNRDisabled { get { return GetByte(11, 4); } }
        public byte Wiper { get { return GetByte(12, 0); } }
        public byte RainSensor { get { return GetByte(12, 4); } }
        public byte Contrast { get { return GetByte(13, 0); } }
        public byte Brightness { get { return GetByte(13, 4); } }
        public byte ColorHueRange { get { return GetByte(14, 0); } }
        public byte IrisPriority { get { return GetByte(14, 4); } }
        public byte UCSInvertedTilt { get { return GetByte(15, 0); } }
        public byte RedLightPriority { get { return GetByte(15, 4); } }
        public byte WiperDisableMode { get { return GetByte(16, 0); } }
        public byte MotorsTurboMode { get { return GetByte(16, 4); } }
        public byte IrisLimits { get { return GetByte(17, 0); } }
        public byte AntiSaturationFunction { get { return GetByte(17, 4); } }


        /// <summary>
        /// Without the reorder, every index above would read the other end of its 4-byte group.
        /// When the array length is not a multiple of 4, the last bytes become zero.
        /// </summary>
        public override void Set(byte[] arr)
        {
            m_rawValue = FixByteOrder(arr);
        }
    }

}
