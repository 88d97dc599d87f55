/*
 * Interprets a stamping-attribute byte buffer held by ConfBase as named fields: X and Y positions,
 * a text height nibble, background and banner bits, logo flags packed into byte 11, and two 4-byte
 * colors stored least significant byte first. Each accessor reads or writes m_valArr in place. The
 * *Available properties report whether the buffer is long enough for each group of fields. The
 * flag accessors rely on FlagsAvailable to ignore short buffers. LogoPositionValue collapses the
 * three logo flags into a single string choice that reads and writes the whole flag byte.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{

    public class ConfStampAttr : ConfBase, IValueView, IReflectionAware
    {
        /// <summary>
        /// Name pairs for the value view; both columns hold the same text, and each entry is the
        /// name of a public property of this class.
        /// </summary>
        public string[,] VVItems
        {
            get
            {
                return new string[,]
                {
                    {"X", "X"},
                    {"Y", "Y"},
                    {"TextHight", "TextHight"},
                    {"AttributesTextBackground", "AttributesTextBackground"},
                    {"AttributesTextAsBanner", "AttributesTextAsBanner"},
                    {"FlagEnableLogoStamping", "FlagEnableLogoStamping"},
                    {"FlagLogoPositionRelativeToFont", "FlagLogoPositionRelativeToFont"},
                    {"FlagDisplayOnlyLogo", "FlagDisplayOnlyLogo"},
                    {"Color", "Color"},
                    {"BackgroundColor", "BackgroundColor"}
                };
            }
        }

        /// <summary>
        /// Wraps the given bytes in a temporary instance and passes it, together with its type, to
        /// RcppValueView, which builds the display list.
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfStampAttr tmp = new ConfStampAttr(value);
            return RcppValueView.Get(typeof(ConfStampAttr), tmp);
        }

        public byte X
        {
            get
            {
                return GetByte(0);
            }
            set
            {
                SetByte(0, value);
            }
        }

        public byte Y
        {
            get
            {
                return GetByte(1);
            }
            set
            {
                SetByte(1, value);
            }
        }

        /// <summary>
        /// Height lives in the upper four bits of byte 6: a stored 0x35 reads as 3, and setting 3
        /// writes 0x30 to the whole byte.
        /// </summary>
        public byte TextHight
        {
            get
            {
                return (byte)(GetByte(6) >> 4);
            }
            set
            {
                SetByte(6, (byte)(value << 4));
            }
        }

        /// <summary>
        /// Bit 4 of byte 5. A buffer of five bytes or fewer reads as false and ignores writes, so
        /// byte 5 is never indexed when it is missing.
        /// </summary>
        public bool AttributesTextBackground
        {
            get
            {
                if (m_valArr == null || m_valArr.Length <= 5)
                {
                    return false;
                }
                return ByteTools.BitSet(4, m_valArr[5]);
            }
            set
            {
                if (m_valArr == null || m_valArr.Length <= 5)
                {
                    return;
                }
                ByteTools.SetBit(4, value, ref m_valArr[5]);
            }
        }

        /// <summary>
        /// Same byte and length guard as the background flag, but uses bit 5.
        /// </summary>
        public bool AttributesTextAsBanner
        {
            get
            {
                if (m_valArr == null || m_valArr.Length <= 5)
                {
                    return false;
                }
                return ByteTools.BitSet(5, m_valArr[5]);
            }
            set
            {
                if (m_valArr == null || m_valArr.Length <= 5)
                {
                    return;
                }
                ByteTools.SetBit(5, value, ref m_valArr[5]);
            }
        }

        /// <summary>
        /// The logo flags share byte 11 and need a buffer of at least 12 bytes. On a shorter
        /// buffer, reads return false or 0 and writes are dropped.
        /// </summary>
        public bool FlagEnableLogoStamping
        {
            get
            {
                if (FlagsAvailable == false)
                {
                    return false;
                }
                return ByteTools.BitSet(1, m_valArr[11]);
            }
            set
            {
                if (FlagsAvailable == false)
                {
                    return;
                }
                ByteTools.SetBit(1, value, ref m_valArr[11]);
            }
        }

        /// <summary>
        /// Exposed as 0 or 1 rather than bool. The setter sets bit 2 only for exactly 1, so values
        /// such as 2 or -1 clear it.
        /// </summary>
        public int FlagLogoPositionRelativeToFont
        {
            get
            {
                if (FlagsAvailable == false)
                {
                    return 0;
                }
                return (ByteTools.BitSet(2, m_valArr[11]) ? 1 : 0);
            }
            set
            {
                if (FlagsAvailable == false)
                {
                    return;
                }
                ByteTools.SetBit(2, (value == 1), ref m_valArr[11]);
            }
        }

        public bool FlagDisplayOnlyLogo
        {
            get
            {
                if (FlagsAvailable == false)
                {
                    return false;
                }
                return ByteTools.BitSet(3, m_valArr[11]);
            }
            set
            {
                if (FlagsAvailable == false)
                {
                    return;
                }
                ByteTools.SetBit(3, value, ref m_valArr[11]);
            }
        }

        /// <summary>
        /// Four bytes at offsets 12 to 15, least significant byte first, so stored bytes 78 56 34
        /// 12 read as 0x12345678.
        /// </summary>
        public UInt32 Color
        {
            get
            {
                return GetUInt(12, 4, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder.LSB);
            }
            set
            {
                SetUInt(12, value, 4, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder.LSB);
            }
        }

        /// <summary>
        /// Offsets 16 to 19, with the same byte order as Color.
        /// </summary>
        public UInt32 BackgroundColor
        {
            get
            {
                return GetUInt(16, 4, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder.LSB);
            }
            set
            {
                SetUInt(16, value, 4, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder.LSB);
            }
        }

        /// <summary>
        /// Each threshold covers the highest offset its group touches: X and Y need 2 bytes, the
        /// flags in byte 11 need 12, Color ends at 16 and BackgroundColor at 20.
        /// </summary>
        public bool XYAvailable
        {
            get
            {
                return m_valArr != null && m_valArr.Length >= 2;
            }
        }

        public bool AttributesAvailable
        {
            get
            {
                return m_valArr != null && m_valArr.Length >= 8;
            }
        }

        public bool FlagsAvailable
        {
            get
            {
                return m_valArr != null && m_valArr.Length >= 12;
            }
        }

        public bool ColorAvailable
        {
            get
            {
                return m_valArr != null && m_valArr.Length >= 16;
            }
        }

        public bool BackgroundColorAvailable
        {
            get
            {
                return m_valArr != null && m_valArr.Length >= 20;
            }
        }

        /// <summary>
        /// Maps the flag bits to one choice. Disabled gives "0". Enabled with the relative bit
        /// gives "2", whatever the logo-only bit says. Enabled with only the logo-only bit gives
        /// "3". Enabled alone gives "1".
        /// </summary>
        public string LogoPositionValue
        {
            get
            {
                if (FlagEnableLogoStamping)
                {
                    if (FlagLogoPositionRelativeToFont > 0)
                    {
                        return "2";
                    }
                    else if (FlagDisplayOnlyLogo == true)
                    {
                        return "3";
                    }
                    return "1";
                }
                else
                {
                    return "0";
                }
            }
            set
            {
                // Each choice replaces all of byte 11: "1" writes 2, "2" writes 6 (2 plus 4), and
                // "3" writes 10 (2 plus 8). Bits outside the written value are cleared. Any other
                // string leaves the byte unchanged.
                switch (value)
                {
                    case "0":
                        {
                            SetFlags(0);
                            break;
                        }
                    case "1":
                        {
                            SetFlags(2);
                            break;
                        }
                    case "2":
                        {
                            SetFlags(6);
                            break;
                        }
                    case "3":
                        {
                            SetFlags(10);
                            break;
                        }
                }
            }
        }

        public ConfStampAttr(byte[] arr)
            : base(arr)
        {
        }

        /// <summary>
        /// Overwrites byte 11 as a whole, unlike the single-bit flag setters. Nothing happens when
        /// the buffer is shorter than 12 bytes.
        /// </summary>
        public void SetFlags(byte val)
        {
            if (FlagsAvailable == false)
            {
                return;
            }
            m_valArr[11] = val;
        }
    }
}
