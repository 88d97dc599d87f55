/*
 * Implements an ONVIF camera on top of the Device base class. Request paths of the form
 * "onvif:/Service/Operation/param" become SOAP posts that are sent one at a time through an HTTP
 * client. Each parsed reply is stored under its "Service/Operation" key, and most getters read
 * their values back from these stored XML documents. Initial loading is a staged chain:
 * GetServices (or GetCapabilities as a fallback), then date/time, device information and media
 * profiles, and the parsers fill service paths, capabilities, counts and camera names. Stream and
 * snapshot URIs, PTZ data and a timer-driven firmware upgrade use the same send path, and every
 * reply returns through OnResponse, which stores the operation, sends the next queued one and
 * fires the callbacks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Settings;
using static System.String;
using System.Text.RegularExpressions;
using static Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.OnvifSettingsDeviceSystemDateAndTime;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DateTime2;
using Timer = System.Timers.Timer;



namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Shared state: m_onvifOperation holds the latest reply for each operation key and is locked
    /// on every access. m_loadInitialValuesTask carries the stage, the outstanding paths and the
    /// parsed counts of the initial load between asynchronous callbacks.
    /// </summary>
    public class OnvifDevice : Device
    {
        /// <summary>
        /// WS-Security credentials, rebuilt from m_usernameInfo in InitHttpClient. CreateHeader
        /// uses them only while HTTP digest authentication is switched off.
        /// </summary>
        private UsernameToken m_usernameToken;
        /// <summary>
        /// Created lazily by NotifyDeviceIsOnline. PingTimerEvent disables it on each tick, so
        /// every enable yields at most one tick.
        /// </summary>
        private Timer m_pingTimer;
        /// <summary>
        /// Values stored in OnvifOperation.RequestStatus. 0 means no outcome has been recorded and
        /// 200 means a successful reply; other values are HTTP status codes, or -1 for a failure
        /// with no reply document.
        /// </summary>
        public class RequestStatusEn
        {
            public const int None = 0;
            public const int Successful = 200;
        }
        /// <summary>
        /// Queue built from one request list. RequestAsyncPriv removes and sends the first entry,
        /// and the rest travel in HttpClientUserTag.Pending until OnResponse sends the next one, so
        /// the operations of a list go out strictly one after another.
        /// </summary>
        protected class OnvifOperations : List<OnvifOperation>
        {
        }
        /// <summary>
        /// One SOAP call. Params holds every DeviceValueRequest merged into it; after the reply it
        /// also holds the parsed document, status and error text, and becomes the stored entry for
        /// its key in m_onvifOperation.
        /// </summary>
        public class OnvifOperation
        {
            public string Name = "";
            public ServiceEn Service;
            public List<DeviceValueRequest> m_params = new List<DeviceValueRequest>();
            /// <summary>
            /// Key such as "Device/GetDeviceInformation", used in m_onvifOperation and as the path
            /// stem after "onvif:/" in request paths.
            /// </summary>
            public string ServiceOperationString => Service + @"/" + Name;
            public List<DeviceValueRequest> Params => m_params;
            /// <summary>
            /// Filled by OnResponse from the SOAP fault or transport error, or later by
            /// SendValueResponseEvents from the stored reply; an empty string means no error.
            /// </summary>
            public string ErrorMessage = "";
            public XmlDocument XmlDocResponse = null;
            public int RequestStatus = 0;
            /// <summary>
            /// Set by OnResponse when a failing reply carried a WWW-Authenticate Digest challenge.
            /// LoadInitialValuesValueReceived then does not switch to WS-Security for a failed
            /// GetServices.
            /// </summary>
            public bool WWWAuthenticateDigest = false;
            /// <summary>
            /// The type is taken from the name prefix. "GetProfiles" gives Get;
            /// "SetSystemFactoryDefault", "CreateX" or "DeleteX" give Set; "SystemReboot" or
            /// "StartFirmwareUpgrade" give Other. Only Get operations have values read from the
            /// reply, and only Set operations are blocked by the disable-set setting.
            /// </summary>
            public OperationTypeEn OperationType
            {
                get
                {
                    if(Name.StartsWith("Get"))
                    {
                        return OperationTypeEn.Get;
                    }
                    if(Name.StartsWith("Set") || Name.StartsWith("Modify") || Name.StartsWith("Add") || Name.StartsWith("Create") || Name.StartsWith("Delete"))
                    {
                        return OperationTypeEn.Set;
                    }
                    return OperationTypeEn.Other;
                }
            }
            /// <summary>
            /// First child of Envelope/Body, which is the operation's response element (or Fault
            /// element). It is null while no document has been parsed.
            /// </summary>
            public XmlNode Response
            {
                get
                {
                    XmlNode rsp = OnvifTools.GetNode(XmlDocResponse?.ChildNodes,"Envelope/Body")?.FirstChild;
                    return rsp;
                }
            }
            public OnvifOperation(IDevice device, ServiceEn service, string name, string value)
            {
                Service = service;
                Name = name;
                m_params.Add(new DeviceValueRequest(null, value, null));
            }
            /// <summary>
            /// Used by CreateOnvifSettingsRequestTask for the first request of an operation; later
            /// requests with the same operation name are appended to Params.
            /// </summary>
            public OnvifOperation(IDevice device, ServiceEn service, string name, DeviceValueRequest request)
            {
                Service = service;
                Name = name;
                m_params.Add(request);
            }
            public void Dispose()
            {
            }
            /// <summary>
            /// Gives the same node as Response but walks the tree by LocalName, so namespace
            /// prefixes on Envelope and Body do not matter; null when no document is stored.
            /// </summary>
            public XmlNode GetResponse()
            {
                if(XmlDocResponse == null)
                {
                    return null;
                }
                foreach(XmlNode node in XmlDocResponse.ChildNodes)
                {
                    if(node.LocalName == @"Envelope")
                    {
                        foreach(XmlNode subnode in node.ChildNodes)
                        {
                            if(subnode.LocalName == @"Body")
                            {
                                return subnode.FirstChild;
                            }
                        }
                    }
                }
                return null;
            }
            /// <summary>
            /// Returns the part of the request path after "onvif:/Service/Operation/". Example: key
            /// "Device/GetDeviceInformation" has 27 characters and the path
            /// "onvif:/Device/GetDeviceInformation/Model" has 40. Since 40 &gt; 27+7+1, the
            /// substring from index 35 gives "Model".
            /// </summary>
            public string GetParam(DeviceValueRequest req)
            {
                // A path no longer than the prefix plus its trailing slash names no parameter, so
                // the whole operation is meant and "" is returned.
                if(req.Path.Length <= ServiceOperationString.Length + (7 /* "onvif:/".Length */) + 1)
                {
                    return "";
                }
                return req.Path.Substring(ServiceOperationString.Length + (8 /* ("onvif:/" + "/").Length */));
            }
        }
        /// <summary>
        /// Ordered name/value pairs for the request body, turned into XML by OnvifRulesCollection.
        /// GetOnvifOperationParamValue and SetGetStreamSnapshotUri read them back. Duplicate names
        /// are allowed because it is a plain list.
        /// </summary>
        public class OnvifOperationAttachment : List<StringPairObject>, DeviceValueRequest.IAttachment
        {
            public OnvifOperationAttachment()
            {}
            public OnvifOperationAttachment(string nodeName, string value)
            {
                Add(new StringPairObject(nodeName, value));
            }
            public void Add(string name, string value)
            {
                Add(new StringPairObject(name, value));
            }
        }
        /// <summary>
        /// Sent with each HTTP request as the user token. From it OnResponse gets the operation,
        /// the queue still to send and the service address used for logging.
        /// </summary>
        protected class HttpClientUserTag
        {
            public OnvifOperations Pending;
            public OnvifOperation Operation;
            public string XAddr = "";
            public HttpClientUserTag(OnvifOperations pending, OnvifOperation operation, string xAddr)
            {
                Pending = pending;
                Operation = operation;
                XAddr = xAddr;
            }
        }
        /// <summary>
        /// Bookkeeping for the staged initial load. ValuesToLoad holds the request paths of the
        /// current stage that are still outstanding. The count fields and camera lists gather
        /// parser results until CreateDeviceCapabilityFromInitialValues and CheckSyncCameras
        /// consume them at the end.
        /// </summary>
        public class LoadInitialValuesTask
        {
            public HashSet<string> ValuesToLoad = new HashSet<string>();
            public int ReceiveSucceeded = 0;
            private int ReceiveFailed = 0;
            /// <summary>
            /// None means idle, so a new load may start. S1 means the services or capabilities
            /// request is out, S2 means date/time, device information and profiles are out, and End
            /// means everything arrived and the load is finishing.
            /// </summary>
            public enum StageEn
            {
                None = 0,
                S1 = 1,
                S2 = 2,
                End = 3
            }
            public StageEn Stage = StageEn.None;
            public int VideoOutputCount = 0;
            public int AudioInputCount = 0;
            public int AudioOutputCount = 0;
            public int DigitalInputCount = 0;
            public int DigitalOutputCount = 0;
            public Dictionary<int, string> CameraName = new Dictionary<int, string>();
            public List<SectionVideo> Cameras = new List<SectionVideo>();
            /// <summary>
            /// Only paths that are still outstanding are counted, so a duplicate or unexpected
            /// reply is ignored and each request counts once at most.
            /// </summary>
            public void SetValueReceived(string path, bool error)
            {
                if(ValuesToLoad.Contains(path))
                {
                    ValuesToLoad.Remove(path);
                    if(error)
                    {
                        ReceiveFailed++;
                    }
                    else
                    {
                        ReceiveSucceeded++;
                    }
                }
            }
            public enum Status
            {
                Running,
                Done,
                Failed
            }
            /// <summary>
            /// Done when nothing is outstanding and nothing failed, and Failed when nothing is
            /// outstanding but something failed. Running is returned while any path is outstanding,
            /// even if failures already occurred.
            /// </summary>
            public Status CheckLoad()
            {
                if(ValuesToLoad.Count == 0 && ReceiveFailed == 0)
                {
                    return Status.Done;
                }
                if(ValuesToLoad.Count == 0 && ReceiveFailed > 0)
                {
                    return Status.Failed;
                }
                return Status.Running;
            }
            /// <summary>
            /// Keeps the stage, counts and camera data; LoadInitialValuesNextStep calls it between
            /// stages so the success and failure counters cover one stage only.
            /// </summary>
            public void ClearCounters()
            {
                ValuesToLoad.Clear();
                ReceiveSucceeded = 0;
                ReceiveFailed = 0;
            }
            /// <summary>
            /// Returns to StageEn.None, which LoadInitialValues requires before it starts a new
            /// chain, and drops the cameras collected so far.
            /// </summary>
            public void Reset()
            {
                Stage = StageEn.None;
                ClearCounters();
                CameraName.Clear();
                Cameras.Clear();
            }
        }
        /// <summary>
        /// Stages run GetStartFirmwareUpgrade, then UploadDelay (timer), UploadingFirmware and
        /// DownTime (timer), ending in Completed; Error is set when the upload fails.
        /// </summary>
        public class FirmwareUpgradeTask
        {
            public enum StageEn
            {
                None,
                GetStartFirmwareUpgrade,
                UploadDelay,
                UploadingFirmware,
                DownTime,
                Completed,
                Error
            }
            public StageEn Stage = StageEn.None;
            public string FileName = "";
            public string UploadUri = "";
            /// <summary>
            /// UploadDelay and ExpectedDownTime are seconds; the timer code multiplies them by 1000
            /// for the interval in milliseconds.
            /// </summary>
            public int UploadDelay = 0;
            public int ExpectedDownTime = 0;
            /// <summary>
            /// Incremented by every Reset and sent as the upload's user token. OnResponse and
            /// FirmwareUpgradeHttpClient_operationFinished drop progress and completion whose token
            /// differs, so replies from an upload started before a reset have no effect.
            /// </summary>
            private uint m_requestID = 0;
            public uint RequestID => m_requestID;
            public void Reset()
            {
                Stage = StageEn.None;
                FileName = "";
                UploadUri = "";
                UploadDelay = 0;
                ExpectedDownTime = 0;
                m_requestID++;
            }
        }
        /// <summary>
        /// Filled by ParseGetProfiles in the order of the device's reply; the first entry serves as
        /// the default profile in the snapshot, stream and PTZ helpers.
        /// </summary>
        public class OnvifMediaProfiles : List<OnvifMediaProfile>
        {
            /// <summary>
            /// Returns null when no profile has that token.
            /// </summary>
            public OnvifMediaProfile Get(string profileToken)
            {
                return this.FirstOrDefault(p => p.Token == profileToken);
            }
            public List<OCNameToken> GetProfiles()
            {
                List<OCNameToken> profiles = new List<OCNameToken>();
                foreach(OnvifMediaProfile profile in this)
                {
                    profiles.Add(new OCNameToken(profile.Name, profile.Token));
                }
                return profiles;
            }
            /// <summary>
            /// Distinct non-empty source tokens in profile order; two profiles built on the same
            /// source give a single token.
            /// </summary>
            public List<string> GetVideoSourceSourceToken()
            {
                List<string> tokens = new List<string>();
                foreach(OnvifMediaProfile profile in this)
                {
                    if(!IsNullOrEmpty(profile.VideoSource.SourceToken) && !tokens.Contains(profile.VideoSource.SourceToken))
                    {
                        tokens.Add(profile.VideoSource.SourceToken);
                    }
                }
                return tokens;
            }
        }
        /// <summary>
        /// PTZToken is the PTZ configuration token (used for GetConfigurationOptions) and
        /// PTZNodeToken the PTZ node (used for GetNode and controllers). Both stay null when the
        /// profile has no PTZ part.
        /// </summary>
        public class OnvifMediaProfile
        {
            public string PTZToken;
            public string PTZNodeToken;
            public string Token = "";
            public string Name = "";
            public MPVideoSource VideoSource = new MPVideoSource();
            public OnvifMediaProfile(string token)
            {
                Token = token;
            }
        }
        public class MPVideoSource
        {
            public string Token = "";
            public string Name = "";
            public string SourceToken = "";
        }
        /// <summary>
        /// Translates UI text under the "OnvifDevice" context; also used for the generated camera
        /// names.
        /// </summary>
        protected static string tr(string text)
        {
            return Britetec.Translator.Translate("OnvifDevice", text);
        }
        public override DeviceClassType DeviceClassType
        {
            get
            {
                return DeviceClassType.Onvif;
            }
        }
        public override OnvifDevice OnvifDeviceClass
        {
            get
            {
                return this;
            }
        }
        /// <summary>
        /// Built lazily from the device only while Camera has entries; otherwise it stays null
        /// until CreateDeviceCapabilityFromInitialValues assigns one at the end of a load.
        /// </summary>
        public override ConfCapabilityList DeviceCapability
        {
            get
            {
                if(m_deviceCapability == null && Camera.Count() > 0)
                {
                    m_deviceCapability = new ConfCapabilityList(this);
                }
                return m_deviceCapability;
            }
        }
        /// <summary>
        /// Read from the stored GetDeviceInformation reply, so it is empty until that reply
        /// arrives; assigned values are discarded.
        /// </summary>
        public override string HWVersion
        {
            get
            {
                return GetOnvifValue("onvif:/Device/GetDeviceInformation/HardwareId");
            }
            set
            {
            }
        }
        /// <summary>
        /// Assigned values are discarded and only a property-changed event is raised;
        /// ParseOnvifDeviceInformation assigns "" just to trigger that event after new device
        /// information arrives.
        /// </summary>
        public override string SWVersion
        {
            get
            {
                return GetOnvifValue("onvif:/Device/GetDeviceInformation/FirmwareVersion");
            }
            set
            {
                SendPropertyChangedEvent(DBProperty.SWVersion);
            }
        }
        /// <summary>
        /// Only a real change is written and synchronised through SCUtil, so assigning the same
        /// name repeatedly does nothing.
        /// </summary>
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                if(base.Name != value)
                {
                    base.Name = value;
                    SCUtil.SynchronizeVDBDeviceName(this);
                }
            }
        }
        private string m_model;
        /// <summary>
        /// Returns the model recorded by SetTypeDetails once device information was parsed,
        /// otherwise the base type string.
        /// </summary>
        public override string TypeStringOEM
        {
            get
            {
                if(IsNullOrEmpty(m_model))
                {
                    return base.TypeStringOEM;
                }
                return m_model;
            }
        }
        public override string SerialNumber
        {
            get
            {
                return GetOnvifValue("onvif:/Device/GetDeviceInformation/SerialNumber");
            }
            set
            {
            }
        }
        private static Regex s_macAddressRegex = new Regex(@"^[a-fA-F0-9]{12}$");
        /// <summary>
        /// Falls back to the serial number when no MAC is known. Letters and digits are kept and,
        /// if exactly 12 hex characters remain, they are joined in pairs with '-'. Example:
        /// "00:1A-2B 3C4D5E" becomes "001A2B3C4D5E" and then "00-1A-2B-3C-4D-5E". Other lengths or
        /// non-hex letters leave the empty MAC unchanged.
        /// </summary>
        public override string MacAddress
        {
            get
            {
                string mac = base.MacAddress;
                if(IsNullOrEmpty(mac))
                {
                    string serialNumber = new string(SerialNumber.Where(c => char.IsLetterOrDigit(c)).ToArray());
                    if(s_macAddressRegex.Match(serialNumber).Success)
                    {
                        mac = string.Join(@"-", Enumerable.Range(0, (serialNumber.Length) / 2).Select(i => serialNumber.Substring(i * 2, 2)));
                    }
                }
                return mac;
            }
            set
            {
                base.MacAddress = value;
            }
        }
        private string m_manufacturer = "";
        /// <summary>
        /// Prefers the normalised name stored by SetTypeDetails, then the raw value from the stored
        /// reply. When both are empty and the device name equals one fixed name, that name is
        /// returned.
        /// </summary>
        public string Manufacturer
        {
            get
            {
                if(!IsNullOrEmpty(m_manufacturer))
                {
                    return m_manufacturer;
                }
                string man = GetOnvifValue("onvif:/Device/GetDeviceInformation/Manufacturer");
                if(IsNullOrEmpty(man) && Name == "Ixdalin")
                {
                    return "Ixdalin";
                }
                return man;
            }
        }
        /// <summary>
        /// OnResponse sets it when a SetNetworkInterfaces or SetHostnameFromDHCP reply contains
        /// "true".
        /// </summary>
        public override bool RebootNeeded
        {
            get
            {
                return m_rebootNeeded;
            }
            set
            {
                m_rebootNeeded = value;
            }
        }
        public OnvifDeviceInfo OnvifDeviceInfo
        {
            get
            {
                return m_onvifDeviceInfo;
            }
        }
        /// <summary>
        /// True means credentials are left to the HTTP client and no WS-Security header is written.
        /// Every full load that was not started by the fallback sets it back to true; it is cleared
        /// by the GetServices fallback or by a Security capability that lacks HttpDigest.
        /// </summary>
        public bool AuthHttpDigest
        {
            get
            {
                return m_authHttpDigest;
            }
        }
        public OnvifServiceCapabilities ServiceCapabilities
        {
            get
            {
                return m_onvifServiceCapabilities;
            }
        }
        public UsernameInfo UsernameInfo
        {
            get
            {
                return m_usernameInfo;
            }
        }
        public OnvifEventManager EventManager
        {
            get
            {
                return m_eventManager;
            }
        }
        /// <summary>
        /// A setting can force Media (v1) or Media2. Otherwise Media2 is preferred when the device
        /// listed it, then Media, else None. The result depends on m_deviceServicePathByService, so
        /// it can change once GetServices or GetCapabilities has been parsed.
        /// </summary>
        public ServiceEn ServiceVersionMedia
        {
            get
            {
                switch(Settings.Settings.OnvifServiceVersionMedia)
                {
                    case SMServiceVersionEn.v1:
                        return ServiceEn.Media;
                    case SMServiceVersionEn.v2:
                        return ServiceEn.Media2;
                    default:
                        if(ServiceAvailable(ServiceEn.Media2))
                        {
                            return ServiceEn.Media2;
                        }
                        if(ServiceAvailable(ServiceEn.Media))
                        {
                            return ServiceEn.Media;
                        }
                        return ServiceEn.None;
                }
            }
        }
        public enum OperationTypeEn
        {
            Get,
            Set,
            Other
        }
        private OnvifDeviceInfo m_onvifDeviceInfo = new OnvifDeviceInfo();
        private bool m_rebootNeeded;
        private bool m_authHttpDigest = true;
        /// <summary>
        /// Stays -1 until DeviceIO capabilities report AudioSources; ParseOnvifMediaProfiles
        /// derives the audio input count from profiles only while it is still -1.
        /// </summary>
        private int m_audioSourcesCount = -1;
        /// <summary>
        /// The PTZ caches are keyed by configuration token (options), node token (nodes and
        /// controllers) and media profile token (presets); entries are filled by the response
        /// handlers below.
        /// </summary>
        private Dictionary<string, OnvifPtzConfigurationOptions> m_ptzConfOptions = new Dictionary<string, OnvifPtzConfigurationOptions>();
        private Dictionary<string, OnvifPtzNode> m_ptzNodes = new Dictionary<string, OnvifPtzNode>();
        private Dictionary<string, List<OnvifPtzPreset>> m_ptzPresets = new Dictionary<string, List<OnvifPtzPreset>>();
        private Dictionary<string, CameraController> m_ptzController = new Dictionary<string, CameraController>();
        private OnvifMediaProfiles m_mediaProfiles = new OnvifMediaProfiles();
        /// <summary>
        /// Snapshot URIs are keyed by profile token and stream URIs by "profileToken:protocol", the
        /// same key format that GetStreamUrl builds.
        /// </summary>
        private Dictionary<string, string> m_snapshotUri = new Dictionary<string, string>();
        private Dictionary<string, string> m_streamUri = new Dictionary<string, string>();
        /// <summary>
        /// Public fields with no writer in this class.
        /// </summary>
        public string SystemBackupUri;
        public string SystemRestoreUploadUri;
        /// <summary>
        /// Maps a service to the path part of its XAddr after the host. The presence of a key is
        /// what ServiceAvailable tests, and GetServiceXAddr uses the value to build request URLs.
        /// </summary>
        private ConcurrentDictionary<ServiceEn, string> m_deviceServicePathByService = new ConcurrentDictionary<ServiceEn, string>();
        /// <summary>
        /// Latest operation per ServiceOperationString, replaced on every reply, so readers always
        /// see the most recent reply for that key.
        /// </summary>
        private Dictionary<string, OnvifOperation> m_onvifOperation = new Dictionary<string, OnvifOperation>();
        private LoadInitialValuesTask m_loadInitialValuesTask = new LoadInitialValuesTask();

        /// <summary>
        /// Set by the GetServices fallback so the next load asks GetCapabilities instead; reset at
        /// the start of each full load that is not self-triggered.
        /// </summary>
        private bool m_useCapabilities = false;
        private OnvifServiceCapabilities m_onvifServiceCapabilities;
        /// <summary>
        /// Cleared when a GetSystemDateAndTime reply arrives and rebuilt lazily by GetDateTime.
        /// </summary>
        private DateTimeContainer m_dateTime = null;

        private Timer m_firmwareUpgradeTimer;
        private FirmwareUpgradeTask m_firmwareUpgradeTask = new FirmwareUpgradeTask();

        /// <summary>
        /// Marks the load started by the GetServices fallback, so LoadInitialValues keeps the
        /// fallback flags instead of restoring the defaults.
        /// </summary>
        private bool m_selfTriggeredLoadInitialValues = false;
        /// <summary>
        /// Server header of the first reply that had headers; it is read once per device object.
        /// </summary>
        private string m_httpHeaderServer = null;
        private OnvifEventManager m_eventManager;
        /// <summary>
        /// m_usernameInfo must exist before InitHttpClient, because InitHttpClient builds the
        /// username token from it.
        /// </summary>
        public OnvifDevice(DeviceType type, string name, Url url)
        : base(type, name, url)
        {
            IconSet = IconIndexSet.Camera;
            m_progID = @"GCA.RTSP.DeviceProxy";
            m_usernameInfo = new UsernameInfo(URL.Username, URL.SecurePassword);
            m_onvifServiceCapabilities = new OnvifServiceCapabilities(this);
            m_eventManager = new OnvifEventManager(this);
            InitHttpClient();
        }
        /// <summary>
        /// Stops the ping timer and disposes the event manager before the base class releases its
        /// resources.
        /// </summary>
        public override void Dispose()
        {
            if(m_pingTimer != null)
            {
                m_pingTimer.Stop();
            }
            m_eventManager.Dispose();
            base.Dispose();
        }
        /// <summary>
        /// The token is rebuilt together with the client, so a reconnect picks up the current
        /// credentials.
        /// </summary>
        protected override void InitHttpClient()
        {
            base.InitHttpClient();
            m_usernameToken = new UsernameToken(m_usernameInfo, null);
        }
        public override void Reconnect()
        {
            base.Reconnect();
            InitHttpClient();
        }
        /// <summary>
        /// Callbacks created here get DeviceManager.SynchronizingObject as sync object and the
        /// optional tag, which the handlers read back from ValueOptions.Tag.
        /// </summary>
        private VOOnvif GetValueOptions(Device.ValueResponseEvent callback, object tag = null)
        {
            return new VOOnvif(DeviceManager.SynchronizingObject, callback, tag);
        }
        public override void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, ISynchronizeInvoke sync = null)
        {
            LoadInitialValues(mode, sync, null);
        }
        /// <summary>
        /// Starts or joins the staged load. A shut-down device does nothing. A call within 1000 ms
        /// of the previous start only raises the received event: a second call 300 ms after the
        /// first sends no requests. Domain names are resolved in the background to refresh the
        /// stored addresses. The response action is invoked when this chain ends.
        /// </summary>
        public void LoadInitialValues(LoadInitialValuesMode mode, ISynchronizeInvoke sync, Action response)
        {
            if(m_shutdown)
            {
                return;
            }
            // The throttle is based on m_lastInitialValuesLoaded, which the GetServices fallback
            // backdates by one minute so its restart always passes.
            if((DateTime.UtcNow - m_lastInitialValuesLoaded).TotalMilliseconds < 1000)
            {
                SendInitialValuesReceivedEvent(response);
                return;
            }
            m_lastInitialValuesLoaded = DateTime.UtcNow;
            if(m_httpClient == null)
            {
                InitHttpClient();
            }
            if(URL.IsValidDomainName)
            {
                Nslookup nslookup = new Nslookup();
                // For each resolved address the IPv4 and IPv6 fields are overwritten, so the last
                // address of each family wins; a failed lookup changes nothing.
                nslookup.result = (s, l) =>
                {
                    if(s && l != null && l.Count > 0)
                    {
                        foreach(IPAddress ip in l)
                        {
                            switch(ip.AddressFamily)
                            {
                                case System.Net.Sockets.AddressFamily.InterNetwork:
                                    URL.IpAddressV4 = ip.ToString();
                                    break;
                                case System.Net.Sockets.AddressFamily.InterNetworkV6:
                                    URL.IpAddressV6 = ip.ToString();
                                    break;
                            }
                        }
                    }
                };
                nslookup.GetHostAddresses(URL.DomainName);
            }
            // MissingValuesOnly does nothing more once a load has completed, apart from raising
            // the event.
            if(mode == LoadInitialValuesMode.MissingValuesOnly
                && m_initialValuesState == InitialValuesState.Complete)
            {
                SendInitialValuesReceivedEvent(response);
                return;
            }
            // A caller-started full load restores digest authentication and GetServices; the
            // fallback's own restart keeps them off and clears the marker for the next call.
            if(mode == LoadInitialValuesMode.All)
            {
                if(!m_selfTriggeredLoadInitialValues)
                {
                    m_authHttpDigest = true;
                    m_useCapabilities = false;
                }
                m_selfTriggeredLoadInitialValues = false;
            }
            // The state becomes Loading even when a chain is already running; such a call then
            // returns without sending anything, and the running chain finishes the load.
            m_initialValuesState = InitialValuesState.Loading;
            if(m_loadInitialValuesTask.Stage != LoadInitialValuesTask.StageEn.None)
            {
                return;
            }
            List<DeviceValueRequest> requestList = new List<DeviceValueRequest>();
            // GetServices is sent with IncludeCapability true, so each service entry carries a
            // Capabilities element that ParseOnvifDeviceServices reads.
            if(m_useCapabilities)
            {
                requestList.Add(new DeviceValueRequest(
                    @"onvif:/Device/GetCapabilities",
                    new VOOnvif(sync, LoadInitialValuesValueReceived, response)
                ));
            }
            else
            {
                requestList.Add(new DeviceValueRequest(
                    @"onvif:/Device/GetServices",
                    new OnvifOperationAttachment(@"IncludeCapability", @"true"),
                    new VOOnvif(sync, LoadInitialValuesValueReceived, response)
                ));
            }
            // Paths are registered before sending, so the reply handler finds them in ValuesToLoad
            // even if a reply arrives quickly.
            lock(m_loadInitialValuesTask)
            {
                m_loadInitialValuesTask.ValuesToLoad.Clear();
                foreach(DeviceValueRequest item in requestList)
                {
                    m_loadInitialValuesTask.ValuesToLoad.Add(item.Path);
                }
                m_loadInitialValuesTask.Stage = LoadInitialValuesTask.StageEn.S1;
            }
            RequestAsync(requestList);
        }
        /// <summary>
        /// Advances the load after a stage completed. If no MAC is known yet, the ARP table is
        /// consulted for the device address first.
        /// </summary>
        private void LoadInitialValuesNextStep(ValueOptions vo)
        {
            if(string.IsNullOrEmpty(MacAddress))
            {
                string macAddress = @"";
                if(ArpTable.GetMAC(URL.IpAddress, out macAddress))
                {
                    MacAddress = macAddress;
                }
            }
            lock(m_loadInitialValuesTask)
            {
                m_loadInitialValuesTask.ClearCounters();
            }
            // S1 moves to S2 and sends date/time, device information and profiles. S2 moves to End
            // and calls CheckLoadInitialValues again, which then sees End and completes the load.
            switch(m_loadInitialValuesTask.Stage)
            {
                case LoadInitialValuesTask.StageEn.S1:
                    {
                        List<DeviceValueRequest> requestList = new List<DeviceValueRequest>();
                        lock(m_loadInitialValuesTask)
                        {
                            m_loadInitialValuesTask.Stage = LoadInitialValuesTask.StageEn.S2;
                        }
                        requestList.Add(new DeviceValueRequest(
                            @"onvif:/Device/GetSystemDateAndTime",
                            new VOOnvif(vo.Sync, LoadInitialValuesValueReceived, vo.Tag)
                        ));
                        requestList.Add(new DeviceValueRequest(
                            @"onvif:/Device/GetDeviceInformation",
                            new VOOnvif(vo.Sync, LoadInitialValuesValueReceived, vo.Tag)
                        ));
                        // With no media service known, no profiles are requested, so the load
                        // completes without cameras.
                        if(ServiceVersionMedia == ServiceEn.Media2)
                        {
                            requestList.Add(new DeviceValueRequest(
                                @"onvif:/Media2/GetProfiles",
                                new OnvifOperationAttachment(@"Type", @"All"),
                                new VOOnvif(vo.Sync, LoadInitialValuesValueReceived, vo.Tag)
                            ));
                        }
                        else if(ServiceVersionMedia == ServiceEn.Media)
                        {
                            requestList.Add(new DeviceValueRequest(
                                @"onvif:/Media/GetProfiles",
                                new VOOnvif(vo.Sync, LoadInitialValuesValueReceived, vo.Tag)
                            ));
                        }
                        // As in stage S1, the new paths replace the outstanding set before
                        // anything is sent.
                        lock(m_loadInitialValuesTask)
                        {
                            m_loadInitialValuesTask.ValuesToLoad.Clear();
                            foreach(DeviceValueRequest item in requestList)
                            {
                                m_loadInitialValuesTask.ValuesToLoad.Add(item.Path);
                            }
                        }
                        RequestAsync(requestList);
                    }
                    break;
                case LoadInitialValuesTask.StageEn.S2:
                    lock(m_loadInitialValuesTask)
                    {
                        m_loadInitialValuesTask.Stage = LoadInitialValuesTask.StageEn.End;
                    }
                    CheckLoadInitialValues(vo);
                    break;
            }
        }
        /// <summary>
        /// Callback for every load request; id is the request path. On success the stored reply for
        /// that path is parsed and the path is counted as received; on failure it decides between
        /// the WS-Security fallback and counting a failure. Both paths end in
        /// CheckLoadInitialValues unless a restart happened.
        /// </summary>
        private void LoadInitialValuesValueReceived(string id, object val, ValueOptions vo)
        {
            if(!vo.Error && string.IsNullOrEmpty(vo.ErrorMessage))
            {
                switch(id)
                {
                    case @"onvif:/Device/GetServices":
                        ParseOnvifDeviceServices();
                        break;
                    case @"onvif:/Device/GetCapabilities":
                        ParseOnvifDeviceCapabilities();
                        break;
                    case @"onvif:/Device/GetDeviceInformation":
                        ParseOnvifDeviceInformation();
                        break;
                    // The MAC is taken from the reply's HwAddress. The IPv6 address is written
                    // with the URL-change handler disabled, so OnUrlChanged does not start another
                    // load.
                    case @"onvif:/Device/GetNetworkInterfaces":
                        string mac = GetOnvifValue("onvif:/Device/GetNetworkInterfaces/NetworkInterfaces/Info/HwAddress");
                        if(mac.Length > 0)
                        {
                            MacAddress = mac;
                        }
                        string ipAddrV6 = "";
                        string ipAddrSetType = "";
                        if(OnvifTools.GetAnyIPv6Address(this, ref ipAddrV6, ref ipAddrSetType))
                        {
                            if(ipAddrV6.Length > 0)
                            {
                                m_onUrlChangedEventHandlerEnabled = false;
                                URL.IpAddressV6 = ipAddrV6;
                                m_onUrlChangedEventHandlerEnabled = true;
                            }
                        }
                        break;
                    case @"onvif:/Device/GetNetworkProtocols":
                        ParseOnvifDeviceNetworkProtocols();
                        break;
                    case @"onvif:/Media2/GetProfiles":
                    case @"onvif:/Media/GetProfiles":
                        ParseOnvifMediaProfiles();
                        break;
                    // Clearing the cache makes GetDateTime parse the new reply on its next call.
                    case @"onvif:/Device/GetSystemDateAndTime":
                        m_dateTime = null;
                        break;
                }
                m_loadInitialValuesTask.SetValueReceived(id, false);
            }
            else
            {
                // Status -1, 400, 401, 404 or 500, or any failure of GetServices, marks a retry.
                bool retry = false;
                switch(vo.Status)
                {
                    case -1:
                    case 400:
                    case 401:
                    case 404:
                    case 500:
                        retry = true;
                        break;
                    default:
                        if(id == @"onvif:/Device/GetServices")
                        {
                            retry = true;
                        }
                        break;
                }
                // The fallback runs only for a failed GetServices, only once (not in capabilities
                // mode) and only if the reply did not ask for Digest. Example: GetServices fails
                // with 401 and no Digest challenge, so WS-Security headers and GetCapabilities are
                // used and the load restarts; with a Digest challenge the path counts as failed
                // and the load ends Failed.
                if(vo is VOOnvif && retry
                    && id == @"onvif:/Device/GetServices" && !m_useCapabilities
                    && !((vo as VOOnvif).Operation.WWWAuthenticateDigest))
                {
                    m_authHttpDigest = false;
                    m_useCapabilities = true;
                    lock(m_loadInitialValuesTask)
                    {
                        m_loadInitialValuesTask.Reset();
                    }
                    // Backdating by one minute lets the restart pass the 1000 ms throttle in
                    // LoadInitialValues.
                    m_lastInitialValuesLoaded = DateTime.UtcNow.Subtract(new TimeSpan(0,1,0));
                    m_selfTriggeredLoadInitialValues = true;
                    // The caller's Action travels on in vo.Tag, so it fires when the restarted
                    // chain ends.
                    LoadInitialValues(LoadInitialValuesMode.All, vo.Sync, vo.Tag as Action);
                    return;
                }
                m_loadInitialValuesTask.SetValueReceived(id, true);
            }
            CheckLoadInitialValues(vo);
        }
        /// <summary>
        /// Done before End advances to the next stage. Done at End marks the load complete, sets
        /// Authenticated, builds capabilities, resets the task and raises the event. Failed reports
        /// Failed if anything in the current stage succeeded, otherwise NotAvailable. Running waits
        /// for more replies.
        /// </summary>
        private void CheckLoadInitialValues(ValueOptions vo)
        {
            LoadInitialValuesTask.Status st = m_loadInitialValuesTask.CheckLoad();
            switch(st)
            {
                case LoadInitialValuesTask.Status.Done:
                    if(m_loadInitialValuesTask.Stage != LoadInitialValuesTask.StageEn.End)
                    {
                        LoadInitialValuesNextStep(vo);
                        break;
                    }
                    m_initialValuesState = InitialValuesState.Complete;
                    Status = DeviceStatus.Authenticated;
                    FinishLoadInitialValues();
                    lock(m_loadInitialValuesTask)
                    {
                        m_loadInitialValuesTask.Reset();
                    }
                    SendInitialValuesReceivedEvent(vo.Tag as Action);
                    break;
                case LoadInitialValuesTask.Status.Failed:
                    lock(m_loadInitialValuesTask)
                    {
                        // ReceiveSucceeded covers the current stage only, because ClearCounters
                        // runs at every stage change.
                        m_initialValuesState = m_loadInitialValuesTask.ReceiveSucceeded > 0 ? InitialValuesState.Failed : InitialValuesState.NotAvailable;
                        m_loadInitialValuesTask.Reset();
                    }
                    SendInitialValuesReceivedEvent(vo.Tag as Action);
                    break;
            }
        }
        /// <summary>
        /// The capability list is built first, then the cameras are synchronised with the names
        /// gathered from the profiles.
        /// </summary>
        private void FinishLoadInitialValues()
        {
            CreateDeviceCapabilityFromInitialValues();
            CheckSyncCameras(m_loadInitialValuesTask.CameraName);
        }
        /// <summary>
        /// The caller's action runs before the base event.
        /// </summary>
        private void SendInitialValuesReceivedEvent(Action task)
        {
            if(task != null)
            {
                task.Invoke();
            }
            base.SendInitialValuesReceivedEvent();
        }
        /// <summary>
        /// Returns at once. Grouping into operations and sending happen on a thread-pool thread.
        /// </summary>
        public override void RequestAsync(IEnumerable<DeviceValueRequest> requestList)
        {
            ThreadPool.QueueUserWorkItem((s) =>
            {
                RequestAsyncPriv(CreateOnvifSettingsRequestTask(requestList));
            });
        }
        /// <summary>
        /// Sends only the first queued operation and leaves the rest in the user tag for
        /// OnResponse. Invalid URL, missing client, disabled set operation, fake replies and caught
        /// send errors are all reported through OnHttpClientOperationFinishedThread, so the queue
        /// keeps advancing.
        /// </summary>
        private void RequestAsyncPriv(OnvifOperations operations)
        {
            // Anything not starting with "http" is treated as an invalid device URL.
            bool urlFormalCheck = (m_url.URL.Length > 0 && m_url.URL.StartsWith("http"));
            OnvifOperation operation = operations != null ? operations.FirstOrDefault() : null;
            if(operation == null)
            {
                return;
            }
            operations.Remove(operation);
            string errstr = null;
            if(!urlFormalCheck)
            {
                errstr = "OnvifDevice.RequestAsync: Invalid URL " + m_url.URL;
            }
            if(!IsNullOrEmpty(errstr))
            {
                Log(errstr);
                OnHttpClientOperationFinishedThread(
                    new AdvHttpClientResponse(
                        GetDeviceURI()
                        , errstr
                        , new HttpClientUserTag(operations, operation, "")
                        , false
                        , null
                        , null
                    )
                );
                return;
            }

            // The stored credentials are compared with the URL. A changed username or password
            // triggers Reconnect, which rebuilds the client and the username token before this
            // request is built.
            bool doReconnect = false;
            if(m_usernameInfo.Username != URL.Username)
            {
                m_usernameInfo.Username = URL.Username;
                doReconnect = true;
            }
            string pwd1 = "";
            string pwd2 = "";
            SecureStringTools.UseUnsafe(m_usernameInfo.Password, p => pwd1 = p);
            SecureStringTools.UseUnsafe(URL.SecurePassword, p => pwd2 = p);
            if(pwd1 != pwd2)
            {
                m_usernameInfo.Password = URL.SecurePassword;
                doReconnect = true;
            }
            if(doReconnect)
            {
                Reconnect();
            }

            // The first request's options decide the HTTP client, the XAddr override and the extra
            // header and namespace content for the whole operation.
            ValueOptions vo = operation.Params.Count > 0 ? operation.Params[0].ValueOptions : null;
            // A local copy is taken because Reconnect may replace m_httpClient.
            IAdvHttpClient httpClient = m_httpClient;
            if(vo is VOOnvif)
            {
                if((vo as VOOnvif).HttpClient != null)
                {
                    httpClient = (vo as VOOnvif).HttpClient;
                }
            }
            if(httpClient == null)
            {
                OnHttpClientOperationFinishedThread(
                    new AdvHttpClientResponse(
                        GetDeviceURI()
                        , "OnvifDevice.RequestAsync: No HTTP client"
                        , new HttpClientUserTag(operations, operation, "")
                        , false
                        , null
                        , null
                    )
                );
                return;
            }
            
            String postXmlData = CreatePostXmlData(operation, vo);
            
            string baseUrl = GetDeviceURI();
            
            // Joined with a single slash: a base URL ending in "/" plus "/onvif/device_service"
            // drops one of the two slashes.
            string xAddr = GetServiceXAddr(operation.Service, vo);
            string requestUrl = "";
            if(baseUrl.EndsWith("/") && xAddr.StartsWith("/"))
            {
                requestUrl = baseUrl + xAddr.Substring(1);
            }
            else
            {
                requestUrl = baseUrl + xAddr;
            }

            // With OnvifDisableSetOperations, Set-type operations are answered locally with an
            // error and never reach the device.
            bool onvifDisableSetOperations = Settings.Settings.OnvifDisableSetOperations && operation.OperationType == OperationTypeEn.Set;
            if(!onvifDisableSetOperations)
            {
                try
                {
                    LogXmlItem(operation.ServiceOperationString, xAddr, OnvifTools.GetFormattedXmlString(postXmlData), true);
                    // Fake replies are read from "<Name>Response.xml" in the configured folder; if
                    // the file is missing, the response carries no stream.
                    if(Settings.Settings.OnvifFakeOperationsAvailable && Settings.Settings.OnvifFakeOperations.Contains(operation.Name))
                    {
                        AdvHttpClientResponse r = new AdvHttpClientResponse(
                            requestUrl,
                            "",
                            new HttpClientUserTag(operations, operation, xAddr),
                            false,
                            httpClient
                        );
                        string fakeOpName = Settings.Settings.OnvifFakeOperationsPath + @"\" + operation.Name + @"Response.xml";
                        if(System.IO.File.Exists(fakeOpName))
                        {
                            r.Stream = new System.IO.FileStream(fakeOpName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        }
                        OnHttpClientOperationFinishedThread(r);
                    }
                    else
                    {
                        // The client calls OnResponse when the post completes; the tag carries the
                        // operation and the remaining queue.
                        httpClient.SendAsync( // Post request
                            requestUrl,
                            new StringContent(postXmlData, Encoding.UTF8, "application/soap+xml"),
                            OnResponse,
                            new HttpClientUserTag(operations, operation, xAddr)
                        );
                    }
                }
                catch(ArgumentNullException e)
                {
                    Log(@"OnvifDevice.RequestAsync: " + e.Message);
                    OnHttpClientOperationFinishedThread(
                    new AdvHttpClientResponse(
                            GetDeviceURI(),
                            @"OnvifDevice.RequestAsync: " + e.Message,
                            new HttpClientUserTag(operations, operation, xAddr),
                            false,
                            httpClient
                        )
                    );
                    return;
                }
                catch(WebException e)
                {
                    Log(@"OnvifDevice.RequestAsync: " + e.Message);
                    OnHttpClientOperationFinishedThread(
                        new AdvHttpClientResponse(
                            GetDeviceURI(),
                            @"OnvifDevice.RequestAsync: " + e.Message,
                            new HttpClientUserTag(operations, operation, xAddr),
                            false,
                            httpClient
                        )
                    );
                }
            }
            else
            {
                OnHttpClientOperationFinishedThread(
                    new AdvHttpClientResponse(
                        requestUrl,
                        @"OnvifDevice.RequestAsync: Set operations disabled",
                        new HttpClientUserTag(operations, operation, xAddr),
                        false,
                        httpClient
                    )
                );
            }
            // Logged on every path, including local failures, using the first request's options if
            // present.
            LogNet(LoggingType.REQUEST, requestUrl, operation, "", "",
                operation.Params.Count > 0 ? operation.Params[0].ValueOptions : new ValueOptions());
        }
        /// <summary>
        /// The case label is the bitwise OR of two flags, so only a Type equal to exactly that
        /// combination returns "Onvif".
        /// </summary>
        public override string GetHwSwKey()
        {
            switch(Type)
            {
                case DeviceType.Unknown | DeviceType.Class_Onvif:
                    return @"Onvif";
            }
            return @"";
        }
        /// <summary>
        /// Base for every SOAP request URL and for the URL passed to logging.
        /// </summary>
        public string GetDeviceURI()
        {
            return m_url.URL;
        }
        /// <summary>
        /// With device details, a URL is returned only if the requested port is enabled and above
        /// zero, and the port is written only when it differs from the scheme's default; otherwise
        /// the result is empty. Without details, the default port of the scheme is used.
        /// </summary>
        public string GetDeviceHttpURI(bool secure)
        {
            if(XmlDeviceDetails != null)
            {
                if(secure)
                {
                    if(XmlDeviceDetails.HTTPSPortEnabled && XmlDeviceDetails.HttpsPort > 0)
                    {
                        Url newUrl = new Url(URL.SecureURL);
                        newUrl.Protocol = @"https";
                        if(XmlDeviceDetails.HttpsPort != Url.Ports[@"https"])
                        {
                            newUrl.Port = XmlDeviceDetails.HttpsPort;
                        }
                        return newUrl.URL;
                    }
                }
                else
                {
                    if(XmlDeviceDetails.HTTPPortEnabled && XmlDeviceDetails.HttpPort > 0)
                    {
                        Url newUrl = new Url(URL.SecureURL);
                        newUrl.Protocol = @"http";
                        if(XmlDeviceDetails.HttpPort != Url.Ports[@"http"])
                        {
                            newUrl.Port = XmlDeviceDetails.HttpPort;
                        }
                        return newUrl.URL;
                    }
                }
            }
            else
            {
                Url newUrl = new Url(URL.SecureURL);
                if(secure)
                {
                    newUrl.Protocol = @"https";
                    newUrl.Port = Url.Ports[@"https"];
                }
                else
                {
                    newUrl.Protocol = @"http";
                    newUrl.Port = Url.Ports[@"http"];
                }
                return newUrl.URL;
            }
            return String.Empty;
        }
        /// <summary>
        /// The precedence is the UrlPath override in the options, then the path learned from
        /// GetServices or GetCapabilities, then "/onvif/device_service", which serves the first
        /// GetServices before anything is known.
        /// </summary>
        public string GetServiceXAddr(ServiceEn service, ValueOptions vo)
        {
            if(vo is VOOnvif && !IsNullOrEmpty((vo as VOOnvif).UrlPath))
            {
                return (vo as VOOnvif).UrlPath;
            }
            if(m_deviceServicePathByService.TryGetValue(service, out var servicePath))
            {
                return servicePath;
            }
            return @"/onvif/device_service";
        }
        /// <summary>
        /// Copies the key/operation pairs under the lock; the operation objects themselves are
        /// shared with the live map.
        /// </summary>
        public Dictionary<string, OnvifOperation> GetCopyOfOnvifOperationList()
        {
            Dictionary<string, OnvifOperation> copy = new Dictionary<string, OnvifOperation>();
            lock(m_onvifOperation)
            {
                foreach(KeyValuePair<string, OnvifOperation> op in m_onvifOperation)
                {
                    copy.Add(op.Key, op.Value);
                }
            }
            return copy;
        }
        public OnvifOperation GetOnvifOperation(string serviceOperationString)
        {
            return GetOnvifOperation(serviceOperationString, true);
        }
        /// <summary>
        /// With the conversion flag, the key goes through ConvertSetToGetServiceOperationString so
        /// a Set key finds the stored Get reply. Returns null when nothing is stored.
        /// </summary>
        public OnvifOperation GetOnvifOperation(string serviceOperationString, bool convertSetToGetPrefix)
        {
            OnvifOperation operation = null;
            lock(m_onvifOperation)
            {
                if(convertSetToGetPrefix)
                {
                    if(!m_onvifOperation.TryGetValue(OnvifTools.ConvertSetToGetServiceOperationString(serviceOperationString), out operation))
                    {
                        return null;
                    }
                }
                else
                {
                    if(!m_onvifOperation.TryGetValue(serviceOperationString, out operation))
                    {
                        return null;
                    }
                }
            }
            return operation;
        }
        /// <summary>
        /// When asked, an "onvif:/" prefix (7 characters) is removed, so both request paths and
        /// plain keys are accepted.
        /// </summary>
        public XmlNode GetServiceOperationNode(string serviceOperationString, bool removeProtocolPrefix = false, bool convertSetToGetPrefix = true)
        {
            if(removeProtocolPrefix && serviceOperationString.StartsWith(@"onvif:/"))
            {
                serviceOperationString = serviceOperationString.Substring(7);
            }
            OnvifOperation operation = GetOnvifOperation(serviceOperationString, convertSetToGetPrefix);
            if(operation == null)
            {
                return null;
            }
            return operation.Response;
        }
        /// <summary>
        /// Splits a full request path into service, method and parameter path; an unparsable path
        /// or a missing reply gives "".
        /// </summary>
        public string GetOnvifValue(string path)
        {
            string service = "";
            string method = "";
            string _params = "";
            if(!OnvifTools.ParseOnvifPath(path, out service, out method, out _params))
            {
                return "";
            }
            return GetOnvifValue(service + @"/" + method, _params);
        }
        public string GetOnvifValue(string serviceOperationString, string _params)
        {
            OnvifOperation operation = GetOnvifOperation(serviceOperationString);
            if(operation == null)
            {
                return "";
            }
            return OnvifTools.GetValue(operation.Response, _params);
        }
        /// <summary>
        /// Returns a parameter that was sent, not one that was received. It expects the first
        /// request's attachment to be an OnvifOperationAttachment or null, and the first pair with
        /// that name wins.
        /// </summary>
        public string GetOnvifOperationParamValue(string serviceOperationString, string _param)
        {
            OnvifOperation operation = GetOnvifOperation(serviceOperationString);
            if(operation == null)
            {
                return "";
            }
            if(operation.Params.Count == 0)
            {
                return "";
            }
            OnvifOperationAttachment attachment = (OnvifOperationAttachment)operation.Params[0].Attachment;
            if(attachment == null)
            {
                return "";
            }
            foreach(StringPairObject parms in attachment)
            {
                if(parms.Name == _param)
                {
                    return parms.Value;
                }
            }
            return "";
        }
        /// <summary>
        /// Uses the first media profile. When no snapshot URI is cached, LoadSnapshotUri runs and
        /// the calling thread waits on the task until the callback sets a result; a cached URI is
        /// returned at once. Either way the URI passes through GetNatUrl.
        /// </summary>
        public override string GetSnapshotURL(int videoInput, string quality = @"", bool vcd = true)
        {
            OnvifMediaProfile profile = m_mediaProfiles.FirstOrDefault();
            if(profile == null)
            {
                return string.Empty;
            }
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();
            if(!m_snapshotUri.Any())
            {
                LoadSnapshotUri(success =>
                {
                    string uri = string.Empty;
                    if(success && m_snapshotUri.TryGetValue(profile.Token, out var snapshotUri))
                    {
                        Url natUrl = GetNatUrl(snapshotUri);
                        uri = natUrl.URL;
                    }
                    tcs.TrySetResult(uri);
                }, vo =>
                {
                    vo.NoSync();
                });
            }
            else
            {
                if(m_snapshotUri.TryGetValue(profile.Token, out var snapshotUri))
                {
                    Url natUrl = GetNatUrl(snapshotUri);
                    tcs.TrySetResult(natUrl.URL);
                }
                else
                {
                    tcs.TrySetResult(string.Empty);
                }
            }
            return tcs.Task.Result;
        }
        /// <summary>
        /// Reads only the cache filled by LoadStreamUri; a missing entry gives GetNatUrl(null),
        /// which is null.
        /// </summary>
        public Url GetStreamUrl()
        {
            OnvifMediaProfile profile = m_mediaProfiles.FirstOrDefault();
            if(profile == null)
            {
                return null;
            }
            return GetStreamUrl(profile.Token, DefaultStreamUriProtocol);
        }
        public Url GetStreamUrl(string profileToken, string protocol)
        {
            if(IsNullOrEmpty(profileToken))
            {
                OnvifMediaProfile profile = m_mediaProfiles.FirstOrDefault();
                if(profile == null)
                {
                    return null;
                }
                profileToken = profile.Token;
            }
            // Example key: token "Profile_1" with no protocol given on Media2 becomes
            // "Profile_1:RtspOverHttp".
            m_streamUri.TryGetValue(profileToken + @":" + (IsNullOrEmpty(protocol) ? DefaultStreamUriProtocol : protocol), out var streamUri);
            return GetNatUrl(streamUri);
        }
        /// <summary>
        /// A non-empty setting other than "default" wins. Otherwise Media2 uses "RtspOverHttp" and
        /// Media (v1) uses "HTTP&amp;RTP-Unicast", the protocol&amp;stream form that
        /// SetGetStreamSnapshotUri rebuilds from the request XML, so cache keys match.
        /// </summary>
        public string DefaultStreamUriProtocol
        {
            get
            {
                string profile = "";
                if(ServiceVersionMedia == ServiceEn.Media2)
                {
                    profile = Settings.Settings.MonitorOnvifProtocolMedia2;
                    if(!IsNullOrEmpty(profile) && profile != "default")
                    {
                        return profile;
                    }
                    return "RtspOverHttp";
                }
                profile = Settings.Settings.MonitorOnvifProtocolMedia1;
                if(!IsNullOrEmpty(profile) && profile != "default")
                {
                    return profile;
                }
                return @"HTTP&RTP-Unicast";
            }
        }
        // https://www.onvif.org/ver10/device/wsdl/devicemgmt.wsdl#op.GetMediaProfiles
        public OnvifMediaProfiles MediaProfiles
        {
            // ParseGetProfiles rebuilds this list whenever a GetProfiles reply is dispatched.
            get
            {
                return m_mediaProfiles;
            }
        }
        /// <summary>
        /// Returns an empty list only when the RTSPStreaming capability is literally "false"; a
        /// missing capability does not block. TCP variants need RTP_RTSP_TCP "true". Media2 always
        /// offers RTSP over HTTP and unicast, and multicast only with RTPMulticast.
        /// </summary>
        public List<StringPairObject> GetStreamProtocols()
        {
            List<StringPairObject> protocols = new List<StringPairObject>();
            if(ServiceCapabilities.Get(@"Media.Streaming.RTSPStreaming") == @"false")
            {
                return protocols;
            }
            bool enableTcp = ServiceCapabilities.Get(@"Media.Streaming.RTP_RTSP_TCP") == @"true";
            if(ServiceVersionMedia == ServiceEn.Media2)
            {
                protocols.Add(new StringPairObject(StreamUriParams.Media2.RtspOverHttp.Name, StreamUriParams.Media2.RtspOverHttp.Protocol));
                protocols.Add(new StringPairObject(StreamUriParams.Media2.RtspUnicast.Name, StreamUriParams.Media2.RtspUnicast.Protocol));
                if(ServiceCapabilities.Get(@"Media.Streaming.RTPMulticast") == @"true")
                {
                    protocols.Add(new StringPairObject(StreamUriParams.Media2.RtspMulticast.Name, StreamUriParams.Media2.RtspMulticast.Protocol));
                }
                if(enableTcp)
                {
                    protocols.Add(new StringPairObject(StreamUriParams.Media2.RTSP.Name, StreamUriParams.Media2.RTSP.Protocol));
                }
            }
            else
            {
                protocols.Add(new StringPairObject(StreamUriParams.Media.RTP_RTSP_HTTP_TCP_Unicast.Name, StreamUriParams.Media.RTP_RTSP_HTTP_TCP_Unicast.ProtocolAndStream));
                if(enableTcp)
                {
                    protocols.Add(new StringPairObject(StreamUriParams.Media.RTP_RTSP_TCP_Unicast.Name, StreamUriParams.Media.RTP_RTSP_TCP_Unicast.ProtocolAndStream));
                }
                protocols.Add(new StringPairObject(StreamUriParams.Media.RTP_UDP_Unicast.Name, StreamUriParams.Media.RTP_UDP_Unicast.ProtocolAndStream));
                protocols.Add(new StringPairObject(StreamUriParams.Media.RTP_RTSP_HTTP_TCP_Multicast.Name, StreamUriParams.Media.RTP_RTSP_HTTP_TCP_Multicast.ProtocolAndStream));
                if(enableTcp)
                {
                    protocols.Add(new StringPairObject(StreamUriParams.Media.RTP_RTSP_TCP_Multicast.Name, StreamUriParams.Media.RTP_RTSP_TCP_Multicast.ProtocolAndStream));
                }
                protocols.Add(new StringPairObject(StreamUriParams.Media.RTP_UDP_Multicast.Name, StreamUriParams.Media.RTP_UDP_Multicast.ProtocolAndStream));
            }
            return protocols;
        }
        /// <summary>
        /// An empty token selects the first profile; the result is null without a profile or PTZ
        /// node token.
        /// </summary>
        public CameraController GetCreatePtzController(string mediaProfileToken)
        {
            OnvifMediaProfile profile = null;
            if(!IsNullOrEmpty(mediaProfileToken))
            {
                profile = m_mediaProfiles.Get(mediaProfileToken);
            }
            else
            {
                profile = m_mediaProfiles.FirstOrDefault();
            }
            if(profile == null || IsNullOrEmpty(profile.PTZNodeToken))
            {
                return null;
            }
            return GetCreatePtzControllerNT(profile.PTZNodeToken);
        }
        /// <summary>
        /// One controller per node token, created on first request and kept afterwards; the node
        /// details are looked up when it is created and may still be null.
        /// </summary>
        public CameraController GetCreatePtzControllerNT(string ptzNodeToken)
        {
            if(IsNullOrEmpty(ptzNodeToken))
            {
                return null;
            }
            CameraController oldCtrl = null;
            if(m_ptzController.TryGetValue(ptzNodeToken, out oldCtrl))
            {
                return oldCtrl;
            }
            OnvifPtzNode node = null;
            m_ptzNodes.TryGetValue(ptzNodeToken, out node);
            CameraController newCtrl = new OnvifPtzController(this, node);
            m_ptzController.Add(ptzNodeToken, newCtrl);
            return newCtrl;
        }
        /// <summary>
        /// Returns null for an empty token or when GetPresets for that profile has not been parsed.
        /// </summary>
        public List<OnvifPtzPreset> GetPtzPresets(string mediaProfileToken)
        {
            if(IsNullOrEmpty(mediaProfileToken))
            {
                return null;
            }
            List<OnvifPtzPreset> presets = null;
            lock(m_ptzPresets)
            {
                m_ptzPresets.TryGetValue(mediaProfileToken, out presets);
            }
            return presets;
        }
        /// <summary>
        /// Returns null for an empty token or when GetConfigurationOptions for that token has not
        /// been parsed.
        /// </summary>
        public OnvifPtzConfigurationOptions GetPtzConfigurationOptions(string configurationToken)
        {
            if(IsNullOrEmpty(configurationToken))
            {
                return null;
            }
            OnvifPtzConfigurationOptions options = null;
            lock(m_ptzConfOptions)
            {
                m_ptzConfOptions.TryGetValue(configurationToken, out options);
            }
            return options;
        }
        /// <summary>
        /// Comma-separated list of known services; the order follows the ConcurrentDictionary
        /// enumeration.
        /// </summary>
        public string GetAvailableServicesString()
        {
            StringBuilder services = new StringBuilder();
            foreach(ServiceEn key in m_deviceServicePathByService.Keys)
            {
                if(services.Length > 0)
                {
                    services.Append(@", ");
                }
                services.Append(key.ToString());
            }
            return services.ToString();
        }
        /// <summary>
        /// Returns null for an empty URI. A CBS device, or a real device detected behind NAT, has
        /// the URI rebuilt on the configured address. The configured username and password are
        /// always copied onto the result.
        /// </summary>
        public Url GetNatUrl(string uri)
        {
            if(IsNullOrEmpty(uri))
            {
                return null;
            }
            Url natUrl = new Url(uri);
            if(IsCBSDevice || (!m_onvifDeviceInfo.IsEmulated && m_onvifDeviceInfo.BehindNAT))
            {
                // GCA.RTSP.DeviceProxy::SetURL may not change the following parameters
                if(natUrl.Protocol == @"http" || natUrl.Protocol == @"https")
                {
                    natUrl.Port = URL.Port;
                    natUrl.Protocol = URL.Protocol;
                }
                string suffix = natUrl.Suffix;
                // Example: configured URL ending in "/" and suffix "/snap.jpg" gives the
                // configured URL plus "snap.jpg", with no double slash.
                if(suffix.StartsWith(@"/") && suffix.Length > 1 && URL.URL.EndsWith(@"/"))
                {
                    suffix = suffix.Substring(1);
                }
                string nUri = URL.URL + suffix;
                // encoding of IPv6 IP-Address is needed, but load/save fails
                if(!IsNullOrEmpty(URL.IpAddressV4))
                {
                    nUri = nUri.Replace(URL.Host, URL.IpAddressV4);
                }
                else if(!IsNullOrEmpty(URL.IpAddressV6))
                {
                    nUri = nUri.Replace(URL.Host, $"[{URL.IpAddressV6}]");
                }
                natUrl = new Url(nUri);
            }
            natUrl.Username = m_url.Username;
            natUrl.SecurePassword = m_url.SecurePassword;
            return natUrl;
        }
        /// <summary>
        /// Handles GetStreamUri and GetSnapshotUri replies. The profile token and protocol come
        /// from the request attachment or, for Media (v1) stream requests, from the request XML
        /// string. The URI is cached and an Action&lt;bool&gt; in the tag receives true, or false
        /// when no reply is stored.
        /// </summary>
        private void SetGetStreamSnapshotUri(string id, object val, ValueOptions valueOptions)
        {
            OnvifOperation onvifOperation = (valueOptions as VOOnvif).Operation;
            if(onvifOperation.Params.Count == 0)
            {
                return;
            }
            string profileToken = string.Empty;
            string protocol = string.Empty;
            DeviceValueRequest req = onvifOperation.Params[0];
            if(req.Attachment is OnvifOperationAttachment)
            {
                OnvifOperationAttachment attachments = (OnvifOperationAttachment)req.Attachment;
                if(attachments != null)
                {
                    foreach(StringPairObject o in attachments)
                    {
                        if(o.Name == @"ProfileToken")
                        {
                            profileToken = o.Value;
                        }
                        else if(o.Name == @"Protocol")
                        {
                            protocol = o.Value;
                        }
                    }
                }
            }
            else if(!IsNullOrEmpty(req.Value))
            {
                // Serializer
                string val2 = req.Value;
                // The token text runs from after "ProfileToken>" (13 characters) up to the next
                // "<". In "<x:ProfileToken>P1</x:ProfileToken>" this yields "P1".
                int index = val2.IndexOf(@"ProfileToken>");
                if(index > 0)
                {
                    int index2 = val2.IndexOf(@"<", index);
                    if(index2 > 0)
                    {
                        index += 13;
                        profileToken = val2.Substring(index, index2 - index);
                    }
                }
                // Protocol (9 characters) and Stream (7) are read the same way and joined as
                // "HTTP&RTP-Unicast", matching DefaultStreamUriProtocol and
                // ParseProtocolAndStream.
                index = val2.IndexOf(@"Protocol>");
                if(index > 0)
                {
                    int index2 = val2.IndexOf(@"<", index);
                    if(index2 > 0)
                    {
                        index += 9;
                        protocol = val2.Substring(index, index2 - index);
                    }
                }
                index = val2.IndexOf(@"Stream>");
                if(index > 0)
                {
                    int index2 = val2.IndexOf(@"<", index);
                    if(index2 > 0)
                    {
                        index += 7;
                        protocol += @"&" + val2.Substring(index, index2 - index);
                    }
                }
            }
            if(IsNullOrEmpty(profileToken))
            {
                return;
            }

            // OnResponse stores the operation before dispatching it, so this lookup sees the reply
            // being handled.
            XmlNode node = GetServiceOperationNode(onvifOperation.ServiceOperationString, false, true);
            if(node == null)
            {
                (valueOptions.Tag as Action<bool>)?.Invoke(false);
                return;
            }
            string uri = "";
            // Media2 replies carry Uri directly, and Media (v1) replies nest it under MediaUri.
            if(ServiceVersionMedia == ServiceEn.Media2)
            {
                uri = OnvifTools.GetValue(node, @"Uri");
            }
            else
            {
                uri = OnvifTools.GetValue(node, @"MediaUri/Uri");
            }
            if(onvifOperation.Name == @"GetStreamUri")
            {
                m_streamUri[profileToken + @":" + protocol] = uri;
            }
            else if(onvifOperation.Name == @"GetSnapshotUri")
            {
                if(!m_snapshotUri.ContainsKey(profileToken))
                {
                    m_snapshotUri.Add(profileToken, uri);
                }
                else
                {
                    m_snapshotUri[profileToken] = uri;
                }
            }
            (valueOptions.Tag as Action<bool>)?.Invoke(true);
        }
        /// <summary>
        /// The configuration token comes from VOOnvif.Params, not from the attachment. A fresh
        /// options object replaces the previous one, and only the PTZTimeout Min and Max texts are
        /// read.
        /// </summary>
        private void SetPTZGetConfigurationOptions(string id, object val, ValueOptions vo)
        {
            OnvifOperation onvifOperation = (vo as VOOnvif).Operation;
            XmlNode node = GetServiceOperationNode(onvifOperation.ServiceOperationString, false, true);
            if(node == null)
            {
                return;
            }
            string configurationToken = "";
            if(vo is VOOnvif && (vo as VOOnvif).Params != null)
            {
                foreach(StringPairObject spo in (vo as VOOnvif).Params)
                {
                    if(spo.Name == @"ConfigurationToken")
                    {
                        configurationToken = spo.Value;
                    }
                }
            }
            if(IsNullOrEmpty(configurationToken))
            {
                return;
            }
            lock(m_ptzConfOptions)
            {
                OnvifPtzConfigurationOptions item = new OnvifPtzConfigurationOptions();
                if(!m_ptzConfOptions.ContainsKey(configurationToken))
                {
                    m_ptzConfOptions.Add(configurationToken, item);
                }
                else
                {
                    m_ptzConfOptions[configurationToken] = item;
                }
                XmlNode nodeTmp = OnvifTools.GetNode(node.ChildNodes,  @"PTZConfigurationOptions/PTZTimeout");
                if(nodeTmp != null)
                {
                    XmlNode child = OnvifTools.GetNode(nodeTmp.ChildNodes, @"Min");
                    if(child != null)
                    {
                        item.PTZTimeoutMin = child.InnerText;
                    }
                    child = OnvifTools.GetNode(nodeTmp.ChildNodes, @"Max");
                    if(child != null)
                    {
                        item.PTZTimeoutMax = child.InnerText;
                    }
                }
            }
        }
        /// <summary>
        /// Parses a GetNode reply into a new OnvifPtzNode that replaces any earlier one with the
        /// same token, then makes sure a controller exists for it. A reply without PTZNode or a
        /// token attribute is ignored.
        /// </summary>
        private void SetPTZGetNode(string id, object val, ValueOptions vo)
        {
            OnvifOperation onvifOperation = (vo as VOOnvif).Operation;
            XmlNode node = GetServiceOperationNode(onvifOperation.ServiceOperationString, false, true);
            if(node == null)
            {
                return;
            }
            XmlNode child = OnvifTools.GetNode(node.ChildNodes, @"PTZNode");
            if(child == null)
            {
                return;
            }
            XmlNode a = child.Attributes.GetNamedItem("token");
            if(a == null)
            {
                return;
            }
            OnvifPtzNode item = new OnvifPtzNode(a.Value);
            if(!m_ptzNodes.ContainsKey(item.Token))
            {
                m_ptzNodes.Add(item.Token, item);
            }
            else
            {
                m_ptzNodes[item.Token] = item;
            }
            XmlNode childNode = null;
            foreach(XmlNode childNode2 in child.ChildNodes)
            {
                switch(childNode2.LocalName)
                {
                    case @"SupportedPTZSpaces":
                        foreach(XmlNode childNode3 in childNode2.ChildNodes)
                        {
                            switch(childNode3.LocalName)
                            {
                                case @"ContinuousPanTiltVelocitySpace":
                                    childNode = OnvifTools.GetNode(childNode3.ChildNodes, @"URI");
                                    // Velocity ranges are read only for generic velocity spaces,
                                    // recognised by "VelocityGenericSpace" in the URI; other
                                    // spaces leave the ranges unset.
                                    if(childNode != null && childNode.InnerText.Contains("VelocityGenericSpace"))
                                    {
                                        item.ContinuousPanTiltVelocitySpace.XRange = OnvifTools.ParseMinMaxStr(childNode3.ChildNodes, "XRange");
                                        item.ContinuousPanTiltVelocitySpace.YRange = OnvifTools.ParseMinMaxStr(childNode3.ChildNodes,  "YRange");
                                    }
                                    break;
                                case @"ContinuousZoomVelocitySpace":
                                    childNode = OnvifTools.GetNode(childNode3.ChildNodes, @"URI");
                                    if(childNode != null && childNode.InnerText.Contains("VelocityGenericSpace"))
                                    {
                                        item.ContinuousZoomVelocitySpace.XRange = OnvifTools.ParseMinMaxStr(childNode3.ChildNodes, "XRange");
                                    }
                                    break;
                            }
                        }
                        break;
                    case @"MaximumNumberOfPresets":
                        item.MaximumNumberOfPresets = GuardedConvert.ToInt32(childNode2.InnerText);
                        break;
                    case @"HomeSupported":
                        item.HomeSupported = GuardedConvert.ToBoolean(childNode2.InnerText);
                        break;
                }
            }
            GetCreatePtzControllerNT(item.Token);
        }
        /// <summary>
        /// Replaces the whole preset list of the profile taken from VOOnvif.Params. Presets without
        /// a token attribute are skipped and the first Name child is kept. An Action&lt;string&gt;
        /// in the tag receives the request id afterwards.
        /// </summary>
        public void SetPTZGetPresets(string id, object val, ValueOptions vo)
        {
            OnvifOperation onvifOperation = (vo as VOOnvif).Operation;
            XmlNode node = GetServiceOperationNode(onvifOperation.ServiceOperationString, false, true);
            if(node == null)
            {
                return;
            }
            string configurationToken = "";
            if(vo is VOOnvif && (vo as VOOnvif).Params != null)
            {
                foreach(StringPairObject spo in (vo as VOOnvif).Params)
                {
                    if(spo.Name == @"ProfileToken")
                    {
                        configurationToken = spo.Value;
                    }
                }
            }
            if(!IsNullOrEmpty(configurationToken))
            {
                lock(m_ptzPresets)
                {
                    List<OnvifPtzPreset> itemList = new List<OnvifPtzPreset>();
                    m_ptzPresets[configurationToken] = itemList;
                    foreach(XmlNode childNode in node.ChildNodes)
                    {
                        if(childNode.LocalName == @"Preset")
                        {
                            XmlNode nod = childNode.Attributes.GetNamedItem("token");
                            if(nod != null)
                            {
                                OnvifPtzPreset item = new OnvifPtzPreset(nod.Value);
                                itemList.Add(item);
                                foreach(XmlNode childNode2 in childNode.ChildNodes)
                                {
                                    if(childNode2.LocalName == @"Name")
                                    {
                                        item.Name = childNode2.InnerText;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            (vo.Tag as Action<string>)?.Invoke(id);
        }
        /// <summary>
        /// Groups requests into operations. Each request gets options with Device and CommandID set
        /// to its path. Unparsable paths are dropped. A request with a parameter joins an earlier
        /// operation of the same name, so ".../GetDeviceInformation/Model" and ".../SerialNumber"
        /// share one call; requests without a parameter or with an unknown service are never
        /// merged. Returns null when nothing remains.
        /// </summary>
        private OnvifOperations CreateOnvifSettingsRequestTask(IEnumerable<DeviceValueRequest> requestList)
        {
            if(requestList == null || requestList.Count() == 0)
            {
                return null;
            }
            OnvifOperations tasks = new OnvifOperations();
            foreach(DeviceValueRequest request in requestList)
            {
                if(request.ValueOptions == null)
                {
                    request.ValueOptions = new ValueOptions();
                }
                request.ValueOptions.Device = this;
                request.ValueOptions.CommandID = request.Path;
                if(!OnvifTools.ParseOnvifPath(request.Path, out var xpathServiceName, out var command, out var parameter))
                {
                    continue;
                }
                OnvifOperation tsk = null;
                if(!IsNullOrEmpty(parameter))
                {
                    foreach(OnvifOperation tempTask in tasks)
                    {
                        // Matching is by operation name only, not by service.
                        if(tempTask.Name == command)
                        {
                            tsk = tempTask;
                            break;
                        }
                    }
                }
                if(tsk != null)
                {
                    tsk.Params.Add(request);
                }
                else
                {
                    ServiceEn service = OnvifServiceCollection.GetServiceByXpathServiceName(xpathServiceName);
                    if(service != ServiceEn.None)
                    {
                        tasks.Add(new OnvifOperation(this, service, command, request));
                    }
                }
            }
            if(tasks.Count == 0)
            {
                return null;
            }
            return tasks;
        }
        /// <summary>
        /// Builds header and body. A single Serializer attachment encodes the whole element itself.
        /// Otherwise parameter values are first written into the stored Get reply,
        /// OnvifRulesCollection renders the content, and empty content gives a self-closing
        /// "&lt;prefix:Name/&gt;". The namespaces are added last.
        /// </summary>
        private string CreatePostXmlData(OnvifOperation onvifOperation, ValueOptions vo)
        {
            StringBuilder szXmlDataSink = new StringBuilder();
            CreateHeader(szXmlDataSink, onvifOperation, vo);            
            szXmlDataSink.Append(@"<soap:Body>");
            if(onvifOperation.Params.Count == 1 && onvifOperation.Params[0].Attachment is Serializer)
            {
                (onvifOperation.Params[0].Attachment as Serializer).Encode(szXmlDataSink, OnvifServiceCollection.GetPrefix(onvifOperation.Service) + @":" + onvifOperation.Name);
            }
            else
            {
                szXmlDataSink.Append(@"<" + OnvifServiceCollection.GetPrefix(onvifOperation.Service) + @":" + onvifOperation.Name);

                SetOnvifOperationParams(onvifOperation);
                string tmp = OnvifRulesCollection.CreatePostXmlData(this, onvifOperation);
                if(tmp.Length > 0)
                {                    
                    szXmlDataSink.Append(@">");
                    szXmlDataSink.Append(tmp);
                    szXmlDataSink.Append(@"</" + OnvifServiceCollection.GetPrefix(onvifOperation.Service) + @":" + onvifOperation.Name + @">");
                }
                else
                {                    
                    szXmlDataSink.Append(@"/>");
                }
            }
            szXmlDataSink.Append(@"</soap:Body>");
            szXmlDataSink.Append(@"</soap:Envelope>");
            return AppendEnvelopeReviseXmlNamespaces(szXmlDataSink.ToString(), onvifOperation.Service, vo);            
        }
        /// <summary>
        /// The Security header with UsernameToken, password digest, nonce and creation time is
        /// written only while digest authentication is off. Extra header content from VOOnvif
        /// follows, and the header element is written even when empty.
        /// </summary>
        private void CreateHeader(StringBuilder stringBuilder, OnvifOperation operation, ValueOptions vo)
        {
            stringBuilder.Append(@"<soap:Header>");
            if(!m_authHttpDigest)
            {   
                stringBuilder.Append(@"<Security soap:mustUnderstand=""1"" xmlns=");
                stringBuilder.Append(@"""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"">");
                stringBuilder.Append(@"<UsernameToken>");
                stringBuilder.Append(@"<Username>" + m_usernameToken.UsernameInfo.Username + @"</Username>");
                stringBuilder.Append(@"<Password Type=""http://docs.oasis-open.org/wss/2004/01/oasis");
                stringBuilder.Append(@"-200401-wss-username-token-profile-1.0#PasswordDigest"">");
                    stringBuilder.Append(m_usernameToken.GetPasswordDigestAsBase64());
                stringBuilder.Append(@"</Password>");
                stringBuilder.Append(@"<Nonce EncodingType=""http://docs.oasis-open.org/wss/2004/01/oasis-");
                stringBuilder.Append(@"200401-wss-soap-message-security-1.0#Base64Binary"">");
                    stringBuilder.Append(m_usernameToken.GetNonceAsBase64());
                stringBuilder.Append(@"</Nonce>");
                stringBuilder.Append(@"<Created xmlns=""http://docs.oasis-open.org/wss/2004/01/oasis-");
                stringBuilder.Append(@"200401-wss-wssecurity-utility-1.0.xsd"">");
                    stringBuilder.Append(m_usernameToken.GetCreatedAsString());
                stringBuilder.Append(@"</Created>");
                stringBuilder.Append(@"</UsernameToken>");
                stringBuilder.Append(@"</Security>");
            }
            if(vo is VOOnvif && !String.IsNullOrEmpty((vo as VOOnvif).EnvelopeHeaderAuxContent))
            {
                stringBuilder.Append((vo as VOOnvif).EnvelopeHeaderAuxContent);
            }
            stringBuilder.Append(@"</soap:Header>");
        }
        private string AppendEnvelopeReviseXmlNamespaces(string innerXML, ServiceEn service, ValueOptions vo)
        {
            // generell
            Dictionary<string, string> xmlnsList = new Dictionary<string, string>();
            // The map is keyed by namespace URI with the wanted prefix as value; the fixed entries
            // cover the schema, XML Schema, the operation's service and addressing.
            xmlnsList.Add("http://www.onvif.org/ver10/schema", "tt");
            xmlnsList.Add("http://www.w3.org/2001/XMLSchema", "xs");
            OnvifService oSrv;
            if(OnvifServiceCollection.Services.TryGetValue(service, out oSrv))
            {
                xmlnsList.Add(oSrv.Namespace, oSrv.Prefix);
            }
            xmlnsList.Add("http://www.w3.org/2005/08/addressing", "wsa");

            // aux
            if(vo is VOOnvif && !IsNullOrEmpty((vo as VOOnvif).EnvelopeAuxNamespace))
            {
                // Extra namespaces come as space-separated prefix="uri" items; the quotes are
                // trimmed and a URI already in the map keeps its first prefix.
                string[] tmpList = (vo as VOOnvif).EnvelopeAuxNamespace.Split(' ');
                foreach(string tmp2 in tmpList)
                {
                    if(!IsNullOrEmpty(tmp2))
                    {
                        string[] idUri = StringTools.SplitFirst(tmp2, '=');
                        if(idUri != null && idUri.Length == 2)
                        {
                            idUri[1] = idUri[1].Trim(new char[] { '"' });
                            if(!xmlnsList.ContainsKey(idUri[1]))
                            {
                                xmlnsList.Add(idUri[1], idUri[0]);
                            }
                        }
                    }
                }
            }

            // events
            if(service == ServiceEn.Events)
            {
                xmlnsList.Add(@"http://docs.oasis-open.org/wsn/b-2", @"wsnt");
                xmlnsList.Add(@"http://www.onvif.org/ver10/topics", @"tns1");
            }

            StringBuilder postXml = new StringBuilder();
            Dictionary<string, string> innerXmlnsList = new Dictionary<string, string>();
            // RemoveXmlns strips declarations from the body and returns them as URI to prefix.
            // Where a URI is also in the outer map, start and end tags are rewritten to the outer
            // prefix: "<x:" for the schema URI becomes "<tt:".
            innerXML = XmlTools.RemoveXmlns(innerXML, ref innerXmlnsList);
            foreach(KeyValuePair<string, string> ns in xmlnsList)
            {
                string outerResKey = "";
                if(innerXmlnsList.TryGetValue(ns.Key, out outerResKey))
                {
                    innerXML = innerXML.Replace("<" + outerResKey + ":", "<" + ns.Value + ":");
                    innerXML = innerXML.Replace("/" + outerResKey + ":", "/" + ns.Value + ":");
                    innerXmlnsList.Remove(ns.Key);
                }
            }
            postXml.Append(@"<?xml version='1.0' encoding='utf-8'?>");
            postXml.Append('<');
            postXml.Append(@"soap:Envelope");
            postXml.Append(string.Format(@" xmlns:soap=""{0}""", "http://www.w3.org/2003/05/soap-envelope"));
            // The envelope declares soap, every outer namespace and any inner namespace that was
            // not rewritten, so prefixes used in the body stay bound.
            foreach(KeyValuePair<string, string> ns in xmlnsList)
            {
                postXml.Append(string.Format(@" xmlns:{0}=""{1}""", ns.Value, ns.Key));
            }
            foreach(KeyValuePair<string, string> ns in innerXmlnsList)
            {
                postXml.Append(string.Format(@" xmlns:{0}=""{1}""", ns.Value, ns.Key));
            }
            postXml.Append(@">");
            postXml.Append(innerXML);
            return postXml.ToString();
        }
        /// <summary>
        /// Copies each non-empty parameter value into the stored Get reply for the same operation.
        /// After a Set call, getters therefore read the value just sent. Parameters without a
        /// sub-path are skipped.
        /// </summary>
        private void SetOnvifOperationParams(OnvifOperation operation)
        {
            foreach(DeviceValueRequest param in operation.Params)
            {
                if(param.Value.Length == 0)
                {
                    continue;
                }
                string paramTmp = operation.GetParam(param);
                if(paramTmp.Length == 0)
                {
                    continue;
                }
                SetOnvifValue(OnvifTools.ConvertSetToGetServiceOperationString(operation.ServiceOperationString), paramTmp, param.Value);
            }
        }
        /// <summary>
        /// Combines the cameras and port counts gathered during the load into one capability list;
        /// the lock guards against a concurrent reset of the task.
        /// </summary>
        private void CreateDeviceCapabilityFromInitialValues()
        {
            lock(m_loadInitialValuesTask)
            {
                m_deviceCapability = new ConfCapabilityList(m_loadInitialValuesTask.Cameras
                    , m_loadInitialValuesTask.VideoOutputCount
                    , m_loadInitialValuesTask.AudioInputCount
                    , m_loadInitialValuesTask.AudioOutputCount
                    , m_loadInitialValuesTask.DigitalInputCount
                    , m_loadInitialValuesTask.DigitalOutputCount);
            }
        }
        /// <summary>
        /// Returns false when nothing is stored under that exact key; otherwise returns
        /// OnvifTools.SetValue's result on the stored reply.
        /// </summary>
        public bool SetOnvifValue(string serviceOperationString, string _params, string val)
        {
            OnvifOperation operation = null;
            lock(m_onvifOperation)
            {
                if(!m_onvifOperation.TryGetValue(serviceOperationString, out operation))
                {
                    return false;
                }
                return OnvifTools.SetValue(operation.Response, _params, val);
            }
        }
        /// <summary>
        /// Uses the first profile and the default protocol; does nothing when no profiles are
        /// known.
        /// </summary>
        public void LoadStreamUri(Action<bool> finished = null)
        {
            OnvifMediaProfile profile = m_mediaProfiles.FirstOrDefault();
            if(profile == null)
            {
                return;
            }
            LoadStreamUri(profile.Token, DefaultStreamUriProtocol, finished);
        }
        public void LoadStreamUri(string profileToken, Action<bool> finished = null)
        {
            LoadStreamUri(profileToken, DefaultStreamUriProtocol, finished);
        }
        /// <summary>
        /// Queues GetStreamUri and, when missing from the caches, PTZ configuration options, the
        /// PTZ node and the presets, all in one list that is sent strictly in order. For Media
        /// (v1), a protocol that ParseProtocolAndStream cannot read produces no stream request.
        /// </summary>
        public void LoadStreamUri(string profileToken, string protocol, Action<bool> finished = null)
        {
            List<DeviceValueRequest> requestList = new List<DeviceValueRequest>();
            if(ServiceVersionMedia == ServiceEn.Media2)
            {
                // For Media2, protocol and profile token go as attachment pairs and are read back
                // unchanged by SetGetStreamSnapshotUri.
                OnvifOperationAttachment attachments = new OnvifOperationAttachment(@"Protocol", protocol);
                attachments.Add(@"ProfileToken", profileToken);
                requestList.Add(new DeviceValueRequest(@"onvif:/Media2/GetStreamUri", attachments, GetValueOptions(SetGetStreamSnapshotUri, finished)));
            }
            else
            {
                string prefix = OnvifServiceCollection.GetPrefix(ServiceEn.Media);
                StringBuilder szXmlData = new StringBuilder();
                StreamUriParams.MediaItem item = StreamUriParams.CMedia.ParseProtocolAndStream(protocol);
                if(item != null)
                {
                    szXmlData.Append(OnvifRules.CreateXmlNode(prefix + @":StreamSetup",
                        OnvifRules.CreateXmlNode(@"tt:Stream", item.Stream)
                        + OnvifRules.CreateXmlNode(@"tt:Transport",
                        OnvifRules.CreateXmlNode(@"tt:Protocol", item.Protocol)
                    )));
                    szXmlData.Append(OnvifRules.CreateXmlNode(prefix + @":ProfileToken", profileToken));
                    requestList.Add(new DeviceValueRequest(@"onvif:/Media/GetStreamUri", szXmlData.ToString(), GetValueOptions(SetGetStreamSnapshotUri, finished)));
                }
            }

            OnvifMediaProfile profile = m_mediaProfiles.Get(profileToken);
            if(profile != null)
            {
                if(!IsNullOrEmpty(profile.PTZToken) && !m_ptzConfOptions.ContainsKey(profile.PTZToken))
                {
                    // The ConfigurationToken in VOOnvif.Params is what
                    // SetPTZGetConfigurationOptions reads to file the reply.
                    requestList.Add(new DeviceValueRequest(@"onvif:/PTZ/GetConfigurationOptions"
                        , new OnvifOperationAttachment(@"ConfigurationToken", profile.PTZToken)
                        , new ValueOptions((ValueResponseEvent)null, new VOOnvif(DeviceManager.SynchronizingObject, SetPTZGetConfigurationOptions)
                        {
                            Params = new List<StringPairObject>() { new StringPairObject(@"ConfigurationToken", profile.PTZToken) }
                        })));
                }
                if(!IsNullOrEmpty(profile.PTZNodeToken) && !m_ptzNodes.ContainsKey(profile.PTZNodeToken))
                {
                    requestList.Add(new DeviceValueRequest(@"onvif:/PTZ/GetNode",
                        new OnvifOperationAttachment(@"NodeToken", profile.PTZNodeToken),
                        GetValueOptions(SetPTZGetNode)));
                }
            }
            bool contains = false;
            lock(m_ptzPresets)
            {
                contains = m_ptzPresets.ContainsKey(profileToken);
            }
            // Presets are requested only when the device listed a PTZ service.
            if(!contains && ServiceAvailable(ServiceEn.PTZ))
            {
                requestList.Add(new DeviceValueRequest(@"onvif:/PTZ/GetPresets",
                    new OnvifOperationAttachment(@"ProfileToken", profileToken),
                    new ValueOptions((ValueResponseEvent)null, new VOOnvif(DeviceManager.SynchronizingObject, SetPTZGetPresets)
                    {
                        Params = new List<StringPairObject>() { new StringPairObject(@"ProfileToken", profileToken) }
                    })));
            }

            RequestAsync(requestList);
        }
        /// <summary>
        /// Uses the first profile; with none, finished(false) is called at once.
        /// </summary>
        public void LoadSnapshotUri(Action<bool> finished = null, Action<ValueOptions> modify = null)
        {
            OnvifMediaProfile profile = m_mediaProfiles.FirstOrDefault();
            if(profile == null)
            {
                if(finished != null)
                {
                    finished(false);
                }
                return;
            }
            LoadSnapshotUri(profile.Token, finished, modify);
        }
        /// <summary>
        /// The modify hook may adjust the options before sending; the request goes to Media2 or
        /// Media following ServiceVersionMedia.
        /// </summary>
        public void LoadSnapshotUri(string profileToken, Action<bool> finished = null, Action<ValueOptions> modify = null)
        {
            ValueOptions valueOptions = GetValueOptions(SetGetStreamSnapshotUri, finished);
            if(modify != null)
            {
                modify(valueOptions);
            }
            RequestAsync(new DeviceValueRequest(ServiceVersionMedia == ServiceEn.Media2 ? @"onvif:/Media2/GetSnapshotUri" : @"onvif:/Media/GetSnapshotUri", new OnvifOperationAttachment(@"ProfileToken", profileToken), valueOptions));
        }
        /// <summary>
        /// Fallback parser for GetCapabilities. It takes service paths from the XAddr values,
        /// detects NAT when the device XAddr host differs from the configured host, then reads IO
        /// counts, network flags, the profile limit and TLS versions.
        /// </summary>
        private void ParseOnvifDeviceCapabilities()
        {
            XmlNode nodeRoot = GetServiceOperationNode("Device/GetCapabilities", false, true);
            if(nodeRoot == null)
            {
                return;
            }
            XmlNode capabilities = OnvifTools.GetNode(nodeRoot.ChildNodes, "Capabilities");
            if(capabilities == null)
            {
                return;
            }
            ParseOnvifDeviceCapabilitiesServices(capabilities);
            if(ServiceAvailable(ServiceEn.Device))
            {
                string xAddr = GetOnvifValue(@"onvif:/Device/GetCapabilities/Capabilities/Device/XAddr");
                if(xAddr.Contains(@"device_service"))
                {
                    Url urlXAddr = new Url(xAddr);
                    if(urlXAddr.Host != URL.Host)
                    {
                        m_onvifDeviceInfo.BehindNAT = true;
                    }
                }
                m_loadInitialValuesTask.DigitalInputCount = GuardedConvert.ToInt32(GetOnvifValue(@"onvif:/Device/GetCapabilities/Capabilities/Device/IO/InputConnectors"));
                m_loadInitialValuesTask.DigitalOutputCount = GuardedConvert.ToInt32(GetOnvifValue(@"onvif:/Device/GetCapabilities/Capabilities/Device/IO/RelayOutputs"));
                m_onvifDeviceInfo.DynDNS = GuardedConvert.ToBoolean(GetOnvifValue(@"onvif:/Device/GetCapabilities/Capabilities/Device/Network/DynDNS"));
                m_onvifDeviceInfo.NTP = GuardedConvert.ToBoolean(GetOnvifValue(@"onvif:/Device/GetCapabilities/Capabilities/Device/Network/NTP"));
                m_onvifDeviceInfo.ZeroConfiguration = GuardedConvert.ToBoolean(GetOnvifValue(@"onvif:/Device/GetCapabilities/Capabilities/Device/Network/ZeroConfiguration"));
                string maxProfiles = GetOnvifValue(@"onvif:/Device/GetCapabilities/Capabilities/Media/Extension/ProfileCapabilities/MaximumNumberOfProfiles");
                if(maxProfiles.Length > 0)
                {
                    m_onvifDeviceInfo.MaximumNumberOfProfiles = GuardedConvert.ToInt32(maxProfiles);
                }
                // TLS1.0, 1.1 and 1.2 map to bits 1, 2 and 4; with 1.1 and 1.2 enabled the mask is
                // 6.
                int tlsInt = 0;
                int tlsBit = 1;
                for(int i = 0; i < 3; i++)
                {
                    string tlsString = "TLS1." + i.ToString();
                    string tlsEnabled = GetOnvifValue(@"onvif:/Device/GetCapabilities/Capabilities/Device/Security/" + tlsString);
                    if(GuardedConvert.ToBoolean(tlsEnabled))
                    {
                        tlsInt |= tlsBit;
                    }
                    tlsBit <<= 1;
                }
                m_onvifDeviceInfo.TLS = (OnvifDeviceInfo.TLSEn)tlsInt;
            }
        }
        /// <summary>
        /// Parses the stored GetSystemDateAndTime reply once and caches it; if there is no reply,
        /// or reading DateTime throws, the base time is returned.
        /// </summary>
        protected override DateTime GetDateTime()
        {
            if(m_dateTime == null)
            {
                XmlNode nodeRoot = GetServiceOperationNode("Device/GetSystemDateAndTime", false, true);
                if(nodeRoot != null)
                {
                    m_dateTime = OnvifSettingsDeviceSystemDateAndTime.GetDateTime(nodeRoot);
                }
            }
            if(m_dateTime != null)
            {
                try
                {
                    return m_dateTime.DateTime;
                }
                catch(Exception)
                {
                }
            }
            return base.GetDateTime();
        }
        /// <summary>
        /// Reads the GetServices reply. Each entry is expected to hold namespace, XAddr and
        /// Capabilities as its first three children, and entries with fewer are skipped. The path
        /// after the host is stored per service, and capabilities go into
        /// m_onvifServiceCapabilities, with extra parsing for Device and DeviceIO.
        /// </summary>
        private void ParseOnvifDeviceServices()
        {
            XmlNode nodeRoot = GetServiceOperationNode(@"Device/GetServices", false, true);
            if(nodeRoot == null)
            {
                return;
            }
            string[] ss;
            foreach(XmlNode category in nodeRoot.ChildNodes)
            {
                if(category.ChildNodes.Count < 3)
                {
                    continue;
                }
                string ns = category.ChildNodes[0].InnerText;
                string xaddr = category.ChildNodes[1].InnerText;
                if(xaddr.Contains(@"device_service"))
                {
                    Url urlXAddr = new Url(xaddr);
                    if(urlXAddr.Host != URL.Host)
                    {
                        m_onvifDeviceInfo.BehindNAT = true;
                    }
                }
                XmlNode capabilities = category.ChildNodes[2].LocalName == @"Capabilities" ? category.ChildNodes[2].FirstChild : null;
                ss = xaddr.Split("/".ToCharArray(), 4);
                xaddr = "/" + (ss.Length > 3 ? ss[3] : "");
                ServiceEn service = OnvifServiceCollection.GetServiceByNamespace(ns);
                if(service != ServiceEn.None)
                {
                    m_deviceServicePathByService[service] = xaddr;
                    if(capabilities != null)
                    {
                        switch(service)
                        {
                            case ServiceEn.Device:
                                m_onvifServiceCapabilities[service] = new ServiceCapabilitiesBase(capabilities);
                                ParseOnvifDeviceServiceCapabilities(capabilities);
                                break;
                            case ServiceEn.DeviceIO:
                                m_onvifServiceCapabilities[service] = new ServiceCapabilitiesBase(capabilities);
                                ParseOnvifDeviceIOServiceCapabilities(capabilities);
                                break;
                            // Media2 capabilities are also stored under Media, so "Media.*"
                            // lookups work whichever media service is used.
                            case ServiceEn.Media2:
                                m_onvifServiceCapabilities[ServiceEn.Media] = m_onvifServiceCapabilities[service] = new ServiceCapabilitiesBase(capabilities);
                                break;
                            case ServiceEn.PTZ:
                                m_onvifServiceCapabilities[service] = new ServiceCapabilitiesBase(capabilities);
                                // A device listing PTZ switches to the dome camera icon.
                                IconSet = IconIndexSet.DomeCamera;
                                break;
                            default:
                                m_onvifServiceCapabilities[service] = new ServiceCapabilitiesBase(capabilities);
                                break;
                        }
                    }
                }
            }
            // special always available capabilities
            m_onvifDeviceInfo.MaximumNumberOfProfiles = GuardedConvert.ToInt32(ServiceCapabilities.Get(@"Media.Profile.MaximumNumberOfProfiles"));
        }
        /// <summary>
        /// Reads Device service capabilities: network flags, system features and storage types,
        /// security (digest support and TLS) and the auxiliary commands in Misc.
        /// </summary>
        private void ParseOnvifDeviceServiceCapabilities(XmlNode nodeRoot)
        {
            foreach(XmlNode node in nodeRoot.ChildNodes)
            {
                switch(node.LocalName)
                {
                    case @"Network":
                        // "IPFilter", "ZeroConfiguration", "IPVersion6", "DynDNS", "Dot11Configuration", "HostnameFromDHCP", "NTP", "DHCPv6", "Extension"
                        XmlNode child = null;
                        child = node.Attributes.GetNamedItem(@"DynDNS");
                        if(child != null)
                        {
                            m_onvifDeviceInfo.DynDNS = GuardedConvert.ToBoolean(child.Value);
                        }
                        child = node.Attributes.GetNamedItem(@"NTP");
                        if(child != null)
                        {
                            // NTP is read as a number, and any value above zero counts as
                            // supported.
                            m_onvifDeviceInfo.NTP = GuardedConvert.ToInt32(child.Value) > 0;
                        }
                        child = node.Attributes.GetNamedItem(@"ZeroConfiguration");
                        if(child != null)
                        {
                            m_onvifDeviceInfo.ZeroConfiguration = GuardedConvert.ToBoolean(child.Value);
                        }
                        break;
                    case @"System":
                        // "HttpFirmwareUpgrade", "HttpSupportInformation", "HttpSystemLogging", "HttpSystemBackup", "FirmwareUpgrade", "SystemBackup", "RemoteDiscovery", "DiscoveryResolve", "DiscoveryBye", "SystemLogging"
                        // "StorageConfiguration", "MaxStorageConfigurations", "GeoLocationEntries", "AutoGeo", "StorageTypesSupported", "DiscoveryBye", "DiscoveryResolve", "Extension"
                        foreach(XmlAttribute att in node.Attributes)
                        {
                            switch(att.Name)
                            {
                                case @"HttpSystemBackup":
                                    m_onvifDeviceInfo.HttpSystemBackup = GuardedConvert.ToBoolean(att.Value);
                                    break;
                                case @"HttpFirmwareUpgrade":
                                    m_onvifDeviceInfo.HttpFirmwareUpgrade = GuardedConvert.ToBoolean(att.Value);
                                    break;
                                case @"StorageConfiguration":
                                    m_onvifDeviceInfo.StorageConfiguration = GuardedConvert.ToBoolean(att.Value);
                                    break;
                                case @"MaxStorageConfigurations":
                                    m_onvifDeviceInfo.MaxStorageConfigurations = GuardedConvert.ToInt32(att.Value);
                                    break;
                                case @"StorageTypesSupported":
                                    // The list is reused and refilled; empty items from repeated
                                    // spaces are skipped.
                                    if(m_onvifDeviceInfo.StorageTypesSupported == null)
                                    {
                                        m_onvifDeviceInfo.StorageTypesSupported = new List<string>();
                                    }
                                    else
                                    {
                                        m_onvifDeviceInfo.StorageTypesSupported.Clear();
                                    }
                                    string[] splitResults = att.Value.Split(' ');
                                    foreach(string store in splitResults)
                                    {
                                        if(!IsNullOrEmpty(store))
                                        {
                                            m_onvifDeviceInfo.StorageTypesSupported.Add(store);
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                    case @"Security":
                        // "TLS1.2", "RELToken", "Dot1X", "KerberosToken", "TLS1.1", "RELToken", "TLS1.0", "OnboardKeyGeneration", "AccessPolicyConfig", "DefaultAccessPolicy", "X.509Token", "SAMLToken", "RemoteUserHandling", "MaxUsers", "MaxUserNameLength", "MaxPasswordLength", "UsernameTokenAuthentication", "HttpDigest", "WSSecurity", "Extension"
                        XmlNode attrNode = node.Attributes.GetNamedItem(@"HttpDigest");
                        if(attrNode != null)
                        {
                            if(!GuardedConvert.ToBoolean(attrNode.Value))
                            {
                                m_authHttpDigest = false;
                            }
                        }
                        else
                        {
                            m_authHttpDigest = false;
                        }
                        int tlsInt = 0;
                        int tlsBit = 1;
                        for(int i = 0; i < 3; i++)
                        {
                            string tlsString = "TLS1." + i.ToString();
                            XmlNode tlsNode = node.Attributes.GetNamedItem(tlsString);
                            if(tlsNode != null && GuardedConvert.ToBoolean(tlsNode.Value))
                            {
                                tlsInt |= tlsBit;
                            }
                            tlsBit <<= 1;
                        }
                        m_onvifDeviceInfo.TLS = (OnvifDeviceInfo.TLSEn)tlsInt;
                        // Any TLS version enables HTTPS on port 443 in the device details unless
                        // HTTPS was already enabled.
                        if(m_onvifDeviceInfo.TLS != 0)
                        {
                            if(XmlDeviceDetails == null)
                            {
                                XmlDeviceDetails = new XmlDeviceDetails();
                            }
                            if(!XmlDeviceDetails.HTTPSPortEnabled)
                            {
                                XmlDeviceDetails.HTTPSPortEnabled = true;
                                XmlDeviceDetails.HttpsPort = 443;
                            }
                        }
                        break;
                    case @"Misc":
                        // "AuxiliaryCommandsSupported", "AuxiliaryCommands", "Extension"
                        XmlNode aux = node.Attributes.GetNamedItem(@"AuxiliaryCommands");
                        // Auxiliary command names starting with "Relay" count as outputs, but only
                        // when no output count has been recorded yet.
                        if(aux != null)
                        {
                            Dictionary<string, List<string>> auxiliaryCmmands = OnvifServiceCapabilities.ParseAuxiliaryCommands(aux.Value);
                            if(auxiliaryCmmands.Count > 0)
                            {
                                int relayCount = 0;
                                foreach(KeyValuePair<string, List<string>> res in auxiliaryCmmands)
                                {
                                    if(res.Key.StartsWith("Relay"))
                                    {
                                        relayCount++;
                                    }
                                }
                                if(m_loadInitialValuesTask.DigitalOutputCount == 0 && relayCount > 0)
                                {
                                    m_loadInitialValuesTask.DigitalOutputCount = relayCount;
                                }
                            }
                        }
                        break;
                }
            }
        }
        private void ParseOnvifDeviceIOServiceCapabilities(XmlNode caps)
        {
            // caps.Attributes: VideoSources VideoOutputs AudioSources AudioOutputs RelayOutputs DigitalInputs SerialPorts MjpegResolutions EventEvents ActiveState
            foreach(XmlAttribute att in caps.Attributes)
            {
                // Counts from DeviceIO overwrite earlier values; AudioSources also fixes
                // m_audioSourcesCount, which stops the profile-based audio estimate.
                switch(att.Name)
                {
                    case @"VideoOutputs":
                        m_loadInitialValuesTask.VideoOutputCount = GuardedConvert.ToInt32(att.Value);
                        break;
                    case @"AudioSources":
                        m_loadInitialValuesTask.AudioInputCount = GuardedConvert.ToInt32(att.Value);
                        m_audioSourcesCount = m_loadInitialValuesTask.AudioInputCount;
                        break;
                    case @"AudioOutputs":
                        m_loadInitialValuesTask.AudioOutputCount = GuardedConvert.ToInt32(att.Value);
                        break;
                    case @"RelayOutputs":
                        m_loadInitialValuesTask.DigitalOutputCount = GuardedConvert.ToInt32(att.Value);
                        break;
                    case @"DigitalInputs":
                        m_loadInitialValuesTask.DigitalInputCount = GuardedConvert.ToInt32(att.Value);
                        break;
                }
            }
        }
        /// <summary>
        /// Records manufacturer and model, then assigns SWVersion only to raise its
        /// property-changed event.
        /// </summary>
        private void ParseOnvifDeviceInformation()
        {
            XmlNode nodeRoot = GetServiceOperationNode(@"Device/GetDeviceInformation", false, true);
            if(nodeRoot == null)
            {
                return;
            }
            SetTypeDetails(OnvifTools.GetValue(nodeRoot, @"Manufacturer"), OnvifTools.GetValue(nodeRoot, @"Model"));
            SWVersion = "";
        }
        /// <summary>
        /// The manufacturer name is normalised through DeviceTools before it is stored; a Type
        /// property change is raised.
        /// </summary>
        internal void SetTypeDetails(string manufacturer, string model)
        {
            manufacturer = DeviceTools.GetManufacturerName(manufacturer);
            m_manufacturer = manufacturer;
            m_model = model;
            SendPropertyChangedEvent(DBProperty.Type);
        }
        /// <summary>
        /// Walks GetCapabilities children and recurses into Extension elements. An XAddr is used
        /// only when it has a path after the host (four split parts).
        /// </summary>
        private void ParseOnvifDeviceCapabilitiesServices(XmlNode nodeRoot)
        {
            foreach(XmlNode node in nodeRoot.ChildNodes)
            {
                string nodeName = OnvifTools.GetNodeNameExcludedNamespace(node.Name);
                if(nodeName.Length > 0)
                {
                    if(nodeName == @"Extension")
                    {
                        ParseOnvifDeviceCapabilitiesServices(node);
                        continue;
                    }
                    ServiceEn service = OnvifServiceCollection.GetServiceByXpathServiceName(nodeName);
                    if(service != ServiceEn.None)
                    {
                        string xAddr = OnvifTools.GetValue(node, @"XAddr");
                        if(xAddr.Length > 0)
                        {
                            string[] ss = xAddr.Split("/".ToCharArray(), 4);
                            if(ss.Length == 4)
                            {
                                xAddr = @"/" + ss[3];
                                m_deviceServicePathByService[service] = xAddr;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads the first enabled HTTP and HTTPS ports. Within each entry the children are read in
        /// order: a name not starting with "http" or a false Enabled stops that entry, so Name and
        /// Enabled must come before Port. Device details change only when at least one port was
        /// found, and a protocol without a port is marked disabled.
        /// </summary>
        private void ParseOnvifDeviceNetworkProtocols() 
        {
            XmlNode nodeRoot = GetServiceOperationNode(@"Device/GetNetworkProtocols", false, true);
            if(nodeRoot == null)
            {
                return;
            }
            ushort httpPort = 0;
            ushort httpsPort = 0;
            foreach(XmlNode node in nodeRoot.ChildNodes)
            {
                if(node.LocalName == @"NetworkProtocols")
                {
                    string name = "";
                    foreach(XmlNode nod in node.ChildNodes)
                    {
                        if(nod.LocalName == @"Name")
                        {
                            name = nod.InnerText.ToLower();
                            if(!name.StartsWith(@"http"))
                            {
                                break;
                            }
                        }
                        if(nod.LocalName == @"Enabled" && !GuardedConvert.ToBoolean(nod.InnerText))
                        {
                            break;
                        }
                        if(nod.LocalName == @"Port")
                        {
                            switch(name)
                            {
                                case @"http":
                                    if(httpPort == 0)
                                    {
                                        httpPort = GuardedConvert.ToUInt16(nod.InnerText);
                                    }
                                    break;
                                case @"https":
                                    if(httpsPort == 0)
                                    {
                                        httpsPort = GuardedConvert.ToUInt16(nod.InnerText);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            if(httpPort > 0 || httpsPort > 0)
            {
                if(XmlDeviceDetails == null)
                {
                    XmlDeviceDetails = new XmlDeviceDetails();
                }
                if(httpPort > 0)
                {
                    XmlDeviceDetails.HttpPort = httpPort;
                }
                else
                {
                    XmlDeviceDetails.HTTPPortEnabled = false;
                }
                if(httpsPort > 0)
                {
                    XmlDeviceDetails.HttpsPort = httpsPort;
                }
                else
                {
                    XmlDeviceDetails.HTTPSPortEnabled = false;
                }
            }
        }
        /// <summary>
        /// Collects video and audio source configurations by token from Media (v1) or Media2
        /// profile shapes, keeping one per token. Cameras are numbered from 1 in collection order;
        /// an unnamed one gets the translated "Video source n [token]". The audio input count comes
        /// from profiles only when no other source set it.
        /// </summary>
        private void ParseOnvifMediaProfiles()
        {
            XmlNode nodeRoot = GetServiceOperationNode(string.Format("Media{0}/GetProfiles", ServiceVersionMedia == ServiceEn.Media2 ? "2" : ""), false, true);
            if(nodeRoot == null)
            {
                return;
            }
            Dictionary<string, string> cameraList = new Dictionary<string, string>();
            Dictionary<string, string> audioSourceList = new Dictionary<string, string>();
            foreach(XmlNode node in nodeRoot.ChildNodes)
            {
                if(node.LocalName != @"Profiles")
                {
                    continue;
                }
                foreach(XmlNode node2 in node.ChildNodes)
                {
                    switch(node2.LocalName)
                    {
                        case @"VideoSourceConfiguration":
                            ParseOnvifMediaProfilesSource(node2, cameraList);
                            break;
                        case @"AudioSourceConfiguration":
                            ParseOnvifMediaProfilesSource(node2, audioSourceList);
                            break;
                        case @"Configurations":
                            ParseOnvifMediaProfilesSource(OnvifTools.GetNode(node2.ChildNodes, @"VideoSource"), cameraList);
                            ParseOnvifMediaProfilesSource(OnvifTools.GetNode(node2.ChildNodes, @"AudioSource"), audioSourceList);
                            break;
                    }
                }
            }
            int idx = 0;
            foreach(KeyValuePair<string, string> item in cameraList)
            {
                idx++;
                string name = item.Value;
                if(String.IsNullOrEmpty(name))
                {
                    name = string.Format(tr(@"Video source {0} [{1}]"), idx, item.Key);
                }
                m_loadInitialValuesTask.CameraName.Add(idx, name);
                m_loadInitialValuesTask.Cameras.Add(new SectionVideo(1, (ushort)idx, 0, (ushort)idx, 0));
            }
            if(m_loadInitialValuesTask.AudioInputCount == 0 && m_audioSourcesCount < 0 && audioSourceList.Count > 0)
            {
                m_loadInitialValuesTask.AudioInputCount = audioSourceList.Count;
            }
        }
        /// <summary>
        /// Records the first name seen for each configuration token; a missing node or token adds
        /// nothing.
        /// </summary>
        private void ParseOnvifMediaProfilesSource(XmlNode node, Dictionary<string, string> sources)
        {
            if(node == null)
            {
                return;
            }
            string token = @"";
            XmlNode a = node.Attributes.GetNamedItem(@"token");
            if(a != null)
            {
                token = a.Value;
            }
            string name = OnvifTools.GetValue(node, @"Name");
            if(String.IsNullOrEmpty(token))
            {
                return;
            }
            if(!sources.ContainsKey(token))
            {
                sources.Add(token, name);
            }
        }
        /// <summary>
        /// Rebuilds m_mediaProfiles from the stored reply. SendValueResponseEvent calls it for any
        /// GetProfiles path before the callbacks run, so handlers see current profiles. Profiles
        /// without a token are skipped.
        /// </summary>
        private void ParseGetProfiles()
        {
            XmlNode nodeRoot = GetServiceOperationNode(string.Format("Media{0}/GetProfiles", ServiceVersionMedia == ServiceEn.Media2 ? "2" : ""), false, true);
            if(nodeRoot == null)
            {
                return;
            }
            m_mediaProfiles.Clear();
            foreach(XmlNode node in nodeRoot.ChildNodes)
            {
                if(node.LocalName != @"Profiles")
                {
                    continue;
                }
                string profileToken = @"";
                XmlNode a = node.Attributes.GetNamedItem(@"token");
                if(a != null)
                {
                    profileToken = a.Value;
                }
                if(IsNullOrEmpty(profileToken))
                {
                    continue;
                }
                OnvifMediaProfile profile = new OnvifMediaProfile(profileToken);
                m_mediaProfiles.Add(profile);
                foreach(XmlNode node2 in node.ChildNodes)
                {
                    switch(node2.LocalName)
                    {
                        case @"Name":
                            profile.Name = node2.InnerText;
                            break;
                        case @"VideoSourceConfiguration":
                            a = node2.Attributes.GetNamedItem(@"token");
                            if(a != null)
                            {
                                profile.VideoSource.Token = a.Value;
                            }
                            profile.VideoSource.Name = OnvifTools.GetValue(node2, @"Name");
                            profile.VideoSource.SourceToken = OnvifTools.GetValue(node2, @"SourceToken");
                            break;
                        case @"Configurations":
                            XmlNode viceoSource = OnvifTools.GetNode(node2.ChildNodes, @"VideoSource");
                            if(viceoSource != null)
                            {
                                a = viceoSource.Attributes.GetNamedItem(@"token");
                                if(a != null)
                                {
                                    profile.VideoSource.Token = a.Value;
                                }
                                profile.VideoSource.Name = OnvifTools.GetValue(viceoSource, @"Name");
                                profile.VideoSource.SourceToken = OnvifTools.GetValue(viceoSource, @"SourceToken");
                            }
                            ParsePTZ(OnvifTools.GetNode(node2.ChildNodes, @"PTZ"), profile);
                            break;
                        case @"PTZConfiguration":
                            ParsePTZ(node2, profile);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Takes the configuration token from the attribute and the node token from the NodeToken
        /// child.
        /// </summary>
        private void ParsePTZ(XmlNode ptzNode, OnvifMediaProfile profile)
        {
            if(ptzNode == null)
            {
                return;
            }
            XmlNode node = ptzNode.Attributes.GetNamedItem(@"token");
            if(node != null)
            {
                profile.PTZToken = node.Value;
            }
            profile.PTZNodeToken = OnvifTools.GetValue(ptzNode, @"NodeToken");
        }
        /// <summary>
        /// True once GetServices or GetCapabilities recorded a path for the service.
        /// </summary>
        public bool ServiceAvailable(ServiceEn service)
        {
            return m_deviceServicePathByService.ContainsKey(service);
        }
        public override void Ping(PingProtocolEn protocol = PingProtocolEn.Default, ValueOptions vo = null)
        {
            // ignore onvif device ping
            // check http connnection is stable by device status events
        }
        /// <summary>
        /// Disabling the timer first makes each enable yield a single Ping call.
        /// </summary>
        private void PingTimerEvent(object source, ElapsedEventArgs e)
        {
            if(m_shutdown)
            {
                return;
            }
            m_pingTimer.Enabled = false;
            Ping(PingProtocolEn.Default, GetValueOptions(OnPing));
        }
        private void OnPing(string id, object val, ValueOptions vo)
        {
        }
        public override void NotifyDeviceIsOnline(bool start, bool reloadInitialValues)
        {
            NotifyDeviceIsOnline(start, 1, reloadInitialValues);
        }
        /// <summary>
        /// The delay is in seconds: 30 gives an interval of 30000 ms. The reload flag is stored,
        /// and start=false stops the timer.
        /// </summary>
        public void NotifyDeviceIsOnline(bool start, int startDelaySec, bool reloadInitialValues = false)
        {
            if(m_pingTimer == null)
            {
                m_pingTimer = new Timer(startDelaySec * 1000);
                m_pingTimer.Elapsed += new System.Timers.ElapsedEventHandler(PingTimerEvent);
            }
            else
            {
                m_pingTimer.Interval = startDelaySec * 1000;
            }
            m_reloadInitialValues = reloadInitialValues;
            m_pingTimer.Enabled = start;
        }
        /// <summary>
        /// Sends SystemReboot; OnSystemRebootResponse handles the reply.
        /// </summary>
        public override void ResetHardware(bool sendCommand = true)
        {
            // https://www.onvif.org/ver10/device/wsdl/devicemgmt.wsdl#op.SystemReboot
            RequestAsync(new DeviceValueRequest(@"onvif:/Device/SystemReboot", GetValueOptions(OnSystemRebootResponse)));
        }
        /// <summary>
        /// After a successful reboot request the device is marked Unreachable and the timer
        /// restarts in 30 s with reload requested; after a failure it restarts without reload.
        /// </summary>
        private void OnSystemRebootResponse(string id, object val, ValueOptions vo)
        {
            if(!vo.Error)
            {
                Status = DeviceStatus.Unreachable;
                m_reloadInitialValues = true;
            }
            NotifyDeviceIsOnline(true, 30, !vo.Error);
        }
        public override void SetHardwareToDefaults()
        {
            SetHardwareToDefaults(@"Soft");
        }
        public override void SetHardwareToFactoryDefaults()
        {
            SetHardwareToDefaults(@"Hard");
        }
        /// <summary>
        /// type is "Soft" or "Hard"; it goes into the request body and, as the tag, to the response
        /// handler.
        /// </summary>
        private void SetHardwareToDefaults(string type)
        {
            // https://www.onvif.org/ver10/device/wsdl/devicemgmt.wsdl#op.SetSystemFactoryDefault
            ValueOptions valueOptions = GetValueOptions(OnSystemFactoryDefaultResponse, type);
            RequestAsync(new DeviceValueRequest(
                @"onvif:/Device/SetSystemFactoryDefault",
                @"<tds:FactoryDefault>" + type + @"</tds:FactoryDefault>",
                valueOptions));
        }
        /// <summary>
        /// Only a successful soft reset schedules the 30 s timer with reload; a hard reset only
        /// marks the device Unreachable.
        /// </summary>
        private void OnSystemFactoryDefaultResponse(string id, object val, ValueOptions vo)
        {
            if(vo == null)
            {
                return;
            }
            if(!vo.Error)
            {
                Status = DeviceStatus.Unreachable;
                string comtype = vo.Tag as string;
                if(comtype == @"Soft")
                {
                    m_reloadInitialValues = true;
                    NotifyDeviceIsOnline(true, 30, true);
                }
            }
        }
        /// <summary>
        /// Returns false unless the message contains ":Fault&gt;" and a document exists. It
        /// replaces soapError with the fault text and fills soapErrorRaw with formatted XML when
        /// that text is non-empty. notAuthorized is set when the raw text contains "NotAuthorized".
        /// </summary>
        private bool CheckParseSoapError(string msg, ref XmlDocument xmlDocResponse, ref string soapError, ref string soapErrorRaw, ref bool notAuthorized)
        {
            if(IsNullOrEmpty(msg) || !msg.Contains(@":Fault>"))
            {
                return false;
            }
            try
            {
                xmlDocResponse = new XmlDocument();
                xmlDocResponse.LoadXml(msg);
            }
            catch(Exception e)
            {
                Log(@"OnvifDevice.CheckParseSoapError: Parse: " + e.Message);
            }
            if(xmlDocResponse == null)
            {
                return false;
            }
            XmlNode fault = OnvifTools.GetNode(xmlDocResponse.ChildNodes, @"Envelope/Body/Fault");
            soapError = OnvifTools.TryGetErrorMessage(fault);
            if(!IsNullOrEmpty(soapError))
            {
                string error;
                soapErrorRaw = XmlTools.TryFormatXml(xmlDocResponse.OuterXml, out error, false);
            }
            notAuthorized = soapErrorRaw.Contains(@"NotAuthorized");
            return true;
        }
        /// <summary>
        /// Reset raises the request ID, so replies from any earlier upload are ignored. A missing
        /// file is reported as an error.
        /// </summary>
        public override CMMethodReturnValue PrepareToFirmwareUpload(StartFirmwareUploadArgs args)
        {
            CMMethodReturnValue ret = new CMMethodReturnValue();
            m_firmwareUpgradeTask.Reset();
            m_firmwareUpgradeTask.FileName = args.File.FullPath;
            if(!System.IO.File.Exists(m_firmwareUpgradeTask.FileName))
            {
                ret.Error = true;
                ret.ErrorMessage = $"File does not exist: {m_firmwareUpgradeTask.FileName}";
                Log(@"OnvifDevice.PrepareToFirmwareUpload: " + ret.ErrorMessage);
                return ret;
            }
            return ret;
        }
        /// <summary>
        /// Moves to GetStartFirmwareUpgrade and asks the device for an upload URI;
        /// FirmwareUpgradeResponse continues the sequence.
        /// </summary>
        public override CMMethodReturnValue StartFirmwareUpload(StartFirmwareUploadArgs args)
        {
            // https://www.onvif.org/ver10/device/wsdl/devicemgmt.wsdl#op.StartFirmwareUpgrade
            m_firmwareUpgradeTask.Stage = FirmwareUpgradeTask.StageEn.GetStartFirmwareUpgrade;
            RequestAsync(new DeviceValueRequest(@"onvif:/Device/StartFirmwareUpgrade", GetValueOptions(FirmwareUpgradeResponse)));
            return new CMMethodReturnValue();
        }
        /// <summary>
        /// Cancels every pending request of the shared client, not only the upload.
        /// </summary>
        public override void TerminateFirmwareUpload(IFirmwareUpload firmwareUpload)
        {
            if(m_httpClient != null)
            {
                m_httpClient.CancelPendingRequests();
            }
        }
        /// <summary>
        /// Resetting the task also raises the request ID, so late upload replies are dropped.
        /// </summary>
        public override void CleanupFirmwareUpload()
        {
            m_firmwareUpgradeTask.Reset();
        }
        /// <summary>
        /// Handles the StartFirmwareUpgrade reply. It is ignored after a reset or for other ids,
        /// and the stored reply is read under its own key without Set-to-Get conversion. UploadUri
        /// and the two delays are read, negative parse results are ignored, and with a URI the
        /// one-shot timer is armed: UploadDelay 5 gives 5000 ms, and 0 gives 1000 ms.
        /// </summary>
        private void FirmwareUpgradeResponse(string id, object val, ValueOptions vo)
        {
            if(m_firmwareUpgradeTask.Stage == FirmwareUpgradeTask.StageEn.None)
            {
                return;
            }
            if(id != @"onvif:/Device/StartFirmwareUpgrade")
            {
                return;
            }
            if(vo.Error)
            {
                SendFirmwareUploadStatusChangedEvent(new FirmwareUploadEventArgs(this, FirmwareUploadStatusEn.Failed, "", vo.ErrorMessage));
                return;
            }
            XmlNode node = GetServiceOperationNode(@"Device/StartFirmwareUpgrade", false, false);
            if(node == null)
            {
                SendFirmwareUploadStatusChangedEvent(new FirmwareUploadEventArgs(this, FirmwareUploadStatusEn.Failed, "", tr(@"File with necessary information for upload not received")));
                Log(@"Get StartFirmwareUpgrade failed");
                return;
            }
            int time = 0;
            foreach(XmlNode childNode in node.ChildNodes)
            {

                switch(childNode.LocalName)
                {
                    case @"UploadUri":
                        m_firmwareUpgradeTask.UploadUri = childNode.InnerText;
                        break;
                    case @"UploadDelay":
                        time = OnvifTools.ParseTime(childNode.InnerText);
                        if(time >= 0)
                        {
                            m_firmwareUpgradeTask.UploadDelay = time;
                        }
                        break;
                    case @"ExpectedDownTime":
                        time = OnvifTools.ParseTime(childNode.InnerText);
                        if(time >= 0)
                        {
                            m_firmwareUpgradeTask.ExpectedDownTime = time;
                        }
                        break;
                }
            }
            if(m_firmwareUpgradeTask.UploadUri.Length > 0)
            {
                m_firmwareUpgradeTask.Stage = FirmwareUpgradeTask.StageEn.UploadDelay;
                if(m_firmwareUpgradeTimer == null)
                {
                    m_firmwareUpgradeTimer = new Timer();
                    m_firmwareUpgradeTimer.AutoReset = false;
                    m_firmwareUpgradeTimer.Elapsed += new System.Timers.ElapsedEventHandler(FirmwareUpgradeTimer_Elapsed);
                }
                if(m_firmwareUpgradeTask.UploadDelay > 0)
                {
                    m_firmwareUpgradeTimer.Interval = m_firmwareUpgradeTask.UploadDelay * 1000;
                }
                else
                {
                    m_firmwareUpgradeTimer.Interval = 1000;
                }
                m_firmwareUpgradeTimer.Start();
                return;
            }
            SendFirmwareUploadStatusChangedEvent(new FirmwareUploadEventArgs(this, FirmwareUploadStatusEn.Failed, "", tr(@"File with necessary information for upload is empty")));
            Log(@"StartFirmwareUpgradeResponse is empty");
        }
        /// <summary>
        /// The stage guard blocks a second concurrent upload. The file goes out as an octet stream
        /// with RequestID as the user token, which OnResponse routes to the firmware handler.
        /// </summary>
        private void UploadFirmware()
        {
            if(m_firmwareUpgradeTask.Stage == FirmwareUpgradeTask.StageEn.UploadingFirmware)
            {
                return;
            }
            m_firmwareUpgradeTask.Stage = FirmwareUpgradeTask.StageEn.UploadingFirmware;
            try
            {
                // https://www.onvif.org/ver10/device/wsdl/devicemgmt.wsdl#op.FirmwareUpgrade
                m_httpClient.SendAsync(
                    m_firmwareUpgradeTask.UploadUri,
                    new AdvStreamContent(m_firmwareUpgradeTask.FileName, "application/octet-stream"),
                    OnResponse,
                    m_firmwareUpgradeTask.RequestID
                );
            }
            catch(Exception e)
            {
                Log(@"OnvifDevice.UploadFirmware: " + e.Message);
                SendFirmwareUploadStatusChangedEvent(new FirmwareUploadEventArgs(this, FirmwareUploadStatusEn.Failed, "", e.Message));
                return;
            }
        }
        /// <summary>
        /// Entries are tagged with the MAC for CBS devices and with the URL ID otherwise.
        /// </summary>
        private void Log(string msg)
        {
            CmLog.Log(LoggingCategory.ONVIF, msg, IsCBSDevice ? MacAddress : URL.ID);
        }
        /// <summary>
        /// Writes only with ONVIF logging on; Events operations also need ONVIFEvents. The item,
        /// framed by begin and end markers, goes to the output dialog and the log.
        /// </summary>
        private void LogXmlItem(string serviceOperation, string xAddr, string xmlContent, bool request)
        {
            if(!CmLog.Active.HasFlag(LoggingCategory.ONVIF))
            {
                return;
            }
            if(!CmLog.Active.HasFlag(LoggingCategory.ONVIFEvents) && serviceOperation.StartsWith("Events/"))
            {
                return;
            }
            string id = FileTools.ReplaceInvalidFileNameChars(URL.ID);
            string xmlItem = string.Format("\nURL: {9}\nTime: {10}\n{0} {1}:{2} {3}:{4} {5}:{6}\n{7}\n{8}"
                , "#_XML_ITEM_BEGIN_#", @"ServiceOperation",
                serviceOperation, "XAddr", xAddr, "IOType", request ? "request" : "response",
                xmlContent, "#_XML_ITEM_END_#", id, System.DateTime.Now.ToString(@"dd.MM.yyyy HH:mm:ss.ffff"));
            OutputDialog.AppendTextLine(xmlItem, OutputDialog.DestinationEn.Onvif);
            CmLog.Log(LoggingCategory.ONVIF, xmlItem, id);
        }
        /// <summary>
        /// Writes only with device IO logging on; the error text is appended only for log types
        /// included in RcppDevice.IoErrorLogTypes.
        /// </summary>
        private void LogNet(LoggingType logType, string url, OnvifOperation onvifOperation, string val, string errMsg, ValueOptions vo)
        {
            if(!CmLog.DeviceIoLoggingEnabled)
            {
                return;
            }
            if(onvifOperation == null)
            {
                return;
            }
            string txt = url + @"  OpCode: " + @"onvif:/" + onvifOperation.ServiceOperationString + @".";
            if(val != null && val.Length > 0)
            {
                txt += @".  Value: "+ val.ToString();
            }
            if((RcppDevice.IoErrorLogTypes & logType) != 0)
            {
                txt += @".  " + errMsg;
            }
            CmLog.Log(logType, txt);
        }
        /// <summary>
        /// Fires one callback per merged request. A missing reply sets status -1 when none was
        /// recorded and takes the error text from the operation; callbacks fire only when a status
        /// exists.
        /// </summary>
        private void SendValueResponseEvents(OnvifOperation onvifOperation, string url)
        {
            if(onvifOperation == null)
            {
                return;
            }
            string firstPath = @"onvif:/" + onvifOperation.ServiceOperationString;
            XmlNode node = onvifOperation.Response;
            if(node == null)
            {
                if(onvifOperation.RequestStatus == RequestStatusEn.None)
                {
                    onvifOperation.RequestStatus = -1;
                }
                if(onvifOperation.ErrorMessage.Length == 0)
                {
                    string errmsg = OnvifTools.TryGetErrorMessage(onvifOperation);
                    if(errmsg.Length > 0)
                    {
                        onvifOperation.ErrorMessage = errmsg;
                        onvifOperation.RequestStatus = -1;
                    }
                }
            }
            if(onvifOperation.RequestStatus != RequestStatusEn.None)
            {
                foreach(DeviceValueRequest req in onvifOperation.Params)
                {
                    string path = firstPath;
                    string elem = "";
                    // Example: base "onvif:/Device/GetDeviceInformation" is 34 characters and
                    // ".../Model" is 40, so 40 > 35 and the callback gets the full path with
                    // element "Model".
                    if(req.Path.Length > firstPath.Length + 1)
                    {
                        path = req.Path;
                        elem = onvifOperation.GetParam(req);
                    }
                    string val = "";
                    // Values are read only for Get operations; other operation types report "".
                    if(onvifOperation.OperationType == OperationTypeEn.Get)
                    {
                        val = OnvifTools.GetValue(node, elem);
                    }
                    try
                    {
                        SendValueResponseEvent(path, val, req.ValueOptions, onvifOperation);
                    }
                    catch(DeserializerException e)
                    {
                        Log(e.Message);
                    }
                    LogNet(onvifOperation.RequestStatus == RequestStatusEn.Successful ? LoggingType.RESPONSE_SUCCESSFUL : LoggingType.RESPONSE_ERROR, url, onvifOperation, val, onvifOperation.ErrorMessage, req.ValueOptions);
                }
            }
        }
        /// <summary>
        /// Status becomes 0 on success and the recorded code otherwise (-1, 400, 401, ...), which
        /// is what LoadInitialValuesValueReceived switches on. The operation is attached to VOOnvif
        /// options for the handlers.
        /// </summary>
        private void SendValueResponseEvent(string path, string val, ValueOptions vo, OnvifOperation onvifOperation)
        {
            vo.Status = onvifOperation.RequestStatus != RequestStatusEn.Successful ? onvifOperation.RequestStatus : 0;
            vo.ErrorMessage = onvifOperation.ErrorMessage;
            if(IsNullOrEmpty(vo.CommandID))
            {
                vo.CommandID = path;
            }
            vo.IsReadOperation = onvifOperation.OperationType == OperationTypeEn.Get;
            object val2 = val;
            if(vo is VOOnvif)
            {
                (vo as VOOnvif).Operation = onvifOperation;
            }
            if(path.Contains(@"GetProfiles"))
            {
                ParseGetProfiles();
            }
            if(vo.Device == null)
            {
                vo.Device = this;
            }
            vo.SendResponse(val2);
        }
        /// <summary>
        /// Runs OnResponse on a task, so local failures take the same asynchronous path as network
        /// replies and the next queued operation is not sent on the failing call's stack.
        /// </summary>
        private void OnHttpClientOperationFinishedThread(AdvHttpClientResponse r)
        {
            Task.Run(() =>
            {
                OnResponse(r);
            });
        }
        /// <summary>
        /// Central reply handler. Progress reports feed the firmware upload; uint tokens go to the
        /// firmware handler and HttpClientUserTag tokens to the SOAP path. The SOAP path records
        /// the status, error, parsed document and device status, stores the operation, sends the
        /// next queued one and then fires the callbacks.
        /// </summary>
        protected override void OnResponse(AdvHttpClientResponse r)
        {
            if(r.PercentDone > 0 && r.PercentDone < 100)
            {
                if(r.UserToken == null)
                {
                    return;
                }
                if(m_firmwareUpgradeTask.Stage != FirmwareUpgradeTask.StageEn.UploadingFirmware)
                {
                    return;
                }
                if(m_firmwareUpgradeTask.RequestID != (uint)r.UserToken)
                {
                    return;
                }
                SendFirmwareUploadStatusChangedEvent(new FirmwareUploadEventArgs(this, FirmwareUploadStatusEn.UploadingFile, r.PercentDone, "", ""));
            }
            // Only completed responses with a user token go past this point.
            if(r == null || r.UserToken == null || !r.Completed)
            {
                return;
            }
            HttpClientUserTag userTag = null;
            if(r.UserToken is HttpClientUserTag)
            {
                userTag = (HttpClientUserTag)r.UserToken;
            }
            else if(r.UserToken is uint)
            {
                FirmwareUpgradeHttpClient_operationFinished(r);
                return;
            }
            if(userTag == null)
            {
                return;
            }
            if(!EncryptionPassed())
            {
                r.ErrorMessage = tr(@"Secure connection failed.");
            }
            string soapError = !IsNullOrEmpty(r.ErrorMessage) ? r.ErrorMessage : "";
            // A Server header containing "ODE/" marks the device as emulated, which GetNatUrl
            // checks before rewriting addresses.
            if(m_httpHeaderServer == null && r.HttpResponseMessage != null && r.HttpResponseMessage.Headers != null)
            {
                m_httpHeaderServer = r.HttpResponseMessage.Headers.Server.ToString();
                if(m_httpHeaderServer.Contains(@"ODE/"))
                {
                    m_onvifDeviceInfo.IsEmulated = true;
                }
            }
            bool digest = false;
            string soapErrorRaw = "";
            int errorcode = r.HttpResponseMessage != null ? (int)r.HttpResponseMessage.StatusCode : 0;
            // For non-OK replies the raw body is kept for logging, and a Digest challenge is noted
            // for the fallback decision.
            if(r.HttpResponseMessage != null && r.HttpResponseMessage.StatusCode != HttpStatusCode.OK)
            {
                string error;
                soapErrorRaw = XmlTools.TryFormatXml(r.StringContent, out error, false);
                foreach(System.Net.Http.Headers.AuthenticationHeaderValue lp in r.HttpResponseMessage.Headers.WwwAuthenticate)
                {
                    if(lp.Scheme == @"Digest")
                    {
                        digest = true;
                        break;
                    }
                }
            }
            XmlDocument xdr = null;
            bool notAuthorized = false;
            // A fault reporting NotAuthorized is treated as 401 whatever the HTTP status.
            if(CheckParseSoapError(r.StringContent, ref xdr, ref soapError, ref soapErrorRaw, ref notAuthorized))
            {
                if(notAuthorized)
                {
                    errorcode = 401;
                }
            }

            OnvifOperation onvifOperation = userTag.Operation;
            // Stored before the callbacks, so their GetServiceOperationNode lookups see this
            // reply.
            lock(m_onvifOperation)
            {
                m_onvifOperation[onvifOperation.ServiceOperationString] = onvifOperation;
            }
            if(soapError.Length > 0)
            {
                onvifOperation.RequestStatus = errorcode;
                onvifOperation.ErrorMessage = soapError;
                if(digest)
                {
                    onvifOperation.WWWAuthenticateDigest = true;
                }
                // 401 or 403 shows the device is reachable but not authenticated, so the status
                // becomes Online.
                switch(onvifOperation.RequestStatus)
                {
                    case 401:
                    case 403:
                        if(Status != DeviceStatus.Online)
                        {
                            Status = DeviceStatus.Online;
                        }
                        break;
                }
                if(xdr != null)
                {
                    onvifOperation.XmlDocResponse = xdr;
                }
                LogXmlItem(onvifOperation.ServiceOperationString, userTag.XAddr, soapErrorRaw.Length > 0 ? soapErrorRaw : soapError, false);
            }
            else
            {
                LogXmlItem(onvifOperation.ServiceOperationString, userTag.XAddr, OnvifTools.GetFormattedXmlString(r.StringContent), false);
                onvifOperation.RequestStatus = RequestStatusEn.Successful;
                if(!IsNullOrEmpty(r.StringContent))
                {
                    onvifOperation.XmlDocResponse = null;
                    // The reply is parsed only if it contains "<Name>Response", or when the client
                    // reported an error; otherwise the stored document stays null and the
                    // callbacks see a failure.
                    if(!r.Error && !r.StringContent.Contains(onvifOperation.Name + @"Response"))
                    {
                        Log(string.Format(@"OnvifDevice.OnHttpClientOperationFinished: Response XML does not contain ""{0}Response""", onvifOperation.Name));
                    }
                    else
                    {
                        try
                        {
                            onvifOperation.XmlDocResponse = new XmlDocument();
                            onvifOperation.XmlDocResponse.LoadXml(r.StringContent);
                        }
                        catch(Exception e)
                        {
                            Log(@"OnvifDevice.OnHttpClientOperationFinished: Parse: " + e.Message);
                        }
                    }
                    if(onvifOperation.XmlDocResponse != null)
                    {
                        switch(onvifOperation.Name)
                        {
                            case @"SetNetworkInterfaces":
                            case @"SetHostnameFromDHCP":
                                if(onvifOperation.XmlDocResponse.InnerText.Contains(@"true"))
                                {
                                    m_rebootNeeded = true;
                                }
                                break;
                        }
                    }
                }
                if(Status != DeviceStatus.Authenticated)
                {
                    Status = DeviceStatus.Authenticated;
                }
            }
            // The next queued operation is sent before this one's callbacks run.
            if(userTag.Pending.Count > 0)
            {
                RequestAsyncPriv(userTag.Pending);
            }
            SendValueResponseEvents(onvifOperation, GetDeviceURI() + userTag.XAddr);
            return;
        }
        /// <summary>
        /// Ignored when the token does not match the current RequestID or the stage is not
        /// UploadingFirmware. Success reports Reboot and waits ExpectedDownTime seconds (1 s if
        /// zero) before Completed; failure sets Error and reports the fault text when there is one.
        /// </summary>
        private void FirmwareUpgradeHttpClient_operationFinished(AdvHttpClientResponse r)
        {
            if(r.UserToken == null)
            {
                return;
            }
            if(m_firmwareUpgradeTask.Stage != FirmwareUpgradeTask.StageEn.UploadingFirmware)
            {
                return;
            }
            if((uint)r.UserToken != m_firmwareUpgradeTask.RequestID)
            {
                return;
            }
            if(!r.Error)
            {
                SendFirmwareUploadStatusChangedEvent(new FirmwareUploadEventArgs(this, FirmwareUploadStatusEn.Reboot));
                m_firmwareUpgradeTask.Stage = FirmwareUpgradeTask.StageEn.DownTime;
                if(m_firmwareUpgradeTask.ExpectedDownTime > 0)
                {
                    m_firmwareUpgradeTimer.Interval = m_firmwareUpgradeTask.ExpectedDownTime * 1000;
                }
                else
                {
                    m_firmwareUpgradeTimer.Interval = 1000;
                }
                m_firmwareUpgradeTimer.Start();
            }
            else
            {
                m_firmwareUpgradeTask.Stage = FirmwareUpgradeTask.StageEn.Error;
                string error = r.ErrorMessage;
                XmlDocument xdr = null;
                string soapErrorRaw = "";
                bool notAuthorized = false;
                CheckParseSoapError(r.StringContent, ref xdr, ref error, ref soapErrorRaw, ref notAuthorized);
                Log(@"OnvifDevice.UploadDataCompleted: " + error);
                SendFirmwareUploadStatusChangedEvent(new FirmwareUploadEventArgs(this, FirmwareUploadStatusEn.Failed, error, ""));
            }
        }
        /// <summary>
        /// Reloads after an address change, except while the handler is disabled during the IPv6
        /// update or before any load has been attempted.
        /// </summary>
        protected override void OnUrlChanged(DBProperty name, object oldVal, object newVal)
        {
            base.OnUrlChanged(name, oldVal, newVal);
            if(!m_onUrlChangedEventHandlerEnabled)
            {
                return;
            }
            if(InitialValuesState == InitialValuesState.NotLoaded)
            {
                return;
            }
            LoadInitialValues();
        }
        /// <summary>
        /// One-shot timer step: UploadDelay starts the upload and DownTime reports Completed. After
        /// a reset the stage is None, and the tick does nothing.
        /// </summary>
        private void FirmwareUpgradeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            m_firmwareUpgradeTimer.Stop();
            switch(m_firmwareUpgradeTask.Stage)
            {
                case FirmwareUpgradeTask.StageEn.UploadDelay:
                    UploadFirmware();
                    break;
                case FirmwareUpgradeTask.StageEn.DownTime:
                    m_firmwareUpgradeTask.Stage = FirmwareUpgradeTask.StageEn.Completed;
                    SendFirmwareUploadStatusChangedEvent(new FirmwareUploadEventArgs(this, FirmwareUploadStatusEn.Completed));
                    break;
            }
        }
    }
}
