using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices;

public class UnknownDevice : VsdkDevice
{
    private enum Mode
    {
        Rcpp = 0,
        Vsdk = 1
    }

    public event Action<UnknownDevice, IDevice> replaced;

    /// <summary>
    /// Device must get information about which devices are attached.
    /// </summary>
    private IDeviceDiscovery m_deviceDiscovery;

    /// <summary>
    /// The type detected by this device. It can change over the lifetime of the device: Some time before
    /// this device returns a specific type, it may return a more unspecific type because it couldn't receive
    /// any information about itself from the device.
    /// </summary>
    private DeviceType m_detectedType;

    /// <summary>
    /// The initial ID of URL. Storage Wizard create currently URL with new ID for replaced device. In Storage Wizard
    /// the retired unknown device ID has to also use for new replaced ret device.
    /// </summary>
    private string urlID;

    /// <summary>
    /// GUID is known during device discovery, but not when the Unknown device is created.
    /// </summary>
    private string m_guid;

    public UnknownDevice(DeviceType type, string name, Britetec.VidosLite.ConfigManager.RcppTools.Url url)
        : base(type, name, url)
    {
        IconSet = IconIndexSet.Unknown;
        m_progID = "";
        this.urlID = url.ID;
    }

    /// <summary>
    /// Gets Hardware Software Key.
    /// </summary>
    /// <returns>String format of HW-SW.</returns>
    public override string GetHwSwKey()
    {
        switch (Type)
        {
            case DeviceType.DIVAR_IP_BVMS: { return "DIVAR_IP_BVMS"; }
            default: { return ""; }
        }
    }

    /// <summary>
    /// The GUID found by device discovery, otherwise the base GUID.
    /// </summary>
    public override string GUID
    {
        get
        {
            if (!string.IsNullOrEmpty(this.m_guid))
            {
                return this.m_guid;
            }

            return base.GUID;
        }

    }

    /// <summary>
    /// Loads initial values.
    /// </summary>
    /// <param name="mode">The mode: Load only missing values or load all (forced reload).</param>
    public override void LoadInitialValues(LoadInitialValuesMode mode, ISynchronizeInvoke sync = null)
    {
        if (mode == LoadInitialValuesMode.MissingValuesOnly)
        {
            this.SendInitialValuesReceivedEvent(this);// Required before  OnDeviceDiscoveryDone is called.
        }

        m_deviceDiscovery = new Britetec.VidosLite.ConfigManager.RcppTools.DeviceDiscoveryRcpp(URL, 2000);
        m_deviceDiscovery.done += OnDeviceDiscoveryDone;
        m_deviceDiscovery.Start();
    }

    /// <summary>
    /// Tries to create a device of the type detected by device discovery.
    /// </summary>
    private void TryCreateDevice()
    {
        if (m_detectedType != DeviceType.UNKNOWN && m_detectedType != DeviceType.MOBOTIX)
        {
            IDevice r = Replace(this.m_detectedType);
            m_initialValuesState = InitialValuesState.LoadFailed;
            this.SendInitialValuesReceivedEvent(r);

            // The new device loads its own values in Replace; only load here if no new device was created.
            if (r == this)
            {
                this.initialValuesReceived += UnknownDevice_initialValuesReceived;
                base.LoadInitialValues(LoadInitialValuesMode.All);
            }
        }
        // Unknown and MOBOTIX are not replaced here; the inherited VSDK load runs, as after a failed discovery.
        else
        {
            this.initialValuesReceived += UnknownDevice_initialValuesReceived;
            base.LoadInitialValues(LoadInitialValuesMode.All);
        }
    }

    /// <summary>
    /// Creates a new device of the specified type and copy the properties from the current configuration (including the GUID).
    /// </summary>
    /// <param name="type">The device type.</param>
    private IDevice Replace(DeviceType type)
    {
        string sType = DeviceTypes.GetTypeString(type);
        IDevice newDevice = Device.Create(type, this.Name, URL);
        if (newDevice == null)
        {
            CmLog.Log(LoggingType.ConfigManagerError, "UnknownDevice.Replace: Could not create device of type" + sType);
            return this;
        }
        CmLog.Log(LoggingCategory.System, $"UnknownDevice.Replace: Replaced device {this.URL.ID}, type \"{this.Type.ToString()}\" by \"{newDevice.Type.ToString()}\"");

        // Replace the Unknown device by the new device
        DeviceManager.Replace(this, newDevice);

        // update system config and system config node type
        Dictionary<SCNodeType, bool> changed = new ()
        {
            {SCNodeType.devices, true}
        };

        // System configuration and a list of every reference to this device in the configuration section.
        List<GenericContainer2<ISystemConfig, SCDevice>> list = SystemConfigCollection.GetSystemConfigAndSCDevice(newDevice.URL.ID);
        if (newDevice.URL.ID != urlID)
        {
            var configAndSCDevice = SystemConfigCollection.GetSystemConfigAndSCDevice(urlID);
            foreach (GenericContainer2<ISystemConfig, SCDevice> value1Value2Pair in configAndSCDevice)
            {
                if (!list.Any(x => x.Value1 == value1Value2Pair.Value1))
                {
                    list.Add(value1Value2Pair);
                }
            }
        }

        foreach (GenericContainer2<ISystemConfig, SCDevice> pair in list)
        {
            if (pair.Value2 != null)
            {
                // Update type in the configuration
                string deviceID = pair.Value2.ID;
                string path = $"/system/devices/device[@id='{deviceID}']/type";
                pair.Value1.SetValue(path, sType);

                //Update username for StorageManual
                if (newDevice.IsStorageManagerFamily && pair.Value2.URL != null && pair.Value2.URL.Username.Length == 0)
                {
                    pair.Value2.UpdatableURL.Username = "srvadmin";
                    SCUtil.UpdateDeviceURL(pair.Value1, deviceID, pair.Value2.URL);
                    pair.Value1.CheckOpenChildServer();
                }

                CmLog.Log(LoggingCategory.Database, $"UnknownDevice.Replace: Update device {deviceID} type in the database, Unknown -> {sType}");
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(delegate
                {
                    SystemConfigCollection.OnDBCollectiveChanged(pair.Value1.ID, changed);
                }), null);
            }
        }

        // Request extended device information for the new device. This minimizes the likelyhood that the
        // destroyed unknown device was the only responder to the LoadFailed event sent by the RCP+ worker.

        newDevice.LoadInitialValues(LoadInitialValuesMode.All);

        replaced?.Invoke(this, newDevice);

        return newDevice;
    }
    private void OnDeviceDiscoveryDone(string url, bool success)
    {
        m_deviceDiscovery.done -= OnDeviceDiscoveryDone;


        // Device Discovery succeeded
        if (success)
        {
            m_detectedType = m_deviceDiscovery.Type;
            m_guid = m_deviceDiscovery.GUID;
            m_deviceDiscovery = null;
            TryCreateDevice();
        }
        // Device Discovery failed
        else
        {
            //Show manual device
            this.initialValuesReceived += UnknownDevice_initialValuesReceived;
            base.LoadInitialValues(LoadInitialValuesMode.All);
        }
    }

    private void UnknownDevice_initialValuesReceived(IDevice device, bool succeeded)
    {
        this.initialValuesReceived -= UnknownDevice_initialValuesReceived;

        if (succeeded && m_deviceDiscoveryVSDK != null)
        {
            DeviceType detectedType = DeviceType.UNKNOWN;

            switch ((m_deviceDiscoveryVSDK as DeviceDiscoveryVSDK).ProgID)
            {
                case "GCA.VIP.DeviceProxy":
                    detectedType = DeviceType.VIDEO_ENCODER_PROXY;
                    break;
                case "GCA.ONVIF.DeviceProxy":
                    detectedType = DeviceType.ONVIF_MEDIA_DEVICE;
                    break;
                case "GCA.DiBos.DeviceProxy":
                    detectedType = DeviceType.DIVAR_NETWORK_2000_3000_5000_RECORDER;
                    break;
                case "GCA.Divar600.DeviceProxy":
                    detectedType = DeviceType.DIVAR_IP_5000;
                    break;
                case "GCA.Divar700.DeviceProxy":
                    detectedType = DeviceType.DIVAR_IP_7000;
                    break;
                case "GCA.DVR5000.DeviceProxy":
                    detectedType = DeviceType.VIDOS_NVR;
                    break;
            }

            if (detectedType != DeviceType.UNKNOWN)
            {
                Replace(detectedType);
            }
        }
    }
}
