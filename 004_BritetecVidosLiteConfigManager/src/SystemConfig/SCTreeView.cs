/*
 * What the tree views share about
 * the system database: their view style, the system configuration a row belongs to, and the
 * filling of a tree with a configuration's groups (and a server's pools) and the devices under them.
 */
using System.Collections.Generic;
using DevComponents.AdvTree;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class SCTreeView
    {
        public enum ViewStyleEn
        {
            Devices
        }

        /// <summary>
        /// The system configuration of the nearest SCTreeNode at or above the node; with none, the
        /// root configuration when rootAsDefault is set, else null.
        /// </summary>
        public static ISystemConfig GetSystemConfig(DBTreeListViewNode node, bool rootAsDefault)
        {
            for (Node n = node; n != null; n = n.Parent)
            {
                SCTreeNode scNode = n as SCTreeNode;
                if (scNode != null && scNode.SystemConfig != null)
                    return scNode.SystemConfig;
            }
            return rootAsDefault ? SystemConfigCollection.RootSystemConfig : null;
        }
    
        /// <summary>
        /// Refills the tree with the groups of the configuration (nested as stored), a server's pools and its
        /// devices, each under the group it names (at the top when the group is unknown; under its
        /// folder path where the store has no device groups). A device
        /// row shows the program's device of the same URL ID when there is one.
        /// </summary>
        public static void Fill(DBTreeListView tree, ISystemConfig systemConfig)
        {
            tree.ManagedBeginUpdate();
            try
            {
                tree.ClearTree();
                if (systemConfig == null || !systemConfig.IsDBOpen)
                    return;
                var groups = new Dictionary<string, SCTreeNode>();
                if (systemConfig.SupportDeviceGroups && systemConfig.SCDeviceGroupCollection != null)
                    AddGroups(tree, null, systemConfig.SCDeviceGroupCollection.GetGroupsAsCNodes(), systemConfig, groups);
                // a server's store holds pools: a row each
                foreach (SCPool pool in systemConfig.Type == SCDBType.Server && systemConfig.SCPoolCollection != null ? systemConfig.SCPoolCollection.Elements : new SCPool[0])
                {
                    var node = new SCTreeNode(pool.Name) { SystemConfig = systemConfig, ScElement = pool };
                    node.Type = node.GroupID = node.SelectGroupID = (int)SCTreeNodeType.Group;
                    tree.AddNode(null, node, true);
                }
                foreach (SCDevice scDevice in systemConfig.SCDeviceCollection.Devices)
                {
                    var node = new SCTreeNode(scDevice.Name) { SystemConfig = systemConfig, ScElement = scDevice };
                    node.Type = node.GroupID = node.SelectGroupID = (int)SCTreeNodeType.Device;
                    IDevice device = DeviceManager.GetDeviceByUrlID(scDevice.URL.ID);
                    if (device != null)
                        node.SetDataSource(device);
                    if (!groups.TryGetValue(scDevice.Group ?? string.Empty, out SCTreeNode parent) && !systemConfig.SupportDeviceGroups)
                        parent = AddPath(tree, scDevice.Group, systemConfig, groups);
                    tree.AddNode(parent, node, true);
                }
            }
            finally
            {
                tree.ManagedEndUpdate();
            }
        }

        /// <summary>
        /// A store without device groups keeps a device's folder as its path ("Site|Floor 1"): the
        /// folder node of the path (its Name), made with the folders above it when missing; null for no path.
        /// </summary>
        private static SCTreeNode AddPath(DBTreeListView tree, string path, ISystemConfig systemConfig, Dictionary<string, SCTreeNode> byPath)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            if (byPath.TryGetValue(path, out SCTreeNode node))
                return node;
            int last = path.LastIndexOf('|');
            SCTreeNode parent = last < 0 ? null : AddPath(tree, path.Substring(0, last), systemConfig, byPath);
            node = new SCTreeNode(path.Substring(last + 1)) { SystemConfig = systemConfig, Name = path };
            node.Type = node.GroupID = node.SelectGroupID = (int)SCTreeNodeType.Group;
            byPath[path] = node;
            tree.AddNode(parent, node, true);
            return node;
        }

        private static void AddGroups(DBTreeListView tree, SCTreeNode parent, IEnumerable<CNode> groups, ISystemConfig systemConfig, Dictionary<string, SCTreeNode> byID)
        {
            foreach (CNode group in groups)
            {
                var node = new SCTreeNode(group.Name) { SystemConfig = systemConfig, ScElement = systemConfig.SCDeviceGroupCollection.GetGroup(group.ID) };
                node.Type = node.GroupID = node.SelectGroupID = (int)SCTreeNodeType.Group;
                byID[group.ID] = node;
                tree.AddNode(parent, node, true);
                AddGroups(tree, node, group.ChildNodes, systemConfig, byID);
            }
        }
    }
}
