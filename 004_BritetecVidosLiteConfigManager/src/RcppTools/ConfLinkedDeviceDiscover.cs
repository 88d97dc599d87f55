/*
 * What a device reports about the
 * device linked to it (value 3410, and the scan answer of CmLinkedDevice). Layout: tagged fields
 * (tag 2 bytes, length 2 bytes, big-endian): 1 unit name, 2 friendly name (UTF-8 strings),
 * 3 IPv4 address (4 bytes), 4 MAC address (6 bytes), 5 software version (4 bytes), 6 HTTPS port
 * (2 bytes). Valid when an IPv4 address other than 0.0.0.0 is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// The constructor parses a tag-length-value list into read-only properties, and
    /// GetValueViewItems builds one instance and lists all six fields, with the software version
    /// shown in hexadecimal. A property whose tag is missing keeps its empty default. Unknown tags
    /// are skipped, and a repeated tag overwrites the earlier value. IsValid depends only on the
    /// IPv4 address.
    /// </summary>
    public class ConfLinkedDeviceDiscover
    {
        public ConfLinkedDeviceDiscover(byte[] value)
        {
            int pos = 0;
            // The loop stops when fewer than 4 bytes remain for a head. A null value leaves every
            // property at its default.
            while (value != null && pos + 4 <= value.Length)
            {
                ushort tag = ConvertArray.ToUInt16(value, pos);
                int len = ConvertArray.ToUInt16(value, pos + 2);
                pos += 4;
                // A field that runs past the end stops parsing, but the fields read before it are
                // kept. For example, in a 10-byte value, a head at 0 that gives length 8 needs 4 +
                // 8 = 12 bytes, which is more than 10, so parsing stops.
                if (pos + len > value.Length)
                {
                    break;
                }
                byte[] field = new byte[len];
                Array.Copy(value, pos, field, 0, len);
                pos += len;
                switch (tag)
                {
                    case 1: UnitName = Encoding.UTF8.GetString(field).TrimEnd('\0'); break;
                    case 2: FriendlyName = Encoding.UTF8.GetString(field).TrimEnd('\0'); break;
                    // The address is used only when it is exactly 4 bytes long. Any other length
                    // leaves it as an empty string, so IsValid is false.
                    case 3: if (len == 4) IPAddressV4 = new IPAddress(field).ToString(); break;
                    // Every byte becomes two uppercase hex digits, for any field length. For
                    // example, {0x0A, 0xFF} gives "0A:FF".
                    case 4: MacAddress = string.Join(":", field.Select(b => b.ToString("X2"))); break;
                    case 5: SwVersion = field; break;
                    // A port field that is not exactly 2 bytes long leaves HttpsPort at 0.
                    case 6: if (len == 2) HttpsPort = ConvertArray.ToUInt16(field, 0); break;
                }
            }
        }

        public string UnitName { get; } = string.Empty;
        public string FriendlyName { get; } = string.Empty;
        public string IPAddressV4 { get; } = string.Empty;
        public string MacAddress { get; } = string.Empty;
        public byte[] SwVersion { get; } = new byte[0];
        public ushort HttpsPort { get; }

        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(IPAddressV4) && IPAddressV4 != "0.0.0.0"; }
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfLinkedDeviceDiscover d = new ConfLinkedDeviceDiscover(value);
            return new List<ValueViewItem>
            {
                new ValueViewItem("Unit name", d.UnitName),
                new ValueViewItem("Friendly name", d.FriendlyName),
                new ValueViewItem("IPv4 address", d.IPAddressV4),
                new ValueViewItem("MAC address", d.MacAddress),
                new ValueViewItem("Software version", ConvertArray.ToBinAscii(d.SwVersion)),
                new ValueViewItem("HTTPS port", d.HttpsPort),
            };
        }
    }
}
