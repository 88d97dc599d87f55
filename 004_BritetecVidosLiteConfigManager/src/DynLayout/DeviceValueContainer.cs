/*
 * The analytics values a video tab
 * page holds for one camera (see DeviceValueKey). ViprocDllName is the algorithm, TemplateScenario
 * the scenario template (255: none chosen), ViprocMode the analytics profile the camera runs and
 * ViprocId the id of its plug-in configuration. Pre-position names come either as a ready map
 * (ViprocScenes: id -> name) or as the raw list of ids with UTF-16 names (ListOfViprocScenes).
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DeviceValueContainer
    {
        /// <summary>One pre-position of the raw list: its id and its name as UTF-16 bytes.</summary>
        public class ViprocSceneName
        {
            public int ID;
            public byte[] Value;
        }

        public string ViprocDllName = "";
        public int TemplateScenario = 255;
        public int ViprocMode;
        public uint ViprocId;
        public Dictionary<int, string> ViprocScenes;
        public Dictionary<int, KeyValuePair<int, ViprocSceneName>> ListOfViprocScenes;
    }
}
