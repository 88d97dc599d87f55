/*
 * One row of the cameras table, a
 * video line of a device (/system/devices/device[@id]/camera[@id=line]/name). Get builds the row to
 * write from the device element.
 */
using System.Reflection;
using System.Xml;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.SystemData.SQL.DAO
{
    public class Camera
    {
        public string device_id { get; set; }

        [XPath("@id")]
        public int line { get; set; }

        [XPath("name")]
        public string name { get; set; }

        public string xmlNodeName()
        {
            return SCUtils.NodeNamesByTypes[SCNodeType.camera];
        }

        /// <summary>
        /// Reuses only the line of the existing row, so every other value is read again from the
        /// device element and nothing stored in the old row is carried over.
        /// </summary>
        public static Camera Get(Camera existing, string deviceID, XmlElement device, Encryption key)
        {
            return Get(deviceID, existing.line, device, key);
        }

        public static Camera Get(string deviceID, int line, XmlElement device, Encryption key)
        {
            Camera camera = new Camera() { device_id = deviceID, line = line };
            // Looks for the child of the device element whose id attribute equals the line; when
            // there is none, the row goes back with only device_id and line set and name left
            // null.
            XmlElement element = device.SelectSingleNode(string.Format("{0}[@{1}='{2}']", camera.xmlNodeName(), SCUtils.IDAttributes[SCNodeType.camera], line)) as XmlElement;
            if (element == null) return camera;
            foreach (PropertyInfo prop in typeof(Camera).GetProperties())
            {
                XPathAttribute xpath = prop.GetCustomAttribute<XPathAttribute>();
                // Only string properties with an XPath are filled: line has an XPath but is an
                // int, and device_id has no attribute, so only name is set here.
                if (xpath == null || prop.PropertyType != typeof(string)) continue;
                // GetDBValue encrypts only for an attribute marked Encrypted and a non-null key;
                // name is not marked, so it is stored as read.
                prop.SetValue(camera, xpath.GetDBValue(element.GetNodeValue(xpath.XPath), key));
            }
            return camera;
        }
    }
}
