/*
 * One element of the system
 * configuration model, built from its XML (Create), compared with newer XML (Update) and written
 * back to the store (Sync), and a keyed collection of such elements.
 */
using System.Collections.Generic;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  public delegate void Synchronized(ISCXmlElement element);

  public interface ISCXmlElement
  {
    event Synchronized synchronized;
    SCNodeType NodeType { get; }
    string ID { get; }
    int OrderID { get; set; }
    /// <summary>The XML as last read from or written to the store.</summary>
    XmlElement DbXML { get; }
    /// <summary>The XML of the element as it is now, with pending changes.</summary>
    XmlElement CurrentXML { get; }
    /// <summary>Path parts whose change adds or removes something of this element.</summary>
    List<string> BelongsTo { get; }
    void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync = false);
    bool Update(ISCXmlElement element, bool fromDB);
    bool Update(XmlElement toUpdate, bool fromDB);
    bool TryUpdate(string path, object value);
    bool Sync();
    void Dispose();
  }

  public interface ISCCollection : ISCXmlElement
  {
    ISCXmlElement CollectionElement { get; }
    int Count { get; }
    int IncompleteCount { get; }
    ISCXmlElement GetById(string id);
    bool Remove(string id);
  }
}
