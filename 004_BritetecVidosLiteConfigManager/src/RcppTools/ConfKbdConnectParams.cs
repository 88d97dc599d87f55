/*
 * The IP matrix keyboard's
 * connection parameters (ConfKbdConnectParams). The pages only keep the value; the value view
 * shows it as hexadecimal bytes.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfKbdConnectParams
    {
        public ConfKbdConnectParams(byte[] value)
        {
            Value = value ?? new byte[0];
        }

        public byte[] Value { get; }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return new List<ValueViewItem> { new ValueViewItem("Value", ConvertArray.ToBinAscii(value)) };
        }
    }
}
