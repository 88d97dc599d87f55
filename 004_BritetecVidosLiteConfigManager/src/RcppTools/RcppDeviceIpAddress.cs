/*
 * The device's IP address record.
 * A bare 4-byte value is the IPv4 address; a longer one starts with the selector flags
 * (RcppDeviceIpAddressSelectorEn, 4 bytes) and holds the selected fields in flag order (IPv4
 * address, subnet mask and gateway 4 bytes each, IPv6 address and gateway 16 bytes each).
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class RcppDeviceIpAddress
    {
        public RcppDeviceIpAddress(byte[] value)
        {
            // All five fields start as empty strings, so a null value, a short value or an
            // unselected field reads as "" and never as null.
            Ipv4Address = Ipv4SubnetMask = Ipv4Gateway = Ipv6Address = Ipv6Gateway = string.Empty;
            if (value == null)
            {
                return;
            }
            // Exactly 4 bytes is a bare IPv4 address with no selector in front; a value of 0 to 3
            // bytes leaves every field empty.
            if (value.Length == 4)
            {
                Ipv4Address = new IPAddress(value).ToString();
                return;
            }
            if (value.Length < 4)
            {
                return;
            }
            // The selector is read big-endian from the first 4 bytes. The fields follow in this
            // fixed order, and pos moves only past fields whose flag is set. Example: only
            // Ipv4Address and Ipv6Address set, 24 bytes: IPv4 comes from bytes 4 to 7 and IPv6
            // from bytes 8 to 23.
            uint selector = (uint)(value[0] << 24 | value[1] << 16 | value[2] << 8 | value[3]);
            int pos = 4;
            Ipv4Address = Take(value, selector, RcppDeviceIpAddressSelectorEn.Ipv4Address, 4, ref pos);
            Ipv4SubnetMask = Take(value, selector, RcppDeviceIpAddressSelectorEn.Ipv4SubnetMask, 4, ref pos);
            Ipv4Gateway = Take(value, selector, RcppDeviceIpAddressSelectorEn.Ipv4Gateway, 4, ref pos);
            Ipv6Address = Take(value, selector, RcppDeviceIpAddressSelectorEn.Ipv6Address, 16, ref pos);
            Ipv6Gateway = Take(value, selector, RcppDeviceIpAddressSelectorEn.Ipv6Gateway, 16, ref pos);
        }

        public string Ipv4Address { get; }
        public string Ipv4SubnetMask { get; }
        public string Ipv4Gateway { get; }
        public string Ipv6Address { get; }
        public string Ipv6Gateway { get; }

        private static string Take(byte[] value, uint selector, RcppDeviceIpAddressSelectorEn flag, int len, ref int pos)
        {
            // If a flag is set but its bytes would run past the end, the field is empty and pos
            // stays where it was, so the next field is read from that same offset.
            if ((selector & (uint)flag) == 0 || pos + len > value.Length)
            {
                return string.Empty;
            }
            byte[] b = new byte[len];
            Array.Copy(value, pos, b, 0, len);
            pos += len;
            // IPAddress reads 4 bytes as IPv4 and 16 bytes as IPv6, which matches the len passed
            // for each field.
            return new IPAddress(b).ToString();
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            RcppDeviceIpAddress a = new RcppDeviceIpAddress(value);
            // Always gives five rows in this order, with empty fields included as "".
            return new List<ValueViewItem>
            {
                new ValueViewItem("IPv4 address", a.Ipv4Address),
                new ValueViewItem("IPv4 subnet mask", a.Ipv4SubnetMask),
                new ValueViewItem("IPv4 gateway", a.Ipv4Gateway),
                new ValueViewItem("IPv6 address", a.Ipv6Address),
                new ValueViewItem("IPv6 gateway", a.Ipv6Gateway),
            };
        }
    }
}
