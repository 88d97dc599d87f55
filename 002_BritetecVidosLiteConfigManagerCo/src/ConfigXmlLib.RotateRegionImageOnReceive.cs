
/*
 * When control values arrive, calls RotateRegionImage by name so the region image follows the
 * received lens rotation.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_E1C1219B60E1D55C4AF3707B665DC469E6262322__OnValuesReceivedCtrl ()
        {
            ExecMethod ("", "RotateRegionImage");
        }
    }
}
