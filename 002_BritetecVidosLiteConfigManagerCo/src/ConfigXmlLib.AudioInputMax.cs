
/*
 * On received values, caps the InputLevel control at the device's CONF_AUDIO_INPUT_MAX value.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_E529537A4BE0445C2C97E8DCAF7E612FBFAE07C1__OnValuesReceived ()
        {
            SetMax(Get("CONF_AUDIO_INPUT_MAX"), "InputLevel");
        }
    }
}
