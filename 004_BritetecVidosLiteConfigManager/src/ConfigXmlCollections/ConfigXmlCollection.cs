/*
 * The layouts of one collection
 * (Devices: conf/DeviceConfig, Preferences: conf/SystemConfig), read from the *.xml files of its
 * folder, and its hook library. A layout file reads
 *   <configxml name="Devices">
 *     <pagegroup id="General">
 *       <page id="Identification" label="Identification" showOnTargetMode="devices">
 *         <group cid="Unit" label="Device">
 *           <element cid="UnitName" control="textbox" label="Name" id="rcpp:00241430n0"/>
 *           <script>private void OnValuesReceived() { ... }</script>
 *         </group> ...
 * Files with the same name add their pages to one ConfigXml. A group or element holds nested
 * groups and elements; a <script> under a node holds one C# method. Its name is an event of Methods
 * (run by the controls) or any other name (run with ExecMethod). The scripts of all nodes become one
 * ConfigXmlLib class, compiled beside the layouts as LibNames[type].dll.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public class ConfigXmlCollection
    {
        public static readonly Dictionary<CollectionType, string> LibNames = new Dictionary<CollectionType, string>
        {
            { CollectionType.Devices, "Britetec.VidosLite.ConfigManager.ConfigXmlLib" },
            { CollectionType.Preferences, "Britetec.VidosLite.ConfigManager.ConfigXmlLib.Preferences" }
        };

        private readonly Dictionary<string, ConfigXml> m_configXmls = new Dictionary<string, ConfigXml>();
        private readonly Dictionary<string, ConfigXmlCsSrc> m_csSrc = new Dictionary<string, ConfigXmlCsSrc>();
        private readonly HashSet<string> m_indexTabs = new HashSet<string>();
        private readonly ConfigFileFilter m_filter;

        public CollectionType CollectionType { get; }
        public string ConfigXmlPath { get; }
        public ConfigXmlLibBuildLoadContainer LibBuildLoadContainer { get; } = new ConfigXmlLibBuildLoadContainer();
        public List<string> Errors { get; } = new List<string>();

        /// <summary>Hook methods of all layouts, by generated method name.</summary>
        public Dictionary<string, ConfigXmlCsSrc> CsSrc
        {
            get { return m_csSrc; }
        }

        /// <summary>The main layout of the collection ("Devices" or "Preferences").</summary>
        public ConfigXml ConfigXml
        {
            get { return GetConfigXml(CollectionType.ToString()); }
        }

        public ConfigXmlCollection(CollectionType collectionType, string configXmlPath, ConfigFileFilter filter = null)
        {
            CollectionType = collectionType;
            ConfigXmlPath = configXmlPath;
            m_filter = filter ?? new ConfigFileFilter("");
            LibBuildLoadContainer.ConfigXmlLibPath = configXmlPath;
            LibBuildLoadContainer.ConfigXmlLibFileName = LibNames[collectionType] + ".dll";
        }

        public static string GetConfigXmlPath(CollectionType collectionType)
        {
            return collectionType == CollectionType.Devices ? Config.GetDeviceConfigPath() : Config.GetSystemConfigPath();
        }

        public ConfigXml GetConfigXml(string name)
        {
            ConfigXml configXml;
            return m_configXmls.TryGetValue(name, out configXml) ? configXml : null;
        }

        /// <summary>True when the node at path (an AbsoluteCID) is an index tab: its child's CID is "*".</summary>
        public bool IsIndexTab(string path)
        {
            return m_indexTabs.Contains(path);
        }

        /// <summary>Reads every layout file of the folder; a file that cannot be read is listed in Errors.</summary>
        public void Load()
        {
            m_configXmls.Clear();
            m_csSrc.Clear();
            m_indexTabs.Clear();
            Errors.Clear();
            if (!Directory.Exists(ConfigXmlPath))
            {
                AddError("Layout folder not found: " + ConfigXmlPath);
                return;
            }
            foreach (string file in Directory.GetFiles(ConfigXmlPath, "*.xml").Where(m_filter.IsMatch).OrderBy(f => f, StringComparer.Ordinal))
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.Load(file);
                    ReadConfigXml(doc.DocumentElement);
                }
                catch (Exception ex)
                {
                    AddError(Path.GetFileName(file) + ": " + ex.Message);
                }
            }
        }

        private void AddError(string msg)
        {
            Errors.Add(msg);
            ConfigXmlLibLoader.Report(LibBuildLoadContainer, ConfigXmlLibLoader.CreateLoadLibSenderEn.ConfigXmlCollection,
                ConfigXmlLibLoader.CreateLoadLibStatusEn.Done, true, msg);
        }

        private void ReadConfigXml(XmlElement root)
        {
            string name = root.GetAttribute("name");
            ConfigXml configXml = GetConfigXml(name);
            if (configXml == null)
            {
                configXml = new ConfigXml { Name = name };
                m_configXmls.Add(name, configXml);
            }
            foreach (XmlElement pageGroup in root.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "pagegroup"))
            {
                string pageGroupId = pageGroup.GetAttribute("id");
                if (!configXml.ConfigXmlPageGroups.Contains(pageGroupId))
                {
                    configXml.ConfigXmlPageGroups.Add(pageGroupId);
                }
                foreach (XmlElement xmlPage in pageGroup.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "page"))
                {
                    var page = new ConfigXmlPage(configXml)
                    {
                        ID = xmlPage.GetAttribute("id"),
                        PageGroup = pageGroupId,
                        Attributes = ReadAttributes(xmlPage)
                    };
                    page.Name = xmlPage.HasAttribute("label") ? xmlPage.GetAttribute("label") : page.ID;
                    page.AbsoluteCID = "/" + page.ID;
                    foreach (XmlElement xmlGroup in xmlPage.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "group"))
                    {
                        var group = (ConfigXmlGroup)ReadNode(xmlGroup, null, page.AbsoluteCID);
                        group.Page = page;
                        page.ConfigXmlGroups.Add(group);
                    }
                    configXml.ConfigXmlPages.Add(page);
                }
            }
        }

        private static AttributesClass ReadAttributes(XmlElement xml)
        {
            var attributes = new AttributesClass();
            foreach (XmlAttribute attr in xml.Attributes)
            {
                attributes[attr.Name] = attr.Value;
            }
            return attributes;
        }

        private ConfigXmlNode ReadNode(XmlElement xml, ConfigXmlNode parent, string parentAbsoluteCID)
        {
            ConfigXmlNode node = xml.Name == "group" ? (ConfigXmlNode)new ConfigXmlGroup() : new ConfigXmlElement();
            node.Attributes = ReadAttributes(xml);
            node.Parent = parent;
            node.ID = xml.HasAttribute("id") ? xml.GetAttribute("id") : xml.GetAttribute("cid");
            node.CID = xml.HasAttribute("cid") ? xml.GetAttribute("cid") : xml.GetAttribute("id");
            node.Label = xml.GetAttribute("label");
            node.AbsoluteCID = parentAbsoluteCID + "/" + node.CID;
            foreach (XmlElement child in xml.ChildNodes.OfType<XmlElement>())
            {
                switch (child.Name)
                {
                    case "group":
                    case "element":
                        ConfigXmlNode childNode = ReadNode(child, node, node.AbsoluteCID);
                        node.ConfigXmlChildNodes.Add(childNode);
                        if (childNode.CID == "*")
                        {
                            m_indexTabs.Add(node.AbsoluteCID);
                        }
                        break;
                    case "script":
                        ReadScript(node, child.InnerText.Trim());
                        break;
                }
            }
            return node;
        }

        private void ReadScript(ConfigXmlNode node, string source)
        {
            string name = ConfigXmlLibSrcBuilder.GetMethodName(source);
            if (name.Length == 0)
            {
                AddError(node.AbsoluteCID + ": script without method");
                return;
            }
            var src = new ConfigXmlCsSrc(node.AbsoluteCID, name, "\t\t" + source + Environment.NewLine + Environment.NewLine);
            if (m_csSrc.ContainsKey(src.GeneratedName))
            {
                AddError(node.AbsoluteCID + ": method " + name + " stands twice");
                return;
            }
            m_csSrc.Add(src.GeneratedName, src);
            Methods method;
            if (Enum.TryParse(name, out method) && method != Methods.Invalid)
            {
                if (node.ConfigXmlCsSrc == null)
                {
                    node.ConfigXmlCsSrc = new Dictionary<Methods, ConfigXmlCsSrc>();
                }
                node.ConfigXmlCsSrc[method] = src;
            }
        }

        /// <summary>
        /// Writes the hook methods into one ConfigXmlLib class in outPath and compiles it there to
        /// LibNames[type].dll against the program assembly referencedAssemblyPath.
        /// </summary>
        public bool BuildLib(string outPath, string referencedAssemblyPath)
        {
            var container = LibBuildLoadContainer;
            container.ConfigXmlLibPath = outPath;
            string name = LibNames[CollectionType];
            var srcBuilder = new ConfigXmlLibSrcBuilder(m_csSrc, outPath, name, m_filter);
            container.ConfigXmlLibSrcBuilder = srcBuilder;
            ConfigXmlLibLoader.Report(container, ConfigXmlLibLoader.CreateLoadLibSenderEn.SrcBuilder, ConfigXmlLibLoader.CreateLoadLibStatusEn.Start, false, "Create source " + name);
            bool ok = srcBuilder.CreateSource();
            ConfigXmlLibLoader.Report(container, ConfigXmlLibLoader.CreateLoadLibSenderEn.SrcBuilder, ConfigXmlLibLoader.CreateLoadLibStatusEn.Done, !ok, ok ? "Source created" : srcBuilder.Errors.ToString());
            if (!ok)
            {
                Errors.Add(srcBuilder.Errors.ToString());
                return false;
            }
            ConfigXmlLibLoader.Report(container, ConfigXmlLibLoader.CreateLoadLibSenderEn.Compiler, ConfigXmlLibLoader.CreateLoadLibStatusEn.Start, false, "Compile " + name);
            CompilerResults results = ConfigXmlLibCompiler.Compile(CollectionType, outPath, name, referencedAssemblyPath);
            container.ConfigXmlLibSrcCompilerResults = results;
            ok = !results.Errors.HasErrors;
            ConfigXmlLibLoader.Report(container, ConfigXmlLibLoader.CreateLoadLibSenderEn.Compiler, ConfigXmlLibLoader.CreateLoadLibStatusEn.Done, !ok, ok ? "Compiled " + name : "Compile errors");
            foreach (CompilerError error in results.Errors)
            {
                if (!error.IsWarning)
                {
                    Errors.Add(error.ToString());
                }
            }
            return ok;
        }

        /// <summary>
        /// Reads the layouts of the collection and builds its library into outPath (command line
        /// --buildConfigLibs). False when a layout cannot be read or the library does not compile.
        /// referencedAssemblyPath names the program file (or its folder; empty: this program).
        /// </summary>
        public static bool BuildConfigLibs(CollectionType collectionType, string outPath, string referencedAssemblyPath)
        {
            // Without a given path (or given a folder), the library references this program.
            string program = typeof(ConfigXmlCollection).Assembly.Location;
            if (string.IsNullOrEmpty(referencedAssemblyPath) || Directory.Exists(referencedAssemblyPath))
            {
                referencedAssemblyPath = Path.Combine(string.IsNullOrEmpty(referencedAssemblyPath) ? Path.GetDirectoryName(program) : referencedAssemblyPath, Path.GetFileName(program));
            }
            var collection = new ConfigXmlCollection(collectionType, GetConfigXmlPath(collectionType));
            collection.Load();
            bool ok = collection.Errors.Count == 0 && collection.BuildLib(outPath, referencedAssemblyPath);
            foreach (string error in collection.Errors)
            {
                Console.Error.WriteLine(error);
            }
            return ok;
        }
    }
}
