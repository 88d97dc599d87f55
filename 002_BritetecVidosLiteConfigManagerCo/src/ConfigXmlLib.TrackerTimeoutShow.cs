
/*
 * When values arrive, rebuilds CTRL_AUTO_TRACKER_TIMEOUT from TRACKER_TIMEOUT and TRACKER_PERIOD,
 * reversing the split the save handler makes.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_1F3ACD587173749524F96B353684F485E5FF6142__OnValuesReceived ()
        {
            // A multiple TRACKER_TIMEOUT passes straight to the control.
            if (MultipleValue ("TRACKER_TIMEOUT"))
            {
                SetMultipleValue ("CTRL_AUTO_TRACKER_TIMEOUT");
            }
            else if (ConvertToInt32 (Get ("TRACKER_TIMEOUT")) == 0)
            {
                Set (0, "CTRL_AUTO_TRACKER_TIMEOUT");
            }
            else
            {
                // Adds back the one the save subtracted, so a stored period of 4 shows as 5.
                Set (ConvertToInt32 (Get ("TRACKER_PERIOD")) + 1, "CTRL_AUTO_TRACKER_TIMEOUT");
            }
        }
    }
}
