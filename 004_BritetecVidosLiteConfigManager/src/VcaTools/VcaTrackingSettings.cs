/*
 * Tag 70 of the viproc parameters: the tracking settings; byte 0 is the tracking mode. The mode
 * numbers are those the VCA page maps to its analysis types (2D modes; a calibrated camera may
 * use the 3D mode beside each).
 */
namespace Britetec.VidosLite.ConfigManager
{
    public class VcaTrackingSettings : VcaConfigTag
    {
        public enum TrackingModeTypes : byte
        {
            TRACKING_MODE_PERIMETER_2D = 1,
            TRACKING_MODE_TRAFFIC_2D = 6,
            ALARM_AT_OBJECTORIENTED_MODE_MOVING = 7,
            TRACKING_MODE_WEAPON_DETECTION_2D = 8,
            TRACKING_MODE_PPE_2D = 9,
            TRACKING_MODE_OBJ_SEARCH_2D = 10,
            TRACKING_MODE_LIGHT_2D = 11,
            TRACKING_MODE_TUNNEL_2D = 15
        }

        public VcaTrackingSettings()
            : this(new byte[1])
        {
        }

        public VcaTrackingSettings(byte[] data)
            : base((uint)VcaConfiguration.Tags.TrackingSettings, data == null || data.Length == 0 ? new byte[1] : data)
        {
        }

        public byte TrackingMode
        {
            get { return Data[0]; }
            set { Data[0] = value; }
        }
    }
}
