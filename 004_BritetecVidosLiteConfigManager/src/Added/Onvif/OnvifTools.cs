/*
 * Written for this build (the first commit uses it and lacks it): XML helpers for ONVIF replies
 * and the program's own XML files. GetNode follows a path of element names ("Envelope/Body")
 * from a node list downwards, one level per step, comparing local names so that namespace
 * prefixes do not matter. No match gives null.
 */
using System;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public static class OnvifTools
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
    }
}
