/*
 * Written for this build (the first commit uses it and lacks it): the iSCSI storage types
 * (DeviceTypes.Init calls Init). get finds a type by the program's device type or by the iSCSI
 * device type; a type not listed gives the unknown iSCSI type.
 */
using System.Collections.Generic;
using System.Linq;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.StoreManagerUI;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public static class TypeCollection
    {
        private static readonly TypeInfo s_unknown = new TypeInfo(DeviceType.iSCSI, ISCSIDeviceType.Unknown, TypeFamily.Unknown);
        private static readonly List<TypeInfo> s_types = new List<TypeInfo>();

        public static void Init()
        {
            lock (s_types)
            {
                if (s_types.Count > 0)
                    return;
                s_types.Add(s_unknown);
                s_types.Add(new TypeInfo(DeviceType.IscsiE_UnknownSeries, ISCSIDeviceType.NetApp_UnknownESeries, TypeFamily.ESeries));
                s_types.Add(new TypeInfo(DeviceType.StoreManager, ISCSIDeviceType.MSS_DIP_67K_R2, TypeFamily.DivarIp));
            }
        }

        public static TypeInfo get(DeviceType type)
        {
            lock (s_types)
                return s_types.FirstOrDefault(t => t.Devicetype == type) ?? s_unknown;
        }

        public static TypeInfo get(ISCSIDeviceType type)
        {
            lock (s_types)
                return s_types.FirstOrDefault(t => t.IscsiDeviceType == type) ?? s_unknown;
        }
    }
}
