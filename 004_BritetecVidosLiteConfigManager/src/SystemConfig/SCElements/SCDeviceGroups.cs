/*
 * Builds a stored device-group tree from devices' Group strings, where '|' separates levels, so
 * "A|B" puts B under A. ConvertDbToDeviceGroups first merges all the paths into an in-memory CNode
 * tree and then assigns IDs through CNodeTools. It writes the tree as nested group elements to
 * /system/deviceGroups and finally rewrites each device's group value to the ID of the node its
 * path ends at. SCDeviceGroup reads such a stored element back, building ChildGroups recursively.
 */
using Britetec.VidosLite.ConfigManager.Collections;
using System;
using System.Collections.Generic;
using System.Xml;


namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  public class SCDeviceGroup : SCElementBase
  {
    public string Name
    {
      get
      {
        return GetAttribute("name", null);
      }
      set
      {
        TryUpdate("@name", value);
      }
    }
    public List<SCDeviceGroup> ChildGroups { get; set; } = new List<SCDeviceGroup>();
    public SCDeviceGroup()
    {
      m_nodeType = SCNodeType.deviceGroup;
    }
    public override void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync)
    {
      base.Create(element, systemConfig, outOfSync);
      // Every child element is read as a nested group, whatever its name.
      foreach (XmlNode node in element.ChildNodes)
      {
        if (node.NodeType == XmlNodeType.Element)
        {
          SCDeviceGroup childGroup = new SCDeviceGroup();
          childGroup.Create(node as XmlElement, systemConfig, outOfSync);
          ChildGroups.Add(childGroup);
        }
      }
    }
  }

  public class SCDeviceGroupConverter
  {
    protected ISystemConfig m_systemConfig;
    public SCDeviceGroupConverter(ISystemConfig config)
    {
      m_systemConfig = config;
    }

    /// <summary>
    /// lets hope its only called once - real hand-made job
    /// </summary>
    /// <returns></returns>
    public virtual void ConvertDbToDeviceGroups()
    {
      List<Collections.CNode> rootNodes = new List<Collections.CNode>();
      foreach (SCDevice device in m_systemConfig.SCDeviceCollection.Elements)
      {
        if (!string.IsNullOrEmpty(device.Group))
        {
          Collections.CNode parentNode = null;
          // For example, "Site|Floor1|Cams" gives three levels.
          string[] arrGroups = device.Group.Split('|');
          foreach (string groupName in arrGroups)
          {
            // The first level is searched among the roots, and each later level among the current
            // parent's children.
            CNode foundNode = GetNode(groupName, parentNode == null ? (IEnumerable<CNode>)rootNodes : parentNode.ChildNodes);
            if (foundNode == null)
            {
              if (parentNode == null)
              {
                //add new to rootnodes
                parentNode = new CNode(groupName);
                // The new root becomes the parent for the next level.
                rootNodes.Add(parentNode);
              }
              else
              {
                //add as child to parentNode
                foundNode = new CNode(groupName);
                parentNode.ChildNodes.Add(foundNode);
                parentNode = foundNode;
              }
            }
            else
            {
              // Existing nodes are reused, so devices sharing a prefix share nodes: "A|B" and
              // "A|C" give one A with the children B and C.
              parentNode = foundNode;
            }
          }
        }
      }
      // When no device has a group, nothing is written.
      if (rootNodes.Count == 0)
      {
        return;
      }
      //now set ids
      foreach (CNode rootNode in rootNodes)
      {
        CNodeTools.CheckCreateGUIDs(rootNode);
      }

      //now set proper xml
      var xml = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.deviceGroups]);
      foreach (CNode rootNode in rootNodes)
      {
        SCDeviceGroupTools.CreateDeviceGroupsInnerXml(xml, rootNode);
      }
      // Replaces the stored device groups with the new tree.
      m_systemConfig.SetValue("/system/deviceGroups", xml.InnerXml);

      // A second pass is needed because node IDs exist only after CheckCreateGUIDs.
      foreach (SCDevice device in m_systemConfig.SCDeviceCollection.Elements)
      {
        if (!string.IsNullOrEmpty(device.Group))
        {
          SetDeviceGroupID(device, rootNodes);
        }
      }
    }

    private void SetDeviceGroupID(SCDevice device, IEnumerable<CNode> nodes)
    {
      if (string.IsNullOrEmpty(device.Group))
      {
        return;
      }
      // Walks the same path to its node; when any level is missing, the device is left unchanged.
      var foundNode = GetNode(device.Group.Split('|'), 0, nodes);
      if (foundNode == null)
      {
        return;
      }
      this.m_systemConfig.SetValue("/system/devices/device[@id='" + device.ID + "']/group", foundNode.ID);
    }

    /// <summary>
    /// Only the first node with a matching name is followed at each level. For example, ["A","B"]
    /// finds A among the roots and then B among A's children.
    /// </summary>
    protected CNode GetNode(string[] arrGroups, int index, IEnumerable<CNode> nodes)
    {
      foreach (var node in nodes)
      {
        if (node.Name == arrGroups[index])
        {
          if (index + 1 == arrGroups.Length)
          {
            return node;
          }
          else
          {
            return GetNode(arrGroups, index + 1, node.ChildNodes);
          }
        }
      }
      return null;
    }
    protected CNode GetNode(string name, IEnumerable<CNode> nodes)
    {
      foreach (var node in nodes)
      {
        if (node.Name == name)
        {
          return node;
        }
      }
      return null;
    }
  }

  public class SCDeviceGroupTools
  {
    /// <summary>
    /// Writes the id and name attributes and recurses, so the XML nesting mirrors the tree. Null
    /// ChildNodes are treated as a leaf.
    /// </summary>
    public static void CreateDeviceGroupsInnerXml(XmlElement parentNode, CNode node)
    {
      var groupNode = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.deviceGroup]);
      groupNode.SetAttribute("id", node.ID);
      groupNode.SetAttribute("name", node.Name);
      parentNode.AppendChild(groupNode);
      if (node.ChildNodes != null)
      {
        foreach (var child in node.ChildNodes)
        {
          CreateDeviceGroupsInnerXml(groupNode, child);
        }
      }
    }
  }
}
