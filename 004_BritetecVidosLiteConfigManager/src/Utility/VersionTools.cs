/*
 * Firmware version strings of
 * RCP+ devices. A device reports its software version as 8 hex digits (e.g. "08000592": major 08,
 * minor 00, build 0592); the program compares these numerically and shows them as
 * "major.minor.build".
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class VersionTools
    {
        public enum VersionType
        {
            /// <summary>the 8 hex digits as the device reports them</summary>
            VideoJetFirmware,
            /// <summary>"major.minor.build"</summary>
            VideoJetFirmwareHumanReadable,
        }

        /// <summary>device families RcppUtil.IsDeviceFamily tells apart</summary>
        public enum DeviceFamilyType
        {
            VIPX,
            CPPxCamera,
            NBC,
        }

        /// <summary>true for the VIP family of device types (type names "VIP ...")</summary>
        public static bool IsVipXFamily(DeviceTypeInfo typeInfo)
        {
            return typeInfo != null && (typeInfo.Name ?? string.Empty).StartsWith("VIP", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>the version as a number (hex digits of the 8-digit form); 0 when it is not one</summary>
        public static int ConvertToInt(string version)
        {
            string hex = (version ?? string.Empty).Trim();
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                hex = hex.Substring(2);
            }
            return int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int v) ? v : 0;
        }

        /// <summary>
        /// The version in the form asked for. Human readable: "8.00.0592" from "08000592"; with
        /// trimLeadingZeros the build loses its leading zeros ("8.00.592"); without withBuild the
        /// build is left out.
        /// </summary>
        public static string GetString(VersionType type, string version, bool trimLeadingZeros = false, bool withBuild = true)
        {
            if (string.IsNullOrEmpty(version))
            {
                return string.Empty;
            }
            uint v = (uint)ConvertToInt(version);
            if (type == VersionType.VideoJetFirmware)
            {
                return v.ToString("X8", CultureInfo.InvariantCulture);
            }
            string build = (v & 0xFFFF).ToString("X4", CultureInfo.InvariantCulture);
            if (trimLeadingZeros)
            {
                build = build.TrimStart('0');
                if (build.Length == 0)
                {
                    build = "0";
                }
            }
            string text = (v >> 24).ToString("X", CultureInfo.InvariantCulture) + "." + ((v >> 16) & 0xFF).ToString("X2", CultureInfo.InvariantCulture);
            return withBuild ? text + "." + build : text;
        }

        /// <summary>"8.0.592.0" → "8.00.0592": the minor gets two digits, the build four, a fourth part is dropped when 0</summary>
        public static string FormatVersionStringLeadingZeros(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return string.Empty;
            }
            string[] parts = version.Split('.');
            if (parts.Length < 2 || parts.Any(p => !p.All(char.IsDigit) || p.Length == 0))
            {
                return version;
            }
            string text = int.Parse(parts[0], CultureInfo.InvariantCulture) + "." + parts[1].PadLeft(2, '0');
            if (parts.Length > 2)
            {
                text += "." + parts[2].PadLeft(4, '0');
            }
            if (parts.Length > 3 && parts[3].Trim('0').Length > 0)
            {
                text += "." + parts[3];
            }
            return text;
        }

        /// <summary>compares a device version with a version in the same 8-hex form; op is one of &lt; &lt;= &gt; &gt;= == !=</summary>
        public static bool IsFirmwareVersion(string swVersion, string op, string version)
        {
            long a = (uint)ConvertToInt(swVersion);
            long b = (uint)ConvertToInt(version);
            switch ((op ?? string.Empty).Trim())
            {
                case "<": return a < b;
                case "<=": return a <= b;
                case ">": return a > b;
                case ">=": return a >= b;
                case "==":
                case "=": return a == b;
                case "!=": return a != b;
                default: return false;
            }
        }

        /// <summary>the dotted version in a firmware file's name ("fw_8.00.0592.fw" → "8.00.0592"); empty when it has none</summary>
        public static string GetVersionFromPathName(string path)
        {
            Match m = Regex.Match(Path.GetFileName(path ?? string.Empty), @"\d+(\.\d+)+");
            return m.Success ? m.Value : string.Empty;
        }

        /// <summary>"8.0.592" → "08000592", the form the devices report</summary>
        public static string ConvertToFwBritetecStyle(string version)
        {
            string[] parts = (version ?? string.Empty).Split('.');
            if (parts.Length < 2 || parts.Take(3).Any(p => p.Length == 0 || !p.All(char.IsDigit)))
            {
                return version;
            }
            return parts[0].PadLeft(2, '0') + parts[1].PadLeft(2, '0') + (parts.Length > 2 ? parts[2] : "0").PadLeft(4, '0');
        }

        /// <summary>the platform all devices share, DTPlatform.Unknown when they differ or the list is empty</summary>
        public static DTPlatform GetFirmwareType(ArrayList devices)
        {
            var platforms = (devices ?? new ArrayList()).OfType<IDevice>().Select(d => d.TypeInfo?.Platform ?? DTPlatform.Unknown).Distinct().ToList();
            return platforms.Count == 1 ? platforms[0] : DTPlatform.Unknown;
        }
    }
}
