/*
 * The layouts' "password" control
 * (attributes confirm, policycheck); its value is the typed password, and it is valid only when
 * the password edit accepts it.
 */
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynPasswordEdit : DynValueControl<PasswordEdit>
    {
        private static ClassInfo m_classInfo;

        public static IDynControl CreateDynControl(Attributes a) { return new DynPasswordEdit(); }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo("password", CreateDynControl);
                m_classInfo.SetProperties(DCProperties.ValueString);
            }
            return m_classInfo;
        }

        public DynPasswordEdit() : base(new PasswordEdit { Width = 200 })
        {
            DControl.passwordChanged += sender => OnUserChanged(sender, System.EventArgs.Empty);
        }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public override string ValueString
        {
            get { return DControl.Password; }
            set { SetShown(() => DControl.Password = value); }
        }

        public override bool IsValidData()
        {
            return DControl.IsValidData;
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "confirm") DControl.ConfirmPassword = IsTrue(val);
            if (key == "policycheck") DControl.PolicyCheckEnabled = IsTrue(val);
        }

        protected override void SetControlEnabled(bool enabled)
        {
            DControl.ReadOnly = !enabled;
        }
    }
}
