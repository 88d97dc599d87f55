/*
 * One monitor of the IP matrix
 * keyboard (ConfKbdConfig record tagged RcppTagCode.ConfKbdConfigMonitorStr), shown by the value
 * view: key (2, big-endian), then the monitor's address, UTF-8.
 */
using System.Collections.Generic;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public static class ConfKbdConfigMonitorStr
    {
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            List<ValueViewItem> items = new List<ValueViewItem>();
            if (value != null && value.Length >= 2)
            {
                items.Add(new ValueViewItem("Key", ConvertArray.ToUInt16(value, 0)));
                items.Add(new ValueViewItem("URL", Encoding.UTF8.GetString(value, 2, value.Length - 2).TrimEnd('\0')));
            }
            return items;
        }
    }
}
