/*
 * The H.264 encoder configurations of all
 * encoder profiles in one RCP+ record, decoded for the value view (RcppValueView) as one item per profile
 * with its configuration in hexadecimal. Layout (big-endian), repeated to the end:
 * | offset | type | field
 * | 0 | u16 | length of the element, with this 4-byte head
 * | 2 | u16 | encoder profile number
 * | 4 | bytes | the profile's encoder configuration
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfVideoH264EncConfigBulk
    {
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            List<ValueViewItem> res = new List<ValueViewItem>();
            foreach (KeyValuePair<ushort, byte[]> element in new ConfTagCollection(value).Tags)
            {
                res.Add(new ValueViewItem($"Profile {element.Key}", ConvertArray.ToBinAscii(element.Value)));
            }
            return res;
        }
    }
}
