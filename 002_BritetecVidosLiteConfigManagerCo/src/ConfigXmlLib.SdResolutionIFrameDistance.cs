
/*
 * When values arrive, fills the value maps of both streams: one SD resolution map serves
 * 1/Resolution and 2/Resolution, while each stream's I-frame distance map is built from the base
 * frame rate, that stream's own frame rate field and the video format.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_643EAD534B7414AB656CE2923C13EA0684265E68__OnValuesReceived ()
        {
            var resolutionMap = SdVideoResolutions ("wd");
            SetAttribute (resolutionMap, "valuemap", "1/Resolution", "2/Resolution");

            // Primary I-frame distance
            var valueMap = GetIFrameDistnaceMap ("", "CONF_VIN_BASE_FRAMERATE", "1/FrameRate", "CONF_VIN_FORMAT", null, 30);
            SetAttribute (valueMap, "valuemap", "1/IFrameDistance");

            // Secondary I-frame distance
            valueMap = GetIFrameDistnaceMap ("", "CONF_VIN_BASE_FRAMERATE", "2/FrameRate", "CONF_VIN_FORMAT", null, 30);
            SetAttribute (valueMap, "valuemap", "2/IFrameDistance");
        }
    }
}
