/*
 * A button shown inside a text
 * box (DynTextBoxControl.AddButton): its glyph and tooltip.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class ButtonInfo
    {
        public ButtonInfo(string icon, string toolTip)
        {
            Icon = icon;
            ToolTip = toolTip;
        }

        public string Icon { get; private set; }
        public string ToolTip { get; private set; }
    }
}
