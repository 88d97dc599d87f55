
/*
 * On a GUI action, sends 1 with a fixed command string and false, then calls Reload with 1000 and
 * ../ZoomFocus.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_517972480A76BEE404AD84958AD897F3609140AA__OnGuiAction ()
        {
            SendVal (1, "bicom:000401C902us", false);
            Reload (1000, "../ZoomFocus");
        }
    }
}
