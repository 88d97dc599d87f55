/*
 * Decides whether a device address may be used, based on up to five IPv4 ranges from the
 * application config. SetFilter reads the mode (1 allow, 2 deny, anything else no filtering) and
 * rebuilds the ranges, each optionally limited to one device class. SetFilter must run before
 * Allow has any effect. Allow checks the deny ranges first and then, if allow ranges exist,
 * requires a match in one of them. Because all ranges from one SetFilter call share the mode, only
 * one of the two lists is filled at a time.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Net
{
  public class IpFilter
  {
    public IpFilter()
    {

    }

    public void SetFilter()
    {
      m_filtersAllow.Clear();
      m_filtersDeny.Clear();

      int i = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/NetworkScan/IpRangeMode", 0);
      FilterActionEnum filterMode = FilterActionEnum.Unknown;
      switch (i)
      {
        case 1: filterMode = FilterActionEnum.Allow; break;
        case 2: filterMode = FilterActionEnum.Deny; break;
      }
      if (filterMode == FilterActionEnum.Unknown)
        return;  // all addresses allowed

      uint ipAddressFrom = 0;
      uint ipAddressTo = 0;
      string val;
      for (int id = 1; id <= 5; id++)
      {
        val = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/NetworkScan/IpRangeFrom" + id.ToString(), "");
        if (val.Length == 0)
          continue;
        if (val == "0.0.0.0")
          continue;
        ipAddressFrom = GetUInt32IpAddress(val);
        val = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/NetworkScan/IpRangeTo" + id.ToString(), "");
        if (val.Length == 0)
          continue;
        if (val == "0.0.0.0")
          continue;
        ipAddressTo =  GetUInt32IpAddress(val);
        DeviceClassType deviceClass = DeviceClassType.Unknown;
        // "all" or any unknown protocol leaves the class Unknown, which later matches every device
        // type.
        switch (Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/NetworkScan/IpRangeProtocol" + id.ToString(), "all"))
        {
          case "rcpp":
            deviceClass = DeviceClassType.Rcpp;
            break;
          case "onvif":
            deviceClass = DeviceClassType.Onvif;
            break;
          case "divar":
            deviceClass = DeviceClassType.Divar;
            break;
          case "dibos":
            deviceClass = DeviceClassType.DiBos;
            break;
          case "bvms":
            deviceClass = DeviceClassType.Bvms;
            break;
        }
        if (ipAddressFrom == 0 || ipAddressTo == 0)
          continue;
        
        IpRange ipRange = new IpRange(filterMode, ipAddressFrom, ipAddressTo, deviceClass);
        switch (filterMode)
        {
          case FilterActionEnum.Allow:
            m_filtersAllow.Add(ipRange);
            break;
          case FilterActionEnum.Deny:
            m_filtersDeny.Add(ipRange);
            break;
        }
      }
    }

    private uint GetUInt32IpAddress(string sAddress)
    {
      try
      {
        IPAddress address = IPAddress.Parse(sAddress);
        byte[] bytes = address.GetAddressBytes();
        uint ret = 0;
        for (int i = 0; i < bytes.Length; ++i)
        {
          ret <<= 8;
          ret |= (uint)(bytes[i]);
        }
        return ret;
      }
      catch (System.Exception)
      {
        return 0;
      }
    }

    public bool Allow(string ipAddress, DeviceType deviceType)
    {
      // With no ranges, every address is allowed without being parsed.
      if (m_filtersAllow.Count == 0 && m_filtersDeny.Count == 0)
        return true;

      return Allow(GetUInt32IpAddress(ipAddress), deviceType);
    }

    public bool Allow(uint ipAddress, DeviceType deviceType)
    {
      // check for Deny first
      foreach (var filter in m_filtersDeny)
      {
        // Both bounds are inclusive, so a range whose start is above its end matches nothing.
        if (filter.Begin <= ipAddress && ipAddress <= filter.End)
        {
          if (filter.DeviceClassType == DeviceClassType.Unknown
              || Device.IsDeviceClassType(deviceType, filter.DeviceClassType))
            return false;
        }
      }

      if (m_filtersAllow.Count > 0)
      {
        // check for Allow now
        foreach (var filter in m_filtersAllow)
        {
          if (filter.Begin <= ipAddress && ipAddress <= filter.End)
          {
            if (filter.DeviceClassType == DeviceClassType.Unknown
                || Device.IsDeviceClassType(deviceType, filter.DeviceClassType))
              return true;
          }
        }
        // An address outside every allow range is refused, including an unparsable one mapped to
        // 0.
        return false;  // not in Allow range, so don't allow
      }


      return true;// no Allow defined, in Deny range checked before
    }

    private List<IpRange> m_filtersAllow = new List<IpRange>();
    private List<IpRange> m_filtersDeny = new List<IpRange>();
  }

  /// <summary>
  /// Holder for one inclusive numeric address range, its filter action and an optional device
  /// class.
  /// </summary>
  public class IpRange
  {
    public FilterActionEnum FilterAction
    {
      get { return m_action; }
      set { m_action = value; }
    }

    public uint Begin
    {
      get { return m_begin; }
      set { m_begin = value; }
    }

    public uint End
    {
      get { return m_end; }
      set { m_end = value; }
    }
    
    public DeviceClassType DeviceClassType
    {
      get { return m_deviceClassType; }
      set { m_deviceClassType = value; }
    }

    public IpRange(FilterActionEnum action, uint begin, uint end, DeviceClassType deviceClassType)
    {
      m_action = action;
      m_begin = begin;
      m_end = end;
      m_deviceClassType = deviceClassType;
    }

    private FilterActionEnum m_action;
    private uint m_begin;
    private uint m_end;
    private DeviceClassType m_deviceClassType;
  }
}
