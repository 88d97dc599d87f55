/*
 * The IP matrix keyboard's camera
 * mapping: camera key to mapped number, 4 bytes a pair (key 2, number 2, big-endian).
 */
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfKbdConfigCameraMapping
    {
        public ConfKbdConfigCameraMapping(byte[] value)
        {
            for (int pos = 0; value != null && pos + 4 <= value.Length; pos += 4)
            {
                Items[ConvertArray.ToUInt16(value, pos)] = ConvertArray.ToUInt16(value, pos + 2);
            }
        }

        public Dictionary<ushort, ushort> Items { get; } = new Dictionary<ushort, ushort>();

        /// <summary>Keeps the mappings of the given camera keys only.</summary>
        public void Remap(List<ushort> keys)
        {
            foreach (ushort key in Items.Keys.Where(k => !keys.Contains(k)).ToList())
            {
                Items.Remove(key);
            }
        }

        public byte[] GetByteArray()
        {
            List<byte> b = new List<byte>();
            foreach (KeyValuePair<ushort, ushort> kv in Items.OrderBy(kv => kv.Key))
            {
                b.AddRange(new[] { (byte)(kv.Key >> 8), (byte)kv.Key, (byte)(kv.Value >> 8), (byte)kv.Value });
            }
            return b.ToArray();
        }
    }
}
