/*
 * Replaces a device of unknown type with a device object of its real type once the network reports
 * that type. Loading starts an RCPP discovery. If it finds a usable type, Replace swaps in a new
 * device, rewrites the type in every system configuration that references it, and starts the new
 * device loading. If the RCPP discovery fails, the inherited VSDK load runs instead, and a
 * one-shot handler maps the resulting ProgID to a type and replaces the device. The discovery
 * result, GUID and construction-time URL ID are held in fields that these steps share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Device placeholder whose load probes for the real type; replacement is reported through the
    /// replaced event.
    /// </summary>
    public class UnknownDevice : PhotonFlowDevice
    {
        private IDeviceDiscovery m_deviceDiscovery;

        private DeviceType m_detectedType;

        /// <summary>
        /// URL ID captured at construction, so Replace can still find configuration entries stored
        /// under it if the replacement reports a different ID.
        /// </summary>
        private string urlID;

        /// <summary>
        /// GUID from the RCPP discovery; when it is non-empty, it takes priority over the base
        /// GUID.
        /// </summary>
        private string m_guid;

        /// <summary>
        /// Raised at the end of a successful Replace with the old and the new device.
        /// </summary>
        public event Action<UnknownDevice, IDevice> replaced;

        public UnknownDevice(DeviceType type, string name, Url url)
            : base(type, name, url)
        {
            IconSet = IconIndexSet.Unknown;
            m_progID = "";
            urlID = url.ID;
        }

        /// <summary>
        /// Only BVMSIP devices get a hardware/software key, a fixed string; every other type gets
        /// an empty string.
        /// </summary>
        public override string GetHwSwKey()
        {
            if (Type == DeviceType.BVMSIP)
            {
                return "DIVAR_IP_BVMS";
            }
            return "";
        }

        public override string GUID
        {
            get
            {
                if (!string.IsNullOrEmpty(m_guid))
                {
                    return m_guid;
                }
                return base.GUID;
            }
        }

        /// <summary>
        /// MissingValuesOnly reports values as received at once, but discovery still runs
        /// afterwards in every mode.
        /// </summary>
        public override void LoadInitialValues(LoadInitialValuesMode mode, ISynchronizeInvoke sync = null)
        {
            if (mode == LoadInitialValuesMode.MissingValuesOnly)
            {
                SendInitialValuesReceivedEvent(this);
            }
            m_deviceDiscovery = new DeviceDiscoveryRcpp(URL, 2000);
            // The done handler detaches itself, so each Start yields at most one callback to this
            // device.
            m_deviceDiscovery.done += OnDeviceDiscoveryDone;
            m_deviceDiscovery.Start();
        }

        private void TryCreateDevice()
        {
            // Zero and ONVIFStand are not replaced here; for them the inherited VSDK load runs, as
            // after a failed discovery.
            if (m_detectedType != 0 && m_detectedType != DeviceType.ONVIFStand)
            {
                IDevice obj = Replace(m_detectedType);
                // The placeholder is marked LoadFailed and listeners get the replacement, or this
                // device if Create failed; only in that case the inherited VSDK load runs for the
                // placeholder, since a replacement loads its own values in Replace.
                m_initialValuesState = InitialValuesState.LoadFailed;
                SendInitialValuesReceivedEvent(obj);
                if (obj == this)
                {
                    initialValuesReceived += UnknownDevice_initialValuesReceived;
                    base.LoadInitialValues(LoadInitialValuesMode.All);
                }
            }
            else
            {
                initialValuesReceived += UnknownDevice_initialValuesReceived;
                base.LoadInitialValues(LoadInitialValuesMode.All);
            }
        }

        /// <summary>
        /// Returns the new device, or this instance when Create yields null, in which case nothing
        /// is changed.
        /// </summary>
        private IDevice Replace(DeviceType type)
        {
            string typeString = DeviceTypes.GetTypeString(type);
            IDevice device = Create(type, Name, URL);
            if (device == null)
            {
                CmLog.Log(LoggingType.Error, "UnknownDevice.Replace: Could not create device of type" + typeString);
                return this;
            }
            CmLog.Log(LoggingCategory.Device, $"UnknownDevice.Replace: Replaced device {URL.ID}, type \"{Type}\" by \"{device.Type}\"");
            DeviceManager.Replace(this, device);
            Dictionary<SCNodeType, bool> changed = new Dictionary<SCNodeType, bool>
            {
                {
                    SCNodeType.devices,
                    true
                }
            };
            // Collects the configurations referencing the new ID. If the ID changed,
            // configurations still holding the old ID are added, at most one entry per
            // configuration. Example: the old ID is A and the new one is B; a configuration
            // listing both is taken once, from the B lookup.
            List<GenericContainer2<ISystemConfig, SCDevice>> configDevices = SystemConfigCollection.GetSystemConfigAndSCDevice(device.URL.ID);
            if (device.URL.ID != urlID)
            {
                foreach (GenericContainer2<ISystemConfig, SCDevice> oldIdEntry in SystemConfigCollection.GetSystemConfigAndSCDevice(urlID))
                {
                    if (!configDevices.Any((GenericContainer2<ISystemConfig, SCDevice> x) => x.Value1 == oldIdEntry.Value1))
                    {
                        configDevices.Add(oldIdEntry);
                    }
                }
            }
            foreach (GenericContainer2<ISystemConfig, SCDevice> configDevice in configDevices)
            {
                // A configuration without an SCDevice entry has no device node to update.
                if (configDevice.Value2 == null)
                {
                    continue;
                }
                string deviceId = configDevice.Value2.ID;
                string path = "/system/devices/device[@id='" + deviceId + "']/type";
                configDevice.Value1.SetValue(path, typeString);
                // Storage-manager devices whose stored URL has an empty user name get a fixed
                // default user name, written back to the configuration before child servers are
                // checked.
                if (device.IsStorageManagerFamily && configDevice.Value2.URL != null && configDevice.Value2.URL.Username.Length == 0)
                {
                    configDevice.Value2.UpdatableURL.Username = "srvadmin";
                    SCUtil.UpdateDeviceURL(configDevice.Value1, deviceId, configDevice.Value2.URL);
                    configDevice.Value1.CheckOpenChildServer();
                }
                CmLog.Log(LoggingCategory.Database, $"UnknownDevice.Replace: Update device {deviceId} type in the database, Unknown -> {typeString}");
                // The change notice is posted asynchronously on DeviceManager's synchronizing
                // object, and every posted call shares the same changed dictionary.
                DeviceManager.SynchronizingObject.BeginInvoke((Action)delegate
                {
                    SystemConfigCollection.OnDBCollectiveChanged(configDevice.Value1.ID, changed);
                }, null);
            }
            // The replacement starts loading only after the configurations are updated, and the
            // replaced event fires last.
            device.LoadInitialValues(LoadInitialValuesMode.All);
            this.replaced?.Invoke(this, device);
            return device;
        }

        /// <summary>
        /// Handles the RCPP discovery result. On success it records the type and GUID, drops the
        /// discovery object and tries a replacement. On failure it falls back to the inherited VSDK
        /// load.
        /// </summary>
        private void OnDeviceDiscoveryDone(string url, bool success)
        {
            m_deviceDiscovery.done -= OnDeviceDiscoveryDone;
            if (success)
            {
                m_detectedType = m_deviceDiscovery.Type;
                m_guid = m_deviceDiscovery.GUID;
                m_deviceDiscovery = null;
                TryCreateDevice();
            }
            else
            {
                initialValuesReceived += UnknownDevice_initialValuesReceived;
                base.LoadInitialValues(LoadInitialValuesMode.All);
            }
        }

        /// <summary>
        /// One-shot handler: it detaches first, so a later load does not trigger a second
        /// replacement.
        /// </summary>
        private void UnknownDevice_initialValuesReceived(IDevice device, bool succeeded)
        {
            initialValuesReceived -= UnknownDevice_initialValuesReceived;
            if (!succeeded || m_deviceDiscoveryVSDK == null)
            {
                return;
            }
            DeviceType type = 0;
            // Maps the VSDK discovery's ProgID to a device type. An unlisted ProgID leaves the
            // type at zero, so nothing is replaced.
            switch ((m_deviceDiscoveryVSDK as DeviceDiscoveryVSDK).ProgID)
            {
                case "GCA.VIP.DeviceProxy":
                    type = DeviceType.Analog;
                    break;
                case "GCA.ONVIF.DeviceProxy":
                    type = DeviceType.ONVIF;
                    break;
                case "GCA.DiBos.DeviceProxy":
                    type = DeviceType.DIBOS;
                    break;
                case "GCA.Divar600.DeviceProxy":
                    type = DeviceType.DIVAR600;
                    break;
                case "GCA.Divar700.DeviceProxy":
                    type = DeviceType.DIVAR700;
                    break;
                case "GCA.DVR5000.DeviceProxy":
                    type = DeviceType.DVR5000;
                    break;
            }
            if (type != 0)
            {
                Replace(type);
            }
        }

        private enum Mode
        {
            Rcpp,
            PhotonFlow
        }
    }
}
