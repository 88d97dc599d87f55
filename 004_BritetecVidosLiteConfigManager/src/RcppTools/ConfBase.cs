/*
 * Base of the RCP+ configuration
 * records (ConfStampAttr, ConfStreamingGateway, ConfCapsQry ...). It holds the record's payload
 * bytes in m_valArr and reads and writes its fields by offset; numbers are in network order
 * (big-endian, as ConvertArray reads them) unless a ByteOrder is given.
 */
using System;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfBase
    {
        /// <summary>
        /// May be null. The constructor keeps the caller's array itself, so the setters change that
        /// same array until SetString has to grow it.
        /// </summary>
        protected byte[] m_valArr;

        public ConfBase()
        {
        }

        public ConfBase(byte[] arr)
        {
            m_valArr = arr;
        }

        /// <summary>
        /// The shared bounds rule: readers return 0 and setters do nothing when any byte of the
        /// range lies outside the array or the array is null.
        /// </summary>
        private bool Has(int index, int len)
        {
            return m_valArr != null && index >= 0 && index + len <= m_valArr.Length;
        }

        protected byte GetByte(int index)
        {
            return Has(index, 1) ? m_valArr[index] : (byte)0;
        }

        protected sbyte GetSByte(int index)
        {
            // Reinterprets the byte, so 0xFF reads as -1.
            return unchecked((sbyte)GetByte(index));
        }

        protected void SetByte(int index, byte value)
        {
            if (Has(index, 1))
            {
                m_valArr[index] = value;
            }
        }

        protected bool GetBool(int index)
        {
            return GetByte(index) != 0;
        }

        protected ushort GetUInt16(int index)
        {
            return Has(index, 2) ? ConvertArray.ToUInt16(m_valArr, index) : (ushort)0;
        }

        protected short GetInt16(int index)
        {
            // Reinterprets the two bytes, so 0xFFFF reads as -1.
            return unchecked((short)GetUInt16(index));
        }

        protected void SetUInt16(int index, ushort value)
        {
            SetUInt(index, value, 2, ByteOrder.BigEndian);
        }

        protected uint GetUInt(int index, int len, ByteOrder order)
        {
            if (!Has(index, len))
            {
                return 0;
            }
            uint v = 0;
            for (int i = 0; i < len; i++)
            {
                // Shifts bytes in from the most significant end. Bytes 12 34 give 0x1234
                // big-endian and 0x3412 little-endian.
                int pos = order == ByteOrder.LittleEndian ? index + len - 1 - i : index + i;
                v = v << 8 | m_valArr[pos];
            }
            return v;
        }

        protected int GetInt(int index, int len, ByteOrder order)
        {
            return unchecked((int)GetUInt(index, len, order));
        }

        protected void SetUInt(int index, uint value, int len, ByteOrder order)
        {
            if (!Has(index, len))
            {
                return;
            }
            for (int i = 0; i < len; i++)
            {
                // Writes the lowest byte of value first, at the last position for big-endian. So
                // 0x1234 with len 2 becomes 12 34 big-endian and 34 12 little-endian.
                int pos = order == ByteOrder.LittleEndian ? index + i : index + len - 1 - i;
                m_valArr[pos] = (byte)(value >> (8 * i));
            }
        }

        protected string GetString(int index, int len)
        {
            if (m_valArr == null || index >= m_valArr.Length)
            {
                return string.Empty;
            }
            // Reads only up to the end of the array when len reaches past it.
            len = Math.Min(len, m_valArr.Length - index);
            return ConvertArray.ToString(m_valArr, index, len);
        }

        protected void SetString(int index, string value, int len)
        {
            // Code page 28591 is ISO-8859-1, which gives one byte per character.
            byte[] b = Encoding.GetEncoding(28591).GetBytes(value ?? string.Empty);
            // Unlike the other setters, this grows the array to index + len, keeping the old
            // bytes, instead of ignoring the write. The new array is no longer the caller's.
            if (m_valArr == null || m_valArr.Length < index + len)
            {
                byte[] arr = new byte[index + len];
                if (m_valArr != null)
                {
                    Array.Copy(m_valArr, arr, Math.Min(m_valArr.Length, arr.Length));
                }
                m_valArr = arr;
            }
            // A longer string is cut to len bytes. A shorter one leaves the remaining bytes of the
            // field unchanged.
            Array.Copy(b, 0, m_valArr, index, Math.Min(b.Length, len));
        }

        /// <summary>One tag item: total length (2 bytes, with this 4-byte head), tag (2 bytes), data.</summary>
        protected static byte[] CreateTagItem(ushort tag, byte[] data)
        {
            data = data ?? new byte[0];
            // Tag 5 with 3 data bytes gives 00 07 00 05 followed by the data.
            return ConvertArray.Concat(ConvertArray.Concat(ConvertArray.ToUInt16Arr((ushort)(data.Length + 4)), ConvertArray.ToUInt16Arr(tag)), data);
        }

        // Tag-length-value readers: read at pos and move pos past what was read.
        protected static ushort GetUInt16(byte[] arr, ref int pos)
        {
            // Unlike the instance readers, this does no bounds check of its own.
            ushort v = ConvertArray.ToUInt16(arr, pos);
            pos += 2;
            return v;
        }

        protected static string GetStringUTF8(byte[] arr, ref int pos, int len)
        {
            // Drops trailing NUL padding, but pos still moves by the whole len.
            string s = Encoding.UTF8.GetString(arr, pos, len).TrimEnd('\0');
            pos += len;
            return s;
        }
    }
}
