
/*
 * On load, sets the minval attribute of the MaxBitrate control to "0".
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_84D4033FBD12CD32B4F96940A91CF8BDE241F126__OnLoad ()
        {
            SetAttribute ("0", "minval", "MaxBitrate");
        }
    }
}
