/*
 * Which certificates serve one usage,
 * decoded for the value view (RcppValueView). Layout (big-endian):
 * | offset | type | field
 * | 0 | u32 | usage id
 * | 4 | text | labels of the certificates, UTF-8, each ended by a zero byte
 */
using System.Collections.Generic;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfCertificateUsage
    {
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            List<ValueViewItem> res = new List<ValueViewItem>();
            if (value == null || value.Length < 4)
            {
                return res;
            }
            res.Add(new ValueViewItem("Usage", ConvertArray.ToUInt32(value, 0)));
            foreach (string label in Encoding.UTF8.GetString(value, 4, value.Length - 4).Split('\0'))
            {
                if (label.Length > 0)
                {
                    res.Add(new ValueViewItem("Certificate", label));
                }
            }
            return res;
        }
    }
}
