/*
 * The second part of RcppUtil:
 * the device family tests, the ID and licence matchers of the layout conditions (DynLayoutTools) and the
 * opcodes the camera-line pages use.
 * Families: "vipx" = VIP family types (VersionTools.IsVipXFamily), "vipx_v4" = those with firmware
 * 4.00 (0x400) or later, "nbc" = NBC types, "vrm_proxy" = platform VRM_Proxy, "cppxcamera" =
 * DeviceTypeInfo.IsCPPxCamera. IsDeviceFamily is true when a device of the family (with the
 * version asked) is among the devices; the All...Match tests need at least one device and every
 * device to match one of the names. IDs in the lists are hex (with or without 0x).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public static partial class RcppUtil
    {
        public const OpCode CamName = RcppOpCodes.CONF_CAMNAME_r;
        public const OpCode CamSet = RcppOpCodes.CONF_CAMNAME_w;
        public const OpCode PresetCameraName = RcppOpCodes.CONF_CAMNAME_LINES_r;
        public const OpCode PresetCameraNameSet = RcppOpCodes.CONF_CAMNAME_LINES_w;
        public const OpCode EncoderStampingProperties = RcppOpCodes.CONF_ENC_STAMPING_PROPERTIES;

        private static int s_sessionID;

        /// <summary>A new session ID for an extra RCP+ connection of this program (1, 2, 3, ...).</summary>
        public static uint GetSessionID()
        {
            return (uint)System.Threading.Interlocked.Increment(ref s_sessionID);
        }

        private static bool IsFamily(IDevice device, VersionTools.DeviceFamilyType family)
        {
            if (device?.TypeInfo == null) return false;
            switch (family)
            {
                case VersionTools.DeviceFamilyType.VIPX: return VersionTools.IsVipXFamily(device.TypeInfo);
                case VersionTools.DeviceFamilyType.NBC: return IsNbc(device);
                case VersionTools.DeviceFamilyType.CPPxCamera: return device.TypeInfo.IsCPPxCamera;
                default: return false;
            }
        }

        private static bool IsNbc(IDevice device)
        {
            return device.Type.ToString().StartsWith("NBC", StringComparison.OrdinalIgnoreCase)
                || (device.TypeInfo?.Name ?? string.Empty).StartsWith("NBC", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNamedFamily(IDevice device, string name)
        {
            switch ((name ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "vipx": return IsFamily(device, VersionTools.DeviceFamilyType.VIPX);
                case "vipx_v4": return IsFamily(device, VersionTools.DeviceFamilyType.VIPX) && device.SWVersionInt >= 0x400;
                case "nbc": return IsNbc(device);
                case "vrm_proxy": return device.TypeInfo != null && device.TypeInfo.Platform == DTPlatform.VRM_Proxy;
                case "cppxcamera": return IsFamily(device, VersionTools.DeviceFamilyType.CPPxCamera);
                default: return false;
            }
        }

        public static bool IsDeviceFamily(IEnumerable devices, VersionTools.DeviceFamilyType family)
        {
            return Devices(devices).Any(d => IsFamily(d, family));
        }

        /// <summary>a device of the family with at least this firmware version is among the devices</summary>
        public static bool IsDeviceFamily(IEnumerable devices, VersionTools.DeviceFamilyType family, uint minVersion)
        {
            return IsDeviceFamily(devices, family, ">=", minVersion);
        }

        public static bool IsDeviceFamily(IEnumerable devices, VersionTools.DeviceFamilyType family, string op, uint version)
        {
            return DeviceFamilyCount(devices, family, op, version) > 0;
        }

        public static bool IsDeviceFamily(IDevice device, VersionTools.DeviceFamilyType family, string op, uint version)
        {
            return IsFamily(device, family) && IsDeviceFirmwareVersion(device, op, version);
        }

        public static int DeviceFamilyCount(IEnumerable devices, VersionTools.DeviceFamilyType family, string op, uint version)
        {
            return Devices(devices).Count(d => IsDeviceFamily(d, family, op, version));
        }

        public static bool AllDeviceFamilyMatch(IDevice device, params string[] families)
        {
            return AllDeviceFamilyMatch(new[] { device }, families);
        }

        public static bool AllDeviceFamilyMatch(IEnumerable devices, params string[] families)
        {
            return AllMatch(devices, d => families.Any(f => IsNamedFamily(d, f)));
        }

        /// <summary>the AutoDome devices whose firmware lies between the two versions (hex strings, both included)</summary>
        public static int DeviceAutodomeBetweenVersionCount(IEnumerable devices, string fromVersion, string toVersion)
        {
            uint from = (uint)VersionTools.ConvertToInt(fromVersion), to = (uint)VersionTools.ConvertToInt(toVersion);
            return Devices(devices).Count(d => d.Type.ToString().IndexOf("AUTODOME", StringComparison.OrdinalIgnoreCase) >= 0
                && d.SWVersionInt >= from && d.SWVersionInt <= to);
        }

        private static bool AllMatch(IEnumerable devices, Func<IDevice, bool> match)
        {
            var list = Devices(devices).ToList();
            return list.Count > 0 && list.All(match);
        }

        private static HashSet<uint> HexSet(IEnumerable<string> ids)
        {
            var set = new HashSet<uint>();
            foreach (string id in ids ?? Enumerable.Empty<string>())
            {
                string s = id.Trim();
                if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) s = s.Substring(2);
                if (uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) set.Add(v);
            }
            return set;
        }

        private static bool TryGetIDs(IDevice device, out uint productID, out uint variantID)
        {
            productID = variantID = 0;
            if (device?.RcppDeviceClass == null) return false;
            device.RcppDeviceClass.GetDeviceTypeIDs(out productID, out variantID);
            return true;
        }

        private static uint ProductID(IDevice device) => TryGetIDs(device, out uint p, out _) ? p : 0u;

        private static uint VariantID(IDevice device) => TryGetIDs(device, out _, out uint v) ? v : 0u;

        /// <summary>every device's product ID (type ID) is in the list</summary>
        public static bool AllDeviceTypeIDsMatch(IEnumerable devices, IEnumerable<string> typeIDs)
        {
            var ids = HexSet(typeIDs);
            return AllMatch(devices, d => ids.Contains(ProductID(d)));
        }

        public static bool ContainsDeviceTypeID(IEnumerable devices, IEnumerable<string> typeIDs)
        {
            var ids = HexSet(typeIDs);
            return Devices(devices).Any(d => ids.Contains(ProductID(d)));
        }

        public static bool ContainsProductID(IEnumerable devices, IEnumerable<int> productIDs)
        {
            var ids = new HashSet<uint>((productIDs ?? Enumerable.Empty<int>()).Select(i => (uint)i));
            return Devices(devices).Any(d => ids.Contains(ProductID(d)));
        }

        public static bool AllDeviceVariantIDsMatch(IEnumerable devices, IEnumerable<string> variantIDs)
        {
            var ids = HexSet(variantIDs);
            return AllMatch(devices, d => ids.Contains(VariantID(d)));
        }

        public static bool AllDeviceSubmodelTypeIDsMatch(IEnumerable devices, IEnumerable<string> submodelTypeIDs)
        {
            var ids = HexSet(submodelTypeIDs);
            return AllMatch(devices, d => ids.Contains(d.GetVariantIdOrSubmodelType()));
        }

        /// <summary>
        /// Every device holds the licence named (a CBSLicenseType name) in its licence bytes
        /// (DynLayoutTools.HasLicense); a name not known is a licence not installed.
        /// </summary>
        public static bool LicenseInstalled(IEnumerable devices, string licenseName)
        {
            Components.CBSLicensing.CBSLicensing.CBSLicenseType license;
            if (!Enum.TryParse((licenseName ?? string.Empty).Trim(), true, out license))
                return false;
            return AllMatch(devices, d => DynLayout.DynLayoutTools.HasLicense(d, license));
        }

        /// <summary>a device's hardware version (as the device reports it, e.g. "F0050B00") is in the list</summary>
        public static bool ContainsDeviceHwID(IEnumerable devices, IEnumerable<string> hwIDs)
        {
            var ids = HexSet(hwIDs);
            return Devices(devices).Any(d => ids.Contains((uint)VersionTools.ConvertToInt(d.HWVersion)));
        }

        /// <summary>every device has BiCom properties whose BiCom device type is one of the names</summary>
        public static bool AllBicomDeviceTypesMatch(IEnumerable devices, IEnumerable<string> biComTypes)
        {
            var names = new HashSet<string>(biComTypes ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            return AllMatch(devices, d => d.Capabilities != null && d.Capabilities.TryGetBiCom(out BiComDeviceProperties p)
                && (names.Contains(p.Type.ToString()) || names.Contains(p.TypeStringAsciiHex)));
        }

        /// <summary>every device has each named capability flag (a bool property of ConfDeviceCapabilities) set</summary>
        public static bool IsCapabilityFlagSet(IEnumerable devices, IEnumerable<string> flags)
        {
            var list = (flags ?? Enumerable.Empty<string>()).ToList();
            return AllMatch(devices, d => d.Capabilities != null && d.Capabilities.TryGetRcpp(out ConfDeviceCapabilities caps)
                && list.All(f => typeof(ConfDeviceCapabilities).GetProperty(f.Trim())?.GetValue(caps) is bool b && b));
        }

        /// <summary>every device's type name matches the regular expression</summary>
        public static bool DeviceModelRegexMatch(IEnumerable devices, string pattern)
        {
            var regex = new Regex((pattern ?? string.Empty).Trim(), RegexOptions.IgnoreCase);
            return AllMatch(devices, d => regex.IsMatch(d.TypeInfo?.Name ?? d.Type.ToString()));
        }
    }
}
