
/*
 * Raises MaxBitrate's minval to TargetBitrate times 1.1, passed through MathCeiling.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_5B14961A85EB91B840522C4F290827B695FF8977__UpdateMaxBitrate ()
        {
            string bitratePath = "MaxBitrate";
            string targetBitratePath = "TargetBitrate";

            // A TargetBitrate of 1001 gives 1101.1 before MathCeiling turns it into an int.
            int minBitrate = MathCeiling(GetInt(targetBitratePath) * 1.1);
            SetAttribute(minBitrate, "minval", bitratePath);
        }
    }
}
