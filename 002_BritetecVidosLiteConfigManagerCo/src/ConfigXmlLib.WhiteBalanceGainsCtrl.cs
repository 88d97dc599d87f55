
/*
 * Enables RGain and BGain only when CID is loaded and reads 5. An unloaded CID leaves both as they
 * were.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_5540D168911326EE8697937BAFC7DA61903E7CBE__OnValuesReceivedCtrl ()
        {
            if (IsLoaded (CID))
            {
                bool enabled = GetInt (CID) == 5;
                Enable (enabled, "RGain", "BGain");
            }
        }
    }
}
