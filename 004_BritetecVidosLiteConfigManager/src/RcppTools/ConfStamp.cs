/*
 * The whole stamping (text overlay) setup of
 * a camera, decoded for the value view (RcppValueView). Layout (big-endian): the regions one after the other,
 * each as ConfStampRegion reads it (u16 region id, u16 length of its items, then the items).
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfStamp
    {
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            List<ValueViewItem> res = new List<ValueViewItem>();
            int start = 0;
            while (value != null && start + 4 <= value.Length)
            {
                ConfStampRegion region = new ConfStampRegion(value, ref start);
                ValueViewItem item = new ValueViewItem("Region", region.RegionID.ToString());
                item.Nodes = new List<ValueViewItem>();
                foreach (ConfStampRegionItem tag in region.Items)
                {
                    item.Nodes.Add(new ValueViewItem(tag.Tag.ToString(), ConvertArray.ToBinAscii(tag.ValueArray, 4)));
                }
                res.Add(item);
            }
            return res;
        }
    }
}
