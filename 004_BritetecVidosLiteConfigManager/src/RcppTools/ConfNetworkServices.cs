/*
 * The network services of a device (one
 * entry each), decoded for the value view (RcppValueView). Layout (big-endian), 4 bytes an entry:
 * | offset | type | field
 * | 0 | u16 | port
 * | 2 | u8 | protocol (0 TCP, 1 UDP)
 * | 3 | u8 | enabled (0 or 1)
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfNetworkServices
    {
        private const int EntrySize = 4;

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            List<ValueViewItem> res = new List<ValueViewItem>();
            for (int pos = 0; value != null && pos + EntrySize <= value.Length; pos += EntrySize)
            {
                ValueViewItem service = new ValueViewItem($"Service {pos / EntrySize + 1}", "");
                service.Nodes = new List<ValueViewItem>
                {
                    new ValueViewItem("Port", ConvertArray.ToUInt16(value, pos)),
                    new ValueViewItem("Protocol", value[pos + 2] == 0 ? "TCP" : "UDP"),
                    new ValueViewItem("Enabled", value[pos + 3] != 0),
                };
                res.Add(service);
            }
            return res;
        }
    }
}
