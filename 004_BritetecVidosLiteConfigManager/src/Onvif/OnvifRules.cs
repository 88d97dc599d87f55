/*
 * How OnvifDevice writes the body
 * of an ONVIF operation. Each request of the operation adds its parameters: an
 * OnvifOperationAttachment (name/value pairs) as one element per pair in the service's namespace,
 * a value as the XML text it holds.
 */
using System.Net;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    internal class OnvifRules : IOnvifRules
    {
        /// <summary>&lt;name&gt;content&lt;/name&gt;; the content is written as it is (XML)</summary>
        public static string CreateXmlNode(string name, string content)
        {
            return "<" + name + ">" + content + "</" + name + ">";
        }

        public string CreatePostXmlData(OnvifDevice device, OnvifDevice.OnvifOperation onvifOperation)
        {
            string prefix = OnvifServiceCollection.GetPrefix(onvifOperation.Service);
            var sb = new StringBuilder();
            foreach (DeviceValueRequest request in onvifOperation.Params)
            {
                if (request.Attachment is OnvifDevice.OnvifOperationAttachment attachment)
                {
                    foreach (StringPairObject pair in attachment)
                    {
                        sb.Append(CreateXmlNode(prefix + ":" + pair.Name, WebUtility.HtmlEncode(pair.Value ?? string.Empty)));
                    }
                }
                else if (!string.IsNullOrEmpty(request.Value))
                {
                    sb.Append(request.Value);
                }
            }
            return sb.ToString();
        }
    }

    internal static class OnvifRulesCollection
    {
        private static readonly IOnvifRules s_default = new OnvifRules();

        public static string CreatePostXmlData(OnvifDevice device, OnvifDevice.OnvifOperation onvifOperation)
        {
            return s_default.CreatePostXmlData(device, onvifOperation);
        }
    }

    /// <summary>
    /// A request parameter that
    /// writes its own XML (OnvifDevice.CreatePostXmlData hands it the element name to write).
    /// </summary>
    public abstract class Serializer : DeviceValueRequest.IAttachment
    {
        public abstract void Encode(StringBuilder sink, string elementName);
    }

    /// <summary>
    /// The ONVIF response element
    /// an IDeserializedCollection reads itself from.
    /// </summary>
    public class Deserializer
    {
        public Deserializer(XmlNode node)
        {
            Node = node;
        }

        public XmlNode Node { get; }
    }
}
