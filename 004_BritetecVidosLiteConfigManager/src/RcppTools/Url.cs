/*
 * Holds a device address as separate parts (protocol, domain name, IPv4 and IPv6 address, port,
 * suffix, username and a read-only SecureString password) and rebuilds the text on demand through
 * Format, with or without credentials. ParseUrl splits text into those parts, and SetHost files
 * the host into the slot that matches its kind. Setters of the address parts go through Change,
 * which formats the credential-free URL before and after and raises changed only when the two
 * differ. Credential setters raise credentialChanged instead, and equality and hashing use the
 * credential-free ID, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Address of a device: protocol://[user[:password]@]host[:port][suffix]. ID and URL carry no
    /// credentials; SecureURL, Use and UseUnsafe give the address with them.
    /// </summary>
    public class Url : IUrl
    {
        /// <summary>
        /// The lowercase names share the values of IPv4 and IPv6, so either spelling gives the same
        /// member; DomainName is a valid DNS host name that is no IP address, and Unknown is any
        /// other text, including empty.
        /// </summary>
        public enum IPVersionEn
        {
            Unknown,
            IPv4,
            IPv6,
            DomainName,
            ipv4 = IPv4,
            ipv6 = IPv6,
        }

        public const string SCHEME_HTTP = "http";
        public const string SCHEME_HTTPS = "https";
        public const ushort HTTPS_STD_PORT = 443;

        /// <summary>Standard port of each protocol; a URL without a port gets the one of its protocol.</summary>
        public static readonly Dictionary<string, ushort> Ports = new Dictionary<string, ushort>(StringComparer.OrdinalIgnoreCase)
        {
            { "http", 80 }, { "https", HTTPS_STD_PORT }, { "rcpp", 1756 }, { "rtsp", 554 },
        };

        public delegate void ChangedEvent(string oldVal, string newVal);
        public delegate void CredentialChangedEvent();
        /// <summary>
        /// Gets the old and new credential-free URL; username or password changes never raise it.
        /// </summary>
        public event ChangedEvent changed;
        /// <summary>
        /// Raised when Username takes a different value, and on every set of Password or
        /// SecurePassword, even to the same value.
        /// </summary>
        public event CredentialChangedEvent credentialChanged;

        /// <summary>
        /// Unset text fields hold the empty string, never null, so the Length tests below need no
        /// null check.
        /// </summary>
        private string m_protocol = string.Empty;
        private string m_domain = string.Empty;
        private string m_ipV4 = string.Empty;
        private string m_ipV6 = string.Empty;
        private ushort m_port;
        private string m_suffix = string.Empty;
        private string m_username = string.Empty;
        /// <summary>
        /// Starts as an empty writable SecureString; every later set stores a read-only copy, so a
        /// caller's SecureString is never shared.
        /// </summary>
        private SecureString m_password = new SecureString();

        public Url()
        {
        }

        public Url(string url)
        {
            // The result of ParseUrl is ignored: text that does not parse leaves an empty address.
            ParseUrl(url, true);
        }

        public Url(SecureString url)
        {
            string text = null;
            // The private Use overload copies the secure text into a managed string for ParseUrl.
            Use(url, u => text = u);
            ParseUrl(text, true);
        }

        /// <summary>The scheme; null while none is set (the callers test for null).</summary>
        public string Protocol
        {
            // An empty protocol reads as null.
            get { return m_protocol.Length > 0 ? m_protocol : null; }
            set { Change(() => m_protocol = value ?? string.Empty); }
        }

        /// <summary>The host the URL names: the address of the IP version in use, else the domain name.</summary>
        public string Host
        {
            get
            {
                switch (IPVersion)
                {
                    case IPVersionEn.IPv4 when m_ipV4.Length > 0: return m_ipV4;
                    case IPVersionEn.IPv6 when m_ipV6.Length > 0: return m_ipV6;
                    default: return m_domain;
                }
            }
            set { Change(() => SetHost(value)); }
        }

        public ushort Port
        {
            get { return m_port != 0 || !Ports.TryGetValue(m_protocol, out ushort p) ? m_port : p; }
            set { Change(() => m_port = value); }
        }

        public string Suffix
        {
            get { return m_suffix; }
            set { Change(() => m_suffix = value ?? string.Empty); }
        }

        public string Username
        {
            get { return m_username; }
            set
            {
                // Null and empty count as equal here, so neither raises credentialChanged over the
                // other.
                if (m_username != (value ?? string.Empty))
                {
                    m_username = value ?? string.Empty;
                    credentialChanged?.Invoke();
                }
            }
        }

        public string Password
        {
            get
            {
                string pwd = string.Empty;
                // The unmanaged copy made by Use is zeroed afterwards; the returned string is
                // managed.
                Use(m_password, p => pwd = p);
                return pwd;
            }
            set { SecurePassword = ToSecureString(value); }
        }

        public SecureString SecurePassword
        {
            // A copy, so the caller may dispose it without affecting the stored password.
            get { return m_password.Copy(); }
            set
            {
                m_password = value != null ? value.Copy() : new SecureString();
                m_password.MakeReadOnly();
                credentialChanged?.Invoke();
            }
        }

        /// <summary>
        /// The credential gets its own copy of the password.
        /// </summary>
        public NetworkCredential Credential => new NetworkCredential(m_username, m_password.Copy());

        /// <summary>Which address Host, IpAddress and URL use; a device with both addresses can be switched.</summary>
        public IPVersionEn IPVersion
        {
            get { return m_ipVersion; }
            // Choosing a version whose slot is empty makes Host and URL fall back to the domain
            // name.
            set { Change(() => m_ipVersion = value); }
        }

        private IPVersionEn m_ipVersion;

        /// <summary>Identity of the device: the address without credentials.</summary>
        public string ID => URL;

        public string URL
        {
            // Never carries credentials, so it can serve as the ID.
            get { return Format(false); }
            set { ParseUrl(value, true); }
        }

        public SecureString SecureURL => ToSecureString(Format(true));

        /// <summary>
        /// The address in use; setting an IPv6 address (with or without brackets) sets IpAddressV6
        /// and switches to IPv6, any other value sets IpAddressV4 and switches to IPv4.
        /// </summary>
        public string IpAddress
        {
            get { return IPVersion == IPVersionEn.IPv6 ? IpAddressV6 : IpAddressV4; }
            set
            {
                // Brackets are stripped, so "[fe80::1]" is accepted; anything that is no IPv6
                // address, even a domain name, goes into the IPv4 slot.
                string v = (value ?? string.Empty).Trim().TrimStart('[').TrimEnd(']');
                if (IPAddress.TryParse(v, out IPAddress ip) && ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    IpAddressV6 = v;
                    IPVersion = IPVersionEn.IPv6;
                }
                else
                {
                    IpAddressV4 = v;
                    IPVersion = IPVersionEn.IPv4;
                }
            }
        }

        /// <summary>The IPv4 address: the one set or parsed, else the domain name resolved.</summary>
        public string IpAddressV4
        {
            // With no stored IPv4 address every read does a DNS lookup.
            get { return m_ipV4.Length > 0 ? m_ipV4 : Resolve(AddressFamily.InterNetwork); }
            // IPVersion switches to IPv4 only while it is still Unknown.
            set { Change(() => { m_ipV4 = value ?? string.Empty; if (m_ipVersion == IPVersionEn.Unknown && m_ipV4.Length > 0) m_ipVersion = IPVersionEn.IPv4; }); }
        }

        public string IpAddressV6
        {
            get { return m_ipV6.Length > 0 ? m_ipV6 : Resolve(AddressFamily.InterNetworkV6); }
            set { Change(() => { m_ipV6 = value ?? string.Empty; if (m_ipVersion == IPVersionEn.Unknown && m_ipV6.Length > 0) m_ipVersion = IPVersionEn.IPv6; }); }
        }

        public string DomainName => m_domain;

        public bool IsValidIpAddressV4 => GetIPVersion(m_ipV4) == IPVersionEn.IPv4;

        public bool IsValidIpAddressV6 => GetIPVersion(m_ipV6) == IPVersionEn.IPv6;

        public bool IsValidDomainName => GetIPVersion(m_domain) == IPVersionEn.DomainName;

        /// <summary>
        /// Counts only stored IP addresses, never a domain name.
        /// </summary>
        public bool IsValidHost => IsValidIpAddressV4 || IsValidIpAddressV6;

        /// <summary>The bytes of the address in use; null when the host is no IP address.</summary>
        public byte[] GetAddressBytes() => IPAddress.TryParse(IpAddress, out IPAddress a) ? a.GetAddressBytes() : null;

        /// <summary>
        /// new Uri throws UriFormatException for text it cannot read as an absolute URI, such as
        /// the empty URL of an unset address.
        /// </summary>
        public Uri Uri => new Uri(URL);

        /// <summary>
        /// Reads protocol://[user[:password]@]host[:port][/suffix]. With suffix false everything
        /// after the host and port is dropped; with strict true the host must be an IP address or a
        /// valid host name. Returns false, leaving the address unchanged, when the text does not parse.
        /// </summary>
        public bool ParseUrl(string url, bool suffix, bool strict = false)
        {
            // Blank text returns false before any field changes.
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }
            string rest = url.Trim();
            string protocol = string.Empty;
            int ix = rest.IndexOf("://", StringComparison.Ordinal);
            // Without "://" the protocol stays empty and all the text is read as credentials, host
            // and path.
            if (ix >= 0)
            {
                protocol = rest.Substring(0, ix).ToLowerInvariant();
                rest = rest.Substring(ix + 3);
            }
            string user = null, pwd = null;
            int slash = rest.IndexOf('/');
            // The search runs backwards from the first '/', so an '@' in the path is ignored and
            // the last '@' before it splits; "user:p@ss@host" gives the credentials "user:p@ss".
            int at = rest.LastIndexOf('@', slash < 0 ? rest.Length - 1 : slash);
            if (at >= 0)
            {
                string cred = rest.Substring(0, at);
                rest = rest.Substring(at + 1);
                // The split is at the first ':', so only the password may hold an unescaped ':';
                // both parts are percent-decoded.
                int colon = cred.IndexOf(':');
                user = Uri.UnescapeDataString(colon < 0 ? cred : cred.Substring(0, colon));
                pwd = colon < 0 ? null : Uri.UnescapeDataString(cred.Substring(colon + 1));
            }
            // Searched again because the credentials have been cut off.
            slash = rest.IndexOf('/');
            string path = slash < 0 ? string.Empty : rest.Substring(slash);
            string hostPort = slash < 0 ? rest : rest.Substring(0, slash);
            string host = hostPort;
            ushort port = 0;
            int close = hostPort.IndexOf(']');
            // After a ']' the first ':' starts the port ("[fe80::1]:8080" gives 8080); without
            // brackets only a single ':' counts, so a bare "fe80::1" stays whole as the host.
            int portColon = close >= 0 ? hostPort.IndexOf(':', close) : (hostPort.IndexOf(':') == hostPort.LastIndexOf(':') ? hostPort.IndexOf(':') : -1);
            if (portColon >= 0)
            {
                // An empty or non-numeric port, or one above 65535, fails the parse ("host:"
                // included).
                if (!ushort.TryParse(hostPort.Substring(portColon + 1), out port))
                {
                    return false;
                }
                host = hostPort.Substring(0, portColon);
            }
            host = host.Trim('[', ']');
            // Without strict, any non-empty host is accepted; text rated Unknown is stored as a
            // domain name.
            if (host.Length == 0 || (strict && GetIPVersion(host) == IPVersionEn.Unknown))
            {
                return false;
            }

            // Fields are written directly rather than through the setters, so changed fires at
            // most once and compares against this URL from before the parse.
            string old = URL;
            m_protocol = protocol;
            SetHost(host);
            m_port = port;
            // Trailing slashes are dropped: "/a/" becomes "/a", and a lone "/" becomes empty.
            m_suffix = suffix ? path.TrimEnd('/') : string.Empty;
            // Credentials change only when the text has an '@'; a user with no ':' clears the
            // password, and only the Password set raises credentialChanged.
            if (user != null)
            {
                m_username = user;
                Password = pwd ?? string.Empty;
            }
            RaiseChanged(old);
            return true;
        }

        /// <summary>This address with another protocol and port, without credentials.</summary>
        public string ToProtocol(string protocol, ushort port)
        {
            // Works on a clone, so this address and its subscribers see no change; a port of 0
            // leaves the port out.
            Url url = Clone();
            url.m_protocol = protocol;
            url.m_port = port;
            return url.URL;
        }

        public string GetIdAsFileName()
        {
            string name = ID;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name.Replace(':', '_');
        }

        /// <summary>Hands the address with its credentials to the action as plain text.</summary>
        public void Use(Action<string> action)
        {
            // The credentials are percent-escaped inside the text.
            action(Format(true));
        }

        public void UseUnsafe(Action<string> action)
        {
            action(Format(true));
        }

        public Url Clone()
        {
            // MemberwiseClone also copies the event fields, so they are cleared to keep the
            // clone's changes from reaching this instance's subscribers; the password is copied so
            // each owns its SecureString.
            Url url = (Url)MemberwiseClone();
            url.changed = null;
            url.credentialChanged = null;
            url.m_password = m_password.Copy();
            return url;
        }

        /// <summary>Equal when the IDs are equal; a string is compared with the ID.</summary>
        public override bool Equals(object obj)
        {
            if (obj is Url url)
            {
                // The ID follows the IP version in use, so the same device in its IPv4 and IPv6
                // form is not equal.
                return string.Equals(ID, url.ID, StringComparison.OrdinalIgnoreCase);
            }
            if (obj is string text)
            {
                return string.Equals(ID, text, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        /// <summary>
        /// Lowercased so IDs that differ only in case hash alike, as Equals requires.
        /// </summary>
        public override int GetHashCode() => ID.ToLowerInvariant().GetHashCode();

        public override string ToString() => URL;

        private string Format(bool withCredentials)
        {
            string host = Host;
            // With no host the result is empty, whatever protocol, port or credentials are set.
            if (host.Length == 0)
            {
                return string.Empty;
            }
            // Brackets are added only when the host in use is the stored IPv6 address.
            host = host == m_ipV6 ? "[" + host + "]" : host;
            string cred = string.Empty;
            if (withCredentials && m_username.Length > 0)
            {
                // Escaping keeps ':', '@' and '/' in credentials from breaking a later ParseUrl:
                // "admin" with "p@ss" gives "admin:p%40ss@"; an empty password leaves out the ':'
                // part.
                cred = Uri.EscapeDataString(m_username) + (m_password.Length > 0 ? ":" + Uri.EscapeDataString(Password) : string.Empty) + "@";
            }
            string protocol = m_protocol.Length > 0 ? m_protocol + "://" : string.Empty;
            // The standard port from Ports is never written out.
            string port = m_port != 0 ? ":" + m_port : string.Empty;
            return protocol + cred + host + port + m_suffix;
        }

        private void SetHost(string host)
        {
            host = host ?? string.Empty;
            // The version follows the host kind, so setting Host replaces an earlier IPVersion
            // choice.
            m_ipVersion = GetIPVersion(host);
            switch (m_ipVersion)
            {
                case IPVersionEn.IPv4: m_ipV4 = host; break;
                case IPVersionEn.IPv6: m_ipV6 = host; break;
                default: m_domain = host; m_ipV4 = m_ipV6 = string.Empty; break;
            }
        }

        private string Resolve(AddressFamily family)
        {
            if (!IsValidDomainName)
            {
                return string.Empty;
            }
            try
            {
                // The lookup blocks and returns the first address of the requested family; any
                // failure ends in the empty string.
                foreach (IPAddress a in Dns.GetHostAddresses(m_domain))
                {
                    if (a.AddressFamily == family)
                    {
                        return a.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        private static IPVersionEn GetIPVersion(string host)
        {
            if (IPAddress.TryParse(host, out IPAddress a))
            {
                return a.AddressFamily == AddressFamily.InterNetworkV6 ? IPVersionEn.IPv6 : IPVersionEn.IPv4;
            }
            // An empty host rates as Unknown.
            return Uri.CheckHostName(host) == UriHostNameType.Dns ? IPVersionEn.DomainName : IPVersionEn.Unknown;
        }

        private void Change(Action set)
        {
            // The credential-free URL is compared, so credential changes and sets that leave the
            // text the same raise nothing.
            string old = URL;
            set();
            RaiseChanged(old);
        }

        private void RaiseChanged(string old)
        {
            string now = URL;
            if (old != now)
            {
                changed?.Invoke(old, now);
            }
        }

        private static SecureString ToSecureString(string value)
        {
            SecureString s = new SecureString();
            // Null gives an empty, read-only SecureString.
            foreach (char c in value ?? string.Empty)
            {
                s.AppendChar(c);
            }
            s.MakeReadOnly();
            return s;
        }

        private static void Use(SecureString value, Action<string> action)
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                // The unmanaged copy is zeroed and freed even when the action throws; the string
                // handed to the action is a managed copy.
                ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
                action(Marshal.PtrToStringUni(ptr) ?? string.Empty);
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                }
            }
        }
    }
}
