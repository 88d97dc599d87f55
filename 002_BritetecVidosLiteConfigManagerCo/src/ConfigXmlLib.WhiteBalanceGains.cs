
/*
 * When values arrive, the three white balance gains are editable only while WhiteBalance/Mode
 * reads 5. A multiple mode marks the gains multiple and disables them.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_EEFFBC328EA010FED7561EDAA5CBD3E6BE98925C__OnValuesReceived ()
        {
            bool enabled = GetInt ("WhiteBalance/Mode") == 5;

            if (MultipleValue ("WhiteBalance/Mode"))
            {
                SetMultipleValue ("WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                // Overrides the mode test above, so a mixed mode disables the gains even when
                // GetInt returned 5.
                enabled = false;
            }

            Enable (enabled, "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
        }
    }
}
