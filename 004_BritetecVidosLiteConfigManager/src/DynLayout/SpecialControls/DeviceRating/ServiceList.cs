/*
 * Builds, for a given set of devices, a catalogue of rating entries keyed by name, plus shared
 * static tables that sort those names into display groups and give each one a translated title.
 * The constructor passes the devices to Init. Init creates every entry with its description,
 * protocols, ports, suited network type and its rating and text functions, then links each entry
 * back to the owning list. Init looks up every title in the static Translations table, so that
 * table must hold every key Init uses. Callers read entries through the public Services dictionary
 * or the typed TryGetService lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    /// <summary>
    /// Each instance holds its own Services dictionary built from the devices it was given, while
    /// the group and title tables are statics shared by all instances.
    /// </summary>
    public class ServiceList
    {
        /// <summary>
        /// These string values are the keys of Services, ServciesByGroup and Translations. Several
        /// of them are also passed to tr as the English title, so changing a value changes both the
        /// lookup key and the translated text.
        /// </summary>
        public const string HTTP = "HTTP";
        public const string HTTPS = "HTTPS";
        public const string TELNET = "TELNET";
        public const string RTSP = "RTSP";
        public const string RTSPS = "RTSPS";
        public const string RCP = "RCP";
        public const string RCPoverHTTPS = "RCPoverHTTPS";
        public const string FTP = "FTP";
        public const string SNMP = "SNMP";
        public const string ISCSI = "ISCSI";
        public const string UPNP = "UPNP";
        public const string NTPServer = "NTP Server";
        public const string Discover = "Discover";
        public const string ONVIFDiscover = "ONVIF Discover";
        public const string GBT28181 = "GB/T 28181";
        public const string ResetPassword = "Reset Password";
        public const string RTSPoverHTTPS = "RTSPoverHTTPS";
        public const string PingResponse = "Ping Response";
        public const string BruteforceProtection = "Bruteforce";
        public const string Cyphers = "CipherSuite";
        public const string ISCSITarget = "iscsiRec";
        public const string Auth8021x = "Auth802.1x";
        public const string AuthenticationMethod = "AuthModes";
        public const string Certificates = "Certificates";
        public const string ConnectionCyphers = "ConCipherSuite";

        /// <summary>
        /// These three are private but are used as keys in Services and ServciesByGroup just like
        /// the public names, so outside code can only reach these entries with the literal strings.
        /// </summary>
        const string Network = "NetworkType";
        const string PhysACC = "PhysicalAccess";
        const string UpDate = "Updates";
        public const string ConnectionServer = "ConnectionServer";
        public const string ConnectionClient = "ConnectionClient";

        /// <summary>
        /// Every title and description in this class is translated under the single "ServiceList"
        /// context.
        /// </summary>
        public static string tr(string text) =>  Translator.Translate("ServiceList", text);

        /// <summary>
        /// Returns false when the name is missing, and also when the stored entry is not a T,
        /// because the as cast then yields null; in both cases service ends up null. For example,
        /// asking for HTTP as ServiceEntry succeeds, because that key holds a ServiceEntry.
        /// </summary>
        public bool TryGetService<T>(string name, out T service) where T : class
        {
            // The out parameter is assigned first because it must have a value on every path,
            // including the early false return.
            service = default(T);
            Entry val = null;
            if (!Services.TryGetValue(name, out val))
            {
                return false;
            }
            service = (val as T);
            return service != null;
        }

        /// <summary>
        /// Init replaces this empty initial dictionary during construction. Because it is a public
        /// field, callers can still swap or edit it afterwards.
        /// </summary>
        public Dictionary<string, Entry> Services = new Dictionary<string, Entry>();
        /// <summary>
        /// All the work happens at construction: every entry is built and linked before the
        /// constructor returns.
        /// </summary>
        public ServiceList(IEnumerable<IDevice> devices)
        {
            Init(devices);
        }

        /// <summary>
        /// Every entry is built around the same devices sequence, which is passed to each
        /// constructor. Entry2 and GenericEntry entries take rating and text functions instead of
        /// protocols and ports, and Auth8021x and Network pass null as their rating function. The
        /// trailing path strings on some entries, such as "/.NetworkAdvanced", are passed through
        /// unchanged.
        /// </summary>
        private void Init(IEnumerable<IDevice> devices)
        {
            // Entries are added through the collection initializer, so a repeated key throws
            // ArgumentException, and each Translations[key] throws KeyNotFoundException if that
            // key has no title. Discover's ports come from Enumerable.Range(1757, 43), which
            // yields 43 values, 1757 through 1799, each cast to ushort. RTSPoverHTTPS and
            // RCPoverHTTPS list port 443 like HTTPS, and ISCSITarget lists 860 and 3260 like
            // ISCSI. Entries that pass an extra true use the longer ServiceEntry overload, and the
            // (string)null cast selects that overload when no path is given.
            this.Services = new Dictionary<string, Entry>()
            {
                {HTTP,new ServiceEntry(HTTP,HTTP,Translations[HTTP],devices,tr("Hypertext Transfer Protocol (HTTP)."),new[] { ProtocolType.Tcp },new ushort[]{80},SeciuritySettings.NetworkType.dedicated, RatingMethods.EnvironmentDependent)},
                {HTTPS,new ServiceEntry(HTTPS,HTTPS,Translations[HTTPS],devices,tr("Secure Hypertext Transfer Protocol (HTTPS)."),new[] { ProtocolType.Tcp },new ushort[]{443 },SeciuritySettings.NetworkType.Internet,RatingMethods.EnvironmentDependent)},
                {RTSP,new ServiceEntry(RTSP,RTSP,Translations[RTSP],devices,tr("Real Time Streaming Protocol (RTSP)."),new[] { ProtocolType.Tcp,ProtocolType.Udp},new ushort[]{554 },SeciuritySettings.NetworkType.shared,RatingMethods.EnvironmentDependent)},
                {RTSPS,new ServiceEntry(RTSPS,RTSPS,Translations[RTSPS],devices,tr("Secure Real Time Streaming Protocol (RTSPS)."),new[] { ProtocolType.Tcp,ProtocolType.Udp},new ushort[]{9554 },SeciuritySettings.NetworkType.Internet,RatingMethods.EnvironmentDependent)},
                {RTSPoverHTTPS,new ServiceEntry(RTSPoverHTTPS,RTSPoverHTTPS,Translations[RTSPoverHTTPS],devices,tr("RTP/RTSP over HTTPS. Active when HTTPS is active."),true,new[] { ProtocolType.Tcp},new ushort[]{443},SeciuritySettings.NetworkType.Internet,RatingMethods.EnvironmentDependent,(string)null)},
                {RCP,new ServiceEntry(RCP,RCP,Translations[RCP],devices,tr("MIVOTRA RCP+ (RCP plus)."),new[] { ProtocolType.Tcp },new ushort[]{ 1756 },SeciuritySettings.NetworkType.shared,RatingMethods.EnvironmentDependent)},
                {RCPoverHTTPS,new ServiceEntry(RCPoverHTTPS,RCPoverHTTPS,Translations[RCPoverHTTPS],devices,tr("MIVOTRA RCP+ (RCP plus) over HTTPS. Active when HTTPS is active."),true,new[] { ProtocolType.Tcp },new ushort[]{443 },SeciuritySettings.NetworkType.Internet,RatingMethods.EnvironmentDependent,(string)null)},
                {Discover,new ServiceEntry(Discover,Discover,Translations[Discover],devices,tr("MIVOTRA RCP+ Discovery."),new[] { ProtocolType.Udp },Enumerable.Range(1757,43).Select((int i) => (ushort)i).ToArray(),SeciuritySettings.NetworkType.dedicated,RatingMethods.SafeInPrivateNetwork)},
                {ONVIFDiscover,new ServiceEntry(ONVIFDiscover,ONVIFDiscover,Translations[ONVIFDiscover],devices,tr("ONVIF WS-Discovery via multicast."),new[] { ProtocolType.Udp },new ushort[]{3702 },SeciuritySettings.NetworkType.dedicated,RatingMethods.SafeInPrivateNetwork)},
                {UPNP,new ServiceEntry(UPNP,UPNP,Translations[UPNP],devices,tr("Universal Plug and Play Discovery."),new[] { ProtocolType.Udp },new ushort[]{1900 },SeciuritySettings.NetworkType.dedicated,RatingMethods.SafeInPrivateNetwork)},
                {TELNET,new ServiceEntry(TELNET,TELNET,Translations[TELNET],devices,tr("Virtual terminal connection."),new[] { ProtocolType.Tcp },new ushort[]{ 23 },SeciuritySettings.NetworkType.dedicated,RatingMethods.EnvironmentDependent)},
                {FTP,new ServiceEntry(FTP,FTP,Translations[FTP],devices,tr("File Transfer Protocol."),new[] { ProtocolType.Tcp },new ushort[]{ 21 },SeciuritySettings.NetworkType.dedicated,RatingMethods.EnvironmentDependent)},
                {SNMP,new ServiceEntry(SNMP,SNMP,Translations[SNMP],devices,tr("Simple Network Management Protocol (SNMP)."),new[] { ProtocolType.Tcp },new ushort[]{161,162 },SeciuritySettings.NetworkType.dedicated,RatingMethods.EnvironmentDependent)},
                {ISCSI,new ServiceEntry(ISCSI,ISCSI,Translations[ISCSI],devices,tr("Internet Small Computer Systems Interface (iSCSI)."),new[] { ProtocolType.Tcp },new ushort[]{860,3260 },SeciuritySettings.NetworkType.dedicated,RatingMethods.EnvironmentDependent)},
                {PingResponse,new ServiceEntry(PingResponse,PingResponse,Translations[PingResponse],devices,tr("Ping via Internet Control Message Protocol (ICMP)."),true,new[] { ProtocolType.Icmp},new ushort[0],SeciuritySettings.NetworkType.dedicated,RatingMethods.EnvironmentDependent,(string)null)},
                {GBT28181,new ServiceEntry(GBT28181,GBT28181,Translations[GBT28181],devices,tr("Security and protection video monitoring network system technical specification for information transport, switch and control (GB/T 28181)."),new[] { ProtocolType.Tcp},new ushort[0],SeciuritySettings.NetworkType.Internet,RatingMethods.EnvironmentDependent)},
                {NTPServer,new ServiceEntry(NTPServer,NTPServer,Translations[NTPServer],devices,tr("Network Time Protocol"),new[] { ProtocolType.Udp },new ushort[]{123 },SeciuritySettings.NetworkType.shared,RatingMethods.EnvironmentDependent)},
                {ResetPassword,new ServiceEntry(ResetPassword,ResetPassword,Translations[ResetPassword],devices,tr("Password reset service active or reset button can be pressed."),new ProtocolType[0],new ushort[0],SeciuritySettings.NetworkType.dedicated,RatingMethods.ResetPassword)},
                {ISCSITarget,new ServiceEntry(ISCSITarget,ISCSITarget,Translations[ISCSITarget],devices,tr("Recording is being stored on ISCSI Target."),true,new ProtocolType[0],new ushort[]{860,3260},
                    SeciuritySettings.NetworkType.dedicated,RatingMethods.IscsiTarget,"/.RecordingManagement")
                },
                {Auth8021x,new Entry2(Auth8021x,Auth8021x,Translations[Auth8021x],devices,tr("Extensible Authentication Protocol (EAP). May improve security in some cases eg. while using ISCSI Target."),null, TextMethods.Auth8021x,"/.NetworkAdvanced")},
                {BruteforceProtection,new Entry2(BruteforceProtection,BruteforceProtection,Translations[BruteforceProtection],devices,tr("Bruteforce protection."),RatingMethods.BruteforceProtection, TextMethods.BrutforceProtection)},
                {AuthenticationMethod,new Entry2(AuthenticationMethod,AuthenticationMethod,Translations[AuthenticationMethod],devices,tr("All cameras use secure passwords"),RatingMethods.AuthMethods,TextMethods.AuthMethods,"UserManagement")},
                {Certificates,new GenericEntry<CertificateInfo>(Certificates,Certificates,Translations[Certificates],devices,tr("All cameras are accessible via certificates only, password based accounts are disabled."),RatingMethods.Certificates,TextMethods.Certificates,"Service/Certificates")},
                {Cyphers,new Entry2(Cyphers,Cyphers,Translations[Cyphers],devices,tr("Secure connection uses state of the art cyphers (i.e. minimal TLS1.2 with Perfect Forward Secrecy)."),RatingMethods.Cyphers,TextMethods.Cyphers,"/Network/Access") },
                {Network,new Entry2(Network,Network,Translations[Network],devices,tr("Type of the network."), null,(Entry x) => SeciuritySettings.Network.ToString()) },
                {PhysACC,new GenericEntry<Info>(PhysACC,PhysACC,Translations[PhysACC],devices,tr("Physical access to cameras by worker or customers."),RatingMethods.PhysACC,(Entry si) => Text.ToYesNo(SeciuritySettings.PhysicallAccess)) },
                {UpDate,new Entry2(UpDate,UpDate,Translations[UpDate],devices,tr("Firmware of devices is being updated"),RatingMethods.UpDate,(Entry si) => Text.ToYesNo(SeciuritySettings.Updates)) },
                {ConnectionCyphers,new Entry2(ConnectionCyphers,ConnectionCyphers,Translations[ConnectionCyphers],devices,tr("Cypher suite used by connection."),RatingMethods.ConnectionCyphers,TextMethods.ConnectionCyphers)},
                { ConnectionClient, new GenericEntry<CertificateInfo>(ConnectionClient,ConnectionClient,Translations[ConnectionClient],devices,tr("All cameras are accessible via certificates only, password based accounts are disabled."),RatingMethods.Certificates,TextMethods.Certificates)},
                { ConnectionServer, new GenericEntry<CertificateInfo>(ConnectionServer,ConnectionServer,Translations[ConnectionServer],devices,tr("All cameras are accessible via certificates only, password based accounts are disabled."),RatingMethods.CertificatesWithCountCount,TextMethods.Certificates)},
            };
            // The back-links are set only after the whole dictionary exists, because the entry
            // constructors are never given the list. Any entry logic that reaches its siblings
            // through ServiceList works only after this loop.
            foreach (KeyValuePair<string, Entry> service in Services)
            {
                service.Value.ServiceList = this;
            }
        }

        /// <summary>
        /// Each of the thirty keys in Services appears in exactly one group: 9 miscellaneous, 4
        /// discovery, 3 environment, 11 services and 3 streaming. An entry added in Init but not
        /// listed here belongs to no group. The group names themselves are plain strings and are
        /// not passed through tr.
        /// </summary>
        public static Dictionary<string, string[]> ServciesByGroup = new Dictionary<string, string[]>() {
            { "Miscellaneous",  new string[] { ConnectionCyphers, ConnectionServer, ConnectionClient, BruteforceProtection, AuthenticationMethod, Auth8021x, Cyphers, Certificates, ISCSITarget }},
            { "Discovery",      new string[] { UPNP, Discover, ONVIFDiscover, PingResponse } },
            { "Environment",    new string[] { Network, PhysACC, UpDate  } },
            { "Services",       new string[] { HTTP, HTTPS, RCP, RCPoverHTTPS, TELNET, FTP, SNMP, ISCSI, GBT28181, NTPServer, ResetPassword } },
            { "Streaming",      new string[] { RTSP, RTSPS, RTSPoverHTTPS } }
        };

        /// <summary>
        /// Static initializers run before the first instance is created, so Init can index this
        /// table safely. A key added to Init must be added here too, or construction throws. The
        /// titles are translated once, when the class is first used, so these stored strings keep
        /// whatever language was active at that moment.
        /// </summary>
        public static Dictionary<string, string> Translations = new Dictionary<string, string>() {
            { HTTP,         tr (HTTP) },
            { HTTPS,        tr (HTTPS) },
            { TELNET,       tr ("Telnet") },
            { RTSP,         tr (RTSP) },
            { RTSPS,        tr (RTSPS) },
            { RCP,          tr ("RCP Plus") },
            { RCPoverHTTPS, tr ("RCP Plus over HTTPS") },
            { FTP,          tr ("FTP") },
            { SNMP,         tr ("SNMP") },
            { ISCSI,        tr ("iSCSI") },
            { UPNP,         tr ("UPnP Discovery") },
            { NTPServer,    tr (NTPServer) },
            { Discover,     tr ("RCP Plus discovery") },
            { ONVIFDiscover,tr ("ONVIF discovery") },
            { GBT28181,     tr ("GB/T 28181") },
            { ResetPassword,tr("Password reset") },
            { RTSPoverHTTPS,tr ("RTSP over HTTPS") },
            { PingResponse, tr ("Ping response") },
            { BruteforceProtection, tr("Bruteforce protection") },
            { Cyphers,      tr("Minimal excepted TLS version") },
            { ISCSITarget,  tr("Recording to ISCSI") },
            { Auth8021x,    tr("802.1x authentication") },   
            { AuthenticationMethod, tr("Authentication method") },
            { Certificates, tr("Certificate quality") },
            { ConnectionCyphers, tr("Cipher suite") },
            { ConnectionServer, tr("Server certificate") },
            { ConnectionClient, tr("Client certificate") },
            { Network, tr("Network type")},
            { PhysACC, tr("Physical access")},
            { UpDate, tr("Updates")},
        };

    }
}
