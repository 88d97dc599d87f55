/*
 * Helpers between the devices and
 * the system database. Name, camera name, firmware and CTN values read from or written to a device
 * are copied into the database entries of that device (found by its URL ID in every open system
 * configuration), except while a database is being parsed (DbParsing). Also: the path of an
 * "xpath" layout id, the default-GUID test, tree rows in tree order, and the first node of an XML text.
 *
 * An xpath id is an optional "xpath:" prefix, optional options ending with ';' (db=system or
 * db=myServer: a value of the system database) and the XPath, which starts with '/'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using DevComponents.AdvTree;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public static class SCUtil
    {
        public enum Mode
        {
            FW,
            CTN
        }

        private const string XpathPrefix = "xpath:";

        /// <summary>Set while a system database is parsed: device values are not copied into it then.</summary>
        public static bool DbParsing { get; set; }

        public static string GetXpath(string id)
        {
            Config.ConfigFile configFile = Config.ConfigFile.AppConfig;
            return GetXpath(id, ref configFile);
        }

        /// <summary>The XPath of an xpath id ("" when it has none); configFile becomes System for an id of the system database.</summary>
        public static string GetXpath(string id, ref Config.ConfigFile configFile)
        {
            if (string.IsNullOrEmpty(id))
                return string.Empty;
            if (id.StartsWith(XpathPrefix, StringComparison.OrdinalIgnoreCase))
                id = id.Substring(XpathPrefix.Length);
            int pathStart = id.IndexOf('/');
            if (pathStart < 0)
                return string.Empty;
            string options = id.Substring(0, pathStart);
            if (options.Contains("db=system") || options.Contains("db=myServer"))
                configFile = Config.ConfigFile.System;
            return id.Substring(pathStart).Trim();
        }

        /// <summary>True when the ID is a default one (empty GUID: only zeros and separators), which identifies no device.</summary>
        public static bool ValidID(string id)
        {
            if (string.IsNullOrEmpty(id))
                return false;
            return id.All(c => c == '0' || c == '-' || c == '{' || c == '}');
        }

        /// <summary>The rows of a collection in the order the tree shows them (parents before children).</summary>
        public static List<Node> Sort(NodeCollection nodes)
        {
            return nodes.Cast<Node>().OrderBy(n => TreePosition(n), new PositionComparer()).ToList();
        }

        private static List<int> TreePosition(Node node)
        {
            List<int> position = new List<int>();
            for (Node n = node; n != null; n = n.Parent)
                position.Insert(0, n.Index);
            return position;
        }

        private class PositionComparer : IComparer<List<int>>
        {
            public int Compare(List<int> x, List<int> y)
            {
                for (int i = 0; i < Math.Min(x.Count, y.Count); i++)
                {
                    if (x[i] != y[i])
                        return x[i].CompareTo(y[i]);
                }
                return x.Count.CompareTo(y.Count);
            }
        }

        /// <summary>The first node of an XML text; with elementsOnly the first element (declaration and comments skipped). Null for no XML.</summary>
        public static XmlNode GetFirstChild(string xmlString, bool elementsOnly)
        {
            if (string.IsNullOrEmpty(xmlString))
                return null;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xmlString);
            }
            catch (XmlException)
            {
                return null;
            }
            if (!elementsOnly)
                return doc.FirstChild;
            return doc.ChildNodes.OfType<XmlElement>().FirstOrDefault();
        }

        /// <summary>Stores the address (with credentials) of a database device.</summary>
        public static void UpdateDeviceURL(ISystemConfig systemConfig, string deviceID, Url url)
        {
            if (systemConfig == null || string.IsNullOrEmpty(deviceID) || url == null)
                return;
            string value = new NetworkCredential(string.Empty, url.SecureURL).Password;
            systemConfig.SetValue(DevicePath(deviceID) + "/url", value);
        }

        public static void SynchronizeVDBDeviceName(IDevice device, bool isWrite = false)
        {
            if (device == null || string.IsNullOrEmpty(device.Name))
                return;
            ForEachEntry(device, (config, scDevice) =>
            {
                if (scDevice.Name != device.Name)
                    config.SetValue(DevicePath(scDevice.ID) + "/name", device.Name);
            });
        }

        public static void SynchronizeVDB(IDevice device, Mode mode, string value)
        {
            if (device == null || value == null)
                return;
            string child = mode == Mode.FW ? "firmware" : "ctn";
            ForEachEntry(device, (config, scDevice) =>
            {
                string stored = mode == Mode.FW ? scDevice.Firmware : scDevice.CTN;
                if (stored != value)
                    config.SetValue(DevicePath(scDevice.ID) + "/" + child, value);
            });
        }

        /// <summary>
        /// Stores the name of a video input; with the DbCamNameConjuncted setting the stored name is
        /// "device name - camera name".
        /// </summary>
        public static void SynchronizeVDBDeviceCameraName(IDevice device, int line, string name, bool isWrite = false)
        {
            if (device == null)
                return;
            name = name ?? string.Empty;
            if (Settings.Settings.DbCamNameConjuncted && name.Length > 0)
                name = device.Name + " - " + name;
            ForEachEntry(device, (config, scDevice) =>
            {
                SCCamera camera = scDevice.GetCamera(line);
                if (camera == null || camera.Name != name)
                    config.SetValue(DevicePath(scDevice.ID) + "/camera[@id='" + line + "']/name", name);
            });
        }

        /// <summary>Stores the camera names of all known devices again (after the name format setting changed).</summary>
        public static void SetVDBDeviceCameraNames()
        {
            foreach (IDevice device in DeviceManager.Devices.ToList())
            {
                if (device.Camera == null)
                    continue;
                foreach (var camera in device.Camera.ToList())
                    SynchronizeVDBDeviceCameraName(device, camera.Key, (camera.Value as Camera)?.Name, true);
            }
        }

        private static string DevicePath(string id)
        {
            return "/system/devices/device[@id='" + id + "']";
        }

        private static void ForEachEntry(IDevice device, Action<ISystemConfig, SCDevice> update)
        {
            if (DbParsing || device.URL == null)
                return;
            foreach (var entry in SystemConfigCollection.GetSystemConfigAndSCDevice(device.URL.ID))
            {
                ISystemConfig config = entry.Value1;
                if (config == null || entry.Value2 == null || !config.IsDBOpen || config.ReadOnly)
                    continue;
                update(config, entry.Value2);
            }
        }
    }
}
