using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// One value request by path (HTTP path or "onvif:/Service/Operation" id) with the options that
    /// carry its answer. A request may carry a value to send (text) or an attachment (structured
    /// parameters, e.g. the ONVIF operation parameters).
    /// </summary>
    public class DeviceValueRequest
    {
        /// <summary>structured request data (OnvifDevice.OnvifOperationAttachment, a Serializer)</summary>
        public interface IAttachment
        {
        }

        public DeviceValueRequest(string path, ValueOptions valueOptions)
        {
            Path = path;
            ValueOptions = valueOptions;
        }

        public DeviceValueRequest(string path, string value, ValueOptions valueOptions)
            : this(path, valueOptions)
        {
            Value = value ?? "";
        }

        public DeviceValueRequest(string path, IAttachment attachment, ValueOptions valueOptions)
            : this(path, valueOptions)
        {
            Attachment = attachment;
        }

        public string Path { get; }

        public ValueOptions ValueOptions { get; set; }

        /// <summary>value to send, empty for none (OnvifDevice reads its length)</summary>
        public string Value { get; } = "";

        public IAttachment Attachment { get; }
    }
}
