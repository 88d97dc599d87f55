
/*
 * Shows the Auxiliary/Enabled checkbox as bit 1 of the CONF_AUXILIARY_POWER value received from
 * the device.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_CEC704EDAB24762DE832D4FAB30898040A64CD31__OnValuesReceived ()
        {
            Set (BitSet (GetInt ("CONF_AUXILIARY_POWER"), 1), "Auxiliary/Enabled");
        }
    }
}
