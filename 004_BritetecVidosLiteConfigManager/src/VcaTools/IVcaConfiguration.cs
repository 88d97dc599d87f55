/*
 * A tagged VCA configuration or one of its containers (a tag whose payload is itself a tagged
 * configuration, e.g. the object detector parameters).
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager
{
    public interface IVcaConfiguration
    {
        uint Id { get; }
        byte[] Buffer { get; }
        int Length { get; }
        VcaConfigTag GetTag(uint id);
        List<VcaConfigTag> GetTags(uint id);
        void AddTag(VcaConfigTag tag);
        void InsertTag(VcaConfigTag tag);
        void RemoveTag(uint id);
    }
}
