/*
 * Keeps one device's RCP+ values in a table keyed by tag code and reads most of its properties
 * from it: name, hardware and firmware strings, serial number and the HTTP and HTTPS ports. When a
 * value is missing, the getters fall back to the XML device details or the URL. The version
 * setters create the table entry if it is absent, store the string, update a cached field (the
 * mass-storage flag or the numeric firmware version) and then raise a property-changed event. The
 * before-send and after-send hook maps are static, are built once from the dependency-injection
 * service provider, and are shared by every instance. The constructor seeds the name value,
 * creates the shared callback timers and queues on the first call, subscribes to the recording
 * manager and picks an icon set from the type's feature flags.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Device class for RCP+ devices (VideoJet)
    /// </summary>
    public partial class RcppDevice : Device
    {
        /// <summary>
        /// Starting values for m_readTimeout and m_writeTimeout. ReadTimeout and WriteTimeout
        /// expose those fields and can overwrite them for each device.
        /// </summary>
        public const int DefaultReadTimeout = 5000;    // 5000
        public const int DefaultWriteTimeout = 5000;    // 5000
        public const string DefaultIP = "192.168.0.1";
        public const string InvalidAuthorizationLevel = "RcpPlus:\"Invalid auth level\""; 
        internal const int AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS = 255;
        internal const int AUTH_LEVEL_COMMAND_AUTHENTICATED = 2;
        
        // Property
        private PingProtocolEn m_pingProtocol;
        private bool m_waitForAllInitialValuesSend;

        // Member
        private object m_sid;
        private int m_loadInitialValuesLevel = -1;
        private System.Timers.Timer m_loadInitialValuesTimer;
        private bool m_hasMassStorage;
        private BiComDeviceProperties m_biComDeviceProperties;
        /// <summary>
        /// Created with the device and never replaced. The constructor subscribes to its
        /// actionStatusChanged, and HdRecordingActive asks it about streams 0 and 1.
        /// </summary>
        private readonly RecordingManager m_recordingManager = new RecordingManager();
        private bool m_loadInitialValuesOld;
        private uint m_clusterID;
        private StorageReport m_storageReport;
        private int m_biComCmdUnlockTickCount;
        private RecordingSettingsDump m_recordingSettingsDump;
        private bool m_isBackupServer;
        private int m_setConfiguredFlag;
        private string m_deviceName;
        /// <summary>
        /// Holds the low 16 bits of the firmware string parsed as hex, or 0 when that string is
        /// empty or cannot be parsed. In this code it is written only by the SWVersion setter.
        /// </summary>
        private uint m_swVersionInt;
        private int m_initialValuesRequested;
        private int m_initialValuesReceiveSucceeded;
        private int m_initialValuesReceiveFailed;
        private bool m_checkAccessOption;
        private ConfVirtualLines m_confVirtualLines = new ConfVirtualLines();
        private ushort m_cameraFrontendIDOld = 1;
        /// <summary>
        /// Starts as true and is read and written only through LoadLocalHttpPort.
        /// </summary>
        private bool m_loadLocalHttpPort = true;
        /// <summary>
        /// A cache that only ever moves to true. Once SupportLinkedDevice sets it, later calls
        /// return early, and nothing in this code sets it back to false.
        /// </summary>
        private bool m_supportLinkedDevice;
        private int m_readTimeout = DefaultReadTimeout;
        private int m_writeTimeout = DefaultWriteTimeout;
        private CameraItemCollection m_vsgCameraCollection;
        internal int LastAuthLevel;

        /// <summary>
        /// Message subscription dictionary. Keys are OpCodes, Value are a set of Subscribers.
        /// </summary>
        private readonly ConcurrentDictionary<OpCode, IMessageConsumer[]> m_messageSubscriptions = new ConcurrentDictionary<OpCode, IMessageConsumer[]>();
        /// <summary>
        /// Both subscription maps are ConcurrentDictionary instances, so single adds, lookups and
        /// removals need no extra lock.
        /// </summary>
        private readonly ConcurrentDictionary<IMessageConsumer, ISynchronizeInvoke> m_messageSync = new ConcurrentDictionary<IMessageConsumer, ISynchronizeInvoke>();

        private System.Net.NetworkCredential m_credential;

        /// <summary>
        /// These schedule and profile tables can be swapped out whole through their property
        /// setters, which store the given reference as it is.
        /// </summary>
        private Hashtable m_HDRecordProfiles = new Hashtable();
        private Hashtable m_HDRecordProfilesSecondary = new Hashtable();
        private Hashtable m_HDRecordSchedule = new Hashtable();
        private Hashtable m_HDRecordScheduleSecondary = new Hashtable();
        private Hashtable m_HDRecordHolidays = new Hashtable();
        /// <summary>
        /// Keyed by the ushort tag code, the same key the version setters use and that
        /// RcpPlusValue.TagCode supplies when an entry is added. Writers lock the table itself
        /// while they check for a key and add it.
        /// </summary>
        private readonly Hashtable m_rcpPlusValues = new Hashtable();
        private readonly Hashtable m_biComValues = new Hashtable();
        private LoadInitialValuesMode m_loadInitialValuesMode;
        private System.Timers.Timer m_pingTimer;
        private bool m_reloadWhenOnline;
        private ClusterGroupSettings m_clusterGroupSettings;
        private ConfAddRemoteDeviceCollection m_confAddRemoteDeviceCollection;
        /// <summary>
        /// Shared by all instances and translated on first use in the Name getter, so the
        /// translation call happens once per process.
        /// </summary>
        private static string NotConfigured;
        private readonly object m_rcpClientLock = new object();
        /// <summary>
        /// The initial and maximum counts are both 1, so at most one holder passes at a time.
        /// Unlike the lock object above it, it can be awaited.
        /// </summary>
        private readonly SemaphoreSlim m_rcpClientSemaphore = new SemaphoreSlim(1, 1);

        private readonly Queue<BicomCommand> m_bicomCommandQueue = new Queue<BicomCommand>();
        /// <summary>
        /// The 20 is only the starting capacity, not a limit on how many commands can be in
        /// progress.
        /// </summary>
        private readonly List<BicomCommand> m_bicomProgressList = new List<BicomCommand>(20);
        private readonly Dictionary<ushort, string> m_valueChanged = new Dictionary<ushort, string>();
        /// <summary>
        /// Translated through tr once for each instance, when the instance is constructed.
        /// </summary>
        private readonly string MSG_CameraFrontendNotAvailable = tr("Camera frontend not available");
        private uint m_pendingWriteProcesses;

        /// <summary>
        /// Read through the Client property, which creates it on demand unless the device is
        /// shutting down.
        /// </summary>
        internal RcpClient m_rcpClient;
        private AutodetectXmlCollection m_autodetectXmlCollection;
        private long m_rcpClientSubscribedMessageId;

        /// <summary>
        /// Static, so all devices share one read queue and one write queue. Both are created in the
        /// constructor together with the callback timers, at the point where m_rcpCallbackReadTimer
        /// is still null.
        /// </summary>
        private static Queue m_rcpCallbackReadQueue;
        private static Queue m_rcpCallbackWriteQueue;
        private BiComSubComponentVersion m_biComSubComponentVersion;
        public ISystemConfig SystemConfig;
        private OnvifDevice m_onvifDevice;

        /// <summary>
        /// Maps each OpCode to the one before-send hook that handles it. A hook may claim several
        /// codes, and on a duplicate the first registered hook wins while the later one is logged
        /// and ignored. Example: hook A with codes {1,2} and hook B with {2,3} give 1→A, 2→A, 3→B
        /// and one log line for code 2.
        /// </summary>
        private static IDictionary<OpCode, IRcppBeforeSendHook> RcppCommandBeforeSendHooks
        {
            get
            {
                // The map is built on first access and cached. The static field is assigned only
                // after the dictionary is fully filled, so readers get either null or the finished
                // map.
                if (s_rcppCommandBeforeSendHooks == null) {
                    var newDic = new Dictionary<OpCode, IRcppBeforeSendHook>();
                    var beforeSendHooks = GlobalState.Instance.ServiceProvider.GetServices<IRcppBeforeSendHook>();

                    if (beforeSendHooks != null) {
                        foreach (var beforeSend in beforeSendHooks) {
                            // A hook names its code as uint, which is cast to OpCode
                            // to form the key.
                            foreach (uint code in new[] { beforeSend.OpCode }) {
                                var opCode = (OpCode)code;
                                if (!newDic.ContainsKey(opCode)) {
                                    newDic.Add(opCode, beforeSend);
                                }
                                else {
                                    CmLog.Log(LoggingType.Information, $"Duplicate RcppBeforeSendHook for OpCode: {opCode}");
                                }
                            }
                        }
                    }

                    s_rcppCommandBeforeSendHooks = newDic;
                }

                return s_rcppCommandBeforeSendHooks;
            }
        }

        /// <summary>
        /// Each after-send hook names a single OpCode. Because the indexer assigns the entry, a
        /// later registration for the same code silently replaces the earlier one, the opposite of
        /// the before-send rule. Example: hooks X and Y both for code 5 leave 5→Y.
        /// </summary>
        private static IDictionary<OpCode, IRcppAfterSendHook> RcppCommandAfterSendHooks
        {
            get
            {
                if (s_rcppCommandAfterSendHooks == null) {
                    var result = new Dictionary<OpCode, IRcppAfterSendHook>();
                    var afterSendHooks = GlobalState.Instance.ServiceProvider.GetServices<IRcppAfterSendHook>();

                    if (afterSendHooks != null) {
                        foreach (var afterSend in afterSendHooks) {
                            result[(OpCode) afterSend.OpCode] = afterSend;
                        }
                    }

                    s_rcppCommandAfterSendHooks = result;
                }

                return s_rcppCommandAfterSendHooks;
            }
        }

        // Static events for device tree updates when VP has changed
        public static event SendValueChangedEvent SendValueChanged;
        public static event SendcmUnitNameChangedEvent SendcmUnitNameChanged;

        public static event SendCmUnitIPAddressChangedEvent SendCmUnitIPAddressChanged;
        public static event SendcmUnitPasswordChangedEvent SendcmUnitPasswordChanged;
        public static event SendCmMonitorNameChangedEvent SendCmMonitorNameChanged;
        public static event SendCmCameraNameChangedEvent SendCmCameraNameChanged;
        /// <summary>
        /// Instance events, raised for this device only, unlike the static tree-update events
        /// above.
        /// </summary>
        public event RcpPlusMessageReceivedEvent rcpPlusMessageReceived;
        public event RecordingManagerStatusChangedEvent recordingManagerStatusChanged;
        public event LoadAutodetectXmlResponseEvent loadAutodetectXmlResponse;
        public event Action<IDevice> subDeviceListChanged;

        public RcppDevice(
            DeviceType type,
            string name,
            Url url)
          : base(type, name, url)
        {
            m_progID = "GCA.VIP.DeviceProxy";
            // Seeds the name value without an event, whereas the Name setter raises one.
            AddRcppValue((OpCode)0x00241430u, 0, name, null, generateEvent: false);

            // The two timers, with an interval of 1, and both queues are created only while
            // m_rcpCallbackReadTimer is null. Devices constructed later reuse the existing timers,
            // handlers and queues.
            if (m_rcpCallbackReadTimer == null) {
                m_rcpCallbackReadTimer = new System.Timers.Timer(1);
                m_rcpCallbackWriteTimer = new System.Timers.Timer(1);
                m_rcpCallbackReadTimer.Elapsed += RcpCallbackReadTimerEvent;
                m_rcpCallbackWriteTimer.Elapsed += RcpCallbackWriteTimerEvent;
                m_rcpCallbackReadQueue = new Queue();
                m_rcpCallbackWriteQueue = new Queue();
            }

            m_recordingManager.actionStatusChanged += OnRecordingManagerStatusChanged;
            // A camera feature picks the PTZ or the plain camera icons; otherwise the storage
            // manager family gets the VRM icons. Any other type keeps the IconSet it already had.
            if (TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera)) {
                IconSet = TypeInfo.FeatureSet.HasFlag(DeviceFeature.PTZ) ? IconIndexSet.DomeCamera : IconIndexSet.Camera;
            }
            else if (IsStorageManagerFamily) {
                IconSet = IconIndexSet.VRM;
            }
            CreateCameras(); // create camera set
        }

        /// <summary>
        /// Every string passes through the translator with the fixed context "RcppDevice".
        /// </summary>
        protected static string tr(string text)
        {
            return Britetec.Translator.Translate("RcppDevice", text);
        }

        /// <inheritdoc />
        public override DeviceClassType DeviceClassType => DeviceClassType.Rcpp;

        /// <inheritdoc />
        public override OnvifDevice OnvifDeviceClass => m_onvifDevice;

        /// <inheritdoc />
        public override bool HasMassStorage => m_hasMassStorage;

        /// <inheritdoc />
        public override RcppDevice RcppDeviceClass => this;

        /// <inheritdoc />
        public override ITLS TLS
        {
            get
            {
                // Created lazily on first access and then reused for the life of the device.
                if (m_tls == null) {
                    m_tls = new RcpTLS(this);
                }
                return m_tls;
            }
        }

        /// <summary>
        /// Rebuilds m_deviceName from value 0x0024, element 0, with trailing NUL characters
        /// removed; for example "Cam1\0\0" becomes "Cam1". If that gives an empty string, element 1
        /// of value 0x0019 is used instead, or the empty string when 0x0019 is missing. If 0x0024
        /// is missing or has no element 0, new_name stays null, which resets m_deviceName to null
        /// and makes Name fall back to base.Name.
        /// </summary>
        private void TrySetName(bool forceEvent = false)
        {
            var oldName = this.Name;
            RcpPlusValue vp = GetDeviceValue((ushort)0x0024);
            string new_name = null;
            if (vp != null && vp.TryGetValue(0, out object _)) {
                new_name = vp.GetString(0).TrimEnd('\0');
                if (new_name.Length == 0) {
                    new_name = GetDeviceValue((ushort)0x0019)?.GetString(1).TrimEnd('\0') ?? string.Empty;
                }
            }
            //only update this.Name when the m_deviceName has changed
            if (m_deviceName != new_name) {
                m_deviceName = new_name;
            }
            // Compares the computed Name rather than m_deviceName, so a change that comes only
            // from a fallback branch of Name also raises the event. forceEvent raises it even when
            // nothing changed.
            if (oldName != this.Name || forceEvent == true) {
                SendPropertyChangedEvent(DBProperty.Name);
            }
        }

        /// <inheritdoc />
        public override string Name
        {
            // Order of choice: a non-empty m_deviceName; then base.Name, but only while
            // m_deviceName is null; then a translated "not configured" text when the URL has an ID
            // whose IPv4 address is NotConfiguredIP; then the URL ID; otherwise the empty string.
            // An empty, non-null m_deviceName skips the base.Name step.
            get
            {
                if (!string.IsNullOrEmpty(m_deviceName)) {
                    return m_deviceName;
                }
                else if (m_deviceName == null && base.Name != null) {
                    //when m_deviceName is not initialized, use unit name
                    return base.Name;
                }
                else if (!string.IsNullOrEmpty(m_url?.ID)) {
                    if (m_url.IpAddressV4 == NotConfiguredIP) {
                        if (NotConfigured == null) {
                            NotConfigured = tr("Device not configured");
                        }
                        return NotConfigured;
                    }
                    else {
                        return m_url.ID;
                    }
                }
                else {
                    return string.Empty;
                }
            }
            // Stores the value through AddRcppValue, whose event lets TrySetName take it over.
            set { AddRcppValue((OpCode)0x00241430u, 0, value, null, generateEvent: true); }
        }

        /// <inheritdoc />
        public override string HttpUrl
        {
            // A URL whose protocol already starts with "http" is returned unchanged. Otherwise the
            // result starts as http on the URL's own port, a known HTTP port replaces that, and a
            // known HTTPS port wins over both. If neither port is known and the URL port is 1756,
            // http on port 80 is used. Example: HTTP port 8080 and HTTPS port 443 give https on
            // port 443.
            get
            {
                var url = URL.URL;;
                if (URL.Protocol == null || !URL.Protocol.StartsWith("http")) {
                    url = m_url.ToProtocol("http",m_url.Port);

                    var httpPort = TryGetHttpPort();
                    if (httpPort != 0) {
                        url = m_url.ToProtocol("http", httpPort);
                    }

                    var httpsPort = TryGetHttpsPort();
                    if (httpsPort != 0) {
                        url = m_url.ToProtocol("https", httpsPort);
                    }

                    if (httpPort == 0 && httpsPort == 0 && m_url.Port == 1756) {
                        url = m_url.ToProtocol("http", 80);
                    }
                }

                return url;
            }
        }

        /// <inheritdoc />
        public override SecureString SecureHttpUrl
        {
            // Follows the same HTTP-then-HTTPS order as HttpUrl, but starts from a copy of the
            // secure URL and has no special case for port 1756.
            get
            {
                if (URL.Protocol == null || !URL.Protocol.StartsWith("http")) {
                    var url = new Url(URL.SecureURL);
                    url.Protocol = "http";

                    var httpPort = TryGetHttpPort();
                    if (httpPort != 0) {
                        url.Port = httpPort;
                    }

                    httpPort = TryGetHttpsPort();
                    if (httpPort != 0) {
                        url.Protocol = "https";
                        url.Port = httpPort;
                    }

                    return url.SecureURL;
                }

                return URL.SecureURL;
            }
        }

        /// <summary>
        /// Try to get the HTTP port from the device's RcpPlusValue,
        /// or from the xml protocol value of <see cref="XmlDeviceDetails.HttpPort"/> if <see cref="XmlDeviceDetails.HTTPPortEnabled"/> is true.
        /// </summary>
        /// <returns>
        /// The port number if found, else 0.
        /// </returns>
        internal ushort TryGetHttpPort()
        {
            // Element 0 of value 0x0954 is read as UInt16, and zero counts as unset. The XML port
            // is used only when HTTPPortEnabled is true, and 0 means neither source has a port.
            var httpPortValue = GetDeviceValue((ushort)0x0954);
            if (httpPortValue != null) {
                var httpPort = httpPortValue.GetUInt16(0);
                if (httpPort != 0) {
                    return httpPort;
                }
            }

            if (XmlDeviceDetails != null && XmlDeviceDetails.HTTPPortEnabled) {
                return XmlDeviceDetails.HttpPort; 
            }

            return 0;
        }

        /// <summary>
        /// Try to get the HTTPS port from the device's RcpPlusValue,
        /// or from the xml protocol value of <see cref="XmlDeviceDetails.HttpsPort"/> if <see cref="XmlDeviceDetails.HTTPSPortEnabled"/> is true.
        /// </summary>
        /// <returns>
        /// The port number if found, else 0.
        /// </returns>
        internal ushort TryGetHttpsPort()
        {
            // Same pattern as TryGetHttpPort, using value 0x0A0E and the HTTPS fields of the XML
            // details.
            var httpPortValue = GetDeviceValue((ushort)0x0A0E);
            if (httpPortValue != null) {
                var httpPort = httpPortValue.GetUInt16(0);
                if (httpPort != 0) {
                    return httpPort;
                }
            }

            if (XmlDeviceDetails != null && XmlDeviceDetails.HTTPSPortEnabled) {
                return XmlDeviceDetails.HttpsPort; 
            }

            return 0;
        }

        /// <inheritdoc />
        public override bool GetProtocolAndPort(ref string protocol, ref ushort port)
        {
            // When the URL is already http or https, the protocol and the port are taken from it.
            if (m_url.Protocol == "https" || m_url.Protocol == "http") {
                protocol = m_url.Protocol;
                port = m_url.Port;
                return true;
            }

            port = 0;
            protocol = "http";
            // The default is http, switched to https when the URL or the global security default
            // asks for it.
            if (URL.Protocol == "https" || CMSecurity.DefaultProtocol == "https") {
                protocol = "https";
            }

            switch (protocol) {
                case "http":
                    // For http, an HTTP port is tried first and then an HTTPS port, which also
                    // switches the protocol to https.
                    if ((port = TryGetHttpPort()) > 0) {
                        return true;
                    }

                    if ((port = TryGetHttpsPort()) > 0) {
                        protocol = "https";
                        return true;
                    }

                    break;
                case "https":
                    if ((port = TryGetHttpsPort()) > 0) {
                        return true;
                    }
                    break;
            }

            // Last ditch effort
            if ((port = TryGetHttpPort()) > 0) {
                protocol = "http";
                return true;
            }

            // No ports!
            return false;
        }

        /// <inheritdoc />
        public override string HWVersion
        {
            get
            {
                RcpPlusValue vp = GetDeviceValue((ushort)0x002E);
                if (vp != null) {
                    return vp.GetString(0);
                }
                return string.Empty;
            }
            set
            {
                RcpPlusValue vp = null;
                // The check and the Add happen under one lock because Hashtable.Add throws when
                // two setters both try to add the same key.
                lock (m_rcpPlusValues) {
                    vp = (RcpPlusValue)m_rcpPlusValues[(ushort)0x002E];
                    if (vp == null) {
                        vp = new RcpPlusValue((OpCode)0x002E1030u, this);
                        m_rcpPlusValues.Add(vp.TagCode, vp);
                    }
                }
                vp?.SetValue(0, value);

                // The hardware string is parsed by Ut.ParseAsciiHex, and the bit with value 0x2 of
                // the result sets the mass-storage flag that HasMassStorage returns.
                uint hwCof = Ut.ParseAsciiHex(value, 0, 0);
                m_hasMassStorage = (hwCof & 0x00000002) != 0;
                SendPropertyChangedEvent(DBProperty.HWVersion);
            }
        }

        /// <inheritdoc />
        public override string SWVersion
        {
            get
            {
                RcpPlusValue vp = GetDeviceValue((ushort)0x002F);
                if (vp != null && !string.IsNullOrEmpty(vp.GetString(0))) {
                    return vp.GetString(0);
                }

                return string.Empty;
            }
            set
            {
                RcpPlusValue vp = null;
                lock (m_rcpPlusValues) {
                    vp = (RcpPlusValue)m_rcpPlusValues[(ushort)0x002F];
                    if (vp == null) {
                        vp = new RcpPlusValue((OpCode)0x002F1030u, this);
                        m_rcpPlusValues.Add(vp.TagCode, vp);
                    }
                }
                vp?.SetValue(0, value);

                //Store current version as number
                if (string.IsNullOrEmpty(value)) {
                    m_swVersionInt = 0;
                }
                else {
                    try {
                        // Parsed as base 16 with only the low 16 bits kept. Example: "00012345"
                        // gives 0x12345 & 0xFFFF = 0x2345 = 9029. A format or overflow exception
                        // from Convert.ToUInt32 leaves the value at 0.
                        m_swVersionInt = Convert.ToUInt32(value, 16) & 0xFFFF;
                    }
                    catch {
                        m_swVersionInt = 0;
                    }
                }

                SendPropertyChangedEvent(DBProperty.SWVersion);
            }
        }

        /// <inheritdoc />
        public override string SWVersionHR
        {
            get
            {
                // Formatting is left to VersionTools, with the raw SWVersion string as input.
                return VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, this.SWVersion, true, true);
            }
        }

        /// <inheritdoc />
        public override uint SWVersionInt
        {
            get { return m_swVersionInt; }
        }

        /// <inheritdoc />
        public override string SerialNumber
        {
            get
            {
                // An octet-array value is turned into text by ConvertArray; any other data type is
                // read as a string from element 0. A missing value gives the empty string.
                RcpPlusValue vp = GetDeviceValue((ushort)0x0AE7);
                if (vp != null) {
                    if (vp.DataType == RcppDataType.POctet) {
                        return ConvertArray.GetDeviceSerialNumber(vp.GetByteArray(0));
                    }
                    else {
                        return vp.GetString(0);
                    }
                }
                return string.Empty;
            }
            set
            {
                /*
                REMARK:
                A VideoJet X20XF has no serial number in VSG mode, so m_rcpPlusValues remains empty.
                Nevertheless we must not override the Britetec.VidosLite.ConfigManager SerialNumber.
                */
            }
        }

        /// <inheritdoc />
        public override string GUID => GuidTools.FormatGUID(this, base.GUID, m_xmlDeviceDetails?.DeviceGuid);

        /// <summary>
        /// ConfDeviceCapabilities read from device
        /// </summary>
        internal ConfDeviceCapabilities ConfDeviceCapabilities { get; set; }

        /// <inheritdoc />
        public override int ReadTimeout { get => m_readTimeout; set { m_readTimeout = value; } }

        /// <inheritdoc />
        public override int WriteTimeout { get => m_writeTimeout; set { m_writeTimeout = value; } }

        internal BiComDeviceProperties BiComDeviceProperties => m_biComDeviceProperties;

        /// <inheritdoc />
        public override ConfigManager.Controls.DynLayout.Util.DisableConditionEnum HdRecordingActive =>
            (m_recordingManager.RecordingRunning(0) ? ConfigManager.Controls.DynLayout.Util.DisableConditionEnum.HdRecordingActive1 : 0) |
            (m_recordingManager.RecordingRunning(1) ? ConfigManager.Controls.DynLayout.Util.DisableConditionEnum.HdRecordingActive2 : 0);

        /// <inheritdoc />
        public override RecordingSettingsDump RecordingSettingsDump => m_recordingSettingsDump;

        /// <inheritdoc />
        public override Hashtable HDRecordProfiles
        {
            get
            {
                return m_HDRecordProfiles;
            }
            set
            {
                m_HDRecordProfiles = value;
            }
        }

        /// <inheritdoc />
        public override Hashtable HDRecordProfilesSecondary
        {
            get
            {
                return m_HDRecordProfilesSecondary;
            }
            set
            {
                m_HDRecordProfilesSecondary = value;
            }
        }

        /// <inheritdoc />
        public override Hashtable HDRecordSchedule
        {
            get
            {
                return m_HDRecordSchedule;
            }
            set
            {
                m_HDRecordSchedule = value;
            }
        }

        /// <inheritdoc />
        public override Hashtable HDRecordScheduleSecondary
        {
            get
            {
                return m_HDRecordScheduleSecondary;
            }
            set
            {
                m_HDRecordScheduleSecondary = value;
            }
        }

        /// <inheritdoc />
        public override Hashtable HDRecordHolidays
        {
            get
            {
                return m_HDRecordHolidays;
            }
            set
            {
                m_HDRecordHolidays = value;
            }
        }

        /// <inheritdoc />
        public override ConfAddRemoteDeviceCollection ConfAddRemoteDeviceCollection
        {
            get { return m_confAddRemoteDeviceCollection; }
        }

        /// <summary>
        /// Get the Rcpplus values.
        /// </summary>
        public Hashtable RcpPlusValues { get { return m_rcpPlusValues; }}

        /// <summary>
        /// Get the Bicom values.
        /// </summary>
        public Hashtable BiComValues { get { return m_biComValues; } }

        /// <inheritdoc />
        public override ClusterGroupSettings ClusterGroupSettings
        {
            // The lookup's return value is discarded, and the getter then returns whatever
            // m_clusterGroupSettings holds, which can still be null.
            get
            {
                if (m_clusterGroupSettings == null) {
                    GetDeviceValue((OpCode)0x09CA0C30u);
                }
                return m_clusterGroupSettings;
            }
        }

        /// <inheritdoc />
        public override uint ClusterID
        {
            get { return m_clusterID; }
            // Raises the Type property change only when the ID actually changes.
            set
            {
                if (m_clusterID != value) {
                    m_clusterID = value;
                    SendPropertyChangedEvent(DBProperty.Type);
                }
            }
        }

        /// <inheritdoc />
        public override StorageReport StorageReport
        {
            get { return m_storageReport; }
        }

        /// <inheritdoc />
        public override RecordingManager RecordingManager
        {
            get { return m_recordingManager; }
        }

        /// <inheritdoc />
        public override RcpClient Client
        {
            // The field is copied once into a local, so the null test and the returned value use
            // the same reference. CheckCreateRcppClient is called with 10 only while no client
            // exists and the device is not shut down, and the result can still be null.
            get
            {
                var client = m_rcpClient;
                if (client is null && !m_shutdown) {
                    client = CheckCreateRcppClient(10);
                }
                return client;
            }
        }
        /// <inheritdoc />
        public override bool IsStorageManagerFamily => IsStorageManagerFamilyT(m_type);

        /// <inheritdoc />
        public override bool IsTranscoder
        {
            get
            {
                // Capabilities read from the device take priority; the static feature flags of the
                // type are used only when none were read.
                return (ConfDeviceCapabilities != null) ?
                    (ConfDeviceCapabilities.DeviceType == ConfDeviceCapabilities.DeviceTypeEn.Transcoder) :
                    m_typeInfo.FeatureSet.HasFlag(DeviceFeature.Transcoder);
            }
        }

        /// <inheritdoc />
        public override int ManagedRecordingInstance
        {
            get
            {
                // Without XML details the getter reports 1 and the setter drops the value, but the
                // setter still reassigns the icon set.
                if (m_xmlDeviceDetails == null) {
                    return 1;
                }
                else {
                    return m_xmlDeviceDetails.ManagedRecordingInstance;
                }
            }
            set
            {
                if (m_xmlDeviceDetails != null) {
                    m_xmlDeviceDetails.ManagedRecordingInstance = value;
                }
                AssignIconSet();
            }
        }

        /// <inheritdoc />
        public override bool IsBackupServer
        {
            get
            {
                return m_isBackupServer;
            }
            set
            {
                // The icons and the Type change event are refreshed only when the flag really
                // flips.
                if (m_isBackupServer != value) {
                    m_isBackupServer = value;
                    AssignIconSet();
                    SendPropertyChangedEvent(DBProperty.Type);
                }
            }
        }

        /// <inheritdoc />
        public override bool Unconfigured
        {
            get
            {
                // Without XML details only the URL ID check can mark the device as unconfigured.
                if (URL.ID == NotConfiguredIP || (XmlDeviceDetails != null && !XmlDeviceDetails.FlagConfigured)) {
                    return true;
                }

                return false;
            }
        }


        public BiComSubComponentVersion BiComSubComponentVersion
        {
            get { return m_biComSubComponentVersion; }
            set { m_biComSubComponentVersion = value; }
        }

        public AutodetectXmlCollection AutodetectXmlCollection { get => m_autodetectXmlCollection; }


        /// <inheritdoc />
        public override ConfVirtualLines ConfVirtualLines { get => m_confVirtualLines; }

        /// <summary>
        /// True only when the numeric firmware value is above 1552 and DeviceTools reports image
        /// pipe features.
        /// </summary>
        public bool LoadBicomCameraFeatures { get => SWVersionInt > 1552u && DeviceTools.HasImagePipeFeatures(this); }

        public bool DeviceTypeIDsAvailable
        {
            get
            {
                // Accepts either a device value of at least 12 bytes or a non-empty DeviceTypeIDs
                // string from the XML details.
                var value = GetDeviceValue((OpCode)0x0B070C30u);
                var deviceTypeIDs = value?.GetByteArray(0);
                if (deviceTypeIDs != null && deviceTypeIDs.Length >= 12) {
                    return true;
                }
                if (XmlDeviceDetails != null && !string.IsNullOrEmpty(XmlDeviceDetails.DeviceTypeIDs)) {
                    return true;
                }
                return false;
            }
        }

        public bool LoadLocalHttpPort
        {
            get { return m_loadLocalHttpPort; }
            set { m_loadLocalHttpPort = value; }
        }

        /// <inheritdoc />
        public override bool SupportSubDevices
        {
            get
            {
                // [Devices] 1-Device suports Subdevices/Linked devices
                switch (this.Type) {
                    // These three types always support sub-devices. The four types below do so
                    // only when the numeric firmware value is at least 2384; every other type
                    // depends on linked-device support.
                    case DeviceType.ENCODER_VJT_XF:
                    case DeviceType.DECODER_VJT_XF:
                    case DeviceType.ANALOG_DUAL_IP_MATRIX:
                        return true;
                    case DeviceType.VIDEOJET_X10XF_E_WG:
                    case DeviceType.VIDEOJET_X12:
                    case DeviceType.VIDEOJET_X40XF_E_WG:
                    case DeviceType.VIDEOJET_X8000XF_E:
                        return SWVersionInt >= 2384u;
                }

                if (SupportLinkedDevice) {
                    return true;
                }
                else {
                    return m_supportLinkedDevice;
                }
            }
        }


        public override bool SupportLinkedDevice
        {
            get
            {
                // Only a positive result is cached, so each call that ends false queries the
                // capabilities and type IDs again.
                if (m_supportLinkedDevice) {
                    return true;
                }
                ConfDeviceCapabilities configCap;
                if (Capabilities.TryGetRcpp(out configCap) && configCap.LinkedDeviceSupport) {
                    m_supportLinkedDevice = true;
                }
                else {
                    GetDeviceTypeIDs(out uint vendorId, out _);
                    // A vendor ID of 111 from GetDeviceTypeIDs also marks linked-device support.
                    if (vendorId == 111u) {
                        m_supportLinkedDevice = true;
                    }
                }

                return m_supportLinkedDevice;
            }
        }

        public override bool LinkedDeviceConnected
        {
            get
            {
                if (SupportLinkedDevice) {
                    var vp = GetDeviceValue((OpCode)0x0D4A1030u);
                    if (vp != null) {
                        string ip = vp.GetString(0);
                        if (!string.IsNullOrEmpty(ip) && ip != "0.0.0.0") {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
    }
}
