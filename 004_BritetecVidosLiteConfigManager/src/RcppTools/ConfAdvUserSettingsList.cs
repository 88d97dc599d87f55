/*
 * The user accounts of a device, decoded
 * for the value view (RcppValueView). Layout (big-endian), repeated to the end: u16 length n of the entry,
 * then n bytes of one ConfAdvUserSettings record.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfAdvUserSettingsList
    {
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            List<ValueViewItem> res = new List<ValueViewItem>();
            int pos = 0;
            while (value != null && pos + 2 <= value.Length)
            {
                int len = ConvertArray.ToUInt16(value, pos);
                if (pos + 2 + len > value.Length)
                {
                    break;
                }
                ValueViewItem user = new ValueViewItem($"User {res.Count + 1}", "");
                user.Nodes = ConfAdvUserSettings.GetValueViewItems(ConvertArray.GetSub(value, pos + 2, len));
                res.Add(user);
                pos += 2 + len;
            }
            return res;
        }
    }
}
