/*
 * The layout button that shows an
 * icon glyph instead of a caption (layout name "imagebutton"; attribute "icon" sets the glyph).
 * Icon pairs a glyph with its colours, as VideoButtons keeps them per action.
 */
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynImageButton : DynButtonBase<DynImageButtonControl>
    {
        public class Icon
        {
            public string IconText { get; set; }
            public Color[] Colors { get; set; }
        }

        private static ClassInfo s_classInfo;

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynImageButton();
        }

        public static new ClassInfo GetClassInfo()
        {
            if (s_classInfo == null)
                s_classInfo = new ClassInfo("imagebutton", CreateDynControl);
            return s_classInfo;
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public DynImageButton()
        {
            DControl.KeyDown += This_KeyDown;
            DControl.Click += (s, e) =>
            {
                if (DControl.Enabled)
                    OnClick();
            };
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "icon")
                DControl.Icon = val;
        }
    }
}
