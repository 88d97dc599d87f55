/*
 * One layout: its pages in order
 * and the ids of its page groups in order of first use.
 */
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public class ConfigXml
    {
        public string Name { get; set; } = "";
        public List<ConfigXmlPage> ConfigXmlPages { get; } = new List<ConfigXmlPage>();
        public List<string> ConfigXmlPageGroups { get; } = new List<string>();

        public ConfigXml()
        {
        }

        /// <summary>Copy of src; its pages are copied too when cloneChilds is set.</summary>
        public ConfigXml(ConfigXml src, bool cloneChilds)
        {
            Name = src.Name;
            ConfigXmlPageGroups.AddRange(src.ConfigXmlPageGroups);
            if (cloneChilds)
            {
                ConfigXmlPages.AddRange(src.ConfigXmlPages.Select(p => new ConfigXmlPage(this, p, true)));
            }
        }

        /// <summary>All nodes whose AbsoluteCID is absCID, on every page.</summary>
        public List<ConfigXmlNode> GetElement(string absCID)
        {
            var ret = new List<ConfigXmlNode>();
            foreach (ConfigXmlPage page in ConfigXmlPages)
            {
                foreach (ConfigXmlGroup group in page.ConfigXmlGroups)
                {
                    Find(group, absCID, ret);
                }
            }
            return ret;
        }

        private static void Find(ConfigXmlNode node, string absCID, List<ConfigXmlNode> found)
        {
            if (node.AbsoluteCID == absCID)
            {
                found.Add(node);
            }
            foreach (ConfigXmlNode child in node.ConfigXmlChildNodes)
            {
                Find(child, absCID, found);
            }
        }
    }
}
