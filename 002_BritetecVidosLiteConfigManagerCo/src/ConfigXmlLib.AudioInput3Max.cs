
/*
 * Whenever values arrive, sets the maximum of the fixed InputLevel/3 target to the received
 * CONF_AUDIO_INPUT_MAX_3 value.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_3948FF47F2D3DB7EDAC78FCA0C7826E27330055D__OnValuesReceived ()
        {
            SetMax(Get("CONF_AUDIO_INPUT_MAX_3"), "InputLevel/3");
        }
    }
}
