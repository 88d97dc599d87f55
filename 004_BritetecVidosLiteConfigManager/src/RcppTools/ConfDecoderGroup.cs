/*
 * The decoder group of an IP
 * matrix (0xE21D): the master decoder first, then the slaves, one ConfDecoderGroupItem record
 * each. A rest shorter than a record is ignored.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfDecoderGroup
    {
        /// <summary>
        /// Reads whole records from the start and stops once fewer than ConfDecoderGroupItem.Size
        /// (22) bytes remain; a 50-byte value gives two decoders at offsets 0 and 22, and a null
        /// value gives an empty list.
        /// </summary>
        public ConfDecoderGroup(byte[] value)
        {
            for (int pos = 0; value != null && pos + ConfDecoderGroupItem.Size <= value.Length; pos += ConfDecoderGroupItem.Size)
            {
                Items.Add(new ConfDecoderGroupItem(value, pos));
            }
        }

        public List<ConfDecoderGroupItem> Items { get; } = new List<ConfDecoderGroupItem>();

        /// <summary>
        /// Writes the items back in list order at 22 bytes each, so parsing and writing again keeps
        /// the master-first order; three items give a 66-byte array.
        /// </summary>
        public byte[] GetByteArray()
        {
            byte[] arr = new byte[Items.Count * ConfDecoderGroupItem.Size];
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].CopyTo(arr, i * ConfDecoderGroupItem.Size);
            }
            return arr;
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            List<ValueViewItem> items = new List<ValueViewItem>();
            foreach (ConfDecoderGroupItem d in new ConfDecoderGroup(value).Items)
            {
                List<ValueViewItem> nodes = new List<ValueViewItem>
                {
                    new ValueViewItem("IP", d.IP),
                    new ValueViewItem("Screens", d.Screens),
                    new ValueViewItem("Max screens", d.MaxScreens),
                };
                // Lists all four screen slots whatever Screens holds, each as "start key (monitor
                // count)", for example "100 (4)".
                for (int s = 1; s <= ConfDecoderGroupItem.ScreenSlots; s++)
                {
                    nodes.Add(new ValueViewItem(string.Format("Screen {0}", s), string.Format("{0} ({1})", d.GetMonitorStartKey(s), d.GetMonitorMaxNumber(s))));
                }
                items.Add(new ValueViewItem("Decoder", "") { Expand = true, Nodes = nodes });
            }
            return items;
        }
    }
}
