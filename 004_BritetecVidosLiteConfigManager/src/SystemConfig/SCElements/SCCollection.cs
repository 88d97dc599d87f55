/*
 * Holds a keyed set of child settings elements of type T, parsed from the child nodes of one XML
 * element and stored in a concurrent dictionary by each element's ID. Elements returns them sorted
 * by OrderID and caches that snapshot until an add, remove, clear or resort drops it. Add and
 * Remove record IDs in pending add, update and remove lists and mark the collection out of sync.
 * Update fills the same lists by diffing against a freshly parsed collection. Sync then writes the
 * collection's own values, deletes removed items by ID and syncs each added or changed item. While
 * an item is held, its synchronized event is forwarded to this collection's SendSynchronized.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Xml;
using Britetec.SystemData;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  /// <summary>
  /// T needs a parameterless constructor because the collection creates its own items, and also
  /// throwaway instances whose NodeType gives the XML node name of the items.
  /// </summary>
  public class SCCollection<T> : SCElementBase, ISCCollection where T : class, ISCXmlElement, new()
  {
    /// <summary>
    /// Keys are element IDs. Values may be null, so every reader below skips null entries.
    /// </summary>
    protected ConcurrentDictionary<string, T> m_elementsDict = new ConcurrentDictionary<string, T>();
    #region caching
    private readonly object m_cacheLock = new object();
    /// <summary>
    /// A sorted snapshot of the items; null means it is stale and Elements rebuilds it.
    /// </summary>
    IEnumerable<T> m_sortedArray;
    /// <summary>
    /// Called after every change to the dictionary or to OrderIDs, so the next read of Elements
    /// sorts again.
    /// </summary>
    protected void InvalidateElements()
    {
      lock (m_cacheLock)
      {
        m_sortedArray = null;
      }
    }
    public IEnumerable<T> Elements
    {
      get
      {
        lock (m_cacheLock)
        {
          if (m_sortedArray == null)
          {
            var result = new List<T>();

            // The keys are copied first so the loop works on a fixed list while other threads may
            // change the dictionary; a key removed in the meantime just fails TryGetValue.
            var keys = new List<string>(m_elementsDict.Keys);
            foreach (var key in keys)
            {
              T val;
              if (m_elementsDict.TryGetValue(key, out val))
              {
                if (val != null)
                {
                  result.Add(val);
                }
              }
            }

            // ToArray stores a finished snapshot, so callers enumerating it are not affected by
            // later changes. Items are sorted by ascending OrderID; for example, OrderIDs 5, 2 and
            // 9 come out as 2, 5, 9.
            m_sortedArray = result.OrderBy(x => x, ElementsComparer.Instance).ToArray();
          }
          return m_sortedArray;
        }
      }
    }
    #endregion
    public int Count
    {
      get
      {
        // This counts every entry, including any null values that Elements skips.
        return m_elementsDict.Count();
      }
    }
    public int IncompleteCount
    {
      get
      {
        // Counts the items whose XML has an "incomplete" attribute, whatever its value.
        var result = 0;
        var keys = new List<string>(m_elementsDict.Keys);
        foreach (var key in keys)
        {
          T val;
          if (m_elementsDict.TryGetValue(key, out val))
          {
            if (val != null && val.CurrentXML != null && val.CurrentXML.HasAttribute("incomplete"))
            {
              result++;
            }
          }
        }
        return result;
      }
    }
    /// <summary>
    /// A static field in a generic class exists once per type argument, so all collections of the
    /// same T share this list. The parameterless constructor adds T's node name to it, and the list
    /// is handed to the base class through SkippOnUpdate.
    /// </summary>
    private static List<string> skipOnUpdate = new List<string>();
    /// <summary>
    /// Created on first use; it is read only for its NodeType, which gives the item node name.
    /// </summary>
    private T m_collectionElement;
    public ISCXmlElement CollectionElement
    {
      get
      {
        if (m_collectionElement == null)
        {
          m_collectionElement = new T();
        }
        return m_collectionElement;
      }
    }

    public override XmlElement CurrentXML
    {
      get
      {
        // Works on a copy of DbXML, so the stored XML is never changed. Its old item nodes are
        // replaced by the current items in Elements order.
        var xml = (DbXML.CloneNode(true) as XmlElement);
        SetPrivilages(xml);
        var collectionNodes = xml.SelectNodes(SCUtils.NodeNamesByTypes[CollectionElement.NodeType]);
        XmlElement insertAfter = null;
        if (collectionNodes.Count > 0)
        {
          // Finds the nearest element before the first old item, skipping text and whitespace
          // nodes, so the new items go back into the same position. When there is no such element,
          // the items are appended at the end.
          var previous = collectionNodes[0].PreviousSibling;
          while (previous != null && previous.NodeType != XmlNodeType.Element)
          {
            previous = previous.PreviousSibling;
          }
          insertAfter = previous as XmlElement;
        }
        foreach (XmlNode node in collectionNodes)
        {
          xml.RemoveChild(node);
        }

        var builder = new StringBuilder();
        foreach (var item in Elements)
        {
          if (item != null && item.CurrentXML != null)
          {
            builder.Append(item.CurrentXML.OuterXml);
          }
        }

        // The item XML is parsed inside a scratch element owned by the same document, so its nodes
        // can be moved into xml without importing them.
        var tmp = xml.OwnerDocument.CreateElement("tmp");
        tmp.InnerXml = builder.ToString();
        foreach (XmlNode node in tmp.SelectNodes(SCUtils.NodeNamesByTypes[CollectionElement.NodeType]))
        {
          if (insertAfter != null)
          {
            xml.InsertAfter(node, insertAfter);
          }
          else
          {
            xml.AppendChild(node);
          }
          // Each inserted node becomes the next anchor, which keeps the sorted order: items A, B
          // and C placed after anchor P give P, A, B, C.
          insertAfter = node as XmlElement;
        }
        return xml;
      }
    }

    public SCCollection()
      : base()
    {
      T tmpElement = new T();
      string nodeName = SCUtils.NodeNamesByTypes[tmpElement.NodeType];
      // The check keeps the shared list free of duplicate names when many collections of the same
      // T are built.
      if (!SCCollection<T>.skipOnUpdate.Contains(nodeName))
      {
        SCCollection<T>.skipOnUpdate.Add(SCUtils.NodeNamesByTypes[tmpElement.NodeType]);
      }

    }
    /// <summary>
    /// Builds the collection from an element named after the source collection's node type. Each
    /// item the source holds is then recreated from its CurrentXML, keeping its OrderID, or taking the next
    /// sortCount value when the OrderID is -1.
    /// </summary>
    public SCCollection(ISystemConfig systemConfig, SCCollection<T> scCollection, bool outOfSync)
    {
      var element = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[scCollection.NodeType]);
      Create(element, systemConfig, outOfSync);

      var exceptionList = new List<int>();

      foreach (var key in new List<string>(scCollection.m_elementsDict.Keys))
      {
        T originalItem;
        if (scCollection.m_elementsDict.TryGetValue(key, out originalItem))
        {
          if (originalItem != null)
          {
            var item = new T();
            item.Create(originalItem.CurrentXML, systemConfig, outOfSync);
            if (originalItem.OrderID != -1)
            {
              item.OrderID = originalItem.OrderID;
            }
            else
            {
              item.OrderID = (sortCount++);
            }
            // Two items with the same OrderID abort the copy; for example, OrderIDs 0, 1, 1 throw
            // on the third item.
            if (exceptionList.Contains(item.OrderID))
            {
              throw new Exception("Invalid order of items");
            }
            else
            {
              exceptionList.Add(item.OrderID);
            }
            m_elementsDict.AddOrUpdate(key, item, (oldKey, oldValue) => item);
          }
        }
      }

      exceptionList.Clear();
    }

    public override void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync)
    {
      // CreateInternal parses the collection's own XML. The item dictionary is then replaced
      // wholesale by the items parsed from element's children.
      CreateInternal(element, systemConfig, outOfSync);

      m_elementsDict = GetElements(systemConfig, element, outOfSync);

      var keys = new List<string>(m_elementsDict.Keys);
      foreach (var key in keys)
      {
        T val;
        if (m_elementsDict.TryGetValue(key, out val))
        {
          if (val != null)
          {
            // Each subscription is undone with -= in ItemRemoved and Clear. This works because
            // delegates with the same target and method compare equal.
            val.synchronized += new Synchronized(SendSynchronized);
          }
        }
      }

    }
    public override void Dispose()
    {
      // Clear unsubscribes and disposes every item.
      Clear();
    }
    protected override List<string> SkippOnUpdate
    {
      get { return SCCollection<T>.skipOnUpdate; }
    }
    public override bool Update(ISCXmlElement element, bool fromDB)
    {
      return UpdateCore(element, fromDB);
    }
    
    private bool UpdateCore(ISCXmlElement element, bool fromDB)
    {
      // The base result covers the collection's own XML; it is folded into the out-of-sync
      // decision below.
      bool updated = base.Update(element.DbXML, fromDB);

      SCCollection<T> newCollection = (element as SCCollection<T>);
      if (newCollection==null)
      {
        // Only another SCCollection<T> can be diffed against this one.
        throw new InvalidCastException();
      }

      // The work starts from copies of the pending lists, but when the collection is in sync it
      // starts from empty lists instead.
      var toRemove = new List<string>(m_toRemove);
      var toModify = new List<string>(m_toUpdate);
      var toAdd = new List<string>(m_toAdd);

      if (!m_outOfSync)
      {
        toRemove.Clear();
        toModify.Clear();
        toAdd.Clear();
      }

      foreach (var item in Elements)
      {
        // An item missing from the new collection counts as removed only when
        // element.DbXML.IsCompleat() holds; otherwise it is left alone.
        if (!(newCollection.m_elementsDict.ContainsKey(item.ID)) && (element.DbXML.IsCompleat()))
        {
          toRemove.Add(item.ID);
        }
        else if (newCollection.m_elementsDict.TryGetValue(item.ID, out var newItem))
        {
          // Items present in both collections are compared by their full OuterXml text, so any
          // textual difference marks the item as modified.
          if (newItem != null && item.CurrentXML.OuterXml != newItem.CurrentXML.OuterXml)
          {
            toModify.Add(item.ID);
          }
        }
      }

      foreach (var item in newCollection.Elements)
      {
        if (!m_elementsDict.ContainsKey(item.ID))
        {
          toAdd.Add(item.ID);
        }
      }

      // Removals run first, then additions (through Add, which stores copies), then in-place
      // updates of the modified items.
      foreach (string key in toRemove)
      {
        Remove(key);
      }
      foreach (var key in toAdd)
      {
        if (newCollection.m_elementsDict.TryGetValue(key, out var value))
        {
          Add(value);
        }
      }
      foreach (var key in toModify)
      {
        if (m_elementsDict.TryGetValue(key, out var heldItem) && newCollection.m_elementsDict.TryGetValue(key, out var newItem))
        {
          // Pushes the new item's XML into the held item, which keeps its OrderID and event
          // subscription.
          heldItem.Update(newItem, fromDB);

          if (!toModify.Contains(key))
          {
            toModify.Add(key);
          }
          m_outOfSync = true;
        }
      }

      // Any pending change, or a change in the collection's own XML, leaves the collection out of
      // sync, and that flag is the return value.
      if ((toRemove.Count > 0) || (toAdd.Count > 0) || (toModify.Count > 0) || updated)
      {
        m_outOfSync = true;
      }

      // The lists are replaced, never mutated, so copies taken elsewhere stay unchanged.
      m_toRemove = toRemove;
      m_toUpdate = toModify;
      m_toAdd = toAdd;
      return m_outOfSync;
    }
    public override bool Update(XmlElement toUpdate, bool fromDB)
    {

      // Parses the XML into a temporary collection, passing fromDB as its out-of-sync flag, and
      // then diffs against it.
      SCCollection<T> collection = new SCCollection<T>();
      collection.Create(toUpdate, m_systemConfig, fromDB);
      return Update(collection, fromDB);
    }

    #region SYNC
    public sealed override bool Sync()
    {
      return SyncCore();
    }

    bool SyncCore()
    {
      // With nothing pending, nothing is written and false is returned.
      if (!m_outOfSync)
      {
        return false;
      }

      if (m_systemConfig == null)
      {
        throw new Exception("Can not synchronize -> system config is null");
      }
      string xpath = SCUtils.XPath(m_nodeType, CurrentXML, DbXML.ParentNode as XmlElement);

      // A copy of DbXML with its item nodes stripped, so only the collection-level child settings
      // remain to be written.
      var xml = (DbXML.CloneNode(true) as XmlElement);
      var collection = new T();
      var idName = string.Empty;
      var collectionName = SCUtils.NodeNamesByTypes[collection.NodeType];

      foreach (XmlElement toRemove in xml.SelectNodes(collectionName))
      {
        xml.RemoveChild(toRemove);
      }

      //neki svojsti za ovu kolekciju
      foreach (XmlNode node in xml.ChildNodes)
      {
        if (node.NodeType == XmlNodeType.Element)
        {
          // Each remaining child element is written under the collection path as its inner XML.
          m_systemConfig.SetValue(xpath + "/" + node.LocalName, node.InnerXml);

          foreach (XmlAttribute attr in node.Attributes)
          {
            if (attr.Name != idName)
            {
              m_systemConfig.SetValue(xpath + "/" + node.LocalName + "/@" + attr.Name, attr.Value);
            }
          }
        }
      }

      idName = string.Empty;
      // The collection's own attributes are written as xpath/@name, except its ID attribute.
      SCUtils.GetIDName(CurrentXML, out idName);
      foreach (XmlAttribute attr in CurrentXML.Attributes)
      {
        if (attr.Name != idName)
        {
          m_systemConfig.SetValue(xpath + "/@" + attr.Name, attr.Value);
        }
      }

      // Removals need the ID attribute name of the item type to build a predicate; with idName
      // "id" and removed ID 7, the path ends in [@id='7'].
      SCUtils.GetIDName(collection.NodeType, out idName);

      foreach (string id in m_toRemove)
      {
        if (string.IsNullOrEmpty(idName))
        {
          throw new Exception("Collection elements must have id attribtue");
        }
        m_systemConfig.RemoveValue(xpath + "/" + collectionName + string.Format("[@{0}='{1}']", idName, id));
      }

      // Added and updated items are handled the same way: each held item syncs its own values.
      List<string> toModify = new List<string>(m_toAdd);
      toModify.AddRange(m_toUpdate);
      //update ovaj jedan up and down
      foreach (string id in toModify)
      {
        this[id]?.Sync();
      }

      // Pending state is reset only after every write has succeeded; an exception above leaves it
      // intact.
      m_outOfSync = false;

      m_toRemove = new List<string>();
      m_toAdd = new List<string>();
      m_toUpdate = new List<string>();

      SendSynchronized(this);
      return true;
    }
    #endregion

    /// <summary>
    /// The pending ID lists are replaced by new copies on each change, never mutated in place.
    /// </summary>
    private List<string> m_toRemove = new List<string>();
    private List<string> m_toAdd = new List<string>();
    private List<string> m_toUpdate = new List<string>();
    /// <summary>
    /// The next OrderID to hand out. Clear resets it to 0.
    /// </summary>
    private int sortCount = 0;

    protected virtual void ItemRemoved(T item, string key)
    {
      // An OrderID of -1 marks the item as unordered; the copy constructor gives such items a
      // fresh number.
      item.OrderID = -1;
      InvalidateElements();
      item.synchronized -= new Synchronized(SendSynchronized);
    }
    public bool Remove(T toRemove)
    {
      return RemoveCore(toRemove);
    }
    bool RemoveCore(T toRemove)
    {
      // The ID is recorded for deletion and the collection marked out of sync even when the key
      // was not present. The result tells whether an item was actually held.
      var result = m_elementsDict.TryRemove(toRemove.ID, out var val);

      if (!m_toRemove.Contains(toRemove.ID))
      {
        var newToRemove = new List<string>(m_toRemove);
        newToRemove.Add(toRemove.ID);
        m_toRemove = newToRemove;
      }
      if (result)
      {
        ItemRemoved(val, toRemove.ID);
      }
      InvalidateElements();

      m_outOfSync = true;

      return result;
    }
    /// <summary>
    /// Ne salje SendSycnhornized (event koji to izaziva)!?
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public bool Remove(string key)
    {
      return RemoveCore(key);
    }

    /// <summary>
    /// The counter used by the default CanAdd to produce IDs.
    /// </summary>
    protected int m_nextID = 0;
    bool RemoveCore(string key)
    {
      var res = m_elementsDict.TryRemove(key, out var val);

      if (!m_toRemove.Contains(key))
      {
        var newToRemove = new List<string>(m_toRemove);
        newToRemove.Add(key);
        m_toRemove = newToRemove;
      }
      if (res)
      {
        ItemRemoved(val, key);
      }

      InvalidateElements();

      m_outOfSync = true;
      return res;
    }
    protected virtual void ItemAdded(T item, string key)
    {
      // The next OrderID goes to the new item, so the newest item sorts last.
      item.OrderID = (sortCount++);
      InvalidateElements();
      item.synchronized += new Synchronized(SendSynchronized);
    }
    /// <summary>
    /// By default every add is allowed and IDs are handed out in sequence from m_nextID: "0", "1",
    /// "2" and so on. Overrides can refuse or choose the ID.
    /// </summary>
    protected virtual bool CanAdd(string xml, out string id)
    {
      id = m_nextID++.ToString();
      return true;
    }
    public T Add(string innerXml)
    {
      return AddCore(innerXml);
    }
    T AddCore(string innerXml)
    {
      // When CanAdd refuses, this stays null, since T is a class, and is returned without any
      // change.
      T result = default;
      if (CanAdd(innerXml, out string id))
      {
        result = new T();
        var xmlItem = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[result.NodeType]);
        var idName = string.Empty;
        // The ID attribute is set only when GetIDName finds one for T inside this collection's
        // node type.
        if (SCUtils.GetIDName(result.NodeType, NodeType, out idName))
        {
          xmlItem.SetAttribute(idName, id);

        }
        xmlItem.InnerXml = innerXml;

        result.Create(xmlItem, m_systemConfig, true);
        // An existing item with the same ID is replaced.
        m_elementsDict.AddOrUpdate(result.ID, result, (oldKey, oldValue) => result);

        ItemAdded(result, result.ID);

        if (!m_toAdd.Contains(result.ID))
        {
          var newToAdd = new List<string>(m_toAdd);
          newToAdd.Add(result.ID);
          m_toAdd = newToAdd;
        }

        m_outOfSync = true;
        InvalidateElements();
        return result;
      }
      else
      {
        return result;
      }
    }
    /// <summary>
    /// Ne salje SedSynchronized (event koji tio izaziva)!?
    /// </summary>
    /// <param name="item"></param>
    public void Add(T item)
    {
      AddCore(item);
    }
    void AddCore(T item)
    {
      // A null item is ignored. Otherwise a new T is created from the item's CurrentXML, so the
      // collection keeps its own object rather than the caller's.
      if (item == null)
      {
        return;
      }
      var newItem = new T();
      newItem.Create(item.CurrentXML, m_systemConfig, true);
      m_elementsDict.AddOrUpdate(newItem.ID, newItem, (oldKey, oldValue) => newItem);
      ItemAdded(newItem, newItem.ID);
      if (!m_toAdd.Contains(item.ID))
      {
        var newToAdd = new List<string>(m_toAdd);
        newToAdd.Add(item.ID);
        m_toAdd = newToAdd;
      }

      m_outOfSync = true;
      InvalidateElements();
    }

    public virtual void Clear()
    {
      ClearCore();
    }
    void ClearCore()
    {
      // Unsubscribes and disposes each item. Clearing records no removals and does not mark the
      // collection out of sync.
      var keys = new List<string>(m_elementsDict.Keys);
      foreach (var key in keys)
      {
        T val;
        if (m_elementsDict.TryGetValue(key, out val))
        {
          if (val != null)
          {
            val.synchronized -= new Synchronized(SendSynchronized);
            val.Dispose();
          }
        }
      }
      m_elementsDict.Clear();

      // Resetting the counter means the next added item gets OrderID 0.
      sortCount = 0;
      InvalidateElements();
    }
    #region SORTS AND COMPARERS
    /// <summary>
    /// A single shared instance that orders items by ascending OrderID.
    /// </summary>
    internal class ElementsComparer : IComparer<T>
    {
      protected ElementsComparer() { }

      static ElementsComparer m_instance;
      public static ElementsComparer Instance
      {
        get
        {
          if (m_instance == null)
          {
            m_instance = new ElementsComparer();
          }
          return m_instance;
        }
      }
      public int Compare(T x, T y)
      {
        if (x.OrderID == y.OrderID)
        {
          return 0;
        }
        else
        {
          // For example, OrderIDs 3 and 7 give -4, so x sorts first.
          return x.OrderID - y.OrderID;
        }
      }
    }
    #endregion
    public void Resort()
    {
      // Drops the cache so the next read sorts by the current OrderIDs, for use after OrderIDs are
      // changed from outside.
      InvalidateElements();
    }
    public ISCXmlElement GetById(string id)
    {
      return (ISCXmlElement)this[id];
    }
    public T this[string key]
    {
      get
      {
        T result;
        result = default;
        // Unknown keys return null.
        m_elementsDict.TryGetValue(key, out result);
        return result;
      }
      set
      {
        T result;
        result = default;
        // The setter replaces only keys that already exist; unknown keys are ignored. It touches
        // neither the pending lists nor the event subscriptions.
        if (m_elementsDict.TryGetValue(key, out result))
        {
          m_elementsDict.AddOrUpdate(key, value, (oldKey, oldValue) => value);
        }
      }
    }
    /// <summary>
    /// returns tasks for: GetElements, given 
    /// node list get multitaskreation
    /// dequeue 
    /// </summary>
    /// <param name="nodeList"></param>
    /// <returns></returns>
    protected Task[] GetElements(ISystemConfig systemConfig, bool outOfSync,
      ConcurrentDictionary<string, T> dict, ConcurrentQueue<XmlNode> nodeList)
    {
      // Workers drain the shared queue. There is one task per processor, four per processor above
      // 2000 nodes; for example, 8 cores and 2500 nodes give 32 tasks.
      var taskCount = Environment.ProcessorCount;
      if (nodeList.Count > 2000)
      {
        taskCount *= 4;
      }
      var tasks = new Task[taskCount];
      int sort = 0;

      for (int i = 0; i < tasks.Length; i++)
      {
        tasks[i] = Task.Factory.StartNew(() =>
        {
          XmlElement node = null;
          XmlNode item = null;
          while (nodeList.TryDequeue(out item))
          {
            // Each dequeued node gets a unique, zero-based OrderID in dequeue order. sortCount is
            // advanced as well, so later additions are numbered after the loaded items.
            var tmp = Interlocked.Increment(ref sort) - 1;
            Interlocked.Increment(ref sortCount);
            node = item as XmlElement;
            if (node != null)
            {
              // A node whose Create throws is skipped and the exception discarded.
              try
              {
                var dictElement = new T();
                dictElement.Create(node, systemConfig, outOfSync);
                dictElement.OrderID = tmp;
                // When two nodes share an ID, the last one stored wins.
                dict.AddOrUpdate(dictElement.ID, dictElement, (oldKey, oldVal) => { 
                  return dictElement; 
                });
              }
              catch { }
            }
          }
        });
      }
      return tasks;
    }
    /// <summary>
    ///  Ok one not so smart solution, but under circumstances ..
    /// </summary>
    /// <param name="nodesList"></param>
    /// <returns></returns>
    protected ConcurrentDictionary<string, T> GetElements(ISystemConfig systemConfig, List<XmlNode> nodesList, bool outOfSync)
    {
      var dict = new ConcurrentDictionary<string, T>();
      // With 100 or more nodes the parallel loader is used and awaited; fewer nodes are parsed in
      // order on the calling thread.
      if (nodesList.Count >= 100)
      {
        Task.WaitAll(GetElements(systemConfig, outOfSync, dict, new ConcurrentQueue<XmlNode>(nodesList)));
      }
      else
      {

        foreach (XmlNode node in nodesList)
        {
          var element = new T();
          element.Create(node as XmlElement, systemConfig, outOfSync);
          // The sequential path keeps the first of any duplicate IDs.
          if (!dict.ContainsKey(element.ID))
          {
            element.OrderID = sortCount++;
            dict.AddOrUpdate(element.ID, element, (oldKey, oldVal) => element);
          }
        }
      }
      InvalidateElements();
      return dict;
    }

    /// <summary>
    /// Final, in a sense
    /// </summary>
    /// <param name="systemConfig"></param>
    /// <param name="root"></param>
    /// <param name="outOfSync"></param>
    /// <returns></returns>
    public ConcurrentDictionary<string, T> GetElements(ISystemConfig systemConfig, XmlNode root, bool outOfSync)
    {
      var dummyElement = new T();
      if (root != null)
      {
        var nodesList = new List<XmlNode>();
        // Only direct children whose local name matches T's node name are used; other children are
        // ignored, and a null root gives an empty dictionary.
        foreach (XmlNode n in root.ChildNodes)
        {
          if (n.LocalName == SCUtils.NodeNamesByTypes[dummyElement.NodeType])
          {
            nodesList.Add(n);
          }
        }
        return GetElements(systemConfig, nodesList, outOfSync);
      }
      return new ConcurrentDictionary<string, T>();
    }
  }
}
