/*
 * The names, ID attributes and
 * paths of the element kinds of the system configuration XML (/system/devices/device[@id]/camera[@id],
 * /system/deviceGroups/group[@id], /system/storage/iscsi[@id]/target[@id], /system/pools/pool[@id]),
 * the one XmlDocument that owns the model's nodes (SCFactory), and the XML helpers the model uses.
 */
using System.Collections.Generic;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  public static class SCUtils
  {
    public static readonly Dictionary<SCNodeType, string> NodeNamesByTypes = new Dictionary<SCNodeType, string>
    {
      { SCNodeType.system, "system" },
      { SCNodeType.devices, "devices" },
      { SCNodeType.device, "device" },
      { SCNodeType.camera, "camera" },
      { SCNodeType.tags, "tags" },
      { SCNodeType.deviceGroups, "deviceGroups" },
      { SCNodeType.deviceGroup, "group" },
      { SCNodeType.storage, "storage" },
      { SCNodeType.iscsi, "iscsi" },
      { SCNodeType.target, "target" },
      { SCNodeType.pools, "pools" },
      { SCNodeType.pool, "pool" },
      { SCNodeType.site, "site" },
      { SCNodeType.users, "users" },
      { SCNodeType.user, "user" },
      { SCNodeType.config, "config" },
    };

    /// <summary>Attribute that tells the elements of a collection apart.</summary>
    public static readonly Dictionary<SCNodeType, string> IDAttributes = new Dictionary<SCNodeType, string>
    {
      { SCNodeType.device, "id" },
      { SCNodeType.camera, "id" },
      { SCNodeType.deviceGroup, "id" },
      { SCNodeType.iscsi, "id" },
      { SCNodeType.target, "id" },
      { SCNodeType.pool, "id" },
      { SCNodeType.user, "name" },
    };

    /// <summary>The kind of element each kind sits in.</summary>
    public static readonly Dictionary<SCNodeType, SCNodeType> ParentTypes = new Dictionary<SCNodeType, SCNodeType>
    {
      { SCNodeType.devices, SCNodeType.system },
      { SCNodeType.device, SCNodeType.devices },
      { SCNodeType.camera, SCNodeType.device },
      { SCNodeType.tags, SCNodeType.device },
      { SCNodeType.deviceGroups, SCNodeType.system },
      { SCNodeType.deviceGroup, SCNodeType.deviceGroups },
      { SCNodeType.storage, SCNodeType.system },
      { SCNodeType.iscsi, SCNodeType.storage },
      { SCNodeType.target, SCNodeType.iscsi },
      { SCNodeType.pools, SCNodeType.system },
      { SCNodeType.pool, SCNodeType.pools },
      { SCNodeType.site, SCNodeType.system },
      { SCNodeType.users, SCNodeType.system },
      { SCNodeType.user, SCNodeType.users },
      { SCNodeType.config, SCNodeType.system },
    };

    /// <summary>Path of an element kind without IDs, e.g. "/system/devices/device".</summary>
    public static string XPath(SCNodeType type)
    {
      string parent = string.Empty;
      GetParentXPath(type, ref parent, false);
      return parent + "/" + NodeNamesByTypes[type];
    }

    /// <summary>Path of one element, with the IDs of it and of the elements it sits in.</summary>
    public static string XPath(SCNodeType type, XmlElement element, XmlElement parent)
    {
      string parentPath = string.Empty;
      SCNodeType parentType;
      if (parent != null && ParentTypes.TryGetValue(type, out parentType) && IDAttributes.ContainsKey(parentType))
        parentPath = XPath(parentType, parent, parent.ParentNode as XmlElement);
      else
        GetParentXPath(type, ref parentPath, false);
      string path = parentPath + "/" + NodeNamesByTypes[type];
      string idName;
      if (element != null && GetIDName(type, out idName) && element.HasAttribute(idName))
        path += string.Format("[@{0}='{1}']", idName, element.GetAttribute(idName));
      return path;
    }

    /// <summary>Path of the element a kind sits in ("/system/devices" for a device); with withSelf the kind's own name is added.</summary>
    public static bool GetParentXPath(SCNodeType type, ref string path, bool withSelf)
    {
      var names = new List<string>();
      if (withSelf)
        names.Add(NodeNamesByTypes[type]);
      SCNodeType current = type;
      while (ParentTypes.TryGetValue(current, out SCNodeType parent))
      {
        names.Insert(0, NodeNamesByTypes[parent]);
        current = parent;
      }
      path = names.Count == 0 ? string.Empty : "/" + string.Join("/", names);
      return names.Count > 0;
    }

    /// <summary>Name of the ID attribute of the element, when it has one.</summary>
    public static bool GetIDName(XmlElement element, out string idName)
    {
      idName = string.Empty;
      if (element == null)
        return false;
      foreach (var pair in NodeNamesByTypes)
      {
        if (pair.Value == element.LocalName && IDAttributes.TryGetValue(pair.Key, out string name) && element.HasAttribute(name))
        {
          idName = name;
          return true;
        }
      }
      return false;
    }

    public static bool GetIDName(SCNodeType type, out string idName)
    {
      if (IDAttributes.TryGetValue(type, out idName))
        return true;
      idName = string.Empty;
      return false;
    }

    /// <summary>ID attribute of an element kind held by a collection kind.</summary>
    public static bool GetIDName(SCNodeType type, SCNodeType collectionType, out string idName)
    {
      return GetIDName(type, out idName);
    }

    /// <summary>
    /// Sets an attribute from a path step: "@name" takes value, "@id='3'" carries its own value.
    /// False when there is no element or no value.
    /// </summary>
    public static bool AddAttribute(XmlElement element, string step, object value)
    {
      if (element == null || string.IsNullOrEmpty(step))
        return false;
      string spec = step.TrimStart('@');
      string name = spec;
      string attrValue = value?.ToString();
      int eq = spec.IndexOf('=');
      if (eq >= 0)
      {
        name = spec.Substring(0, eq).Trim();
        attrValue = spec.Substring(eq + 1).Trim().Trim('\'', '"');
      }
      if (attrValue == null || name.Length == 0)
        return false;
      element.SetAttribute(name, attrValue);
      return true;
    }
  }

  /// <summary>Owner document of the nodes the model creates and keeps.</summary>
  public class SCFactory
  {
    private static readonly SCFactory s_instance = new SCFactory();
    public static SCFactory Instance
    {
      get { return s_instance; }
    }

    public XmlDocument Doc { get; } = new XmlDocument();
  }

  public static class SCXmlExtensions
  {
    private const string IncompleteAttribute = "incomplete";

    /// <summary>False when the element carries only a part of its data (attribute "incomplete").</summary>
    public static bool IsCompleat(this XmlElement element)
    {
      return element != null && !element.HasAttribute(IncompleteAttribute);
    }

    public static void SetCompleat(this XmlElement element, bool complete)
    {
      if (complete)
        element.RemoveAttribute(IncompleteAttribute);
      else
        element.SetAttribute(IncompleteAttribute, "true");
    }

    /// <summary>Inner text of the node at the relative path, or null.</summary>
    public static string GetNodeValue(this XmlElement element, string xpath)
    {
      XmlNode node = element?.SelectSingleNode(xpath);
      return node == null ? null : (node is XmlAttribute ? node.Value : node.InnerText);
    }

    /// <summary>Sets the inner text of the node at the relative path ("a/b" or "a/@c"), creating the missing nodes.</summary>
    public static void SetNodeValue(this XmlElement element, string xpath, string value)
    {
      XmlNode current = element;
      foreach (string step in xpath.Split('/'))
      {
        if (step.Length == 0)
          continue;
        if (step[0] == '@')
        {
          ((XmlElement)current).SetAttribute(step.Substring(1), value);
          return;
        }
        XmlNode next = current.SelectSingleNode(step);
        if (next == null)
        {
          int bracket = step.IndexOf('[');
          XmlElement created = element.OwnerDocument.CreateElement(bracket < 0 ? step : step.Substring(0, bracket));
          if (bracket >= 0)
            SCUtils.AddAttribute(created, step.Substring(bracket + 1).TrimEnd(']'), null);
          current.AppendChild(created);
          next = created;
        }
        current = next;
      }
      current.InnerText = value ?? string.Empty;
    }
  }
}
