/*
 * Creates the nodes of a simple
 * absolute XPath that are missing, e.g. "/config/ConfigManager/Logs/Net" or
 * "/system/devices/device[@id='3']/name" or ".../device/@id". Steps are element names with
 * optional [@attr='value'] conditions (the attributes are set on a created element) or a final
 * @attribute. Existing nodes are reused. Returns the last node.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

namespace Britetec.SystemData
{
    public static class XmlDocumentExtensions
    {
        private static readonly Regex s_condition = new Regex(@"\[\s*@([\w:.-]+)\s*=\s*(?:'([^']*)'|""([^""]*)"")\s*\]");

        /// <summary>
        /// Each step is first looked up with XPath relative to the current node, and a new element
        /// is appended only when that finds nothing. For example, "/config/Logs/Net" on a document
        /// whose root is config and has no Logs creates Logs, then Net inside it.
        /// </summary>
        public static XmlNode CreatePath(this XmlDocument document, string path)
        {
            List<string> steps = SplitSteps(path);
            if (steps.Count == 0)
                throw new ArgumentException("Empty path", nameof(path));

            XmlNode current = document;
            foreach (string step in steps)
            {
                if (step.StartsWith("@"))
                {
                    XmlElement owner = current as XmlElement;
                    if (owner == null)
                        throw new ArgumentException("Attribute step without element: " + path, nameof(path));
                    string attrName = step.Substring(1);
                    // Reuses the attribute if it exists; otherwise adds it with an empty value.
                    // The returned node is the attribute itself.
                    XmlAttribute attr = owner.GetAttributeNode(attrName) ?? owner.SetAttributeNode(attrName, null);
                    current = attr;
                    continue;
                }

                XmlNode next = null;
                try
                {
                    // The first step is checked against the document element by name only, since a
                    // document has just one root. A different name throws, "*" matches any root,
                    // and an empty document gets the first step created as its root. The
                    // ArgumentException is not caught by the XPathException handler below.
                    next = current == document ? document.DocumentElement : current.SelectSingleNode(step);
                    if (current == document && next != null && !Matches(next, step))
                        throw new ArgumentException("Path does not start at the document element: " + path, nameof(path));
                }
                catch (System.Xml.XPath.XPathException)
                {
                    // A step that XPath cannot parse is treated as not found and created from its
                    // name.
                    next = null;
                }

                if (next == null)
                {
                    // The element name is the text before the first '['. Each condition adds an
                    // attribute, so device[@id='3'] becomes <device id="3">.
                    int bracket = step.IndexOf('[');
                    string name = bracket < 0 ? step : step.Substring(0, bracket);
                    XmlElement el = document.CreateElement(name.Trim());
                    foreach (Match m in s_condition.Matches(step))
                        el.SetAttribute(m.Groups[1].Value, m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
                    current.AppendChild(el);
                    next = el;
                }
                current = next;
            }
            return current;
        }

        private static bool Matches(XmlNode node, string step)
        {
            int bracket = step.IndexOf('[');
            string name = (bracket < 0 ? step : step.Substring(0, bracket)).Trim();
            return name == "*" || node.Name == name;
        }

        private static List<string> SplitSteps(string path)
        {
            List<string> steps = new List<string>();
            int depth = 0;
            int start = 0;
            char quote = '\0';
            for (int i = 0; i <= path.Length; i++)
            {
                char c = i < path.Length ? path[i] : '/';
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                    continue;
                }
                if (c == '\'' || c == '"') quote = c;
                else if (c == '[') depth++;
                else if (c == ']') depth--;
                else if (c == '/' && depth == 0)
                {
                    string s = path.Substring(start, i - start).Trim();
                    if (s.Length > 0) steps.Add(s);
                    start = i + 1;
                }
            }
            return steps;
        }
    }
}
