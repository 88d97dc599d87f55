/*
 * The VCA configuration of one camera profile as read from the device: the raw bytes (VcaConfig)
 * and, after Load, its tags by tag number (VcaTags), in the order of the buffer.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager
{
    public class VCAConfigProfile
    {
        public byte[] VcaConfig;

        public Dictionary<uint, byte[]> VcaTags;

        public void Load(byte[] data)
        {
            VcaConfig = data;
            var tags = new Dictionary<uint, byte[]>();
            foreach (VcaConfigTag tag in new VcaConfiguration(data).TagList)
                tags[tag.ID] = tag.Data;
            VcaTags = tags;
        }
    }
}
