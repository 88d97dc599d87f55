/*
 * Gathers this machine's network state once and offers static helpers for IP, MAC, URL, domain and
 * e-mail text. Init resolves the host name into HostInfo, then records each interface that is up
 * and of an allowed type into NetworkInfos, with its addresses, gateways and MAC. A second pass
 * derives each IPv4 address's network-prefix text. GetFirstIPv4Address, GetFirstIPv6Address,
 * NetworkActive, BelongToMyNet and IsMyIpAddress read this shared static state, so they depend on
 * Init having run. The other methods are conversions between text, uint and byte arrays, and
 * validators; several return empty text, 0 or false on bad input, while GetNetworkAddress and
 * IsIpInNetwork let IPAddress.Parse exceptions through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Net {
  public class NetUtil {
    /// <summary>
    /// Record for one interface, filled by Init; the all-zero MAC default stays when the interface
    /// reports no physical address bytes.
    /// </summary>
    public class NetworkInfo {
      public string Description = "";
      public List<NIAddress> Addresses = new List<NIAddress>();
      public List<string> DefaultGateways = new List<string>();
      public string MACAddress = "00:00:00:00:00:00";

      public NetworkInfo() {
      }
    }
    /// <summary>
    /// One unicast address of an interface; the constructor leaves LocalAddrNetPart empty, and Init
    /// fills it afterwards for IPv4 entries only.
    /// </summary>
    public class NIAddress {
      public string Address = "";
      public string SubnetMask = "";
      public AddressFamily AddressFamily = AddressFamily.InterNetwork;
      public bool IsIPv6LinkLocal = false;
      public PrefixOrigin PrefixOrigin = PrefixOrigin.Other;
      public SuffixOrigin SuffixOrigin = SuffixOrigin.Other;
      public string LocalAddrNetPart = "";

      public NIAddress(string address, string subnetMask, AddressFamily addressFamily, bool isIPv6LinkLocal, PrefixOrigin prefixOrigin, SuffixOrigin suffixOrigin) {
        Address = address;
        SubnetMask = subnetMask;
        AddressFamily = addressFamily;
        IsIPv6LinkLocal = isIPv6LinkLocal;
        PrefixOrigin = prefixOrigin;
        SuffixOrigin = suffixOrigin;
      }
    }
    /// <summary>
    /// Shared by NetworkActive, BelongToMyNet and IsMyIpAddress; Init adds to it and nothing in
    /// this class removes entries.
    /// </summary>
    private static List<NetworkInfo> m_networkInfos = new List<NetworkInfo>();
    public static List<NetworkInfo> NetworkInfos {
      get { return m_networkInfos; }
    }

    private static IPHostEntry m_hostInfo = null;
    public static IPHostEntry HostInfo {
      get { return m_hostInfo; }
    }

    /// <summary>
    /// Set by Init from the first IPv4 address in HostInfo; it stays false when the host entry has
    /// no addresses.
    /// </summary>
    private static bool m_isHostNet_192_168_x_x = false;
    public static bool IsHostNet_192_168_x_x {
      get { return m_isHostNet_192_168_x_x; }
    }

    /// <summary>
    /// Matched against the integer value of each interface's NetworkInterfaceType; interfaces of
    /// any other type are not recorded.
    /// </summary>
    private static readonly int[] AllowedInterfaceTypes = new int[] { 6, 131, 53 };
    private const int InterfaceProprietaryVirtual = 53;

    public static void Init() {
      // GetFirstIPv4Address and GetFirstIPv6Address read this entry without a null check, so they
      // need this call to have run first.
      m_hostInfo = Dns.GetHostEntry(Dns.GetHostName());
      if (m_hostInfo != null && m_hostInfo.AddressList.Length > 0) {
        m_isHostNet_192_168_x_x = GetFirstIPv4Address().StartsWith("192.168.") ? true : false;
      }

      IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
      System.Net.NetworkInformation.NetworkInterface[] networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
      foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in networkInterfaces) {
        if (networkInterface.OperationalStatus != OperationalStatus.Up) {
          continue; // Only check interface that is up
        }
        int iNetworkInterfaceType = (int)networkInterface.NetworkInterfaceType;
        if (!AllowedInterfaceTypes.Contains(iNetworkInterfaceType)) {
          continue; // Only check allowed interfaces
        }

        IPInterfaceProperties iPInterfaceProperties = networkInterface.GetIPProperties();
        NetworkInfo netInfo = new NetworkInfo();
        netInfo.Description = networkInterface.Description;
        // Each unicast address is stored as text, with IPv4Mask also turned into dotted text,
        // which the prefix pass below splits on dots.
        foreach (IPAddressInformation addressInformation in iPInterfaceProperties.UnicastAddresses) {
          NIAddress netAddress = new NIAddress(addressInformation.Address.ToString(),
            ((UnicastIPAddressInformation)addressInformation).IPv4Mask.ToString(),
            addressInformation.Address.AddressFamily,
            addressInformation.Address.IsIPv6LinkLocal,
            PrefixOrigin.Other,
            SuffixOrigin.Other);
          try {
            netAddress.PrefixOrigin = ((UnicastIPAddressInformation)addressInformation).PrefixOrigin;
            netAddress.SuffixOrigin = ((UnicastIPAddressInformation)addressInformation).SuffixOrigin;
          } catch (NotImplementedException) {
            // Mono on Linux does not know the origins; they stay Other
          }
          netInfo.Addresses.Add(netAddress);
        }
        
        foreach (GatewayIPAddressInformation gatewayAddress in iPInterfaceProperties.GatewayAddresses) {
          netInfo.DefaultGateways.Add(gatewayAddress.Address.ToString());
        }

        // Bytes are written as two upper-case hex digits joined by colons, e.g. 0A 1B 2C 3D 4E 5F
        // gives 0A:1B:2C:3D:4E:5F; GetMacAddressString and GetByteArrMacAddress use dashes
        // instead.
        byte[] arrMac = networkInterface.GetPhysicalAddress().GetAddressBytes();
        if (arrMac != null && arrMac.Length > 0) {
          StringBuilder mac = new StringBuilder();
          foreach (byte b in arrMac) {
            if (mac.Length > 0) {
              mac.Append(":");
            }
            mac.Append(string.Format("{0:X2}", b));
          }
          netInfo.MACAddress = mac.ToString();
        }

        m_networkInfos.Add(netInfo);
      }

      foreach (NetworkInfo ni in m_networkInfos) {
        try {
          foreach (NIAddress addr in ni.Addresses) {
            if (addr.AddressFamily == AddressFamily.InterNetwork) {
              int netPartLength = 0;
              string[] maskParts = addr.SubnetMask.Split(new char[] { '.' });
              foreach (string tpt in maskParts) {
                if (tpt.Length > 0 && !tpt.StartsWith("0")) {
                  netPartLength++;
                }
              }

              if (netPartLength > 0 && netPartLength < 5) {
                string[] ipParts = addr.Address.Split(new char[] { '.' });
                for (int i = 0; i < netPartLength; i++) {
                  if (addr.LocalAddrNetPart.Length > 0) {
                    addr.LocalAddrNetPart += ".";
                  }
                  addr.LocalAddrNetPart += ipParts[i];
                }
              }
            }
          }
        } catch { }
      }
    }

    /// <summary>
    /// Parses a dash-separated MAC into 6 bytes. Null, empty text, or any count of parts other than
    /// 6 gives all zeros. Each part goes through Utility.Ut.ParseAsciiHex and then Convert.ToByte.
    /// </summary>
    public static byte[] GetByteArrMacAddress(string macAddress) {
      byte[] retval = new byte[6];
      for (int i = 0; i < 6; i++) {
        retval[i] = 0;
      }
      if (string.IsNullOrEmpty(macAddress))
        return retval;
      string[] tempMacString = macAddress.Split("-".ToCharArray());
      if (tempMacString.Length != 6) {
        return retval;
      }
      for (int i = 0; i < 6; i++) {
        retval[i] = System.Convert.ToByte(Utility.Ut.ParseAsciiHex(tempMacString[i], 0, 0));
      }
      return retval;
    }

    public static string GetMacAddressString(byte[] arr, int start) {
      // Six bytes are needed from start, so arr.Length must exceed start + 5. The output uses
      // upper-case hex joined by dashes, the form GetByteArrMacAddress splits.
      if (arr == null || arr.Length <= start + 5) {
        return "";
      }
      return string.Format(
          "{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}",
          arr[start],
          arr[start + 1],
          arr[start + 2],
          arr[start + 3],
          arr[start + 4],
          arr[start + 5]);
    }

    public static string GetIpAddressString(uint addr) {
      string retval = "";
      // Most significant byte first: 0xC0A80001 gives 192.168.0.1.
      retval = ((addr & 0xff000000) >> 24).ToString();
      retval = retval + "." + ((addr & 0x00ff0000) >> 16).ToString();
      retval = retval + "." + ((addr & 0x0000ff00) >> 8).ToString();
      retval = retval + "." + (addr & 0x000000ff).ToString();
      return retval;
    }

    public static string GetIpAddressString(byte[] arr, int start) {
      // The byte order is whatever Utility.ConvertArray.ToUInt32 applies to the four bytes at
      // start.
      return GetIpAddressString(Utility.ConvertArray.ToUInt32(arr, start));
    }

    // correctly handles IP addresses and host name/IP address port numbers
    // if invalid IP returns 0
    public static uint GetIpAddressInt(string addr) {
      // Null, empty or unparseable text returns 0, which is the same value as the address 0.0.0.0.
      if (string.IsNullOrEmpty(addr)) {
        return 0;
      }
      uint retval = 0;
      IPAddress tipAddr = null;
      try {
        int pos = addr.IndexOf(":");
        if (pos >= 0) {
          tipAddr = IPAddress.Parse(addr.Substring(0, pos));
        }
        else {
          tipAddr = IPAddress.Parse(addr);
        }
        byte[] arr = tipAddr.GetAddressBytes();
        for (int i = 0; i < arr.Length; i++) {
          retval <<= 8;
          retval |= (uint)arr[i];
        }
      }
      catch (Exception) {
        return 0;
      }

      return retval;
    }

    public static byte[] GetIpAddressByteArr(string addr) {
      // GetIpAddressInt does not throw, so invalid or empty text reaches the conversion as 0.
      uint tval = GetIpAddressInt(addr);
      return Utility.ConvertArray.ToUInt32Arr(tval, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder.Network);
    }

    public static string GetSubnetMaskString(int prefixLength) {
      if (prefixLength < 0 || prefixLength > 32) {
        return "";
      }

      uint val = 0;
      uint onebit = 0x80000000;
      for (int i = 1; i <= prefixLength; i++) {
        val |= onebit;
        onebit >>= 1;
      }

      return GetIpAddressString(val);
    }

    public static int GetPrefixLength(string subnetMask) {
      if (string.IsNullOrEmpty(subnetMask)) {
        return 0;
      }

      int[] valArr = new int[1];
      valArr[0] = (int)GetIpAddressInt(subnetMask);
      BitArray bits = new BitArray(valArr);
      int length = 0;
      for (int i = 1; i <= 32; i++) {
        if (bits.Get(i - 1)) {
          length++;
        }
      }
      return length;
    }

    // determine if the address needs enclosing brackets in case IPv6 and that there is a port present
    public static string GetFormattedIPv4IPv6Address(string address) {
      if (string.IsNullOrEmpty(address)) {
        return "";
      }

      if (address.StartsWith("[")) {
        return address;
      }

      string[] addressSplitted = address.Split(":".ToCharArray());
      if (addressSplitted != null && addressSplitted.Length > 2) {
        return "[" + address + "]";
      }

      return address;
    }

    public static string GetFirstIPv4Address() {
      // Returns the first InterNetwork entry in resolver order, or empty text if there is none.
      if (m_hostInfo.AddressList == null || m_hostInfo.AddressList.Length == 0) {
        return "";
      }

      for (int i = 0; i < m_hostInfo.AddressList.Length; i++) {
        if (m_hostInfo.AddressList[i].AddressFamily == AddressFamily.InterNetwork) {
          return m_hostInfo.AddressList[i].ToString();
        }
      }

      return "";
    }

    public static string GetFirstIPv6Address() {
      if (m_hostInfo.AddressList == null || m_hostInfo.AddressList.Length == 0) {
        return "";
      }

      for (int i = 0; i < m_hostInfo.AddressList.Length; i++) {
        if (m_hostInfo.AddressList[i].AddressFamily == AddressFamily.InterNetworkV6) {
          string val = m_hostInfo.AddressList[i].ToString();
          // The scope suffix after % is removed, e.g. fe80::1%3 becomes fe80::1.
          int pos = val.IndexOf("%");
          if (pos >= 0) {
            val = val.Substring(0, pos);
          }
          return val;
        }
      }

      return "";
    }

    /// <summary>
    /// Decodes %XX one byte at a time: each hex pair becomes the single char with that code, so
    /// a%20b gives "a b" and multi-byte UTF-8 sequences are not combined. Other chars, including
    /// '+', are copied unchanged.
    /// </summary>
    public static string DecodetUrlText(string rawUrl) {
      if (string.IsNullOrEmpty(rawUrl)) {
        return "";
      }

      System.Text.StringBuilder retval = new StringBuilder();
      System.Text.StringBuilder escapeBuffer = new StringBuilder();

      bool inEscapeMode = false;
      foreach (char c in rawUrl) {
        if (c == '%') {
          inEscapeMode = true;
          // A new % restarts the escape, so %%41 gives A.
          escapeBuffer.Clear();
        }
        else if (inEscapeMode) {
          escapeBuffer.Append(c);
          // After two chars the escape ends. If the two chars are not valid hex, both are dropped;
          // an escape cut off by the end of the text is dropped too.
          if (escapeBuffer.Length == 2) {
            inEscapeMode = false;
            try {
              retval.Append((char)byte.Parse(escapeBuffer.ToString(), System.Globalization.NumberStyles.AllowHexSpecifier));
            }
            catch { }
          }
        }
        else {
          retval.Append(c);
        }
      }

      return retval.ToString();
    }

    public static string GetNetworkAddress(string ipAddress, string subnetMask) {
      if (string.IsNullOrEmpty(ipAddress) || string.IsNullOrEmpty(subnetMask)) {
        return "";
      }
      byte[] ipBytes = IPAddress.Parse(ipAddress).GetAddressBytes();
      byte[] subnetBytes = IPAddress.Parse(subnetMask).GetAddressBytes();

      if (ipBytes.Length != subnetBytes.Length) {
        return "";
      }

      byte[] resultBytes = new byte[ipBytes.Length];
      for (int i = 0; i < ipBytes.Length; ++i) {
        resultBytes[i] = (byte)(ipBytes[i] & subnetBytes[i]);
      }

      IPAddress resultIp = new IPAddress(resultBytes);
      return resultIp.ToString();
    }

    public static bool IsValidURL(string url) {
      // Validity is decided entirely by Url.ParseUrl with both flags true.
      Url tmpUrl = new Url();
      return tmpUrl.ParseUrl(url, true, true);
    }

    public static bool IsValidIpAddress(string addr, bool disallowMulticast, bool disallowLinkLocal) {
      return IsValidIpAddress(addr, disallowMulticast, disallowLinkLocal, false, false);
    }

    public static bool IsValidIpAddress(string addr, bool disallowMulticast, bool disallowLinkLocal, bool allowPort, bool allowURL = false) {
      if (string.IsNullOrEmpty(addr))
        return false;

      // With allowURL set, any non-empty text passes without further checks.
      if (allowURL) {
        return true;
      }

      // check ip address with port number xx.xx.xx.xx:yyyy
      if (allowPort) {
        // Only a colon after the first char counts as a port separator. The port must convert to a
        // ushort (0 to 65535), and it is cut off before the dotted-quad check.
        int pos = addr.IndexOf(":");
        if (pos > 0) {
          string port = addr.Substring(pos + 1);
          if (port.Length == 0) {
            return false;
          }
          try {
            ushort xport = Convert.ToUInt16(port);
          }
          catch {
            return false;
          }
          addr = addr.Substring(0, pos);
        }
      }

      // Exactly four decimal parts are required, each 0..255; an empty part fails the Int32
      // conversion and returns false.
      string[] parts = addr.Split(new char[] { '.' });
      if (parts.Length != 4) {
        return false;
      }
      int[] vals = new int[4];
      for (int i = 0; i < 4; i++) {
        try {
          vals[i] = Convert.ToInt32(parts[i]);
        }
        catch {
          return false;
        }
        if (vals[i] < 0 || vals[i] > 255) {
          return false;
        }
      }
      // A first octet of 0 is accepted only as 0.0.0.0.
      if (vals[0] == 0) // 0.x.x.x
      {
        if (vals[1] != 0 || vals[2] != 0 || vals[3] != 0) {
          return false;
        }
      }
      // Every first octet of 224 or above is rejected, which covers 240..255 as well as 224..239.
      if (disallowMulticast && vals[0] >= 224) {
        return false;
      }
      if (disallowLinkLocal && vals[0] == 169 && vals[1] == 254) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Validates that the supplied IPv4 address is valid ( i.e. it can be parsed by System.Net.IPAddress ) and IPv4.
    /// It does NOT support ip address with port : xxx.xxx.xxx.xxx:nnnn. Use IsValidIpAddress() instead.
    /// </summary>
    /// <param name="addr">IP address without port</param>
    /// <returns></returns>
    public static bool IsValidIpAddressV4(string addr) {
      if (string.IsNullOrEmpty(addr))
        return false;

      IPAddress ipv4;
      // Text that parses to an IPv6 address returns false.
      if (IPAddress.TryParse(addr, out ipv4) && ipv4.AddressFamily == AddressFamily.InterNetwork) {
        return true;
      }

      return false;
    }

    public static bool IsValidIpAddressV6(string addr) {
      if (string.IsNullOrEmpty(addr))
        return false;

      IPAddress ipv6;
      if (IPAddress.TryParse(addr, out ipv6) && ipv6.AddressFamily == AddressFamily.InterNetworkV6) {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Validate domain name.
    /// Use this function when you need to validate that the supplied value is not an IP address ( v4 or v6 ).
    /// If not sure that the address is a domain name, you should use the IsValidURL() function.
    /// </summary>
    /// <param name="domainName"></param>
    /// <returns></returns>
    public static bool IsValidDomainName(string domainName) {
      // 255 is the limit for the whole name; each label is later limited to 63.
      if (string.IsNullOrEmpty(domainName) || domainName.Length > 255) {
        return false;
      }

      // Domain name must no contains colon, because system considers it as an IPv6
      if (domainName.Contains(":")) {
        return false;
      }

      // not only one part for domain names
      if (!domainName.Contains(".")) {
        // A single label must start with a letter and contain only letters, digits and hyphens, so
        // my-host passes and 1host fails; char.IsLetter also accepts non-ASCII letters.
        if (char.IsLetter(domainName[0]))
          return domainName.ToCharArray().All((ch) => char.IsLetterOrDigit(ch) || ch == '-');
        else
          return false;
      }

      if (Uri.CheckHostName(domainName) != UriHostNameType.Dns) {
        return false;
      }

      // Empty labels are removed first. At least two labels must remain, each at most 63 chars,
      // starting and ending with a letter or digit, with only letters, digits or hyphens.
      var parts = domainName.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

      if (parts.Length < 2 || parts.Any(p => p.Length > 63
                                          || !char.IsLetterOrDigit(p[0])
                                          || !char.IsLetterOrDigit(p[p.Length - 1])
                                          || !p.ToCharArray().All((ch) => char.IsLetterOrDigit(ch) || ch == '-'))) {
        return false;
      }

      return true;
    }

    public static bool IsValidEmailAddress(string address) {
      if (address == null || address.Length < 5)
        return false;

      int pos = address.IndexOf("@");
      // mailbox name is not empty
      if (pos < 1)
        return false;
      int atPos = pos;
      // only one @ sign
      pos = address.IndexOf("@", atPos + 1);
      if (pos > 0)
        return false;

      // has something after @ and '.' is not the last char
      pos = address.IndexOf(".", atPos + 1);
      if (pos < 0 || pos == address.Length - 1)
        return false;

      return true;
    }

    public static bool NetworkActive {
      // True once Init has recorded at least one interface.
      get { return m_networkInfos.Count > 0; }
    }

    // first interface only: if true will check if ipAddr belongs to first interface's network, else - not.
    public static bool BelongToMyNet(string ipAddr, bool firstInterfaceOnly) {
      foreach (NetworkInfo ni in m_networkInfos) {
        foreach (NIAddress addr in ni.Addresses) {
          if (addr.AddressFamily == AddressFamily.InterNetwork) {
            if (ipAddr.StartsWith(addr.LocalAddrNetPart) && (addr.LocalAddrNetPart.Length == 0 || ipAddr.Length == addr.LocalAddrNetPart.Length || ipAddr[addr.LocalAddrNetPart.Length] == '.')) {
              return true;
            }
            // Stops after the first IPv4 address met across all interfaces, whichever interface
            // holds it.
            if (firstInterfaceOnly) {
              return false;
            }
          }
        }
      }
      return false;
    }

    public static bool IsMyIpAddress(string ipAddr) {
      foreach (NetworkInfo ni in m_networkInfos) {
        foreach (NIAddress addr in ni.Addresses) {
          // Exact text comparison with the addresses Init recorded, so forms with leading zeros do
          // not match; CleanIpAddress removes such zeros.
          if (addr.Address == ipAddr) {
            return true;
          }
        }
      }
      return false;
    }

    public static bool IsIpInNetwork(string ipAddress, string network, string netmask) {
      byte[] ipAddressBytes = IPAddress.Parse(ipAddress).GetAddressBytes();
      byte[] networkBytes = IPAddress.Parse(network).GetAddressBytes();
      byte[] netmaskBytes = IPAddress.Parse(netmask).GetAddressBytes();

      if (ipAddressBytes.Length != networkBytes.Length || ipAddressBytes.Length != netmaskBytes.Length)
        return false;

      for (int i = 0; i < ipAddressBytes.Length; i++) {
        if ((ipAddressBytes[i] & netmaskBytes[i]) != (networkBytes[i] & netmaskBytes[i]))
          return false;
      }

      return true;
    }

    public static bool CleanIpAddress(ref string ip) {
      string tip = "";
      int dotsInPart = 0;
      int dotsInIp = 0;
      foreach (char c in ip) {
        // dotsInPart equal to dotsInIp means no digit has been kept yet in the current octet; each
        // kept digit raises dotsInPart until the next dot resets it.
        if (dotsInPart == dotsInIp && c == '0') {
          continue;
        }
        if (c == '.') {
          if (dotsInPart == dotsInIp) {
            tip += "0";
          }
          dotsInIp++;
          dotsInPart = dotsInIp;

        }
        else if (char.IsNumber(c)) {
          dotsInPart++;
        }
        else {
          return false;
        }
        tip += c.ToString();
      }
      if (dotsInPart == dotsInIp) {
        tip += "0";
      }
      ip = tip;
      return dotsInIp == 3;
    }

    public static string Combine(string url1, string url2) {
      if (string.IsNullOrEmpty(url1)) {
        return url2;
      }

      if (string.IsNullOrEmpty(url2)) {
        return url1;
      }

      if (url1.EndsWith("/")) {
        if (url2.StartsWith("/")) {
          return url1 + url2.Substring(1);
        }
        else {
          return url1 + url2;
        }
      }
      else {
        if (url2.StartsWith("/")) {
          return url1 + url2;
        }
        else {
          return url1 + "/" + url2;
        }
      }
    }

    // generate a MAC address based on the host given in url
    public static string GenerateMAC(string url) {
      if (string.IsNullOrEmpty(url)) {
        return "";
      }
      return GenerateMAC(new Url(url));
    }

    public static string GenerateMAC(RcppTools.Url url) {
      if (url == null) {
        return "";
      }

      // A host of fewer than four bytes gives empty text.
      byte[] urlHost = url.GetAddressBytes();
      if (urlHost == null || urlHost.Length < 4) {
        return "";
      }

      bool is_IPv4 = url.IsValidIpAddressV4;
      bool is_IPv6 = url.IsValidIpAddressV6;

      int len = urlHost.Length;

      byte[] mac = new byte[6];
      int k = 0;
      // Copies host bytes into the six slots; for IPv6, zero bytes are skipped so the first six
      // non-zero bytes are used, and unused slots stay 0.
      for (int i = 0; i < len; i++) {
        if (is_IPv4 && i >= 6) {
          break;
        }

        if (is_IPv6 && urlHost[i] == 0) {
          continue;
        }

        mac[k++] = urlHost[i];
        if (k >= 6) {
          break;
        }
      }

      if (len == 4) {
        byte[] portArr = new byte[2];
        Utility.ConvertArray.FromUInt16(ref portArr, 0, url.Port);
        for (int i = 0; i < portArr.Length; i++) {
          mac[k++] = portArr[i];
        }
      }

      return string.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}", mac[0], mac[1], mac[2], mac[3], mac[4], mac[5]);
    }
  }

  // NetUtil.BelongToMyNet called on an address text (uri.Host.BelongToMyNet()): checks the
  // networks of all interfaces, as NsDevice does.
  public static class NetUtilExtensions {
    public static bool BelongToMyNet(this string ipAddr) {
      return NetUtil.BelongToMyNet(ipAddr, false);
    }
  }
}
