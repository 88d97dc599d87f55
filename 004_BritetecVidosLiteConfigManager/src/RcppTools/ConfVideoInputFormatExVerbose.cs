/*
 * The verbose list of a video
 * input's base formats (0x0BFB), as VideoInputFormat reads it: a sequence of tagged records
 * (tag 2 bytes, payload length 2 bytes, big-endian), each one a ConfVideoInputFormatExVerboseItem.
 * A record cut short ends the list.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfVideoInputFormatExVerbose
    {
        public ConfVideoInputFormatExVerbose(byte[] value)
        {
            int pos = 0;
            while (value != null && pos + 4 <= value.Length)
            {
                ushort tag = ConvertArray.ToUInt16(value, pos);
                int len = ConvertArray.ToUInt16(value, pos + 2);
                if (pos + 4 + len > value.Length)
                {
                    break;
                }
                byte[] payload = new byte[len];
                System.Array.Copy(value, pos + 4, payload, 0, len);
                Items.Add(new ConfVideoInputFormatExVerboseItem(tag, payload));
                pos += 4 + len;
            }
        }

        public List<ConfVideoInputFormatExVerboseItem> Items { get; } = new List<ConfVideoInputFormatExVerboseItem>();
    }
}
