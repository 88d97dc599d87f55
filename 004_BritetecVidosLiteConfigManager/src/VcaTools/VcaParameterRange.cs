/*
 * Tag 0x60 of the viproc parameters: the value ranges the camera allows for VCA parameters.
 * Payload: entries of type (byte), minimum (u32), maximum (u32),
 * big-endian. Min/Max throw when the tag has no entry of the type.
 */
using System;

namespace Britetec.VidosLite.ConfigManager
{
    public class VcaParameterRange
    {
        public enum Type : byte
        {
            AREA = 1
        }

        private const int EntrySize = 9;

        private readonly VcaConfigTag m_tag;

        public VcaParameterRange(VcaConfigTag tag)
        {
            m_tag = tag;
        }

        public uint Min(Type type) => Read(type, 1);

        public uint Max(Type type) => Read(type, 5);

        private uint Read(Type type, int offset)
        {
            byte[] d = m_tag.Data;
            for (int pos = 0; pos + EntrySize <= d.Length; pos += EntrySize)
            {
                if (d[pos] == (byte)type)
                {
                    int p = pos + offset;
                    return (uint)(d[p] << 24 | d[p + 1] << 16 | d[p + 2] << 8 | d[p + 3]);
                }
            }
            throw new ArgumentException("VCA parameter range without " + type);
        }
    }
}
