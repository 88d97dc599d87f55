
/*
 * Enables the IR mode control only while its loaded integer is 1 or 2; any other value disables
 * it, and an unloaded value leaves it unchanged.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_593BE3C4DFDE7BC88CD96BA8A6FEA904B8B19F6F__OnValuesReceivedCtrl ()
        {
            if (IsLoaded (CID))
            {
                bool enabled = (GetInt (CID) == 1) || (GetInt (CID) == 2);
                Enable (enabled, "/Illuminator/IR/Mode");
            }
        }
    }
}
