
/*
 * Saves the NightSense key, then reloads it so the control shows the stored value.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_F3CA718A200412C317F2EED7D99741C6FC043A33__OnGuiAction ()
        {
            Save ("NightSense");
            Reload ("NightSense");
        }
    }
}
