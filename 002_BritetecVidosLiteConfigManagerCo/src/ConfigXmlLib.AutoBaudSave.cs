
/*
 * On a user action, saves only AUTOBAUD, then reloads the current control from the device.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_D666E6BC483B4ACFCDFDDB786DE3094BED2DD65F__OnGuiAction ()
        {
            Save ("AUTOBAUD");
            Reload (CID);
        }
    }
}
