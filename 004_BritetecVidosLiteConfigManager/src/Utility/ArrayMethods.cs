/*
 * Sequential reads from a byte array: each read takes the value at offset (big-endian, as the
 * device sends it) and moves offset past it.
 */
namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class ArrayMethods
    {
        public static ushort ReadUint16(byte[] data, ref int offset)
        {
            ushort value = (ushort)(data[offset] << 8 | data[offset + 1]);
            offset += 2;
            return value;
        }
    }
}
