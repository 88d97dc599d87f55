/*
 * The 32 bits of a number, bit 0
 * the lowest, as RCP+ bit masks are read and written (coding masks, multicast enable masks).
 */
namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class BitArrayUInt32
    {
        public BitArrayUInt32(uint value)
        {
            Value = value;
        }

        public uint Value { get; private set; }

        public bool Get(int index)
        {
            return (Value & (1u << index)) != 0;
        }

        public void Set(int index, bool set)
        {
            Value = set ? Value | (1u << index) : Value & ~(1u << index);
        }
    }
}
