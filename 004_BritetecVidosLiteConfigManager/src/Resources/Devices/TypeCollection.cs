/*
 * The iSCSI storage types
 * (DeviceTypes.Init calls Init). get finds a type by the program's device type or by the iSCSI
 * device type or iSCSI type name; a type not listed gives the unknown iSCSI type.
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

        /// <summary>Finds a type by its iSCSI type name; a name not listed gives the unknown iSCSI type.</summary>
        public static TypeInfo get(string iscsiTypeName)
        {
            ISCSIDeviceType type;
            return System.Enum.TryParse(iscsiTypeName, out type) ? get(type) : s_unknown;
        }

        /// <summary>
        /// The iSCSI type name of an E-Series array from its submodel, controller count and multipath
        /// support. No submodel is listed here, so every array is the unknown E-Series type.
        /// </summary>
        public static string GetESeriesISCSIDeviceType(int submodelId, bool dualController, bool supportsMultipathing)
        {
            return ISCSIDeviceType.NetApp_UnknownESeries.ToString();
        }
    }
}
