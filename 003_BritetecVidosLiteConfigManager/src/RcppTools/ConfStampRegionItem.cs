/*
 * Wraps one tag-length-value record of a stamp region: bytes 0 and 1 hold the tag, bytes 2 and 3
 * the payload length, and the payload starts at offset 4. The properties are overlapping views of
 * that payload, and several read the same byte 4, so which one is meaningful depends on Tag. A
 * record is either sized by tag when created new, or copied out of a region buffer by Create.
 * Create first checks that the header and the declared payload fit inside the array.
 */
using System;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfStampRegionItem : ConfBase
    {
        public ConfStampTagIDEn m_tag;

        public ConfStampTagIDEn Tag
        {
            get
            {
                return m_tag;
            }
        }

        /// <summary>
        /// Size of the whole record including its 4-byte header; ConfStampRegion adds these sizes
        /// up and compares the total with its payload length.
        /// </summary>
        public int Length
        {
            get
            {
                if (m_valArr == null)
                {
                    return 0;
                }
                return m_valArr.Length;
            }
        }

        public byte[] ValueArray
        {
            get
            {
                return m_valArr;
            }
        }

        /// <summary>
        /// Reads the length field stored in the header, not the array size. Returns 0 when even the
        /// header is missing.
        /// </summary>
        public int PayloadLength
        {
            get
            {
                if (m_valArr == null || m_valArr.Length < 4)
                {
                    return 0;
                }
                return ConvertArray.ToInt16(m_valArr, 2);
            }
        }

        /// <summary>
        /// Visibility, PositionType, FontMode, TransparentBackground and ColorMode all use byte 4;
        /// the record's tag decides which one applies.
        /// </summary>
        public byte Visibility
        {
            get
            {
                return GetByte(4);
            }
            set
            {
                SetByte(4, value);
            }
        }

        public byte PositionType
        {
            get
            {
                return GetByte(4);
            }
            set
            {
                SetByte(4, value);
            }
        }

        /// <summary>
        /// A Position record is 7 bytes: type at 4, X at 5 and Y at 6.
        /// </summary>
        public byte PositionX
        {
            get
            {
                return GetByte(5);
            }
            set
            {
                SetByte(5, value);
            }
        }

        public byte PositionY
        {
            get
            {
                return GetByte(6);
            }
            set
            {
                SetByte(6, value);
            }
        }

        /// <summary>
        /// The getter reads PayloadLength bytes starting at offset 4. The setter cuts the record
        /// back to its header, writes value with a length of value.Length, and then rewrites the
        /// length field from the resulting array size. A null value fails at value.Length.
        /// </summary>
        public string Text
        {
            get
            {
                return GetString(4, PayloadLength);
            }
            set
            {
                Array.Resize(ref m_valArr, 4);
                SetString(4, value, value.Length);
                ConvertArray.FromUInt16(ref m_valArr, 2, (UInt16)(m_valArr.Length - 4));
            }
        }

        public byte FontMode
        {
            get
            {
                return GetByte(4);
            }
            set
            {
                SetByte(4, value);
            }
        }

        /// <summary>
        /// UInt16 at offsets 6 and 7, used only when the record has at least 8 bytes. A shorter
        /// record reads 0 and ignores writes.
        /// </summary>
        public UInt16 FontSize
        {
            get
            {
                if (m_valArr.Length < 8)
                {
                    return 0;
                }
                return GetUInt16(6);
            }
            set
            {
                if (m_valArr.Length >= 8)
                {
                    SetUInt16(6, value);
                }
            }
        }

        public byte TransparentBackground
        {
            get
            {
                return GetByte(4);
            }
            set
            {
                SetByte(4, value);
            }
        }

        public byte ColorMode
        {
            get
            {
                return GetByte(4);
            }
            set
            {
                SetByte(4, value);
            }
        }

        /// <summary>
        /// In the 16-byte Color record, the background red, green and blue bytes sit at offsets 8
        /// to 10 and the text colors at 12 to 14.
        /// </summary>
        public byte BackgroundRed
        {
            get
            {
                return GetByte(8);
            }
            set
            {
                SetByte(8, value);
            }
        }

        public byte BackgroundGreen
        {
            get
            {
                return GetByte(9);
            }
            set
            {
                SetByte(9, value);
            }
        }

        public byte BackgroundBlue
        {
            get
            {
                return GetByte(10);
            }
            set
            {
                SetByte(10, value);
            }
        }

        public byte TextRed
        {
            get
            {
                return GetByte(12);
            }
            set
            {
                SetByte(12, value);
            }
        }

        public byte TextGreen
        {
            get
            {
                return GetByte(13);
            }
            set
            {
                SetByte(13, value);
            }
        }

        public byte TextBlue
        {
            get
            {
                return GetByte(14);
            }
            set
            {
                SetByte(14, value);
            }
        }

        /// <summary>
        /// Allocates a zero-filled record sized for the tag, then writes the tag and a payload
        /// length equal to the size minus 4. For example, Color gets 16 bytes and length 12, while
        /// Text gets only a header with length 0. For FontSize, a nonzero len replaces the default
        /// 8 bytes.
        /// </summary>
        public ConfStampRegionItem(ConfStampTagIDEn tag, int len)
        {
            this.m_tag = tag;
            switch (this.m_tag)
            {
                case ConfStampTagIDEn.Visbility:
                    this.m_valArr = new byte[5];
                    break;
                case ConfStampTagIDEn.Position:
                    this.m_valArr = new byte[7];
                    break;
                case ConfStampTagIDEn.Text:
                    this.m_valArr = new byte[4];
                    break;
                case ConfStampTagIDEn.FontSize:
                    if (len == 0)
                    {
                        this.m_valArr = new byte[8];
                    }
                    else
                    {
                        this.m_valArr = new byte[len];
                    }
                    break;
                case ConfStampTagIDEn.TransparentBackground:
                    this.m_valArr = new byte[5];
                    break;
                case ConfStampTagIDEn.Color:
                    this.m_valArr = new byte[16];
                    break;
                default:
                    this.m_valArr = new byte[4];
                    break;
            }
            if (this.m_valArr != null)
            {
                ConvertArray.FromUInt16(ref this.m_valArr, 0, (UInt16)this.m_tag);
                ConvertArray.FromUInt16(ref this.m_valArr, 2, (UInt16)(this.m_valArr.Length - 4));
            }
        }

        /// <summary>
        /// Copies the 4-byte header plus len payload bytes starting at start, then moves start past
        /// them. For example, start 10 with len 3 copies bytes 10 to 16 and leaves start at 17.
        /// This constructor does no bounds checks; Create does them.
        /// </summary>
        public ConfStampRegionItem(byte[] arr, ref int start)
        {
            this.m_tag = (ConfStampTagIDEn)ConvertArray.ToInt16(arr, start);
            int len = ConvertArray.ToInt16(arr, start + 2);
            this.m_valArr = ConvertArray.GetSub(arr, start, len + 4);
            start += (len + 4);
        }

        /// <summary>
        /// Returns null when the header or the declared payload would run past the array, which
        /// ends ConfStampRegion's item loop.
        /// </summary>
        public static ConfStampRegionItem Create(byte[] arr, ref int start)
        {
            if (arr == null || start < 0 || start + 4 > arr.Length)
            {
                return null;
            }
            int len = ConvertArray.ToInt16(arr, start + 2);
            if (len < 0 || start + 4 + len > arr.Length)
            {
                return null;
            }
            return new ConfStampRegionItem(arr, ref start);
        }

        /// <summary>
        /// Byte values are Off 0, On 1 and Custom 3; the value 2 has no name.
        /// </summary>
        public enum PositionTypes : byte
        {

            Off,

            On,

            Custom = 3

        }
    }
}
