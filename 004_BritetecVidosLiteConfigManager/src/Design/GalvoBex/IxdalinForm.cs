/*
 * Base of the program's windows:
 * the program icon and the dialog background of the active colour scheme.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
    public class IxdalinForm : Form
    {
        public IxdalinForm()
        {
            Icon = IconManager.CmIcon;
            BackColor = ColorScheme.DialogBackgroundColor;
        }
    }
}
