/*
 * The iSCSI storage of the
 * system configuration (/system/storage/iscsi[@id] with managementip, managementip2, pool and its
 * targets target[@id]), and the recording pools (/system/pools/pool[@id] with name and minfw).
 */
using System.Linq;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  public class SCTarget : SCElementBase
  {
    public SCTarget()
    {
      m_nodeType = SCNodeType.target;
    }

    public string GetNodeValue(string xpath)
    {
      return DbXML.GetNodeValue(xpath);
    }
  }

  public class SCiSCSI : SCCollection<SCTarget>
  {
    public SCiSCSI()
      : base()
    {
      m_nodeType = SCNodeType.iscsi;
    }

    public string ManagementIP
    {
      get { return DbXML.GetNodeValue("managementip") ?? string.Empty; }
    }

    public string ManagementIP2
    {
      get { return DbXML.GetNodeValue("managementip2") ?? string.Empty; }
    }

    public int PoolID
    {
      get { return int.TryParse(DbXML.GetNodeValue("pool"), out int id) ? id : -1; }
    }
  }

  public class SCStorageCollection : SCCollection<SCiSCSI>
  {
    public SCStorageCollection()
      : base()
    {
      m_nodeType = SCNodeType.storage;
    }

    public System.Collections.Generic.List<SCiSCSI> GetISCSIListByPoolID(int poolID)
    {
      return Elements.Where(i => i.PoolID == poolID).ToList();
    }
  }

  public class SCPool : SCElementBase
  {
    public SCPool()
    {
      m_nodeType = SCNodeType.pool;
    }

    public string Name
    {
      get { return DbXML.GetNodeValue("name") ?? string.Empty; }
      set { TryUpdate("name", value ?? string.Empty); }
    }

    /// <summary>Lowest firmware version (as its number) the devices of the pool must have; 0 when none.</summary>
    public int MinFwVersion
    {
      get
      {
        string text = DbXML.GetNodeValue("minfw");
        if (string.IsNullOrEmpty(text))
          return 0;
        if (text.StartsWith("0x"))
          return int.TryParse(text.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out int hex) ? hex : 0;
        return int.TryParse(text, out int value) ? value : 0;
      }
    }
  }

  public class SCPoolsCollection : SCCollection<SCPool>
  {
    /// <summary>Highest pool number a recording server accepts.</summary>
    public const int MaxPoolID = 255;

    public SCPoolsCollection()
      : base()
    {
      m_nodeType = SCNodeType.pools;
    }

    public SCPool GetPool(int id)
    {
      return this[id.ToString()];
    }

    /// <summary>Lowest pool number not in use, or -1 when all are taken.</summary>
    public int GetFreeID()
    {
      for (int id = 0; id <= MaxPoolID; id++)
        if (this[id.ToString()] == null)
          return id;
      return -1;
    }
  }
}
