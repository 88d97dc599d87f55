/*
 * The consistency check of a system
 * configuration against the devices found on the network. Each device of the store is looked for
 * among the found devices, first by MAC address, then by URL ID. A device found by its MAC under
 * another address gets the new address written to the store; a device not found is logged and
 * listed in NotFound. The "All" range checks the whole store, the "Base" range only the devices
 * handed in. The check runs on a worker thread; onDone is called when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  public class SCCheck : IDisposable
  {
    public enum CheckRange
    {
      All = 0,
      Base = 1
    }

    private readonly ISystemConfig m_systemConfig;
    private readonly object m_lock = new object();
    private bool m_disposed;

    /// <summary>Whether a check of the range (index = CheckRange) runs now.</summary>
    public bool[] CheckRunning { get; } = new bool[2];

    /// <summary>Whether a check of the range (index = CheckRange) has run since the store was opened.</summary>
    public bool[] CheckExecuted { get; } = new bool[2];

    /// <summary>Store devices that the last check did not find among the devices on the network.</summary>
    public List<SCDevice> NotFound { get; private set; } = new List<SCDevice>();

    public SCCheck(ISystemConfig systemConfig)
    {
      m_systemConfig = systemConfig;
    }

    public void Reset()
    {
      lock (m_lock)
      {
        Array.Clear(CheckExecuted, 0, CheckExecuted.Length);
        NotFound = new List<SCDevice>();
      }
    }

    public void Check(CheckRange range, IEnumerable<IDevice> devices, Action onDone)
    {
      lock (m_lock)
      {
        if (m_disposed || CheckRunning[(int)range])
          return;
        CheckRunning[(int)range] = true;
      }
      List<IDevice> found = (devices ?? DeviceManager.Devices).ToList();
      Task.Run(() =>
      {
        try
        {
          Run(range, found);
        }
        catch (Exception e)
        {
          CmLog.Log(LoggingCategory.Database, "SCCheck failed: " + e.Message);
        }
        finally
        {
          lock (m_lock)
          {
            CheckRunning[(int)range] = false;
            CheckExecuted[(int)range] = true;
          }
          onDone?.Invoke();
        }
      });
    }

    private void Run(CheckRange range, List<IDevice> found)
    {
      var notFound = new List<SCDevice>();
      foreach (SCDevice scDevice in m_systemConfig.SCDeviceCollection.Elements.ToList())
      {
        if (m_disposed)
          return;
        IDevice byMac = string.IsNullOrEmpty(scDevice.MAC) ? null
          : found.FirstOrDefault(d => string.Equals(d.MacAddress, scDevice.MAC, StringComparison.OrdinalIgnoreCase));
        IDevice byUrl = found.FirstOrDefault(d => d.URL.ID == scDevice.URL.ID);
        if (byMac != null && byUrl == null)
        {
          string path = string.Format("{0}[@id='{1}']/url", SCUtils.XPath(SCNodeType.device), scDevice.ID);
          CmLog.Log(LoggingCategory.Database, string.Format("SCCheck: device {0} ({1}) found at {2}, address updated.", scDevice.Name, scDevice.MAC, byMac.URL.ID));
          byMac.URL.UseUnsafe(url => m_systemConfig.SetValue(path, System.Security.SecurityElement.Escape(url)));
        }
        else if (byMac == null && byUrl == null && range == CheckRange.All)
        {
          CmLog.Log(LoggingCategory.Database, string.Format("SCCheck: device {0} ({1}) not found on the network.", scDevice.Name, scDevice.URL.ID));
          notFound.Add(scDevice);
        }
      }
      if (range == CheckRange.All)
        NotFound = notFound;
    }

    public void Dispose()
    {
      m_disposed = true;
    }
  }
}
