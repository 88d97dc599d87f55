/*
 * One iSCSI storage type of
 * TypeCollection: the program's device type, the iSCSI device type and the family.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.StoreManagerUI;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class TypeInfo
    {
        public TypeInfo(DeviceType devicetype, ISCSIDeviceType iscsiDeviceType, TypeFamily typeFamily)
        {
            Devicetype = devicetype;
            IscsiDeviceType = iscsiDeviceType;
            TypeFamily = typeFamily;
        }

        public DeviceType Devicetype { get; }

        public ISCSIDeviceType IscsiDeviceType { get; }

        public TypeFamily TypeFamily { get; }
    }
}
