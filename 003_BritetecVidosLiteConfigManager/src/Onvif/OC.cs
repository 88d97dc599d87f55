/*
 * Builds namespace-prefixed XML fragments from a small in-memory tree. OCNode holds a prefix, a
 * local name, and either inner text or child nodes, and renders itself recursively as
 * "<prefix:name>…</prefix:name>". OCNodeCollection keeps a flat list of top-level nodes. It joins
 * their markup with no enclosing element and finds nodes by name down to one level of children.
 * OCNameToken is a plain name/token pair with no link to the node types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    /// <summary>
    /// Name-Token Pair Class for a response in ONVIF Profile S
    /// </summary>
    public class OCNameToken
    {
        public string Name = "";
        public string Token = "";
        /// <summary>
        /// Stores both values as given, so passing null replaces the empty-string defaults with
        /// null.
        /// </summary>
        public OCNameToken(string name, string token)
        {
            Name = name;
            Token = token;
        }
    }

    // ONVIF XML Node Class
    public class OCNode
    {
        private string m_namespace = "";
        private string m_name = "";
        private string m_innerText = "";
        private string m_arrtibutes = "";
        /// <summary>
        /// Reachable only through the ChildNodes getter, so callers build the tree by adding to
        /// this list directly. The list itself is never null.
        /// </summary>
        private List<OCNode> m_childNodes = new List<OCNode>();
        public string Namespace
        {
            get { return m_namespace; }
            set { m_namespace = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string InnerText
        {
            get { return m_innerText; }
            set { m_innerText = value; }
        }

        public string Arrtibutes
        {
            get { return m_arrtibutes; }
            set { m_arrtibutes = value; }
        }

        public List<OCNode> ChildNodes
        {
            get { return m_childNodes; }
        }
        public OCNode()
        {

        }

        public OCNode(string ns, string name)
        {
            m_namespace = ns;
            m_name = name;
        }

        public OCNode(string ns, string name, string innerText)
        {
            m_namespace = ns;
            m_name = name;
            m_innerText = innerText;
        }
        /// <summary>
        /// Inner text wins: when it is non-empty, the children are not rendered at all. Otherwise
        /// the children are rendered recursively. A node with no text and no child output renders
        /// as an empty string, so empty branches vanish from the result. Example: prefix "tt", name
        /// "Name" and text "Cam" give "&lt;tt:Name&gt;Cam&lt;/tt:Name&gt;".
        /// </summary>
        public string GetXML()
        {
            if (!String.IsNullOrEmpty(m_innerText))
            {
                return String.Format("<{0}:{1}>{2}</{0}:{1}>", m_namespace, m_name, m_innerText);
            }
            else if (m_childNodes.Count > 0)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (OCNode node in m_childNodes)
                {
                    sb.Append(node.GetXML());
                }
                // Covers the case where every child rendered empty. The parent is then dropped
                // rather than emitted as an empty element.
                if (sb.Length > 0)
                {
                    return String.Format("<{0}:{1}>{2}</{0}:{1}>", m_namespace, m_name, sb.ToString());
                }

            }
            return "";
        }
    }

    public class OCNodeCollection
    {
        public List<OCNode> Nodes = new List<OCNode>();

        public OCNodeCollection()
        {

        }

        /// <summary>
        /// Checks each top-level node and then its direct children, in list order, and returns the
        /// first exact, case-sensitive name match. Grandchildren are not searched, and null means
        /// no match.
        /// </summary>
        public OCNode GetNode(string name)
        {
            foreach (OCNode node in Nodes)
            {
                if (node.Name == name)
                {
                    return node;
                }
                else
                {
                    foreach (OCNode childNode in node.ChildNodes)
                    {
                        if (childNode.Name == name)
                        {
                            return childNode;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Produces, for each top-level node, the same markup GetXML would. The results are joined
        /// with no separator and no wrapping element. Nodes with neither text nor rendered children
        /// contribute nothing, and an empty collection yields an empty string.
        /// </summary>
        public string CreateXML()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (OCNode node in Nodes)
            {
                if (!String.IsNullOrEmpty(node.InnerText))
                {
                    sb.Append(String.Format("<{0}:{1}>{2}</{0}:{1}>", node.Namespace, node.Name, node.InnerText));
                }
                else if (node.ChildNodes.Count > 0)
                {
                    System.Text.StringBuilder childNodes = new System.Text.StringBuilder();
                    foreach (OCNode childNode in node.ChildNodes)
                    {
                        childNodes.Append(childNode.GetXML());
                    }
                    if (childNodes.Length > 0)
                    {
                        sb.Append(String.Format("<{0}:{1}>{2}</{0}:{1}>", node.Namespace, node.Name, childNodes.ToString()));
                    }

                }
            }
            return sb.ToString();
        }
    }
}
