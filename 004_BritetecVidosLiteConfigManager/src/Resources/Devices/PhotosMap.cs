/*
 * Which photo of its own a device shows (RcppDevice.GetDeviceImage): devices from firmware 1904 on
 * serve /js/photos.json, an object that maps a product (its CTN, else its device type name, else
 * "default") to the path of the photo on the device; older devices and an unusable map give the
 * default photo.
 */
using Newtonsoft.Json.Linq;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public static class PhotosMap
    {
        // chosen: the code names no default photo path anywhere
        private const string DefaultPhoto = "/images/photo.jpg";

        public static string GetPhotoName(string photosJson, IDevice device)
        {
            try
            {
                JObject map = JObject.Parse(photosJson);
                foreach (string key in new[] { device.CTN, device.Type.ToString(), "default" })
                {
                    if (!string.IsNullOrEmpty(key) && map.TryGetValue(key, System.StringComparison.OrdinalIgnoreCase, out JToken photo) && photo.Type == JTokenType.String)
                        return (string)photo;
                }
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }
            return GetDefaultName(device);
        }

        public static string GetDefaultName(IDevice device)
        {
            return DefaultPhoto;
        }
    }
}
