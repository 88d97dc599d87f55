/*
 * The base of the elements of the
 * system configuration model. An element keeps a copy of its XML (DbXML, owned by SCFactory.Doc),
 * takes newer XML through Update (a part marked incomplete is merged, a complete one replaces it),
 * changes single values through TryUpdate, and when it is out of sync writes itself to its system
 * configuration (Sync) and raises synchronized.
 */
using System.Collections.Generic;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  public abstract class SCElementBase : ISCXmlElement
  {
    public event Synchronized synchronized;

    protected bool m_outOfSync;
    protected internal ISystemConfig m_systemConfig;
    protected SCNodeType m_nodeType;
    private XmlElement m_dbXml;
    private int m_orderID = -1;
    private static readonly List<string> s_noSkip = new List<string>();

    public SCNodeType NodeType
    {
      get { return m_nodeType; }
    }

    /// <summary>Value of the ID attribute; elements without one (collections) are known by their node name.</summary>
    public virtual string ID
    {
      get
      {
        string idName;
        if (m_dbXml != null && SCUtils.GetIDName(m_nodeType, out idName))
          return m_dbXml.GetAttribute(idName);
        return SCUtils.NodeNamesByTypes[m_nodeType];
      }
    }

    public int OrderID
    {
      get { return m_orderID; }
      set { m_orderID = value; }
    }

    public XmlElement DbXML
    {
      get
      {
        if (m_dbXml == null)
          m_dbXml = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[m_nodeType]);
        return m_dbXml;
      }
    }

    public virtual XmlElement CurrentXML
    {
      get { return DbXML; }
    }

    public virtual List<string> BelongsTo
    {
      get { return new List<string>(); }
    }

    /// <summary>Names of child nodes that Update neither compares nor replaces (the items of a collection).</summary>
    protected virtual List<string> SkippOnUpdate
    {
      get { return s_noSkip; }
    }

    public virtual void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync = false)
    {
      CreateInternal(element, systemConfig, outOfSync);
    }

    protected void CreateInternal(XmlElement element, ISystemConfig systemConfig, bool outOfSync)
    {
      m_systemConfig = systemConfig;
      m_outOfSync = outOfSync;
      m_dbXml = Own(element);
    }

    private static XmlElement Own(XmlElement element)
    {
      if (element == null)
        return null;
      XmlDocument doc = SCFactory.Instance.Doc;
      lock (doc)
      {
        return (element.OwnerDocument == doc ? element.CloneNode(true) : doc.ImportNode(element, true)) as XmlElement;
      }
    }

    public virtual bool Update(ISCXmlElement element, bool fromDB)
    {
      return Update(element.DbXML, fromDB);
    }

    /// <summary>
    /// Takes the newer XML. An element marked incomplete brings only some attributes and children:
    /// those are merged, the rest stays. True when the XML changed.
    /// </summary>
    public virtual bool Update(XmlElement toUpdate, bool fromDB)
    {
      if (toUpdate == null)
        return false;
      XmlElement current = DbXML;
      XmlElement merged;
      if (toUpdate.IsCompleat())
      {
        merged = Own(toUpdate);
        foreach (XmlNode node in current.ChildNodes)
          if (SkippOnUpdate.Contains(node.LocalName))
            merged.AppendChild(node.CloneNode(true));
      }
      else
      {
        merged = current.CloneNode(true) as XmlElement;
        foreach (XmlAttribute attr in toUpdate.Attributes)
          if (attr.Name != "incomplete")
            merged.SetAttribute(attr.Name, attr.Value);
        foreach (XmlNode node in toUpdate.ChildNodes)
        {
          if (node.NodeType != XmlNodeType.Element || SkippOnUpdate.Contains(node.LocalName))
            continue;
          XmlNode old = FindSame(merged, node as XmlElement);
          XmlNode fresh = Own(node as XmlElement);
          if (old != null)
            merged.ReplaceChild(fresh, old);
          else
            merged.AppendChild(fresh);
        }
      }
      if (Comparable(merged) == Comparable(current))
        return false;
      m_dbXml = merged;
      if (!fromDB)
        m_outOfSync = true;
      return true;
    }

    private static XmlNode FindSame(XmlElement parent, XmlElement node)
    {
      string idName;
      foreach (XmlNode child in parent.ChildNodes)
      {
        if (child.LocalName != node.LocalName)
          continue;
        if (SCUtils.GetIDName(node, out idName) && ((XmlElement)child).GetAttribute(idName) != node.GetAttribute(idName))
          continue;
        return child;
      }
      return null;
    }

    private string Comparable(XmlElement element)
    {
      var copy = element.CloneNode(true) as XmlElement;
      var skipped = new List<XmlNode>();
      foreach (XmlNode node in copy.ChildNodes)
        if (SkippOnUpdate.Contains(node.LocalName) || node.NodeType == XmlNodeType.Whitespace)
          skipped.Add(node);
      foreach (XmlNode node in skipped)
        copy.RemoveChild(node);
      return copy.OuterXml;
    }

    /// <summary>Sets one value below this element ("name", "@attr", "camera[@id='1']/name"); null removes it.</summary>
    public virtual bool TryUpdate(string path, object value)
    {
      XmlElement xml = DbXML;
      XmlNode node = xml.SelectSingleNode(path);
      string text = value?.ToString();
      if (value == null)
      {
        if (node == null)
          return false;
        if (node is XmlAttribute attr)
          attr.OwnerElement.RemoveAttributeNode(attr);
        else
          node.ParentNode.RemoveChild(node);
        m_outOfSync = true;
        return true;
      }
      if (node != null && (node is XmlAttribute ? node.Value : node.InnerXml) == text)
        return false;
      if (node is XmlAttribute)
        node.Value = text;
      else if (node != null)
        node.InnerXml = text;
      else if (text.StartsWith("<"))
      {
        xml.SetNodeValue(path, string.Empty);
        xml.SelectSingleNode(path).InnerXml = text;
      }
      else
        xml.SetNodeValue(path, text);
      m_outOfSync = true;
      return true;
    }

    /// <summary>Writes the element to its system configuration when it is out of sync.</summary>
    public virtual bool Sync()
    {
      if (!m_outOfSync)
        return false;
      if (m_systemConfig == null)
        throw new System.Exception("Can not synchronize -> system config is null");
      XmlElement xml = CurrentXML;
      string xpath = SCUtils.XPath(m_nodeType, xml, DbXML.ParentNode as XmlElement);
      m_systemConfig.SetValue(xpath, xml.InnerXml);
      foreach (XmlAttribute attr in xml.Attributes)
        m_systemConfig.SetValue(xpath + "/@" + attr.Name, attr.Value);
      m_outOfSync = false;
      SendSynchronized(this);
      return true;
    }

    protected void SendSynchronized(ISCXmlElement element)
    {
      synchronized?.Invoke(element);
    }

    /// <summary>The file store keeps no access attributes on its elements; the copy is left as it is.</summary>
    protected virtual void SetPrivilages(XmlElement xml)
    {
    }

    /// <summary>Value of an attribute of the element, or defaultValue.</summary>
    protected string GetAttribute(string name, string defaultValue)
    {
      XmlElement xml = DbXML;
      return xml.HasAttribute(name) ? xml.GetAttribute(name) : defaultValue;
    }

    /// <summary>Inner text of a child node, or null.</summary>
    protected string GetChildValue(string name)
    {
      return DbXML.GetNodeValue(name);
    }

    public virtual void Dispose()
    {
    }
  }
}
