/*
 * Imports device group paths from CSV rows into the system configuration. Each device's Group
 * value is split on '|' into a path of group names, and these paths are built into a tree of
 * CNodes. The tree is merged by name with the groups already configured, then written back as the
 * deviceGroups XML. Finally each matched group's ID is written into its device's Group field, so
 * the list given to the constructor holds IDs instead of paths afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Collections;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class CsvDeviceGroupConverter : SCDeviceGroupConverter
    {
        private List<CsvDevice> m_csvDevices;

        public CsvDeviceGroupConverter(ISystemConfig config, List<CsvDevice> csvDevices)
            : base(config)
        {
            m_csvDevices = csvDevices;
        }

        public override void ConvertDbToDeviceGroups()
        {
            // Build the device group tree backed by CNodes
            List<CNode> tree = new List<CNode>();

            foreach (CsvDevice csvDevice in m_csvDevices)
            {
                if (!String.IsNullOrEmpty(csvDevice.Group))
                {
                    CNode leafNode = null;
                    String[] paths = csvDevice.Group.Split(new char[] { '|' });

                    // Only the first segment is looked up among the roots, and each later one is
                    // found or created under the previous node. So "A|B" and "A|C" share one A
                    // with children B and C.
                    foreach (String path in paths)
                    {
                        // Check if the path already exists in the top tree level
                        CNode existing = leafNode == null ? GetNode(path, tree) : null;
                        if (existing == null)
                        {
                            // Node does not exist - create it
                            if (leafNode == null)
                            {
                                leafNode = new CNode(path);
                                tree.Add(leafNode);
                            }
                            else
                            {
                                // Check if the node already exists at this level before creating
                                CNode child = GetNode(path, leafNode.ChildNodes);
                                if (child == null)
                                {
                                    child = new CNode(path);
                                    leafNode.ChildNodes.Add(child);
                                }
                                leafNode = child;
                            }
                        }
                        else
                        {
                            leafNode = existing;
                        }
                    }
                }
            }

            // Nothing to import
            if (tree.Count == 0)
            {
                // Returning here leaves both the configured groups and every device's Group text
                // untouched when no row names a group.
                return;
            }

            // Merge with existing device groups
            List<CNode> exitingTree = m_systemConfig.SCDeviceGroupCollection.GetGroupsAsCNodes();
            // A group present in both trees keeps its configured ID, so the generated IDs of
            // imported nodes only survive for names not already configured.
            List<CNode> newTree = Merge(tree, exitingTree);

            // Ensure all nodes have GUIDs
            foreach (CNode node in newTree)
            {
                CNodeTools.CheckCreateGUIDs(node);
            }

            // Rebuild the device group config XML
            XmlElement deviceGroups = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.deviceGroups]);

            foreach (CNode node in newTree)
            {
                SCDeviceGroupTools.CreateDeviceGroupsInnerXml(deviceGroups, node);
            }

            // The whole deviceGroups content is replaced, so existing groups must already be
            // merged into newTree or they would be lost.
            m_systemConfig.SetValue("/system/deviceGroups", deviceGroups.InnerXml);

            // Assign device group IDs to CSV devices
            foreach (CsvDevice csvDevice in m_csvDevices)
            {
                // This pass must follow the merge and GUID step because it copies final IDs out of
                // newTree.
                if (!String.IsNullOrEmpty(csvDevice.Group))
                {
                    SetDeviceGroupID(csvDevice, newTree);
                }
            }
        }

        private void SetDeviceGroupID(CsvDevice device, IEnumerable<CNode> nodes)
        {
            if (String.IsNullOrEmpty(device.Group))
            {
                return;
            }

            // The split path is resolved from the first segment down through the given roots. A
            // device whose path isn't found keeps its path text.
            CNode node = GetNode(device.Group.Split(new char[] { '|' }), 0, nodes);
            if (node == null)
            {
                return;
            }

            device.Group = node.ID;
        }

        private List<CNode> Merge(List<CNode> newTree, List<CNode> exitingTree)
        {
            List<CNode> mergedList = new List<CNode>();
            // Because the indexer overwrites, if two existing roots share a name, only the later
            // one is matched.
            Dictionary<string, CNode> existingByName = new Dictionary<string, CNode>();
            foreach (CNode existing in exitingTree)
            {
                existingByName[existing.Name] = existing;
            }

            // For example, new [A{B}] with existing [A{C}, X] gives [A with its existing ID {B,
            // C}, X]. Imported order comes first, then leftover existing groups in their own
            // order.
            foreach (CNode newNode in newTree)
            {
                if (existingByName.TryGetValue(newNode.Name, out CNode existingNode))
                {
                    // Same group exists in both - keep the existing group with its original ID
                    CNode nodeToMerge = new CNode(newNode.Name, existingNode.ID);
                    nodeToMerge.ChildNodes = Merge(newNode.ChildNodes, existingNode.ChildNodes);
                    mergedList.Add(nodeToMerge);
                }
                else
                {
                    // New group - add it
                    CNode nodeToMerge = new CNode(newNode.Name, newNode.ID);
                    // Recursing against an empty list copies the whole subtree with its own IDs,
                    // and the same is done for unmatched existing groups below.
                    nodeToMerge.ChildNodes = Merge(newNode.ChildNodes, new List<CNode>());
                    mergedList.Add(nodeToMerge);
                }
            }

            // Keep existing groups that are not in the import
            foreach (CNode existingNode in exitingTree)
            {
                if (!newTree.Exists(n => n.Name == existingNode.Name))
                {
                    CNode nodeToMerge = new CNode(existingNode.Name, existingNode.ID);
                    nodeToMerge.ChildNodes = Merge(new List<CNode>(), existingNode.ChildNodes);
                    mergedList.Add(nodeToMerge);
                }
            }

            return mergedList;
        }
    }
}
