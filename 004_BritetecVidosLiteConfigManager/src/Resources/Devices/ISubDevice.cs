namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// One video line of a device
    /// (Camera), kept in the device's camera list by its line number.
    /// </summary>
    public interface ISubDevice : IDeviceBase
    {
        /// <summary>video line number (1-based)</summary>
        int ID { get; }

        /// <summary>the device the line belongs to</summary>
        IDevice Device { get; }

        /// <summary>the line's name (settable: the devices rename their lines from the names they read)</summary>
        new string Name { get; set; }

        /// <summary>true when the line is a virtual line (no physical input)</summary>
        bool VirtualLine { get; set; }
    }
}
