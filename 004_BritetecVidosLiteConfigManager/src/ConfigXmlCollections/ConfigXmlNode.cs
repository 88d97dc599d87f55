/*
 * A node of the layout tree read
 * from the layout XML. A group holds further groups and elements; an element is one control.
 * Every XML attribute of the node is in Attributes; ID comes from "id" (else "cid"), CID from "cid"
 * (else "id"), Label from "label". AbsoluteCID is the path of CIDs from the page down,
 * "/Page/Group/Element". ConfigXmlCsSrc holds the node's hook scripts by event.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public abstract class ConfigXmlNode
    {
        private ConfigXmlPage m_page;

        public string ID { get; set; } = "";
        public string CID { get; set; } = "";
        public string AbsoluteCID { get; set; } = "";
        public string Label { get; set; } = "";
        public Attributes Attributes { get; set; } = new AttributesClass();
        public ConfigXmlNode Parent { get; set; }
        public List<ConfigXmlNode> ConfigXmlChildNodes { get; } = new List<ConfigXmlNode>();
        public Dictionary<Methods, ConfigXmlCsSrc> ConfigXmlCsSrc { get; set; }

        /// <summary>The page the node stands on; a node without its own takes its parent's.</summary>
        public ConfigXmlPage Page
        {
            get { return m_page ?? Parent?.Page; }
            set { m_page = value; }
        }

        protected ConfigXmlNode()
        {
        }

        /// <summary>Copy of the node; its children are copied too when cloneChilds is set.</summary>
        protected ConfigXmlNode(ConfigXmlNode src, bool cloneChilds)
        {
            ID = src.ID;
            CID = src.CID;
            AbsoluteCID = src.AbsoluteCID;
            Label = src.Label;
            Attributes = new AttributesClass(src.Attributes);
            Parent = src.Parent;
            m_page = src.m_page;
            ConfigXmlCsSrc = src.ConfigXmlCsSrc;
            if (cloneChilds)
            {
                foreach (ConfigXmlNode child in src.ConfigXmlChildNodes)
                {
                    ConfigXmlNode copy = child is ConfigXmlGroup
                        ? (ConfigXmlNode)new ConfigXmlGroup((ConfigXmlGroup)child, true)
                        : new ConfigXmlElement((ConfigXmlElement)child, true);
                    copy.Parent = this;
                    ConfigXmlChildNodes.Add(copy);
                }
            }
        }

        public void SetAttribute(string name, string value)
        {
            Attributes[name] = value;
        }

        public static ConfigXmlNode Construct(ConfigXmlElement element, bool cloneChilds)
        {
            return new ConfigXmlElement(element, cloneChilds);
        }

        public static ConfigXmlNode Construct(ConfigXmlGroup group, bool cloneChilds)
        {
            return new ConfigXmlGroup(group, cloneChilds);
        }

        public override string ToString()
        {
            return AbsoluteCID;
        }
    }

    public class ConfigXmlElement : ConfigXmlNode
    {
        public ConfigXmlElement()
        {
        }

        public ConfigXmlElement(ConfigXmlElement src, bool cloneChilds) : base(src, cloneChilds)
        {
        }
    }

    public class ConfigXmlGroup : ConfigXmlNode
    {
        public ConfigXmlGroup()
        {
        }

        public ConfigXmlGroup(ConfigXmlGroup src, bool cloneChilds) : base(src, cloneChilds)
        {
        }
    }
}
