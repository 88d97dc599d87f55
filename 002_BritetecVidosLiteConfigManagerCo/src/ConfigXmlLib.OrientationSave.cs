
/*
 * Saves ORIENTATION, then reloads only the control identified by CID.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_FEE83DF3EBF8C497A3EE34714D283D2B54C88737__OnGuiAction ()
        {
            Save ("ORIENTATION");
            Reload (CID);
        }
    }
}
