/*
 * Highlight.Set (FormsDeviceConfigView.Highlight): marks the page groups and tabs that hold the
 * highlighted controls for the mode's colour, marks the controls of the shown page (ControlFlags.Highlight)
 * and repaints the navigation bar and the tab control.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public static partial class Highlight
    {
        public static void Set(HighlightMode mode, string[] groups, string[] tabs, string[] controls, DynToolStrip navMenu, Control tabControl, FormsDynTabPage page)
        {
            HashSet<string> marked = HighlightedGroups[mode];
            marked.Clear();
            marked.UnionWith(groups.Concat(tabs));
            if (page != null)
            {
                foreach (IDynControl control in page.DynControls)
                    control.Info.Flags &= ~ControlFlags.Highlight;
                foreach (string cid in controls)
                {
                    IDynControl control = page.DynControls.GetByAbsoluteCID(cid);
                    if (control != null)
                        control.Info.Flags |= ControlFlags.Highlight;
                }
            }
            navMenu?.Invalidate();
            tabControl?.Invalidate(true);
        }
    }
}
