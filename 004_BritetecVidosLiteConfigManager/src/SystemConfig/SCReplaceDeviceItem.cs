/*
 * One change of a device's address
 * (found at a new address by the scan or by a DNS update). Run writes the new address, with the
 * device's credentials, into the entries of the device (by its old URL ID) in the given system
 * configurations, optionally gives the device the new address, and raises finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class SCReplaceDeviceItem : IDisposable
    {
        private readonly List<ISystemConfig> m_configs;

        public SCReplaceDeviceItem(IDevice device, Url newUrl, IEnumerable<ISystemConfig> configs)
        {
            Device = device;
            NewUrl = newUrl;
            m_configs = configs?.Where(c => c != null).ToList() ?? new List<ISystemConfig>();
        }

        public event Action<SCReplaceDeviceItem, bool> finished;

        public IDevice Device { get; private set; }
        public Url NewUrl { get; }

        public void Run(bool updateDevice)
        {
            bool success = true;
            Url oldUrl = Device.URL;
            Url url = NewUrl.Clone();
            if (string.IsNullOrEmpty(url.Username) && oldUrl != null)
            {
                url.Username = oldUrl.Username;
                url.SecurePassword = oldUrl.SecurePassword;
            }
            foreach (ISystemConfig config in m_configs)
            {
                if (!config.IsDBOpen || config.ReadOnly || oldUrl == null)
                {
                    success = false;
                    continue;
                }
                foreach (var scDevice in config.SCDeviceCollection.GetDevicesByUrlID(oldUrl.ID))
                    SCUtil.UpdateDeviceURL(config, scDevice.ID, url);
            }
            if (updateDevice)
                Device.SetUrl(url);
            finished?.Invoke(this, success);
        }

        public void Dispose()
        {
            Device = null;
            m_configs.Clear();
        }
    }
}
