
/*
 * On received values, caps the OutputLevel control at the device's CONF_AUDIO_OUTPUT_MAX value.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_21AE5DE08EFA8D259646CED5CDD9B0374663725E__OnValuesReceived ()
        {
            SetMax(Get("CONF_AUDIO_OUTPUT_MAX"), "OutputLevel");
        }
    }
}
