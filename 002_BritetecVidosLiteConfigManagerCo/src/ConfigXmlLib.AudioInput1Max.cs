
/*
 * Whenever values arrive, sets the maximum of the item identified by CID to the received
 * CONF_AUDIO_INPUT_MAX_1 value.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_B46A7EE4A29DEB7155C44E99E6A615F051803B87__OnValuesReceived ()
        {
            SetMax(Get("CONF_AUDIO_INPUT_MAX_1"), CID);
        }
    }
}
