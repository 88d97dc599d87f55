
/*
 * Whenever values arrive, sets the MaxGain control's enabled state from the received AGC setting.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_F8C1F2F8EC40C8BE62345822B31D597465635F8C__OnValuesReceived ()
        {
            // Any nonzero AGC value enables MaxGain, and zero disables it.
            bool enabled = (GetInt ("AGC") != 0);
            Enable(enabled, "MaxGain");
        }
    }
}
