/*
 * The panel beside the live video whose window the VCA plug-in fills with its property page
 * (the plug-in is given the panel's Handle).
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class PropertyPanel : Panel
    {
    }
}
