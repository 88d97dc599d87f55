/*
 * The monitor layouts a decoder
 * display offers (ConfDecoderLayoutList), as the IP matrix pages read them: one layout code per 2
 * bytes (big-endian). A code packs the tiles: bits 0-3 the array size (vArray, 1 = single),
 * bits 4-7 the extra columns (vExtraColumn), bits 8-15 the thumbnails (vThumbnails).
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfDecoderLayoutList
    {
        public class Item
        {
            public Item(ushort value)
            {
                Value = value;
            }

            public ushort Value { get; }

            public int vArray
            {
                get { return Value & 0x0F; }
            }

            public int vExtraColumn
            {
                get { return (Value >> 4) & 0x0F; }
            }

            public int vThumbnails
            {
                get { return (Value >> 8) & 0xFF; }
            }

            public override string ToString()
            {
                return Value.ToString();
            }
        }

        public ConfDecoderLayoutList(byte[] value)
        {
            for (int pos = 0; value != null && pos + 2 <= value.Length; pos += 2)
            {
                Items.Add(new Item(ConvertArray.ToUInt16(value, pos)));
            }
        }

        public List<Item> Items { get; } = new List<Item>();
    }
}
