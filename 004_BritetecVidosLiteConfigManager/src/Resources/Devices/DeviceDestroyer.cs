/*
 * Removes devices from a system
 * configuration (DeviceTools.Delete). One DeviceDestroyer per device removes its entry from the
 * configuration and, when no other configuration lists it, the device from DeviceManager; the
 * DeviceDestroyerManager starts them all and raises finished once, with true when every one
 * succeeded. The callers name both in the SystemConfig namespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class DeviceDestroyer
    {
        /// <summary>
        /// Raised once for each Start, from the worker task. The flag is true only when the
        /// device's entry was removed from the configuration.
        /// </summary>
        public event Action<DeviceDestroyer, bool> finished;

        private readonly ISystemConfig m_systemConfig;

        public DeviceDestroyer(IDevice device, SCDevice scDevice, ISystemConfig systemConfig)
        {
            Device = device;
            SCDevice = scDevice;
            m_systemConfig = systemConfig;
        }

        public IDevice Device { get; }

        public SCDevice SCDevice { get; }

        public void Start()
        {
            // Runs on a thread-pool task. The entry's ID comes from the stored SCDevice, or from
            // the device's URL ID when no SCDevice is given; with neither there is nothing to
            // remove and the result is false. An exception is logged and also gives false, so
            // finished is raised on every path.
            Task.Run(() =>
            {
                bool success = false;
                try
                {
                    string id = SCDevice?.ID ?? Device?.URL?.ID;
                    success = id != null && m_systemConfig.RemoveValue(SCUtils.XPath(SCNodeType.device) + "[@" + SCUtils.IDAttributes[SCNodeType.device] + "='" + id + "']");
                    // The device leaves DeviceManager only once its entry is gone and no other
                    // configuration lists it. A device shared by two configurations therefore
                    // stays known to the program after it is removed from one of them.
                    if (success && Device != null && !SystemConfigCollection.DeviceIncludedInAnyConfig(Device))
                    {
                        DeviceManager.Remove(Device);
                    }
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingType.Error, "DeviceDestroyer: " + ex);
                }
                finished?.Invoke(this, success);
            });
        }
    }

    public class DeviceDestroyerManager : IDisposable
    {
        public event Action<DeviceDestroyerManager, bool> finished;

        /// <summary>
        /// m_running counts the destroyers that have not reported yet. m_success ANDs their
        /// results, so a single failure makes the whole batch report false.
        /// </summary>
        private int m_running;
        private bool m_success = true;

        public DeviceDestroyerManager(List<KeyValuePair<IDevice, SCDevice>> devices, ISystemConfig systemConfig, Action<DeviceDestroyerManager, bool> onFinished, bool showDialogs)
        {
            ShowDialogs = showDialogs;
            finished += onFinished;
            Destroyers = devices.Select(d => new DeviceDestroyer(d.Key, d.Value, systemConfig)).ToList();
            foreach (var destroyer in Destroyers)
            {
                destroyer.finished += OnDestroyerFinished;
            }
        }

        public List<DeviceDestroyer> Destroyers { get; }

        public bool ShowDialogs { get; }

        public void Start()
        {
            // The counter is set before any destroyer starts, because a destroyer's task may
            // report before the loop ends. With no devices, finished is raised at once with true.
            m_running = Destroyers.Count;
            if (m_running == 0)
            {
                finished?.Invoke(this, true);
                return;
            }
            foreach (var destroyer in Destroyers.ToList())
            {
                destroyer.Start();
            }
        }

        private void OnDestroyerFinished(DeviceDestroyer destroyer, bool success)
        {
            destroyer.finished -= OnDestroyerFinished;
            // Destroyers report from different pool threads, so the AND and the decrement run
            // under one lock. Example: three destroyers reporting true, false, true take the
            // counter 3→2→1→0, m_success ends false, and only the report that reaches 0 raises
            // finished.
            lock (Destroyers)
            {
                m_success &= success;
                if (--m_running > 0)
                {
                    return;
                }
            }
            finished?.Invoke(this, m_success);
        }

        public void Dispose()
        {
            // Drops every handler, including the onFinished given to the constructor. Destroyers
            // still running then end without a batch report.
            finished = null;
        }
    }
}
