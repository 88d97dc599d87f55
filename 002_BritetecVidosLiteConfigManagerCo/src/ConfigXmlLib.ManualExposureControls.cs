
/*
 * Once CID is loaded, the manual integration time, manual gain and Piris f-number controls are
 * enabled only while CID reads 0.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_2508FE91C00143EB923D508E78B9B691931824F3__OnValuesReceivedCtrl ()
        {
            if (IsLoaded (CID))
            {
                bool enabled = GetInt (CID) == 0;
                Enable (enabled, "ManualSensorIntegrationTime", "ManualSensorGain", "PirisFnumber");
            }
        }
    }
}
