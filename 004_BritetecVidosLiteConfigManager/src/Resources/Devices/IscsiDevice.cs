/*
 * An iSCSI storage device (an
 * E-Series array or a storage unit) at iscsi://address:3260. Its values go through its E-Series
 * Driver (made on first use from the URL and the iSCSI device type): LoadInitialValues queues the
 * driver's Init read, whose answer comes back in OnDriverInit (status, type, name, ports, lock).
 * Controller is the device that manages the storage (the device itself unless set); Drives are
 * the storage drives known of it, each with its database entry (Data.IscsiDbInfo.ip).
 */
using System.Collections.Generic;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.Components.NetApp;
using Britetec.VidosLite.ConfigManager.DynLayout.ESeries;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.StoreManagerUI;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class IscsiDevice : Device
    {
        /// <summary>The database entry of a drive.</summary>
        public class DriveData
        {
            public class DbInfo
            {
                public string ip;
            }

            public DbInfo IscsiDbInfo { get; } = new DbInfo();
        }

        private readonly object m_driverLock = new object();
        private Driver m_driver;
        private IscsiDevice m_controller;

        public IscsiDevice(DeviceType type, string name, Url url)
            : this(type, ISCSIDeviceType.Unknown, name, url)
        {
        }

        public IscsiDevice(DeviceType type, ISCSIDeviceType iscsiDeviceType, string name, Url url)
            : base(type, name, url)
        {
            IscsiDeviceType = iscsiDeviceType;
            IconSet = IconIndexSet.iSCSI;
        }

        public override DeviceClassType DeviceClassType => DeviceClassType.Iscsi;

        public ISCSIDeviceType IscsiDeviceType { get; }

        public IscsiDevice Controller
        {
            get { return m_controller ?? this; }
            set { m_controller = value; }
        }

        public List<IscsiDevice> Drives { get; } = new List<IscsiDevice>();

        public DriveData Data { get; set; }

        public string ManagementIP => URL.IpAddress;

        /// <summary>The ports the driver read last (OnDriverInit).</summary>
        public IReadOnlyCollection<IPortResult> Ports { get; private set; } = new List<IPortResult>();

        public Driver Driver
        {
            get
            {
                lock (m_driverLock)
                {
                    return m_driver ?? (m_driver = new Driver(URL, IscsiDeviceType));
                }
            }
        }

        public override void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, ISynchronizeInvoke sync = null)
        {
            m_initialValuesState = InitialValuesState.Loading;
            Driver.Execute(new ValueOptions { CommandID = Driver.CMD.Init, Device = this });
        }

        /// <summary>The answer of the driver's Init read.</summary>
        public void OnDriverInit(DeviceStatus status, DeviceType devType, string name, List<IPortResult> ports, bool isInLockState)
        {
            m_locked = isInLockState;
            Status = status;
            if (devType != DeviceType.Undefined && devType != Type)
                Type = devType;
            if (!string.IsNullOrEmpty(name))
                Name = name;
            Ports = (IReadOnlyCollection<IPortResult>)ports ?? new List<IPortResult>();
            UpdateIconID();
            m_initialValuesState = status == DeviceStatus.Authenticated ? InitialValuesState.Complete : InitialValuesState.LoadFailed;
            SendInitialValuesReceivedEvent(null);
        }

        public override void Dispose()
        {
            lock (m_driverLock)
            {
                m_driver?.Dispose();
                m_driver = null;
            }
            base.Dispose();
        }

        public override CMMethodReturnValue PrepareToFirmwareUpload(StartFirmwareUploadArgs args)
        {
            return new CMMethodReturnValue(true, tr("Firmware update is not supported for this device type."));
        }

        public override CMMethodReturnValue StartFirmwareUpload(StartFirmwareUploadArgs args)
        {
            return new CMMethodReturnValue(true, tr("Firmware update is not supported for this device type."));
        }

        public override void TerminateFirmwareUpload(IFirmwareUpload firmwareUpload)
        {
        }

        public override void CleanupFirmwareUpload()
        {
        }
    }
}
