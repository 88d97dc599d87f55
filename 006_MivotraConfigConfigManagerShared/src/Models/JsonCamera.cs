using Newtonsoft.Json;

namespace Mivotra.Config.ConfigManager.Shared.Models
{
    public class JsonCamera
    {
        /// <summary>
        /// The Unique identifier for an item stored on the server. This is a combination of device MAC address and camera number.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// User defined device name
        /// </summary>
        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }
        /// <summary>
        /// The name of the camera. This name might not be unique so a combination of Mac address and camera number should be used
        /// </summary>
        [JsonProperty("name")]
        public string CameraName { get; set; }
        /// <summary>
        /// Line is the port on the device. This will be used as the camera number in conjunction with the device mac address.
        /// </summary>
        [JsonProperty("videoLine")]
        public int VideoLine { get; set; }
        /// <summary>
        /// Device Mac address.
        /// </summary>
        [JsonProperty("mac")]
        public string Mac { get; set; }
        /// <summary>
        /// The Device Type
        /// </summary>
        [JsonProperty("ctn")]
        public string CTN { get; set; }
    }
}
