/*
 * Holds one device entry from the server's device-list JSON, plus client-side state: the device
 * object created for it and a processing status.
 */
using System.Text.Json.Serialization;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class RemoteDeviceInfo
    {
        /// <summary>
        /// This is a field, not a property, so the JSON serializer skips it by default; it is
        /// filled when the device object is created.
        /// </summary>
        public RcppDevice Device;

        public string MacAddress { get; set; }
        public bool Connected { get; set; }

        public string FriendlyName { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        [JsonPropertyName("type")]
        public CbsDeviceTypeEn DeviceType { get; set; }

        public string SubType { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public CbsRemoteConnectStatusEn RemoteConnectStatus { get; set; }

        /// <summary>
        /// This is also a field, so JSON never sets it; it becomes Done once the entry is added and
        /// Error when no database entry is made.
        /// </summary>
        public StatusEn Status = StatusEn.None;
        public enum StatusEn
        {
            None,
            Progress,
            Done,
            Error
        }

        public string GroupId { get; set; }

        public int? NumLines { get; set; }
        public string DeviceNaturalId { get; set; }

        public string RemoteId { get; set; }
    }
}
