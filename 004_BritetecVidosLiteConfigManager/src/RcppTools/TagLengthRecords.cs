/*
 * Reads a sequence of tagged records
 * [tag u16][payload length u16][payload], big-endian, as ConfKbdConfig, ConfVideoOutStandardOptions
 * and ConfSensorOrientation receive them. A record cut short ends the list.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    internal static class TagLengthRecords
    {
        public static IEnumerable<KeyValuePair<ushort, byte[]>> Read(byte[] value)
        {
            int pos = 0;
            while (value != null && pos + 4 <= value.Length)
            {
                ushort tag = ConvertArray.ToUInt16(value, pos);
                int len = ConvertArray.ToUInt16(value, pos + 2);
                if (pos + 4 + len > value.Length)
                {
                    yield break;
                }
                yield return new KeyValuePair<ushort, byte[]>(tag, ConvertArray.GetSub(value, pos + 4, len));
                pos += 4 + len;
            }
        }
    }
}
