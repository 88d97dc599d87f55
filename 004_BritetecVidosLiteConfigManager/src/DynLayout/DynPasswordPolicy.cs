/*
 * Registers a "passwordpolicy" dynamic control that hosts a PolicyInfo and overrides no value
 * lifecycle methods, so those come from DynControl.
 */
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynPasswordPolicy : DynControl<PolicyInfo>
    {
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }
        private static ClassInfo m_classInfo = null;
        // static methods
        public static IDynControl CreateDynControl(Attributes a)
        {
            // Create a new DynControl
            return new DynPasswordPolicy();
        }
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("passwordpolicy");
                m_classInfo.createControl = CreateDynControl;
                // The same factory serves both desktop and web creation, so both yield a
                // DynPasswordPolicy.
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }


        public DynPasswordPolicy()
        {
            // The factory ignores its Attributes, so every instance gets a PolicyInfo built with
            // 8.
            m_control = new PolicyInfo(8);
        }
    }
}
