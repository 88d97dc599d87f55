
/*
 * Turns stored NearFocusLimit and NightNearFocusLimit back into display units by multiplying by
 * 0.01 (123 gives 1.23), and skips any key that does not exist.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_FA208D792B9FC39D0D9456BC0188E2B3D8DCCF4E__OnValuesReceived ()
        {
            if (Exists ("NearFocusLimit"))
            {
                var val = GetDouble ("NearFocusLimit") * 0.01;
                Set (val, "DayNearLimit");
            }

            if (Exists ("NightNearFocusLimit"))
            {
                var val = GetDouble ("NightNearFocusLimit") * 0.01;
                Set (val, "NightNearLimit");
            }
        }
    }
}
