
/*
 * On a user action, saves only BAUDRATE, then reloads the current control from the device.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_66DD633440A807BCA964FFE6A5E86963C72BBC30__OnGuiAction ()
        {
            Save ("BAUDRATE");
            Reload (CID);
        }
    }
}
