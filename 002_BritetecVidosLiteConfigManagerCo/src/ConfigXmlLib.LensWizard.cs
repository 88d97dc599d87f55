
/*
 * Opens the URL returned by GetLensWizardURL in a browser when the control is activated.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_A53B57467F867E67D5046E339A25DBFAA1D0E4BF__OnGuiAction ()
        {
            OpenInBrowser (GetLensWizardURL());
        }
    }
}
