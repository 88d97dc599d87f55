/*
 * One option of the video output
 * standard (see ConfVideoOutStandardOptions). ID 0 describes the output itself, the others are
 * selectable output formats. Payload, big-endian: flags (4: bit 0 the "off" entry, bit 1 an entry
 * not offered; on ID 0: bit 2 the output is analog, else HDMI, bit 3 the analog output is on),
 * width (4), height (4), refresh rate in mHz (4).
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfVideoOutStandardOptionsItem : ConfBase
    {
        public ConfVideoOutStandardOptionsItem(ushort id, byte[] payload)
            : base(payload)
        {
            ID = id;
        }

        public ushort ID { get; }

        public uint Flags => GetUInt(0, 4, ByteOrder.BigEndian);
        public uint Width => GetUInt(4, 4, ByteOrder.BigEndian);
        public uint Height => GetUInt(8, 4, ByteOrder.BigEndian);
        public uint MHz => GetUInt(12, 4, ByteOrder.BigEndian);
    }
}
