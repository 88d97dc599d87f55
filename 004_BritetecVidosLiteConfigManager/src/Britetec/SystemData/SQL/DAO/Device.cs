/*
 * One row of the devices table
 * (/system/devices/device[@id] and its child values), with its folder, cameras and tags. The url
 * column carries credentials and is kept encrypted with the column key. FromXML builds the row from
 * a device element; group gives the folder path back for the XML.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.SystemData.SQL.DAO
{
    public class Device
    {
        [XPath("@id")]
        public string id { get; set; }

        [XPath("url", true)]
        public string url { get; set; }

        [XPath("name")]
        public string name { get; set; }

        [XPath("mac")]
        public string mac { get; set; }

        [XPath("type")]
        public string type { get; set; }

        [XPath("typeids")]
        public string typeids { get; set; }

        [XPath("firmware")]
        public string firmware { get; set; }

        [XPath("ctn")]
        public string ctn { get; set; }

        [XPath("pool")]
        public string pool { get; set; }

        [XPath("clusterid")]
        public string clusterid { get; set; }

        /// <summary>Id of the device's (deepest) folder.</summary>
        public int folder { get; set; }

        public int position { get; set; } = -1;

        /// <summary>A field, so that Dapper does not take it for the parameter @folder (names match case-insensitively).</summary>
        public Folder Folder;

        public List<Camera> Cameras { get; set; } = new List<Camera>();

        public List<Tag> Tags { get; set; } = new List<Tag>();

        [XPath("group")]
        public string group
        {
            get { return Folder?.Path; }
        }

        public string xmlNodeName()
        {
            return SCUtils.NodeNamesByTypes[SCNodeType.device];
        }

        public static Device FromXML(XmlElement element, Encryption key)
        {
            Device device = new Device();
            foreach (PropertyInfo prop in typeof(Device).GetProperties())
            {
                XPathAttribute xpath = prop.GetCustomAttribute<XPathAttribute>();
                if (xpath == null || !prop.CanWrite) continue;
                prop.SetValue(device, xpath.GetDBValue(element.GetNodeValue(xpath.XPath), key));
            }
            XmlElement tags = element.SelectSingleNode(SCUtils.NodeNamesByTypes[SCNodeType.tags]) as XmlElement;
            if (tags != null)
            {
                foreach (XmlNode node in tags.ChildNodes)
                {
                    if (node is XmlElement tag) device.Tags.Add(new Tag() { device_id = device.id, name = tag.Name, value = tag.InnerText });
                }
            }
            return device;
        }
    }
}
