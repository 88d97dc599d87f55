using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>One value request by path (HTTP path or "onvif..." id) with the options that carry its answer.</summary>
    public class DeviceValueRequest
    {
        public DeviceValueRequest(string path, ValueOptions valueOptions)
        {
            Path = path;
            ValueOptions = valueOptions;
        }

        public string Path { get; }

        public ValueOptions ValueOptions { get; }
    }
}
