/*
 * Adds Windows Forms parts to IConfigView: a panel, a set-only full screen flag, and Highlight,
 * whose control list defaults to null.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public interface IFormsConfigView : IConfigView
    {
        Panel FormsControl { get; }
        bool FullScreenMode { set; }
        void Highlight(HighlightMode mode, IEnumerable<string> controls = null);
    }
}
