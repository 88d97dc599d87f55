/*
 * One tag of a tagged VCA configuration: a 16-bit tag number and its payload. In the buffer a tag
 * is written as tag (16 bit), length (16 bit), both big-endian, then the payload.
 */
using System;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager
{
    public class VcaConfigTag
    {
        public const int HeaderSize = 4;

        public VcaConfigTag(uint id, byte[] data)
        {
            ID = id;
            Data = data ?? new byte[0];
        }

        public uint ID { get; protected set; }

        public byte[] Data { get; set; }

        /// <summary>Payload length, without the 4-byte tag header.</summary>
        public int Length => Data.Length;

        /// <summary>Writes header and payload at offset; returns the bytes written.</summary>
        public int CopyTo(byte[] buffer, int offset)
        {
            buffer[offset] = (byte)(ID >> 8);
            buffer[offset + 1] = (byte)ID;
            buffer[offset + 2] = (byte)(Length >> 8);
            buffer[offset + 3] = (byte)Length;
            Array.Copy(Data, 0, buffer, offset + HeaderSize, Length);
            return HeaderSize + Length;
        }

        /// <summary>Same tag number and payload.</summary>
        public override bool Equals(object obj)
        {
            VcaConfigTag other = obj as VcaConfigTag;
            return other != null && other.ID == ID && other.Data.SequenceEqual(Data);
        }

        public override int GetHashCode()
        {
            return (int)ID ^ Length;
        }

        public override string ToString()
        {
            return string.Format("tag 0x{0:X4} [{1}] {2}", ID, Length, BitConverter.ToString(Data));
        }
    }
}
