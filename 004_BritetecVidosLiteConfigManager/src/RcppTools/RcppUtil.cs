/*
 * Helpers the pages and devices use
 * on RCP+ value ids ("rcpp:" + 8 hex digits of the opcode + "n" + num descriptor, e.g.
 * "rcpp:0B070C30n1") and on lists of devices (firmware versions, device types, platforms).
 * A device's firmware version is compared as IDevice.SWVersionInt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public static partial class RcppUtil
    {
        private const string Prefix = "rcpp:";

        private static IEnumerable<IDevice> Devices(IEnumerable devices)
        {
            return devices == null ? Enumerable.Empty<IDevice>() : devices.OfType<IDevice>();
        }

        /// <summary>the lowest firmware version of the devices; 0 for none</summary>
        public static uint GetMinimalFirmwareVersion(IEnumerable devices)
        {
            return Devices(devices).Select(d => d.SWVersionInt).DefaultIfEmpty(0u).Min();
        }

        /// <summary>the highest firmware version of the devices; 0 for none</summary>
        public static uint GetMaximalFirmwareVersion(IEnumerable devices)
        {
            return Devices(devices).Select(d => d.SWVersionInt).DefaultIfEmpty(0u).Max();
        }

        /// <summary>compares the device's firmware version with version; op is one of &lt; &lt;= &gt; &gt;= == !=</summary>
        public static bool IsDeviceFirmwareVersion(this IDevice device, string op, uint version)
        {
            if (device == null)
            {
                return false;
            }
            uint v = device.SWVersionInt;
            switch ((op ?? string.Empty).Trim())
            {
                case "<": return v < version;
                case "<=": return v <= version;
                case ">": return v > version;
                case ">=": return v >= version;
                case "=":
                case "==": return v == version;
                case "!=": return v != version;
                default: return false;
            }
        }

        /// <summary>compares the lowest firmware version of the devices with version (as above): "&gt;=" holds when
        /// every device has the version, "&lt;" when any device is older; false for no devices</summary>
        public static bool IsDeviceFirmwareVersion(IEnumerable devices, string op, uint version)
        {
            IDevice oldest = Devices(devices).OrderBy(d => d.SWVersionInt).FirstOrDefault();
            return IsDeviceFirmwareVersion(oldest, op, version);
        }

        /// <summary>true when there are devices and each has at least this firmware version</summary>
        public static bool FwVersionBE(uint version, IEnumerable devices)
        {
            var list = Devices(devices).ToList();
            return list.Count > 0 && list.All(d => d.SWVersionInt >= version);
        }

        /// <summary>true when the value id names the tag (tag code) of the opcode, whatever its type, direction or num</summary>
        public static bool IsEqualTag(string id, OpCode opCode)
        {
            return id != null && id.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase)
                && RcpPlusValue.GetRcppTagCode(id) == RcpPlusValue.GetRcppTagCode(opCode);
        }

        /// <summary>the value id with num descriptor 0: "rcpp:0B070C30n3" gives "rcpp:0B070C30n0"</summary>
        public static string ConvertValueIDTo0(string id)
        {
            if (id == null || !id.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase) || id.Length < Prefix.Length + 9)
            {
                return id;
            }
            return id.Substring(0, Prefix.Length + 9) + "0";
        }

        /// <summary>the read id of the value with num descriptor 0: "rcpp:0B070C31n3" gives "rcpp:0B070C30n0"</summary>
        public static string ConvertValueToReadAndIDTo0(string id)
        {
            string id0 = ConvertValueIDTo0(id);
            if (id0 == null || id0.Length < Prefix.Length + 9)
            {
                return id0;
            }
            int last = Prefix.Length + 7;
            if (!uint.TryParse(id0.Substring(last, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint digit))
            {
                return id0;
            }
            return id0.Substring(0, last) + (digit & ~1u).ToString("X", CultureInfo.InvariantCulture) + id0.Substring(last + 1);
        }

        /// <summary>the num descriptor of a value id; 0 when it has none</summary>
        public static int GetValueNumDescr(string id)
        {
            return RcpPlusValue.GetRcppNumDescr(id);
        }

        public static uint GetUInt32(RcpPlusValue value, ushort numDescr)
        {
            return value == null ? 0u : value.GetUInt32(numDescr);
        }

        public static bool ContainsDevice(IEnumerable devices, DeviceType deviceType)
        {
            return Devices(devices).Any(d => d.Type == deviceType);
        }

        public static bool ContainsDevice(IEnumerable devices, IEnumerable<DeviceType> deviceTypes)
        {
            var types = new HashSet<DeviceType>(deviceTypes ?? Enumerable.Empty<DeviceType>());
            return Devices(devices).Any(d => types.Contains(d.Type));
        }

        /// <summary>true when a device's type has this name (a DeviceType name)</summary>
        public static bool ContainsDevice(IEnumerable devices, string deviceTypeName)
        {
            return ContainsDevice(devices, new[] { deviceTypeName });
        }

        public static bool ContainsDevice(IEnumerable devices, IEnumerable<string> deviceTypeNames)
        {
            var names = new HashSet<string>(deviceTypeNames ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            return Devices(devices).Any(d => names.Contains(d.Type.ToString()));
        }

        /// <summary>true when the devices are all of the named types (and there is at least one)</summary>
        public static bool AllDeviceTypesMatch(IEnumerable devices, IEnumerable<string> deviceTypeNames)
        {
            var names = new HashSet<string>(deviceTypeNames ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            var list = Devices(devices).ToList();
            return list.Count > 0 && list.All(d => names.Contains(d.Type.ToString()));
        }

        /// <summary>true when a device runs on the named platform (a DTPlatform name, e.g. "CPP6")</summary>
        public static bool ContainsDevicePlatform(IEnumerable devices, string platform)
        {
            return Devices(devices).Any(d => d.TypeInfo != null && string.Equals(d.TypeInfo.Platform.ToString(), (platform ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>true when a device runs on one of the named platforms</summary>
        public static bool ContainsDevicePlatform(IEnumerable devices, IEnumerable<string> platforms)
        {
            return (platforms ?? Enumerable.Empty<string>()).Any(p => ContainsDevicePlatform(devices, p));
        }
    }
}
