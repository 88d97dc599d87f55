/*
 * Defines the settings-page element that shows an info message. It is registered under the element
 * name "infomessage", with one factory for a desktop control and one for a web control. Page
 * attributes for caption, message and icon are copied into the wrapped control's TmpImi item as
 * they arrive. Loading only initialises the control and reports a received value, and saving only
 * reports a saved value.
 */
using System;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// T is the concrete control type. DControl casts the stored control to T, so SetAttribute and
    /// LoadValues work on whichever variant the subclass constructor created.
    /// </summary>
    public class InfoMessageBase<T> : DynControl<object> where T : class, IInfoMessageControl, new()
    {
        /// <summary>
        /// This is a static field of a generic class, so each closed type such as
        /// InfoMessageBase&lt;FormsInfoMessageControl&gt; keeps its own cached instance.
        /// </summary>
        private static ClassInfo m_classInfo;

        public T DControl
        {
            get
            {
                return this.m_control as T;
            }
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new FormsInfoMessage();
        }

        public static IDynControl CreateWebDynControl(Attributes a)
        {
            return new WebInfoMessage();
        }

        /// <summary>
        /// Builds the descriptor on the first call and returns that same instance afterwards. Both
        /// factories ignore the attributes and always create a new element.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("infomessage");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateWebDynControl;
            }
            return m_classInfo;
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "caption")
            {
                DControl.TmpImi.Caption = val;
            }
            else if (key == "message")
            {
                DControl.TmpImi.Message = val;
            }
            else if (key == "icon")
            {
                // Icon names must match exactly. Any other value leaves the previously set icon
                // unchanged.
                if (val.CompareTo("error") == 0)
                {
                    DControl.TmpImi.Icon = InfoMessageIcon.Error;
                }
                else if (val.CompareTo("exclamation") == 0)
                {
                    DControl.TmpImi.Icon = InfoMessageIcon.Exclamation;
                }
                else if (val.CompareTo("help") == 0)
                {
                    DControl.TmpImi.Icon = InfoMessageIcon.Help;
                }
                else if (val.CompareTo("wrench") == 0)
                {
                    DControl.TmpImi.Icon = InfoMessageIcon.Wrench;
                }
                else if (val.CompareTo("notsecure") == 0)
                {
                    DControl.TmpImi.Icon = InfoMessageIcon.SecureConnection;
                }
            }
        }


        public override void LoadValues()
        {
            DControl?.Init();
            SendEventValueReceived();
        }

        public override void SaveValues()
        {
            SendEventValueSaved();
        }

        public InfoMessageBase()
        {
            AlignStyle = DynAlignStyles.HFill;
            // Clearing only this flag keeps the message enabled when the user lacks rights, while
            // the other disable conditions stay in force.
            DisableCondition &= ~DisableConditionEnum.DisableIfNoRights;
        }
    }
}
