/*
 * Single bits of a byte
 * (bit 0 = least significant), as the RCP+ flag fields use them.
 */
namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class ByteTools
    {
        public static bool BitSet(int bit, byte value)
        {
            return (value & (1 << bit)) != 0;
        }

        public static void SetBit(int bit, bool set, ref byte value)
        {
            value = set ? (byte)(value | (1 << bit)) : (byte)(value & ~(1 << bit));
        }
    }
}
