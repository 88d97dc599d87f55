/*
 * The answer of RCP+ 0x0C6C, the
 * VCA profiles of a moving camera with the preset and algorithm each uses. Payload (chosen for this
 * build): per profile one ConfProfileAlgoNameItem: profile number, preset, algorithm type
 * (PresetAlgorithmType), name length in bytes, name (UTF-16 big-endian). A truncated item ends the list.
 */
using System.Collections.Generic;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfProfileAlgoNameList
    {
        public List<ConfProfileAlgoNameItem> Items = new List<ConfProfileAlgoNameItem>();

        public ConfProfileAlgoNameList(byte[] payload)
        {
            if (payload == null)
                return;
            int pos = 0;
            while (pos + 4 <= payload.Length && pos + 4 + payload[pos + 3] <= payload.Length)
            {
                Items.Add(new ConfProfileAlgoNameItem
                {
                    profilenumber = payload[pos],
                    preset = payload[pos + 1],
                    algotype = (PresetAlgorithmType)payload[pos + 2],
                    profilename = Encoding.BigEndianUnicode.GetString(payload, pos + 4, payload[pos + 3]).TrimEnd('\0')
                });
                pos += 4 + payload[pos + 3];
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (ConfProfileAlgoNameItem item in Items)
                sb.AppendFormat("{0}: preset {1}, {2}, '{3}'; ", item.profilenumber, item.preset, item.algotype, item.profilename);
            return sb.ToString();
        }
    }
}
