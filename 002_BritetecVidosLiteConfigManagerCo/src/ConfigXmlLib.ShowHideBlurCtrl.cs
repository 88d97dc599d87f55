
/*
 * Shows the blur level and blur colour controls only while Blurring equals 1 and hides them
 * otherwise; each control is touched only if it exists on the page.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_DFC39D8ED59B1818B2E26A23DF31C260574A603D__ShowHideBlurCtrl ()
        {
            if (Exists ("BlurLevelCtrl"))
            {
                bool vis = GetInt ("Blurring") == 1;
                Visible (vis, "BlurLevelCtrl");
            }

            if (Exists ("BlurColorCtrl"))
            {
                bool vis = GetInt ("Blurring") == 1;
                Visible (vis, "BlurColorCtrl");
            }
        }
    }
}
