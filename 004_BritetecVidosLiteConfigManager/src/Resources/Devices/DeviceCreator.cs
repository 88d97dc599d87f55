/*
 * Adds one device to a system
 * configuration (DeviceTools.NewDevice, the CSV import, CmAddDeviceToSystem). Start() runs on a
 * worker: it takes the device the program already knows under the URL or creates it
 * (Device.Create), connects it and waits for its initial values when asked, writes the device
 * entry (url, name, type, mac, group, pool) into the configuration under the ID of the device
 * already stored with the URL, or else a new GUID, and raises completed.
 * The callers name it in the SystemConfig namespace.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class DCEventArgs : EventArgs
    {
        public DCEventArgs(bool success, string errorMessage)
        {
            Success = success;
            ErrorMessage = errorMessage;
        }

        public bool Success { get; }

        public string ErrorMessage { get; }
    }

    public class DeviceCreator
    {
        public delegate void CompletedEvent(DeviceCreator dc, DCEventArgs e);

        public static class TranslatedMessages
        {
            public static string DeviceNotSupported => tr("Device type not supported:");
            public static string ConnectionFailed => tr("Connection to the device failed:");
            public static string NoSystemConfig => tr("The system configuration is not available.");
            public static string WriteFailed => tr("The device could not be added to the system configuration.");
        }

        /// <summary>how long Start waits for the initial values of a device it connects</summary>
        public static int ConnectTimeoutMs = 30000;

        public event CompletedEvent completed;

        private readonly string m_systemConfigID;
        private readonly DeviceType m_deviceType;
        private readonly Url m_url;
        private IDevice m_device;

        public DeviceCreator(string systemConfigID, DeviceType deviceType, Url url, string group, bool showDialogs, bool connectToDevice, bool createUnknownDevice)
        {
            m_systemConfigID = systemConfigID;
            m_deviceType = deviceType;
            m_url = url ?? new Url();
            Group = group;
            ShowDialogs = showDialogs;
            ConnectToDevice = connectToDevice;
            CreateUnknownDevice = createUnknownDevice;
        }

        /// <summary>adds a device the program already holds (its values are loaded)</summary>
        public DeviceCreator(string systemConfigID, IDevice device, string group, int poolID, bool connectToDevice)
            : this(systemConfigID, device.Type, device.URL, group, false, connectToDevice, true)
        {
            m_device = device;
            PoolID = poolID;
        }

        public IDevice Device => m_device;

        public string Group { get; set; }

        /// <summary>the name stored for the device (the device's own name when empty)</summary>
        public string Name { get; set; }

        public int PoolID { get; set; } = -1;

        public byte RecordingFlag { get; set; }

        public bool ShowLicenseErrorMsg { get; set; }

        public bool ShowDialogs { get; }

        public bool ConnectToDevice { get; }

        /// <summary>a device that does not answer is still added (with type Unknown)</summary>
        public bool CreateUnknownDevice { get; }

        public bool AlwaysDisabled { get; set; }

        public void Start()
        {
            Task.Run(() => Run());
        }

        private void Run()
        {
            bool success = false;
            string error = string.Empty;
            try
            {
                success = Create(out error);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                CmLog.Log(LoggingType.Error, "DeviceCreator: " + ex);
            }
            completed?.Invoke(this, new DCEventArgs(success, error));
        }

        private bool Create(out string error)
        {
            error = string.Empty;
            ISystemConfig systemConfig = SystemConfigCollection.Get(m_systemConfigID);
            if (systemConfig == null)
            {
                error = TranslatedMessages.NoSystemConfig;
                return false;
            }

            if (m_device == null)
            {
                m_device = DeviceManager.GetDeviceByUrl(m_url.URL) ?? Resources.Devices.Device.Create(m_deviceType, string.IsNullOrEmpty(Name) ? m_url.ID : Name, m_url);
                if (m_device == null)
                {
                    error = TranslatedMessages.DeviceNotSupported + " " + m_url.ID;
                    return false;
                }
                if (!DeviceManager.ContainsDevice(m_device))
                {
                    DeviceManager.Add(m_device);
                }
            }

            if (ConnectToDevice && !WaitForInitialValues(m_device) && !CreateUnknownDevice)
            {
                error = TranslatedMessages.ConnectionFailed + " " + m_url.ID;
                return false;
            }

            // a server's database takes a device only within its licensed channels, which the device
            // then uses; the check shows its refusal on the GUI thread when ShowLicenseErrorMsg asks for it
            Func<bool> licensed = () => DeviceTools.EnoughLicensedChannels(new[] { m_device }, ShowLicenseErrorMsg, systemConfig)
                && (systemConfig.VrmLicenseInformation?.AddUsedChannels(GetLicensesNeeded(m_device, m_device.Capabilities.VideoInputCount, out _)) ?? true);
            System.ComponentModel.ISynchronizeInvoke gui = DeviceManager.SynchronizingObject;
            if (!(gui != null && gui.InvokeRequired ? (bool)gui.Invoke(licensed, null) : licensed()))
            {
                error = tr("Not enough licensed channels.");
                return false;
            }

            // a device already stored keeps its entry, a new one gets a GUID as its ID
            string id = systemConfig.GetDeviceByUrlID(m_url.ID)?.ID ?? SystemConfigCollection.GetCreateDeviceGuid(m_device, systemConfig);
            string path = SCUtils.XPath(SCNodeType.device) + "[@" + SCUtils.IDAttributes[SCNodeType.device] + "='" + id + "']/";
            // the stored URL keeps the credentials
            string url = null;
            m_url.UseUnsafe(u => url = System.Security.SecurityElement.Escape(u));
            var values = new List<KeyValuePair<SCDevice.ChildNodes, string>>
            {
                new KeyValuePair<SCDevice.ChildNodes, string>(SCDevice.ChildNodes.url, url),
                new KeyValuePair<SCDevice.ChildNodes, string>(SCDevice.ChildNodes.name, string.IsNullOrEmpty(Name) ? m_device.Name ?? string.Empty : Name),
                new KeyValuePair<SCDevice.ChildNodes, string>(SCDevice.ChildNodes.type, m_device.Type.ToString()),
                new KeyValuePair<SCDevice.ChildNodes, string>(SCDevice.ChildNodes.mac, m_device.MacAddress ?? string.Empty),
                new KeyValuePair<SCDevice.ChildNodes, string>(SCDevice.ChildNodes.group, Group ?? string.Empty),
            };
            if (PoolID >= 0)
            {
                values.Add(new KeyValuePair<SCDevice.ChildNodes, string>(SCDevice.ChildNodes.pool, PoolID.ToString(CultureInfo.InvariantCulture)));
            }
            foreach (var value in values)
            {
                // SetValue tells whether the content changed: an equal value already stored is no failure
                string valuePath = path + SCDevice.ChildNodesNames[value.Key];
                if (!systemConfig.SetValue(valuePath, value.Value) && systemConfig.GetValue(valuePath, null) != value.Value)
                {
                    error = TranslatedMessages.WriteFailed;
                    return false;
                }
            }
            return true;
        }

        /// <summary>loads the device's initial values and waits for the result; true when they came in</summary>
        private static bool WaitForInitialValues(IDevice device)
        {
            using (var done = new ManualResetEventSlim(false))
            {
                bool succeeded = false;
                Resources.Devices.Device.InitialValuesReceivedEvent handler = (d, ok) =>
                {
                    succeeded = ok;
                    done.Set();
                };
                device.initialValuesReceived += handler;
                try
                {
                    device.LoadInitialValues(LoadInitialValuesMode.All);
                    done.Wait(ConnectTimeoutMs);
                }
                finally
                {
                    device.initialValuesReceived -= handler;
                }
                return succeeded;
            }
        }

        /// <summary>detaches every handler of completed</summary>
        public void DisconnectEvents()
        {
            completed = null;
        }

        /// <summary>
        /// VRM channel licences a device takes: one per video input. licensed holds one entry per
        /// input (none is licensed before the device is added).
        /// </summary>
        public static int GetLicensesNeeded(IDevice device, int videoInputCount, out List<bool> licensed)
        {
            licensed = new List<bool>();
            for (int i = 0; i < videoInputCount; i++)
            {
                licensed.Add(false);
            }
            return device == null ? 0 : videoInputCount;
        }

        private static string tr(string text)
        {
            return Translator.Translate("DeviceCreator", text);
        }
    }
}
