/*
 * The device's certificate store, decoded
 * for the value view (RcppValueView). Layout (big-endian): a sequence of ListTagEn.ListEntry tags (u16 length
 * with the 4-byte head, u16 tag 0), each holding one entry as ConfCertificate reads it.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.ConfCertificate;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfCertificateList
    {
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            List<ValueViewItem> res = new List<ValueViewItem>();
            foreach (KeyValuePair<ushort, byte[]> tag in new ConfTagCollection(value).Tags)
            {
                if (tag.Key != (ushort)ListTagEn.ListEntry)
                {
                    continue;
                }
                ValueViewItem entry = new ValueViewItem($"Entry {res.Count + 1}", "");
                entry.Nodes = ConfCertificate.GetValueViewItems(tag.Value);
                res.Add(entry);
            }
            return res;
        }
    }
}
