/*
 * A decoder's banner sequences
 * (B_ConnectBannerSalvo), one ConfBannerSalvo record after the other.
 */
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Holds the sequences in the order they were read; edits to Items, or to the CycleTime and
    /// BannerIDs of an item, show up in the next GetByteArray.
    /// </summary>
    public class ConfBannerSalvos
    {
        public ConfBannerSalvos(byte[] value)
        {
            int pos = 0;
            // A null value gives an empty list, and trailing bytes too few for an 8-byte head are
            // ignored. Each record moves pos at least 8, so the loop always ends. For example, 11
            // bytes whose count says 2 yield one banner ID, and pos stops at 10.
            while (value != null && pos + 8 <= value.Length)
            {
                Items.Add(new ConfBannerSalvo(value, ref pos));
            }
        }

        public List<ConfBannerSalvo> Items { get; } = new List<ConfBannerSalvo>();

        public ConfBannerSalvo GetSalvo(ushort id)
        {
            // Returns the first sequence with that ID, or null when there is none.
            return Items.FirstOrDefault(s => s.BannerIdentiefer == id);
        }

        public void Remove(ushort id)
        {
            // Removes every sequence with that ID, not just the first.
            Items.RemoveAll(s => s.BannerIdentiefer == id);
        }

        public byte[] GetByteArray()
        {
            List<byte> b = new List<byte>();
            foreach (ConfBannerSalvo s in Items)
            {
                // Records are written back to back in list order.
                s.WriteTo(b);
            }
            return b.ToArray();
        }
    }
}
