
/*
 * On activation, sets CONF_MPEG4_DEFAULTS to true and saves that key right away.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_3FFE09BC4817BAE2EA1A71263C412D56C63CEB56__OnGuiAction ()
        {
            Set (true, "CONF_MPEG4_DEFAULTS");
            Save ("CONF_MPEG4_DEFAULTS");
        }
    }
}
