
/*
 * Saves the current control, reloads it, and only then runs the ShowHideBlurCtrl method, in that
 * order.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_72A63B7C725A3A35EE57ED30B57D1C006E0601C3__OnGuiAction ()
        {
            Save (CID);
            Reload (CID);
            ExecMethod ("ShowHideBlurCtrl");
        }
    }
}
