using System;

namespace Britetec.VidosLite.ConfigManager.Resources
{
    /// <summary>
    /// specifies shared resource which are only available for plugins
    /// </summary>
    public enum CM_Resource
    {
        /// <summary>
        /// If the resource CM_Resource.Devices is available, it's possible to access the IDeviceManager instance.
        /// </summary>
        Devices = 0x00000001,

        /// <summary>
        /// If the resource CM_Resource.SystemDevices is available, it's possible to access the types of the system devices <see cref="IDeviceManager.SystemDevices"/> and the enumeration of the app type <see cref="IDeviceManager.AppType"/>.
        /// </summary>
        SystemDevices = 0x00000002,

        /// <summary>
        /// If the resource CM_Resource.Preferences is available, it's possible to read and write the preference of the overall system <see cref="GeneralPreferences"/>.
        /// </summary>
        Preferences = 0x00000004,

        /// <summary>
        /// All of the above enumerations.
        /// </summary>
        All = Devices | SystemDevices | Preferences
    };

    public enum CM_DeviceStatusIcon
    {
        Online = 0,
        Offline = 1,
    };

    [Flags]
    public enum DeviceStatusFlag
    {
        /// <summary>
        /// This value indicates that no flag is used.
        /// </summary>
        None = 0x00000000,
        /// <summary>
        /// This flag indicates that the current active web session was authentication through sso.
        /// </summary>
        Secure = 0x00000001,
        /// <summary>
        /// This flag indicates that the web monitor is trusted.
        /// </summary>
        Trusted = 0x00000002,
        /// <summary>
        /// This flag means that action required
        /// </summary>
        Warn = 0x00000004,
        /// <summary>
        /// This flag indicates that the device authentication state is locked.
        /// </summary>
        Locked = 0x00000008,
        /// <summary>
        /// This flag indicates that a communication or another unexpected error occured.
        /// </summary>
        Error = 0x00000010,
        /// <summary>
        /// This flag indicates that the update of the device firmware is available.
        /// </summary>
        FirmwareUpdate = 0x00000020
    }

    public interface IObservableViewsDictionary
    {
        event ItemAddedDelegate ItemAdded;
        event ItemRemovedDelegate ItemRemoved;
    }

    /// <summary>
    /// extent user control derived class and load it into the resource pool using the “FileVersionInfo” id string.<br />
    /// unload it again using the same id string<br />
    /// notifies plugins if the user control is available via events.
    /// </summary>
    /// <param name="config"></param>
    public delegate void ItemAddedDelegate(Britetec.VidosLite.ConfigManager.Controls.IConfigView config);

    /// <summary>
    /// extent user control derived class and load it into the resource pool using the “FileVersionInfo” id string.<br></br>
    /// unload it again using the same id string<br></br>
    /// notifies plugins if the user control is available via events.
    /// </summary>
    /// <param name="config"></param>
    public delegate void ItemRemovedDelegate(Britetec.VidosLite.ConfigManager.Controls.IConfigView config);

    public enum FirmwareUpdateStatus
    {
        None,
        UpdateAvailable,
        Queued,
        Running,
        Completed,
        Failed
    }
}
