
/*
 * On a user action, writes only CAMERA_HEIGHT to the device, with no reload.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_76674D21E340732F56C5253D8FFB48898D197657__OnGuiAction ()
        {
            Save ("CAMERA_HEIGHT");
        }
    }
}
