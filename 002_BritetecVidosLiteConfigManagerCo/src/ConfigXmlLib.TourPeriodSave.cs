
/*
 * On a GUI action, saves TOUR_PERIOD and then reloads CID so it reflects the stored value.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_AC8494934E28BF86A9FE54C3FAC67668F9A757E3__OnGuiAction ()
        {
            Save ("TOUR_PERIOD");
            Reload (CID);
        }
    }
}
