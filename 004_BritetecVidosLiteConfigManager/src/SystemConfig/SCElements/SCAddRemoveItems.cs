/*
 * A batch of changes to a system
 * configuration, run on a worker thread. Each path is set to its value, or removed when the value is
 * null; onDone reports the batch and whether every change succeeded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  public class SCAddRemoveItems : IDisposable
  {
    public event Action<object, bool> onDone;

    private readonly ISystemConfig m_systemConfig;
    private readonly List<KeyValuePair<string, string>> m_items = new List<KeyValuePair<string, string>>();

    public SCAddRemoveItems(Action<object, bool> onDone, ISystemConfig systemConfig, string configPath, string configValue = null)
    {
      this.onDone += onDone;
      m_systemConfig = systemConfig;
      Set(configPath, configValue);
    }

    /// <summary>Adds a change: configPath set to configValue, or removed when configValue is null.</summary>
    public void Set(string configPath, string configValue)
    {
      m_items.Add(new KeyValuePair<string, string>(configPath, configValue));
    }

    public void Start()
    {
      var items = new List<KeyValuePair<string, string>>(m_items);
      Task.Run(() =>
      {
        bool success = true;
        foreach (var item in items)
        {
          try
          {
            success &= item.Value == null ? m_systemConfig.RemoveValue(item.Key) : m_systemConfig.SetValue(item.Key, item.Value);
          }
          catch (Exception)
          {
            success = false;
          }
        }
        onDone?.Invoke(this, success);
      });
    }

    public void Dispose()
    {
      onDone = null;
    }
  }
}
