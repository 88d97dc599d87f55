/*
 * Parses encoder capability answers. ConfEncProfileResolutionOptions walks a chain of records,
 * each beginning with a 16-bit record length. It wraps each record start as an Item that reads
 * tag, stream, coder, id, width and height from the shared array at offsets relative to that
 * start. ConfEncStampingProperties reads stamping capabilities at fixed offsets of its buffer.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfEncProfileResolutionOptions
    {
        public List<Item> Items { get; private set; } = new List<Item>();

        public class Item : ConfBase
        {
            int m_index;

            /// <summary>
            /// The tag follows the 2-byte record length. Only tag 2 carries stream and coder bytes,
            /// at +4 and +5.
            /// </summary>
            public ushort Tag { get { return GetUInt16(m_index + 2); } }

            public byte Stream { get { return this.Tag == 2 ? m_valArr[m_index + 4] : (byte)0; } }

            public byte AbsCoder { get { return this.Tag == 2 ? m_valArr[m_index + 5] : (byte)0; } }

            public int Id { get { return GetInt(m_index + this.GetSuffixValueIndex(), 4, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder.LittleEndian); } }

            public int Height { get { return GetInt(m_index + this.GetSuffixValueIndex() + 8, 4, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder.LittleEndian); } }
            public int Width { get { return GetInt(m_index + this.GetSuffixValueIndex() + 4, 4, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder.LittleEndian); } }

            public Item(byte[] data, int index) : base(data)
            {
                this.m_index = index;
            }

            /// <summary>
            /// Tag 1 values begin right after the 4-byte header and other tags after 8 bytes. A tag
            /// 1 record at index 12 yields Id at 16, Width at 20 and Height at 24.
            /// </summary>
            private int GetSuffixValueIndex()
            {
                return this.Tag == 1 ? 4 : 8;
            }
        }

        public ConfEncProfileResolutionOptions(byte[] arr)
        {
            this.Set(arr);
        }

        /// <summary>
        /// Arrays under 4 bytes add nothing. Items is never cleared, so repeated calls append.
        /// </summary>
        public void Set(byte[] arr)
        {
            if (arr == null || arr.Length < 4)
            {
                return;
            }

            ushort ff = ConvertArray.ToUInt16(arr, 0);
            int idx = 0;
            // A zero length ends the chain, as does reaching the end. With 12-byte records in a
            // 24-byte array, Items start at 0 and 12, then idx 24 stops the loop.
            while (ff > 0)
            {
                this.Items.Add(new Item(arr, idx));
                idx += ff;
                if (arr.Length > idx)
                {
                    ff = ConvertArray.ToUInt16(arr, idx);
                }
                else
                {
                    ff = 0;
                }
            }
        }

    }
    public class ConfEncStampingProperties : ConfBase
    {
        public UInt16 UTF16CharsPerLine { get { return GetUInt16(0); } }
        public UInt16 CamNameLines { get { return GetUInt16(2); } }
        public byte AlarmStampingLines { get { return m_valArr[4]; } }
        public Boolean TimeStampSupport { get { return GetBool(5); } }
        public byte TimeStampRes { get { return m_valArr[6]; } }
        public Boolean TranspStampSupport { get { return GetBool(7); } }
        public Boolean BannerModeSupport { get { return GetBool(8); } }
        public byte ExtendedSysconAreas { get { return m_valArr[9]; } }
        public Boolean SpinnerStampSupport { get { return GetBool(10); } }
        public Boolean BigFontSupport { get { return GetBool(11); } }
        public Boolean SeperateLogoAreaSupport { get { return GetBool(12); } }
        public Boolean InfoStampSupport { get { return GetBool(13); } }
        public byte MaxLogoSize { get { return m_valArr[14]; } }
        public byte CustomStampingLines { get { return m_valArr[15]; } }
        public Boolean ColorSupport { get { return GetBool(16); } }
        public Boolean CustomFontSupport { get { return GetBool(17); } }

        public ConfEncStampingProperties(byte[] arr) : base(arr) { }
    }
}
