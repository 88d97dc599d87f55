/*
 * One base format of a video
 * input (see ConfVideoInputFormatExVerbose). Payload, big-endian: format ID (4), width (4),
 * height (4), frame rate in mHz (4), minimum frame rate in mHz (4), number of HDR exposures (1),
 * flags (1: bit 0 HDR X, bit 1 AISP, bit 2 motion optimized, bit 3 electronic image
 * stabilization, bit 4 reboot required), rotation options (1, a bit per rotation/mirror setting).
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfVideoInputFormatExVerboseItem : ConfBase
    {
        public ConfVideoInputFormatExVerboseItem(ushort tag, byte[] payload)
            : base(payload)
        {
            Tag = tag;
        }

        public ushort Tag { get; }

        public uint Id => GetUInt(0, 4, ByteOrder.BigEndian);
        public uint Width => GetUInt(4, 4, ByteOrder.BigEndian);
        public uint Height => GetUInt(8, 4, ByteOrder.BigEndian);
        public uint FramerateInMHz => GetUInt(12, 4, ByteOrder.BigEndian);
        public uint MinFramerateInMHz => GetUInt(16, 4, ByteOrder.BigEndian);
        public byte NrOfHDRExposure => GetByte(20);
        public bool HDRXMode => (GetByte(21) & 0x01) != 0;
        public bool Aisp => (GetByte(21) & 0x02) != 0;
        public bool MotionOptimized => (GetByte(21) & 0x04) != 0;
        public bool ElectronicImageStabiliziation => (GetByte(21) & 0x08) != 0;
        public bool RebootRequired => (GetByte(21) & 0x10) != 0;
        public byte RotationOptions => GetByte(22);
    }
}
