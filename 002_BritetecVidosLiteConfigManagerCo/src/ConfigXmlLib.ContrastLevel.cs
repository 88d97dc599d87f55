
/*
 * Enables the ContrastLevel control only when ContrastMode, read as an integer, equals zero.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_282932046AE18D47362E8BF42D6D2534FFDB9160__OnValuesReceived ()
        {
            bool enabled = GetInt ("ContrastMode") == 0;
            Enable (enabled, "ContrastLevel");
        }
    }
}
