/*
 * Finds the MAC address of an IPv4
 * address in this machine's ARP table, for devices whose discovery gives none (ONVIF, E-Series,
 * PhotonFlow). The table is /proc/net/arp where there is one (Linux), else the output of "arp -a"
 * (Windows). The MAC is given as the device list writes it: "00-07-5F-12-34-56".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public static class ArpTable
    {
        private static readonly Regex s_mac = new Regex("^([0-9A-Fa-f]{2}[:-]){5}[0-9A-Fa-f]{2}$");

        /// <summary>true when the table holds a MAC (not all zero) for the address</summary>
        public static bool GetMAC(string ipAddress, out string mac)
        {
            mac = string.Empty;
            if (!IPAddress.TryParse(ipAddress ?? string.Empty, out IPAddress ip) || ip.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }
            foreach (string line in ReadTable())
            {
                string[] cols = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (cols.Length < 2 || cols[0] != ip.ToString())
                {
                    continue;
                }
                string hw = cols.Skip(1).FirstOrDefault(c => s_mac.IsMatch(c))?.Replace(':', '-').ToUpperInvariant();
                if (hw != null && hw != "00-00-00-00-00-00")
                {
                    mac = hw;
                    return true;
                }
            }
            return false;
        }

        private static IEnumerable<string> ReadTable()
        {
            try
            {
                if (File.Exists("/proc/net/arp"))
                {
                    return File.ReadAllLines("/proc/net/arp");
                }
                using (Process p = Process.Start(new ProcessStartInfo("arp", "-a") { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true }))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit(5000);
                    return output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (Exception)
            {
                return new string[0];
            }
        }
    }
}
