
/*
 * Uses the viom_s1_kp_value string read from the current control as the value map of
 * ENCODER_PRESET.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_398D5F3263607F9FC57D2A713E9D8B76AFC68F41__OnValuesReceived ()
        {
            var str = Get (CID, "viom_s1_kp_value");
            SetValueMap (str, "ENCODER_PRESET");
        }
    }
}
