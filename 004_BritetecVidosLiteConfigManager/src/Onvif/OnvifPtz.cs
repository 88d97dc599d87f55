/*
 * What OnvifDevice reads about a
 * camera's PTZ from GetNode, GetPresets and GetConfigurationOptions.
 */
namespace Britetec.VidosLite.ConfigManager.Onvif
{
    /// <summary>a velocity space of a PTZ node: its X and Y ranges as OnvifTools.ParseMinMaxStr gives them</summary>
    public class OnvifPtzSpace
    {
        public string XRange { get; set; }
        public string YRange { get; set; }
    }

    public class OnvifPtzNode
    {
        public OnvifPtzNode(string token)
        {
            Token = token;
        }

        public string Token { get; }
        public OnvifPtzSpace ContinuousPanTiltVelocitySpace { get; } = new OnvifPtzSpace();
        public OnvifPtzSpace ContinuousZoomVelocitySpace { get; } = new OnvifPtzSpace();
        public int MaximumNumberOfPresets { get; set; }
        public bool HomeSupported { get; set; }
    }

    public class OnvifPtzPreset
    {
        public OnvifPtzPreset(string token)
        {
            Token = token;
        }

        public string Token { get; }
        public string Name { get; set; }
    }

    public class OnvifPtzConfigurationOptions
    {
        public string PTZTimeoutMin { get; set; }
        public string PTZTimeoutMax { get; set; }
    }
}
