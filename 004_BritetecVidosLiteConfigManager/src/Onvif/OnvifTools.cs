/*
 * XML helpers for ONVIF replies
 * and the program's own XML files. GetNode follows a path of element names ("Envelope/Body")
 * from a node list downwards, one level per step, comparing local names so that namespace
 * prefixes do not matter. No match gives null. GetValue/SetValue read and write the text of such
 * a path below a node; ParseOnvifPath splits "onvif:/Service/Method/param/path".
 */
using System;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public static partial class OnvifTools
    {
        public static XmlNode GetNode(XmlNodeList nodes, string path)
        {
            if (nodes == null || string.IsNullOrEmpty(path))
                return null;
            string[] steps = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            XmlNode found = null;
            XmlNodeList current = nodes;
            foreach (string step in steps)
            {
                string name = step.Contains(":") ? step.Substring(step.IndexOf(':') + 1) : step;
                found = null;
                foreach (XmlNode n in current)
                {
                    if (n.NodeType == XmlNodeType.Element && n.LocalName == name)
                    {
                        found = n;
                        break;
                    }
                }
                if (found == null)
                    return null;
                current = found.ChildNodes;
            }
            return found;
        }

        /// <summary>The text at path below node (node's own text for an empty path); "" when there is none.</summary>
        public static string GetValue(XmlNode node, string path)
        {
            XmlNode found = string.IsNullOrEmpty(path) ? node : GetNode(node?.ChildNodes, path);
            return found?.InnerText ?? "";
        }

        /// <summary>Sets the text at path below node; false when there is no such node.</summary>
        public static bool SetValue(XmlNode node, string path, string value)
        {
            XmlNode found = string.IsNullOrEmpty(path) ? node : GetNode(node?.ChildNodes, path);
            if (found == null)
                return false;
            found.InnerText = value ?? "";
            return true;
        }

        /// <summary>"onvif:/Device/GetDeviceInformation/HardwareId" gives Device, GetDeviceInformation and HardwareId.</summary>
        public static bool ParseOnvifPath(string path, out string service, out string method, out string parameters)
        {
            service = method = parameters = "";
            if (path == null || !path.StartsWith("onvif:/", StringComparison.OrdinalIgnoreCase))
                return false;
            string[] parts = path.Substring("onvif:/".Length).Split(new[] { '/' }, 3);
            if (parts.Length < 2 || parts[0].Length == 0 || parts[1].Length == 0)
                return false;
            service = parts[0];
            method = parts[1];
            parameters = parts.Length > 2 ? parts[2] : "";
            return true;
        }

        /// <summary>"Device/SetNTP" gives "Device/GetNTP": the read operation of a write operation.</summary>
        public static string ConvertSetToGetServiceOperationString(string serviceOperationString)
        {
            int slash = serviceOperationString.LastIndexOf('/');
            string name = serviceOperationString.Substring(slash + 1);
            return name.StartsWith("Set") ? serviceOperationString.Substring(0, slash + 1) + "Get" + name.Substring(3) : serviceOperationString;
        }

        /// <summary>The Min and Max texts of the range element of that name among nodes as "min,max"; "" when there is none.</summary>
        public static string ParseMinMaxStr(XmlNodeList nodes, string name)
        {
            XmlNode range = GetNode(nodes, name);
            return range == null ? "" : GetValue(range, "Min") + "," + GetValue(range, "Max");
        }

        public static string GetNodeNameExcludedNamespace(string name)
        {
            return name == null ? null : name.Substring(name.IndexOf(':') + 1);
        }

        public static string GetFormattedXmlString(string xml)
        {
            return XmlTools.TryFormatXml(xml, out _, false);
        }

        /// <summary>Seconds of an xs:duration ("PT5S" gives 5); -1 when it is none.</summary>
        public static int ParseTime(string duration)
        {
            try
            {
                return (int)XmlConvert.ToTimeSpan(duration.Trim()).TotalSeconds;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>The reason text of a SOAP fault (Reason/Text, else the whole fault text); "" without a fault.</summary>
        public static string TryGetErrorMessage(XmlNode fault)
        {
            if (fault == null)
                return "";
            string reason = GetValue(fault, "Reason/Text");
            return reason.Length > 0 ? reason : fault.InnerText.Trim();
        }
    }
}
