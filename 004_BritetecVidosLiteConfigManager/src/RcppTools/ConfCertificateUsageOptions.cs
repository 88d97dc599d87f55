/*
 * The certificate usages a device offers,
 * decoded for the value view (RcppValueView). Layout (big-endian): one u32 usage id after the other.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfCertificateUsageOptions
    {
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            List<ValueViewItem> res = new List<ValueViewItem>();
            for (int pos = 0; value != null && pos + 4 <= value.Length; pos += 4)
            {
                res.Add(new ValueViewItem("Usage", ConvertArray.ToUInt32(value, pos)));
            }
            return res;
        }
    }
}
