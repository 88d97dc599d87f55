
/*
 * Writes the checkbox state into bit 1 of CONF_AUXILIARY_POWER and keeps the other bits. It flags
 * that key instead of the checkbox, so the next save writes CONF_AUXILIARY_POWER.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_3A6EDB2E0A501A73272A0B437063380909E70620__OnGuiAction ()
        {
            int val = GetInt ("CONF_AUXILIARY_POWER");
            SetBit (ref val, 1, GetBool (CID));
            Set (val, "CONF_AUXILIARY_POWER");
            SetChanged (true, "CONF_AUXILIARY_POWER");
            SetChanged (false, CID);
            Enable (true, "$buttonset");
        }
    }
}
