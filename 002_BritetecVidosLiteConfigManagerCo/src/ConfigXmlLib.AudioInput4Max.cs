
/*
 * Whenever values arrive, sets the maximum of the fixed InputLevel/4 target to the received
 * CONF_AUDIO_INPUT_MAX_4 value.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_338F7B6E272645ACFFFCC447E9784DE067D26658__OnValuesReceived ()
        {
            SetMax(Get("CONF_AUDIO_INPUT_MAX_4"), "InputLevel/4");
        }
    }
}
