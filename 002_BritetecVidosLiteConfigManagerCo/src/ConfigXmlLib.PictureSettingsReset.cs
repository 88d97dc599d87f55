
/*
 * Sets Brightness, Contrast and Saturation to 128 on a GUI action, saves those three fields, then
 * reloads the sibling PICTURE_SETTINGS_GENERIC_CAMERA page.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_E7EC1922729E56753B8EFA718C9AF5D9B5803F59__OnGuiAction ()
        {
            Set (128, "Brightness", "Contrast", "Saturation");
            Save ("Brightness", "Contrast", "Saturation");
            Reload ("../PICTURE_SETTINGS_GENERIC_CAMERA");
        }
    }
}
