/*
 * A named object-detector profile: payload = number of detector ids (1 byte), the ids (32 bit,
 * big-endian; the high 16 bits are the profile key), then the name in UTF-16 big-endian.
 */
using System;
using System.Text;

namespace Britetec.VidosLite.ConfigManager
{
    public class VcaSODDetectorName : VcaConfigTag
    {
        public VcaSODDetectorName(byte[] data)
            : base(VcaTags.ROIProfileCount, data)
        {
            int count = Length > 0 ? Math.Min(Data[0], (Length - 1) / 4) : 0;
            DetectorId = new uint[count];
            for (int i = 0; i < count; i++)
            {
                int p = 1 + 4 * i;
                DetectorId[i] = (uint)(Data[p] << 24 | Data[p + 1] << 16 | Data[p + 2] << 8 | Data[p + 3]);
            }
            int nameStart = Length > 0 ? 1 + 4 * count : 0;
            Name = Encoding.BigEndianUnicode.GetString(Data, nameStart, Length - nameStart).TrimEnd('\0');
        }

        public uint[] DetectorId { get; }

        public string Name { get; }
    }
}
