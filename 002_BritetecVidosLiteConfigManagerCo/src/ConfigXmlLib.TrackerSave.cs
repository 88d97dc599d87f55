
/*
 * On a GUI action, saves TRACKER and then reloads CID so it reflects the stored value.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_7FA2852780F52176FD0775A66EFD490AB3FF25D4__OnGuiAction ()
        {
            Save ("TRACKER");
            Reload (CID);
        }
    }
}
