/*
 * One page of a layout, shown as
 * one tab. PageGroup is the id of the page group (navigation button) it belongs to, Name its
 * label; AbsoluteCID is "/" + ID. Parent is the ConfigXml the page belongs to.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public class ConfigXmlPage
    {
        public string ID { get; set; } = "";
        public string Name { get; set; } = "";
        public string AbsoluteCID { get; set; } = "";
        public string PageGroup { get; set; } = "";
        public Attributes Attributes { get; set; } = new AttributesClass();
        public List<ConfigXmlGroup> ConfigXmlGroups { get; } = new List<ConfigXmlGroup>();
        public ConfigXml Parent { get; set; }

        public ConfigXmlPage(ConfigXml parent)
        {
            Parent = parent;
        }

        /// <summary>Copy of src in parent; its groups are copied too when cloneChilds is set.</summary>
        public ConfigXmlPage(ConfigXml parent, ConfigXmlPage src, bool cloneChilds)
        {
            Parent = parent;
            ID = src.ID;
            Name = src.Name;
            AbsoluteCID = src.AbsoluteCID;
            PageGroup = src.PageGroup;
            Attributes = new AttributesClass(src.Attributes);
            if (cloneChilds)
            {
                foreach (ConfigXmlGroup group in src.ConfigXmlGroups)
                {
                    ConfigXmlGroups.Add(new ConfigXmlGroup(group, true) { Page = this });
                }
            }
        }

        public override string ToString()
        {
            return AbsoluteCID;
        }
    }
}
