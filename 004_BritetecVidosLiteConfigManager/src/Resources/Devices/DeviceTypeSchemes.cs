namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// How a DeviceType value is
    /// built, from bits 24-27 of the value (DeviceTypeInfo.GetTypeScheme): 1 the former scheme
    /// (hardware id in the top byte), 2 the new scheme (hardware id in bits 8-15), 3 the storage
    /// management (VRM) types, 6 the types composed from product and variant id
    /// (DeviceTypes.ComposeDeviceType, the device catalog).
    /// </summary>
    public enum TypeSchemeEn
    {
        Unknown = 0,
        RcppDeviceFormerScheme = 1,
        RcppDeviceNewScheme = 2,
        RcppVrm = 3,
        RcppDeviceIDjson = 6,
    }

    /// <summary>
    /// The OEM a device type is
    /// built for, from bits 28-31 of the DeviceType value (DeviceTypes.GetOemName).
    /// </summary>
    public enum OemName
    {
        None = 0,
        RTEC = 1,
        CYDATIX = 2,
    }
}
