/*
 * The control of a web view page (DynWebView2): the panel the browser control is docked into.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebViewUiControl : UserControl
    {
    }
}
