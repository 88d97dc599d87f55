/*
 * The plain text label of the
 * program's forms (RemotePortalLoginDialog uses it as a Windows Forms label).
 */
namespace Britetec.VidosLite.ConfigManager.Controls.Forms
{
    public class Label : System.Windows.Forms.Label
    {
    }
}
