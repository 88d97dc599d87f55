/*
 * A device of the system
 * configuration (/system/devices/device[@id] with url, mac, name, type, typeids, firmware, ctn,
 * group, pool, clusterid, tags and its cameras camera[@id]/name, trackid), its cameras, and the collection
 * of all devices with the look-ups by URL ID and MAC address.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  public class SCCamera : SCElementBase
  {
    public SCCamera()
    {
      m_nodeType = SCNodeType.camera;
    }

    /// <summary>Line number of the camera (its id attribute).</summary>
    public int IDNum
    {
      get
      {
        int.TryParse(ID, out int line);
        return line;
      }
    }

    public string Name
    {
      get { return GetChildValue("name") ?? string.Empty; }
    }

    /// <summary>Recording track of the camera on a storage manager (child "trackid"); 0 when none is configured.</summary>
    public uint TrackID
    {
      get
      {
        uint.TryParse(GetChildValue("trackid"), out uint track);
        return track;
      }
    }
  }

  public class SCDevice : SCCollection<SCCamera>
  {
    /// <summary>Child nodes of a device element; ChildNodesNames gives their XML names.</summary>
    public enum ChildNodes
    {
      url,
      mac,
      name,
      type,
      typeids,
      firmware,
      ctn,
      group,
      pool,
      clusterid,
      tags
    }

    public static readonly Dictionary<ChildNodes, string> ChildNodesNames =
      Enum.GetValues(typeof(ChildNodes)).Cast<ChildNodes>().ToDictionary(c => c, c => c.ToString());

    private Url m_url;

    public SCDevice()
      : base()
    {
      m_nodeType = SCNodeType.device;
    }

    public override void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync)
    {
      base.Create(element, systemConfig, outOfSync);
      m_url = null;
    }

    public override bool Update(XmlElement toUpdate, bool fromDB)
    {
      bool updated = base.Update(toUpdate, fromDB);
      // the stored url text is overwritten in memory once written (SystemConfig.OverwriteUrls): the Url read before stays
      if (!Utility.SecureStringTools.IsOverwriten(Child(ChildNodes.url)))
        m_url = null;
      return updated;
    }

    private string Child(ChildNodes node)
    {
      return GetChildValue(ChildNodesNames[node]);
    }

    /// <summary>Address of the device with its credentials.</summary>
    public Url URL
    {
      get { return UpdatableURL.Clone(); }
    }

    /// <summary>The device's own Url object; changes to it are kept with the device.</summary>
    public Url UpdatableURL
    {
      get
      {
        if (m_url == null)
          m_url = new Url(Child(ChildNodes.url) ?? string.Empty);
        return m_url;
      }
    }

    public void SetUrl(Url url)
    {
      m_url = url;
    }

    public string Name
    {
      get { return Child(ChildNodes.name) ?? string.Empty; }
    }

    public string MAC
    {
      get { return Child(ChildNodes.mac) ?? string.Empty; }
    }

    /// <summary>ID of the device group (or the old "A|B" group path).</summary>
    public string Group
    {
      get { return Child(ChildNodes.group) ?? string.Empty; }
    }

    /// <summary>ID of the recording pool of the device; -1 when none is set.</summary>
    public int PoolID
    {
      get { return int.TryParse(Child(ChildNodes.pool), out int id) ? id : -1; }
    }

    public string Type
    {
      get { return Child(ChildNodes.type) ?? string.Empty; }
    }

    public string Firmware
    {
      get { return Child(ChildNodes.firmware) ?? string.Empty; }
    }

    public string CTN
    {
      get { return Child(ChildNodes.ctn) ?? string.Empty; }
    }

    public string ClusterId
    {
      get { return Child(ChildNodes.clusterid) ?? string.Empty; }
    }

    public int CameraCount
    {
      get { return Count; }
    }

    public bool TypeIDsDefined
    {
      get { return DbXML.SelectSingleNode("typeids/product") != null && DbXML.SelectSingleNode("typeids/variant") != null; }
    }

    public uint ProductID
    {
      get { return HexValue("typeids/product"); }
    }

    public uint VariantID
    {
      get { return HexValue("typeids/variant"); }
    }

    /// <summary>Hardware, product and variant as the device reports them (one byte, one byte, two bytes).</summary>
    public byte[] TypesIDs
    {
      get
      {
        uint hardware = HexValue("typeids/hardware");
        uint product = ProductID;
        uint variant = VariantID;
        return new byte[] { (byte)hardware, (byte)product, (byte)(variant >> 8), (byte)variant };
      }
    }

    private uint HexValue(string path)
    {
      string text = DbXML.GetNodeValue(path);
      if (string.IsNullOrEmpty(text))
        return 0;
      if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        text = text.Substring(2);
      uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value);
      return value;
    }

    public SCCamera GetCamera(int line)
    {
      return this[line.ToString(CultureInfo.InvariantCulture)];
    }

    /// <summary>Moves an old firmware value kept under typeids/firmware to the device's own firmware node.</summary>
    public void MoveFirmwareNode()
    {
      XmlNode old = DbXML.SelectSingleNode("typeids/firmware");
      if (old == null)
        return;
      if (string.IsNullOrEmpty(Firmware))
        TryUpdate(ChildNodesNames[ChildNodes.firmware], old.InnerText);
      TryUpdate("typeids/firmware", null);
    }
  }

  public class SCDeviceCollection : SCCollection<SCDevice>
  {
    public SCDeviceCollection()
      : base()
    {
      m_nodeType = SCNodeType.devices;
    }

    public IEnumerable<SCDevice> Devices
    {
      get { return Elements; }
    }

    public SCDevice GetDeviceByUrlID(string urlID)
    {
      return Elements.FirstOrDefault(d => d.URL.ID == urlID);
    }

    public List<SCDevice> GetDevicesByUrlID(string urlID)
    {
      return Elements.Where(d => d.URL.ID == urlID).ToList();
    }

    public SCDevice GetDeviceByMAC(string mac)
    {
      if (string.IsNullOrEmpty(mac))
        return null;
      return Elements.FirstOrDefault(d => string.Equals(d.MAC, mac, StringComparison.OrdinalIgnoreCase));
    }
  }
}
