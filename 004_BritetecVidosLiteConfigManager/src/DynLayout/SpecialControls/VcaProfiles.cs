/*
 * The layout control "vcaprofiles"
 * that a VCA profile page registers with its VcaProfile manager (attribute VcaProfiles="cm:..."). It
 * has no GUI object; its layout attributes name, per algorithm key of the manager (isIVA, isFlow,
 * isMotion, isFire), the DLL the device loads when the algorithm is newly checked.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class VcaProfiles : DynControl<object>
    {
        private static ClassInfo m_classInfo;

        private readonly Dictionary<string, string> m_dllNames = new Dictionary<string, string>();

        public override ClassInfo ClassInfo => GetClassInfo();

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
                m_classInfo = new ClassInfo("vcaprofiles", CreateDynControl);
            return m_classInfo;
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new VcaProfiles();
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key.StartsWith("is"))
                m_dllNames[key] = val;
        }

        /// <summary>The DLL name the layout gives for the algorithm key; null when it gives none.</summary>
        public string getDllName(string key)
        {
            string name;
            return m_dllNames.TryGetValue(key, out name) ? name : null;
        }
    }
}
