
/*
 * Splits the entered tracker timeout into an on/off TRACKER_TIMEOUT and a TRACKER_PERIOD, saves
 * both together and reloads PAGE.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_22C9FDE4A82E1249F4E68E5D74FB927118602F5C__OnGuiAction ()
        {
            // Zero switches the timeout off and leaves the period as stored. Any other n stores n
            // - 1, so an entry of 5 saves period 4.
            if (ConvertToInt32 (Value) == 0)
            {
                Set (0, "TRACKER_TIMEOUT");
            }
            else
            {
                Set (1, "TRACKER_TIMEOUT");
                Set (ConvertToInt32 (Value) - 1, "TRACKER_PERIOD");
            }

            SetChanged (false, CID);
            Save ("TRACKER_TIMEOUT", "TRACKER_PERIOD");
            Reload ("PAGE");
        }
    }
}
