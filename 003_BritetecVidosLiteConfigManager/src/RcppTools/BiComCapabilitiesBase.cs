/*
 * Holds a raw capability byte array and gives subclasses helpers to read nibbles and bit flags
 * from it, with a fallback when the array is null or too short. FixByteOrder returns a copy with
 * each 4-byte group reversed.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class BiComCapabilitiesBase
    {

        protected byte[] m_rawValue;

        public byte[] RawValue
        {
            get
            {
                return m_rawValue;
            }
        }

        public virtual void Set(byte[] arr)
        {
            m_rawValue = arr;
        }

        /// <summary>
        /// bitIdx 0 picks the low nibble and any other value the high nibble: for 0x5A, bitIdx 0
        /// gives 10 and bitIdx 4 gives 5.
        /// </summary>
        protected byte GetByte(int byteIdx, int bitIdx)
        {
            if (m_rawValue == null)
                return 0;

            if (byteIdx >= m_rawValue.Length)
                return 0;

            if (bitIdx == 0)
                return (byte)(m_rawValue[byteIdx]&0x0f);
            else
                return (byte)((m_rawValue[byteIdx] & 0xf0) >> 4);
        }

        protected bool IsBitSet(int byteIdx, int bit, bool _default = false)
        {
            if (m_rawValue == null)
                return _default;
            if (byteIdx >= m_rawValue.Length)
                return _default;

            return (m_rawValue[byteIdx] & bit) > 0 ? true : false;
        }


        /// <summary>
        /// Bytes after the last full group stay zero in the copy, so {1,2,3,4,5} becomes
        /// {4,3,2,1,0}; the input array is left as it is.
        /// </summary>
        protected byte[] FixByteOrder(byte[] arr)
        {
            if (arr == null)
                return null;

            byte[] _arr = new byte[arr.Length];

            var count = arr.Length / 4;
            for (int i = 0; i < count; i++)
            {
                int x = i * 4;
                _arr[x] = arr[x + 3];
                _arr[x + 1] =arr[x + 2];
                _arr[x + 2] = arr[x + 1];
                _arr[x + 3] = arr[x];
            }
            return _arr;
        }

    }
}
