/*
 * An RCP+ record that is a plain sequence of
 * tags, decoded for the value view (RcppValueView) as one item per tag with its payload in hexadecimal.
 * Layout (big-endian), repeated to the end:
 * | offset | type | field
 * | 0 | u16 | length of the tag, with this 4-byte head
 * | 2 | u16 | tag id
 * | 4 | bytes | payload
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfTagCollection : ConfBase
    {
        public ConfTagCollection(byte[] arr)
            : base(arr)
        {
        }

        /// <summary>The tags in order: id and payload; reading stops at a length that does not fit.</summary>
        public List<KeyValuePair<ushort, byte[]>> Tags
        {
            get
            {
                List<KeyValuePair<ushort, byte[]>> tags = new List<KeyValuePair<ushort, byte[]>>();
                int pos = 0;
                while (m_valArr != null && pos + 4 <= m_valArr.Length)
                {
                    int len = ConvertArray.ToUInt16(m_valArr, pos);
                    if (len < 4 || pos + len > m_valArr.Length)
                    {
                        break;
                    }
                    tags.Add(new KeyValuePair<ushort, byte[]>(ConvertArray.ToUInt16(m_valArr, pos + 2), ConvertArray.GetSub(m_valArr, pos + 4, len - 4)));
                    pos += len;
                }
                return tags;
            }
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            List<ValueViewItem> res = new List<ValueViewItem>();
            foreach (KeyValuePair<ushort, byte[]> tag in new ConfTagCollection(value).Tags)
            {
                res.Add(new ValueViewItem($"Tag {tag.Key}", ConvertArray.ToBinAscii(tag.Value)));
            }
            return res;
        }
    }
}
