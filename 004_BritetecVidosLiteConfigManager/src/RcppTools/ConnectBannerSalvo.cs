/*
 * Which banner sequence a decoder
 * shows where (B_ConnectBannerSalvo2): per video line and banner position the sequence ID (0 =
 * none). Entries of 6 bytes, big-endian: line (2), position (2), sequence ID (2).
 */
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConnectBannerSalvo
    {
        public ConnectBannerSalvo(byte[] value)
        {
            // Only whole 6-byte entries are read. A null value gives no items, and a tail shorter
            // than 6 bytes is dropped: 14 bytes give 2 entries and the last 2 bytes are ignored.
            for (int pos = 0; value != null && pos + 6 <= value.Length; pos += 6)
            {
                Items.Add(new ConnectBannerSalvoItem(ConvertArray.ToUInt16(value, pos), ConvertArray.ToUInt16(value, pos + 2), ConvertArray.ToUInt16(value, pos + 4)));
            }
        }

        public List<ConnectBannerSalvoItem> Items { get; } = new List<ConnectBannerSalvoItem>();

        public ConnectBannerSalvoItem GetSalvo(ushort line, ushort position)
        {
            // Gives null when no entry has both this line and this position. If the list holds
            // duplicates, the first in list order wins.
            return Items.FirstOrDefault(i => i.Line == line && i.Position == position);
        }

        public byte[] GetByteArray()
        {
            List<byte> b = new List<byte>();
            // Each entry is written as its three fields in constructor order, 6 bytes per entry.
            // Items added or changed in the list are therefore serialized too.
            foreach (ConnectBannerSalvoItem i in Items)
            {
                foreach (ushort v in new[] { i.Line, i.Position, i.BannerSalvoIdentifier })
                {
                    // High byte first, as in the big-endian layout the header gives.
                    b.Add((byte)(v >> 8));
                    b.Add((byte)v);
                }
            }
            return b.ToArray();
        }
    }
}
