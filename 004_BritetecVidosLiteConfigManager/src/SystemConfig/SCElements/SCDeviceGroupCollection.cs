/*
 * Holds the top-level stored device groups by ID, searches their nested ChildGroups for a group
 * ID, and converts the group tree back into CNodes.
 */
using System.Collections.Concurrent;
using System.Xml;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Collections;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  public class SCDeviceGroupCollection : SCCollection<SCDeviceGroup>
  {
    public SCDeviceGroupCollection()
      : base()
    {
      m_nodeType = SCNodeType.deviceGroups;
    }
    public override void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync)
    {
      base.Create(element, systemConfig, outOfSync);
    }

    public SCDeviceGroup GetGroup(string id)
    {
      // Top-level groups are looked up directly first; then each root's descendants are searched
      // depth-first. The result is null when no group has the ID.
      SCDeviceGroup result = null;
      m_elementsDict.TryGetValue(id, out result);
      if (result != null)
      {
        return result;
      }
      else
      {
        foreach (var rootGroup in m_elementsDict)
        {
          result = GetGroup(id, rootGroup.Value);
          if (result != null)
          {
            return result;
          }
        }
      }
      return result;
    }
    public SCDeviceGroup GetGroup(string id, SCDeviceGroup group)
    {
      // Only the descendants of group are searched, not group itself.
      foreach (var childGroup in group.ChildGroups)
      {
        if (childGroup.ID == id)
        {
          return childGroup;
        }
        else if (childGroup.ChildGroups.Count > 0)
        {
          var result = GetGroup(id, childGroup);
          if (result != null)
          {
            return result;
          }
        }
      }
      return null;
    }

    public List<CNode> GetGroupsAsCNodes()
    {
      // The ID and Name of each group are copied into a CNode tree that keeps the nesting. Roots
      // come in dictionary enumeration order, not by OrderID.
      List<CNode> result = new List<CNode>();
      foreach (var group in m_elementsDict)
      {
        var newNode = new CNode();
        newNode.ID = group.Value.ID;
        newNode.Name = group.Value.Name;
        result.Add(newNode);
        if (group.Value.ChildGroups.Count > 0)
        {
          AddChildGroups(group.Value, newNode);
        }
      }
      return result;
    }
    private void AddChildGroups(SCDeviceGroup group, CNode node)
    {
      foreach (var childGroup in group.ChildGroups)
      {
        var newNode = new CNode();
        newNode.ID = childGroup.ID;
        newNode.Name = childGroup.Name;
        node.AddChild(newNode);

        if (childGroup.ChildGroups.Count > 0)
        {
          AddChildGroups(childGroup, newNode);
        }
      }
    }
  }
}
