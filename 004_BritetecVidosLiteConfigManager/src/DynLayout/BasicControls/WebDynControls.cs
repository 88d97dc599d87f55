/*
 * The variants of label,
 * slider and index tab that ClassInfo.CreateWebControl makes for the grid view. They show and
 * behave as the page controls; the grid view tells them apart by type (a slider is edited as a
 * spin box there, an index tab selects the index of the grid).
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebDynLabel : DynLabel
    {
        public static new IDynControl CreateDynControl(Attributes a) { return new WebDynLabel(); }
    }

    public class WebDynSlider : DynSlider
    {
        public static new IDynControl CreateDynControl(Attributes a) { return new WebDynSlider(); }
    }

    public class WebDynIndexTab : DynIndexTab
    {
        public static new IDynControl CreateDynControl(Attributes a) { return new WebDynIndexTab(); }
    }
}
