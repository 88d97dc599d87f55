
/*
 * On receive, sets up the stream settings controls. The QP controls follow EXPERT_MODE, the
 * Resolution and FrameRate choices follow CONF_VIDEO_INPUT_FORMAT two levels up, and
 * UpdateMaxBitrate runs last.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_3A405E03226A69D589CAE7A364E433DBE8391BB0__OnValuesReceived ()
        {
            // Without an EXPERT_MODE field, the QP controls stay enabled.
            bool enabled = Exists ("EXPERT_MODE") ? GetBool ("EXPERT_MODE") : true;

            Enable (enabled,
                new[]
                {
                    "IFrameQP",
                    "MinPFrameQP"
                });

            if (MultipleValue ("../../CONF_VIDEO_INPUT_FORMAT"))
            {
                SetMultipleValue ("Resolution");
            }
            else
            {
                // Format 3 offers values 7 and 6; any other format offers 1 and 3.
                string str = GetInt ("../../CONF_VIDEO_INPUT_FORMAT") == 3 ? tr ("7=VGA|6=QVGA") : tr ("1=CIF|3=4CIF/D1");
                SetValueMap (str, "Resolution");
            }

            string strFpsMap = GetFpsMap ("", "../../CONF_VIDEO_INPUT_FORMAT", "../../CONF_VID_IN_SAMPLING_MODE", 60);
            SetValueMap (strFpsMap, "FrameRate");
            ExecMethod ("", "UpdateMaxBitrate");
        }
    }
}
