
/*
 * Whenever values arrive, sets the maximum of the fixed InputLevel/2 target to the received
 * CONF_AUDIO_INPUT_MAX_2 value.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_48179E5C3653CE31767BE69EA87E506EF8904207__OnValuesReceived ()
        {
            SetMax(Get("CONF_AUDIO_INPUT_MAX_2"), "InputLevel/2");
        }
    }
}
