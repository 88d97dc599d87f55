/*
 * Reads and writes numbers and
 * strings in the byte arrays of RCP+ payloads. Numbers are big-endian (network order), as RCP+
 * sends them; strings are single-byte (Latin-1) or UTF-8, optionally zero-terminated.
 * ArrayConverters is the name some files use for the same class.
 */
global using ArrayConverters = Britetec.VidosLite.ConfigManager.Utility.ConvertArray;
using System;
using System.Text;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class ConvertArray
    {
        private static readonly Encoding s_latin1 = Encoding.GetEncoding(28591);

        public static uint ToUInt32(byte[] arr, int index)
        {
            return (uint)(arr[index] << 24 | arr[index + 1] << 16 | arr[index + 2] << 8 | arr[index + 3]);
        }

        public static int ToInt32(byte[] arr, int index)
        {
            return unchecked((int)ToUInt32(arr, index));
        }

        public static ushort ToUInt16(byte[] arr, int index)
        {
            return (ushort)(arr[index] << 8 | arr[index + 1]);
        }

        public static ushort ToUInt16(byte[] arr)
        {
            return ToUInt16(arr, 0);
        }

        public static short ToInt16(byte[] arr, int index)
        {
            return unchecked((short)ToUInt16(arr, index));
        }

        public static ulong ToUInt64(byte[] arr, int index)
        {
            return (ulong)ToUInt32(arr, index) << 32 | ToUInt32(arr, index + 4);
        }

        public static bool ToBool(byte[] arr, int index)
        {
            return arr[index] != 0;
        }

        public static byte[] ToUInt32Arr(uint value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public static byte[] ToInt32Arr(int value)
        {
            return ToUInt32Arr(unchecked((uint)value));
        }

        public static byte[] ToUInt16Arr(ushort value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        public static byte[] ToInt16Arr(short value)
        {
            return ToUInt16Arr(unchecked((ushort)value));
        }

        public static byte[] ToUInt64Arr(ulong value)
        {
            return Concat(ToUInt32Arr((uint)(value >> 32)), ToUInt32Arr((uint)value));
        }

        public static byte[] FromUInt16(ushort value)
        {
            return ToUInt16Arr(value);
        }

        /// <summary>Writes value big-endian at index into arr; gives the number of bytes written.</summary>
        public static int FromUInt16(ref byte[] arr, int index, ushort value)
        {
            return Copy(ref arr, index, 2, ToUInt16Arr(value));
        }

        /// <summary>Writes len single-byte characters of s at index into arr.</summary>
        public static void FromString(ref byte[] arr, int index, int len, string s)
        {
            Copy(ref arr, index, len, FromString(s, false));
        }

        /// <summary>The byte that two hexadecimal digits give ('0','A' = 0x0A).</summary>
        public static byte CharsToByte(char ch1, char ch2)
        {
            return (byte)Ut.ParseAsciiHex(new string(new[] { ch1, ch2 }));
        }

        /// <summary>The bytes that a text of hexadecimal digits gives, two digits a byte.</summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Ut.ParseAsciiHexToByteArr(hex);
        }

        /// <summary>Writes value big-endian at index into arr; gives the number of bytes written.</summary>
        public static int FromUInt32(ref byte[] arr, int index, uint value)
        {
            return Copy(ref arr, index, 4, ToUInt32Arr(value));
        }

        /// <summary>Copies len bytes of src (from srcIndex) to dest at destIndex; gives len.</summary>
        public static int Copy(ref byte[] dest, int destIndex, int len, byte[] src, int srcIndex = 0)
        {
            Array.Copy(src, srcIndex, dest, destIndex, len);
            return len;
        }

        public static byte[] Concat(byte[] a, byte[] b)
        {
            byte[] r = new byte[(a?.Length ?? 0) + (b?.Length ?? 0)];
            if (a != null) Array.Copy(a, 0, r, 0, a.Length);
            if (b != null) Array.Copy(b, 0, r, a?.Length ?? 0, b.Length);
            return r;
        }

        public static byte[] Concat(params byte[][] parts)
        {
            byte[] r = new byte[0];
            foreach (byte[] part in parts)
                r = Concat(r, part);
            return r;
        }

        /// <summary>Up to len bytes of arr from index (fewer at its end).</summary>
        public static byte[] Read(byte[] arr, int index, int len)
        {
            return GetSub(arr, index, Math.Max(0, Math.Min(len, arr.Length - index)));
        }

        /// <summary>The big-endian 32-bit numbers of arr from index on.</summary>
        public static System.Collections.Generic.List<int> ToInt32List(byte[] arr, int index)
        {
            var list = new System.Collections.Generic.List<int>();
            for (int i = index; arr != null && i + 4 <= arr.Length; i += 4)
                list.Add(ToInt32(arr, i));
            return list;
        }

        /// <summary>The bytes of a zero-ended single-byte text from index up to (without) the first 0 byte.</summary>
        public static byte[] GetStringSub(byte[] arr, int index)
        {
            if (arr == null || index >= arr.Length)
            {
                return new byte[0];
            }
            int end = Array.IndexOf(arr, (byte)0, index);
            return GetSub(arr, index, (end < 0 ? arr.Length : end) - index);
        }

        /// <summary>A serial number sent as octets: its text up to the first 0 byte.</summary>
        public static string GetDeviceSerialNumber(byte[] arr)
        {
            return ToString(arr).Trim();
        }

        public static byte[] GetSub(byte[] arr, int index, int len)
        {
            byte[] r = new byte[len];
            Array.Copy(arr, index, r, 0, len);
            return r;
        }

        /// <summary>
        /// len bytes of arr from index; with lbit above 0 only the bit field of lbit bits from bit ibit on
        /// (bit 0 the lowest of the big-endian number), moved down to bit 0.
        /// </summary>
        public static byte[] GetSub(byte[] arr, int index, int len, int ibit, int lbit)
        {
            byte[] r = GetSub(arr, index, len);
            if (lbit > 0)
            {
                SetNumber(r, 0, len, GetNumber(r, 0, len) >> ibit & BitMask(lbit));
            }
            return r;
        }

        /// <summary>
        /// Writes srcLen bytes of src (from srcIndex) to arr at index; with lbit above 0 only the lowest lbit bits
        /// of the big-endian number in src, into the bit field from bit ibit on of the len-byte number at index.
        /// </summary>
        public static void SetSub(ref byte[] arr, byte[] src, int index, int len, int ibit, int lbit, int srcIndex, int srcLen)
        {
            srcLen = Math.Min(srcLen, src.Length - srcIndex);
            if (lbit <= 0)
            {
                Array.Copy(src, srcIndex, arr, index, Math.Min(srcLen, arr.Length - index));
                return;
            }
            ulong mask = BitMask(lbit) << ibit;
            ulong field = (GetNumber(src, srcIndex, srcLen) << ibit) & mask;
            SetNumber(arr, index, len, GetNumber(arr, index, len) & ~mask | field);
        }

        private static ulong BitMask(int bits) => bits >= 64 ? ulong.MaxValue : (1UL << bits) - 1;

        private static ulong GetNumber(byte[] arr, int index, int len)
        {
            ulong v = 0;
            for (int i = 0; i < len; i++)
            {
                v = v << 8 | arr[index + i];
            }
            return v;
        }

        private static void SetNumber(byte[] arr, int index, int len, ulong v)
        {
            for (int i = len - 1; i >= 0; i--, v >>= 8)
            {
                arr[index + i] = (byte)v;
            }
        }

        /// <summary>Single-byte text; zeroTerminated appends a 0 byte.</summary>
        public static byte[] FromString(string s, bool zeroTerminated)
        {
            byte[] b = s_latin1.GetBytes(s ?? "");
            return zeroTerminated ? Concat(b, new byte[1]) : b;
        }

        /// <summary>The first len characters of s as single bytes (zero-padded when s is shorter).</summary>
        public static byte[] FromString(string s, int len)
        {
            byte[] r = new byte[len];
            byte[] b = FromString(s, false);
            Array.Copy(b, 0, r, 0, Math.Min(len, b.Length));
            return r;
        }

        public static byte[] FromStringUTF8(string s)
        {
            return Encoding.UTF8.GetBytes(s ?? "");
        }

        /// <summary>Single-byte text up to the first 0 byte.</summary>
        public static string ToString(byte[] arr)
        {
            return arr == null ? "" : ToString(arr, 0, arr.Length);
        }

        public static string ToString(object arr)
        {
            return ToString(arr as byte[]);
        }

        public static string ToString(byte[] arr, int index, int len)
        {
            len = Math.Min(len, arr.Length - index);
            int end = Array.IndexOf(arr, (byte)0, index, len);
            return s_latin1.GetString(arr, index, (end < 0 ? index + len : end) - index);
        }

        public static string ToStringFromUTF8(byte[] arr, int index, int len)
        {
            len = Math.Min(len, arr.Length - index);
            int end = Array.IndexOf(arr, (byte)0, index, len);
            return Encoding.UTF8.GetString(arr, index, (end < 0 ? index + len : end) - index);
        }

        /// <summary>Bytes as upper-case hexadecimal text, two digits a byte.</summary>
        public static string ToBinAscii(this byte[] arr)
        {
            return arr == null ? "" : ToBinAscii(arr, 0, arr.Length);
        }

        public static string ToBinAscii(byte[] arr, bool upperCase)
        {
            string hex = ToBinAscii(arr);
            return upperCase ? hex : hex.ToLowerInvariant();
        }

        /// <summary>The bytes from index to the end.</summary>
        public static string ToBinAscii(byte[] arr, int index)
        {
            return ToBinAscii(arr, index, arr.Length - index);
        }

        public static string ToBinAscii(byte[] arr, int index, int len)
        {
            StringBuilder sb = new StringBuilder(len * 2);
            for (int i = index; i < index + len && i < arr.Length; i++)
                sb.Append(arr[i].ToString("X2"));
            return sb.ToString();
        }

        /// <summary>A number as eight hexadecimal digits (big-endian bytes).</summary>
        public static string ToBinAscii(this uint value)
        {
            return ToBinAscii(ToUInt32Arr(value));
        }

        private static byte[] Order(byte[] bigEndian, ByteOrder order)
        {
            if (order == ByteOrder.LittleEndian)
                Array.Reverse(bigEndian);
            return bigEndian;
        }

        public static byte[] ToUInt16Arr(ushort value, ByteOrder order) => Order(ToUInt16Arr(value), order);

        public static byte[] ToInt16Arr(short value, ByteOrder order) => Order(ToInt16Arr(value), order);

        public static byte[] ToInt32Arr(int value, ByteOrder order) => Order(ToInt32Arr(value), order);

        public static byte[] ToUInt32Arr(uint value, ByteOrder order) => Order(ToUInt32Arr(value), order);

        /// <summary>Unicode (UTF-16) text in the given byte order.</summary>
        public static byte[] ToUnicodeArr(string s, ByteOrder order)
        {
            return (order == ByteOrder.LittleEndian ? Encoding.Unicode : Encoding.BigEndianUnicode).GetBytes(s ?? "");
        }

        /// <summary>Unicode (UTF-16 big-endian) text; zeroTerminated appends a 0 character.</summary>
        public static byte[] FromUnicodeString(string s, bool zeroTerminated)
        {
            byte[] b = Encoding.BigEndianUnicode.GetBytes(s ?? "");
            return zeroTerminated ? Concat(b, new byte[2]) : b;
        }

        /// <summary>Unicode (UTF-16 big-endian) text up to the first 0 character.</summary>
        public static string ToStringFromUnicode(byte[] arr)
        {
            if (arr == null)
                return "";
            int len = arr.Length & ~1;
            for (int i = 0; i + 1 < arr.Length; i += 2)
            {
                if (arr[i] == 0 && arr[i + 1] == 0)
                {
                    len = i;
                    break;
                }
            }
            return Encoding.BigEndianUnicode.GetString(arr, 0, len);
        }
    }
}
