/*
 * One entry of the device's certificate
 * store, decoded for the value view (RcppValueView). The entry is a sequence of tags named by
 * ConfCertificate.ListTagEn (layout of each tag, big-endian: u16 length with the 4-byte head, u16 tag,
 * payload): EntryLabel, SubjectCommonName, IssuerCommonName and NotAfter are UTF-8 text, Type is a u32
 * of ConfCertificate.ListEntryTypeEn flags, Protection a u32 (0 plain, 1 encrypted).
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.ConfCertificate;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfCertificate
    {
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            List<ValueViewItem> res = new List<ValueViewItem>();
            foreach (KeyValuePair<ushort, byte[]> tag in new ConfTagCollection(value).Tags)
            {
                ListTagEn id = (ListTagEn)tag.Key;
                object v;
                switch (id)
                {
                    case ListTagEn.Type:
                        v = tag.Value.Length >= 4 ? ((ListEntryTypeEn)ConvertArray.ToUInt32(tag.Value, 0)).ToString() : "";
                        break;
                    case ListTagEn.Protection:
                        v = tag.Value.Length >= 4 && ConvertArray.ToUInt32(tag.Value, 0) != 0 ? "encrypted" : "plain";
                        break;
                    case ListTagEn.EntryLabel:
                    case ListTagEn.SubjectCommonName:
                    case ListTagEn.IssuerCommonName:
                    case ListTagEn.NotAfter:
                        v = ConvertArray.ToStringFromUTF8(tag.Value, 0, tag.Value.Length);
                        break;
                    default:
                        v = ConvertArray.ToBinAscii(tag.Value);
                        break;
                }
                res.Add(new ValueViewItem(Enum.IsDefined(typeof(ListTagEn), (short)tag.Key) ? id.ToString() : $"Tag {tag.Key}", v));
            }
            return res;
        }
    }
}
