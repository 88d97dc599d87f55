using Britetec.VidosLite.ConfigManager.ApplicationBase;
using Britetec.VidosLite.ConfigManager.ClustersHost;
using Britetec.VidosLite.ConfigManager.Communication.RCP.Responses;
using Britetec.VidosLite.ConfigManager.Configuration.Constants;
using Britetec.VidosLite.ConfigManager.Devices;
using Britetec.VidosLite.ConfigManager.Devices.StatusChecks;
using Britetec.VidosLite.ConfigManager.GlobalData;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.RcpTargetRequests;
using Britetec.VidosLite.ConfigManager.Security;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Utility.CMSecureStorage;
using DevComponents.DotNetBar;
using Britetec;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.RcpTransport;
using Britetec.VidosLite.ConfigManager.RcpVisa;
using Hashtable = System.Collections.Hashtable;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Ixdalin.Trs;
using Britetec.VidosLite.ConfigManager.Resources.Devices.Utils;
using Britetec.VidosLite.ConfigManager.Configuration;
using Britetec.VidosLite.ConfigManager.DBControls.DBCollections;
using Britetec.VidosLite.ConfigManager.Resources.Devices.OperationalModes;
using static Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice;
using Britetec.VidosLite.ConfigManager.Resources.Exceptions;
using Britetec.VidosLite.ConfigManager.Shared;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Common;
using Britetec.VidosLite.ConfigManager.DataContracts;
using Britetec.VidosLite.ConfigManager.RecordingDump;
using Britetec.VidosLite.ConfigManager.Resources.Pages.Volatile;
using System.Reflection;
using System.Security;
using System.ComponentModel.Design;
using Britetec.VidosLite.ConfigManager.Common.Constants;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Common.Extensions;
using Britetec.VidosLite.ConfigManager.Resources.Exceptions.Target;
using Britetec.VidosLite.ConfigManager.Resources.Devices.SubDevices;
using Britetec.VidosLite.ConfigManager.Resources.Exceptions.Common;
using Britetec.VidosLite.ConfigManager.Common.ExceptionHandling;
using Ixdalin.VideoSDK.GCALib;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Legacy;
using Britetec.VidosLite.ConfigManager.Resources.SpecialForms;
using Britetec.VidosLite.ConfigManager.Resources.Exceptions.Common.State;
using Britetec.VidosLite.ConfigManager.TypeDefinitions;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.DeviceOptions;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources.Certificates;
using Britetec.VidosLite.ConfigManager.Resources.DeviceSync;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Resources.OnvifRecording;
using Britetec.VidosLite.ConfigManager.RcppTools.Utils;
using Device = Britetec.VidosLite.ConfigManager.Resources.Devices.Device;
using FileMode = System.IO.FileMode;
using GroupItem = Britetec.VidosLite.ConfigManager.Resources.SubDevices.GroupItem;
using GroupItemCollection = Britetec.VidosLite.ConfigManager.Resources.SubDevices.GroupItemCollection;
using GroupType = Britetec.VidosLite.ConfigManager.Resources.GroupType;
using HttpWebRequest = System.Net.HttpWebRequest;
using HttpWebResponse = System.Net.HttpWebResponse;
using Input = Britetec.VidosLite.ConfigManager.DBControls.DBCollections.Input;
using Output = Britetec.VidosLite.ConfigManager.DBControls.DBCollections.Output;
using Task = System.Threading.Tasks.Task;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Hardware;
using Britetec.VidosLite.ConfigManager.PageCollections.ParameterDependencyChecks;
using Britetec.VidosLite.ConfigManager.RcppTools.Constants;
using Britetec.VidosLite.ConfigManager.Resources.Cameras;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Controls.Core;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Britetec.VidosLite.ConfigManager.WebAppsHost;
using Britetec.VidosLite.ConfigManager.XAML;
using Britetec.VidosLite.ConfigManager.Common.Factories.Transports;
using Britetec.VidosLite.ConfigManager.ServicesConfiguration;
using Britetec.VidosLite.ConfigManager.Preferences;
using Microsoft.Extensions.DependencyInjection;
using System.Data;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
  using DeviceType = Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType;

  /// <summary>
  /// Connects a device to RCP+
  /// </summary>
  public partial class RcppDevice : Device
  {
    #region public constants

    /// <summary>
    /// default read timeout in millliseconds
    /// </summary>
    public const int DefaultReadTimeout = 5000;
    /// <summary>
    /// default write timeout in millliseconds
    /// </summary>
    public const int DefaultWriteTimeout = 5000;
    public const string DefaultIP = "192.168.0.1";
    public const string InvalidAuthorizationLevel = "RcpPlus:\"Invalid auth level\"";
    internal const int AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS = 255;
    internal const int AUTH_LEVEL_COMMAND_AUTHENTICATED = 2;

    #endregion

    #region events

    // This event is raised, if any device sends its changed value. 
    public static event SendValueChangedEvent SendValueChanged;
    public static event SendcmUnitNameChangedEvent SendcmUnitNameChanged;
    public static event SendCmUnitIPAddressChangedEvent SendCmUnitIPAddressChanged;
    public static event SendcmUnitPasswordChangedEvent SendcmUnitPasswordChanged;
    public static event SendCmMonitorNameChangedEvent SendCmMonitorNameChanged;
    public static event SendCmCameraNameChangedEvent SendCmCameraNameChanged;

    public event RcpPlusMessageReceivedEvent rcpPlusMessageReceived;
    public event RecordingManagerStatusChangedEvent recordingManagerStatusChanged;
    public event LoadAutodetectXmlResponseEvent loadAutodetectXmlResponse;
    public event Action<IDevice> subDeviceListChanged;

    #endregion

    #region class data

    private PingProtocolEn m_pingProtocol;

    /// <summary>
    /// Whether to delay an event or a secureEvent pending responses to chained requests
    /// </summary>
    private bool m_waitForAllInitialValuesSend;
    private object m_sid;
    private System.Timers.Timer m_loadInitialValuesTimer;
    private bool m_hasMassStorage;
    private BiComDeviceProperties m_biComDeviceProperties;
    private bool m_loadInitialValuesOld;
    private uint m_clusterID;
    private StorageReport m_storageReport;
    private int m_biComCmdUnlockTickCount;
    private RecordingSettingsDump m_recordingSettingsDump;
    private bool m_isBackupServer;
    private int m_setConfiguredFlag;
    private string m_deviceName;
    private uint m_swVersionInt;
    private int m_initialValuesRequested;
    private int m_initialValuesReceiveSucceeded;
    private int m_initialValuesReceiveFailed;
    private bool m_checkAccessOption;
    private NetworkCredential m_credential;
    private LoadInitialValuesMode m_loadInitialValuesMode;

    /// <summary>
    /// Alive ping timer. Indicates online state when running.
    /// </summary>
    private System.Timers.Timer m_pingTimer;

    private bool m_reloadWhenOnline;
    private ClusterGroupSettings m_clusterGroupSettings;
    private ConfAddRemoteDeviceCollection m_confAddRemoteDeviceCollection;
    private static string NotConfigured;

    private uint m_pendingWriteProcesses;                          // Pending Write-Processes, updated by rcpCallbackWrite with Interlocked
    internal RcpClient m_rcpClient;
    private long m_rcpClientSubscribedMessageId;
    private AutodetectXmlCollection m_autodetectXmlCollection;
    private static System.Collections.Queue m_rcpCallbackReadQueue;
    private static System.Collections.Queue m_rcpCallbackWriteQueue;

    private BiComSubComponentVersion m_biComSubComponentVersion;
    public ISystemConfig SystemConfig;
    private OnvifDevice m_onvifDevice;
    private bool m_supportLinkedDevice;
    private CameraItemCollection m_vsgCameraCollection;
    internal int LastAuthLevel;

    private int m_loadInitialValuesLevel = -1;
    private RecordingManager m_recordingManager = new RecordingManager();

    /// <summary>
    /// Local virtual lines configuration
    /// </summary>
    private ConfVirtualLines m_confVirtualLines = new ConfVirtualLines();

    private ushort m_cameraFrontendIDOld = 1;
    private bool m_loadLocalHttpPort = true;
    private readonly SemaphoreSlim m_rcpClientSemaphore = new SemaphoreSlim(1, 1);
    private int m_readTimeout = 5000;
    private int m_writeTimeout = 5000;

    /// <summary>
    /// Message consumer registration for RCP+ events.
    /// </summary>
    private ConcurrentDictionary<OpCode, IMessageConsumer[]> m_messageSubscriptions = new ConcurrentDictionary<OpCode, IMessageConsumer[]>();
    private ConcurrentDictionary<IMessageConsumer, System.ComponentModel.ISynchronizeInvoke> m_messageSync = new ConcurrentDictionary<IMessageConsumer, System.ComponentModel.ISynchronizeInvoke>();

    private Hashtable m_HDRecordProfiles = new Hashtable();
    private Hashtable m_HDRecordProfilesSecondary = new Hashtable();
    private Hashtable m_HDRecordSchedule = new Hashtable();
    private Hashtable m_HDRecordScheduleSecondary = new Hashtable();
    private Hashtable m_HDRecordHolidays = new Hashtable();

    /// <summary>
    /// Collection of RcpPlus values.
    /// </summary>
    private Hashtable m_rcpPlusValues = new Hashtable();

    /// <summary>
    /// BiCom command responses.
    /// </summary>
    private Hashtable m_biComValues = new Hashtable();

    /// <summary>
    /// Lock object for thread-safe RcppDevice.m_rcpClient creation.
    /// </summary>
    private object m_rcpClientLock = new object();

    /// <summary>
    /// Queue of pending BiCom commands.
    /// </summary>
    private Queue<BicomCommand> m_bicomCommandQueue = new Queue<BicomCommand>();
    /// <summary>
    /// BiCom commands already forwarded that are awaiting a response.
    /// </summary>
    private List<BicomCommand> m_bicomProgressList = new List<BicomCommand>(20);

    /// <summary>
    /// Last written command to prevent reload due to reflected notification.
    /// </summary>
    private Dictionary<ushort, string> m_valueChanged = new Dictionary<ushort, string>();

    private string MSG_CameraFrontendNotAvailable = tr("Camera frontend not available");

    #endregion

    #region constructor/destructor
    /// <summary>
    /// Standard constructor. The values may be initially empty, and filled soon after creation.
    /// </summary>
    /// <param name="type">The device type, eg. DefaultDevice.D</param>
    /// <param name="name">Device name as a string, initially the device name</param>
    /// <param name="url">The device host url including protocol eg. http://10.0.0.1</param>
    public RcppDevice(DeviceType type, string name, Url url)
      : base(type, name, url)
    {
      m_progID = "GCA.VIP.DeviceProxy";
      AddRcppValue(OpCode.DeviceName, 0, name, null, false);

      if (m_rcpCallbackReadTimer == null)
      {
        m_rcpCallbackReadTimer = new System.Timers.Timer();
        m_rcpCallbackReadTimer.Interval = 1;
        m_rcpCallbackWriteTimer = new System.Timers.Timer();
        m_rcpCallbackWriteTimer.Interval = 1;
        m_rcpCallbackReadTimer.Elapsed += new ElapsedEventHandler(RcpCallbackReadTimerEvent);
        m_rcpCallbackWriteTimer.Elapsed += new ElapsedEventHandler(RcpCallbackWriteTimerEvent);
        m_rcpCallbackReadQueue = new System.Collections.Queue();
        m_rcpCallbackWriteQueue = new System.Collections.Queue();
      }

      m_recordingManager.actionStatusChanged += OnRecordingManagerStatusChanged;

      // define icon set, initial rcpp device type no bicom and override later
      if (this.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera))
      {
        IconSet = TypeInfo.FeatureSet.HasFlag(DeviceFeature.PTZ) ? IconIndexSet.Camera_PTZ : IconIndexSet.Camera;
      }
      else if (IsStorageManagerFamily)
      {
        IconSet = IconIndexSet.VRM;
      }

      CreateCameras(); 
    }

    #endregion

    #region public instance members
    #region properties

    public override DeviceClassType DeviceClassType
    {
      get { return DeviceClassType.Rcpp; }
    }

    public override OnvifDevice OnvifDeviceClass
    {
      get { return m_onvifDevice; }
    }

    public override bool HasMassStorage
    {
      get { return m_hasMassStorage; }
    }

    public override RcppDevice RcppDeviceClass
    {
      get { return this; }
    }

    public override ITLS TLS
    {
      get
      {
        if (m_tls == null)
          m_tls = new RcpTLS(this);

        return m_tls;
      }
    }

    /// <summary>
    /// Get/Set name of type RpcPlusDevice
    /// </summary>
    private void TrySetName(bool forceEvent = false)
    {
      var oldname = Name;
      var rcpPlusValue = GetDeviceValue((ushort)0x0024 /* device name */);

      string name = null;
      if (rcpPlusValue != null)
      {
        name = rcpPlusValue.GetString(0);
        if (!String.IsNullOrEmpty(name)) name = name.TrimEnd('\x00');

        if (String.IsNullOrEmpty(name)) name = null;
      }

      if (m_deviceName != name)
      {
        m_deviceName = name;
      }

      if (oldname != Name || forceEvent)
        SendPropertyChangedEvent(DBProperty.Name);
    }

    public override string Name
    {
      get
      {
        if (m_deviceName != null) return m_deviceName;
        if (base.Name != null) return base.Name;

        if (!String.IsNullOrEmpty(m_url?.ID)) // alternate
        {
          if (m_url.IpAddressV4 == NotConfiguredIP)
          {
            if (NotConfigured == null)
              NotConfigured = tr("Device not configured");
            return NotConfigured;
          }

          return m_url.ID;
        }

        return string.Empty;
      }
      set
      {
        AddRcppValue(OpCode.DeviceName, 0, value, null, true);
      }
    }

    public override string HttpUrl
    {
      get
      {
        var url = URL.URL;

        // rcpp device, take default http port number
        if (URL.Protocol == null || URL.Protocol.StartsWith("http") == false)
        {
          var httpPort = TryGetHttpPort();
          url = m_url.ToProtocol("http", m_url.Port);

          // standard http port?
          if (httpPort > 0)
            url = m_url.ToProtocol("http", httpPort);

          // standard https port?
          var httpsPort = TryGetHttpsPort();
          if (httpsPort > 0)
            url = m_url.ToProtocol("https", httpsPort);

          if (httpPort <= 0 && httpsPort <= 0 && m_url.Port == 1756)
            url = m_url.ToProtocol("http", 80);
        }

        return url;
      }
    }
		public override SecureString SecureHttpUrl
		{
			get
			{
        if (URL.Protocol == null || URL.Protocol.StartsWith("http") == false)
        {
          var httpURL = new Url(URL.SecureURL)
          {
            Protocol = "http"
          };
          var httpPort = TryGetHttpPort();
          if (httpPort != 0)
            httpURL.Port = httpPort;

          httpPort = TryGetHttpsPort();
          if (httpPort != 0)
          {
            httpURL.Protocol = "https";
            httpURL.Port = httpPort;
          }

          return httpURL.SecureURL;
        }

        return URL.SecureURL;
			}
		}

		internal ushort TryGetHttpPort()
    {
      var httpPort = GetDeviceValue((ushort)0x0954 /* http port */);
      if (httpPort != null)
      {
        var port = httpPort.GetUInt16(0);
        if (port != 0)
          return port;
      }

      // optional http port from scan result
      if ((XmlDeviceDetails != null) && XmlDeviceDetails.HTTPPortEnabled)
        return XmlDeviceDetails.HttpPort;

      return 0;
    } // TryGetHttpPort

    internal ushort TryGetHttpsPort()
    {
      var httpPort = GetDeviceValue((ushort)0x0A0E /* https port */);
      if (httpPort != null)
      {
        var port = httpPort.GetUInt16(0);
        if (port != 0)
          return port;
      }

      // optional https port from scan result
      if ((XmlDeviceDetails != null) && XmlDeviceDetails.HTTPSPortEnabled)
        return XmlDeviceDetails.HttpsPort;

      return 0;
    } // TryGetHttpsPort

    /// <summary>
    /// Get protocol and port for device WEB access using device properties and configuration
    /// </summary>
    /// <param name="protocol">Input: Optional default protocol; Output: "HTTP" or "HTTPS"</param>
    /// <param name="port">Output: Port number or 0 in the case of failure</param>
    /// <returns>true if available otherwise false</returns>
    public override bool GetProtocolAndPort(ref string protocol, ref ushort port)
    {
      // The device has been added by device discovery, the scan results
      // contain the preferred scheme and port.
      if (m_url.Protocol == "https" || m_url.Protocol == "http")
      {
        protocol = m_url.Protocol;
        port = m_url.Port;
        return true;
      } // if

      port = 0;
      protocol = "http";
      if (URL.Protocol == "https" || CMSecurity.DefaultProtocol == "https")
        protocol = "https";

      switch(protocol)
      {
        case "http":
          if ((port = TryGetHttpPort()) > 0)
            return true;

          if ((port = TryGetHttpsPort()) <= 0)
            return false;
          protocol = "https";
          return true;

        case "https":
          if ((port = TryGetHttpsPort()) > 0)
            return true;

          // fall back to http protocol
          if ((port = TryGetHttpPort()) > 0)
          {
            protocol = "http";
            return true;
          }
          return false;
      } // switch

      return false;
    } // GetProtocolAndPort

    public override string HWVersion
    {
      get
      {
        var value = GetDeviceValue((ushort)0x002E /* hardware version */);
        if (value != null)
          return value.GetString(0);

        return string.Empty;
      }

      set
      {
          RcpPlusValue rcpValue = null;
          lock (m_rcpPlusValues) // make thread safe
          {
              rcpValue = (RcpPlusValue)m_rcpPlusValues[(ushort)0x002E];

              if (rcpValue == null)
              {
                  rcpValue = new RcpPlusValue(OpCode.DeviceHardwareVersion, this);
                  m_rcpPlusValues.Add(rcpValue.TagCode, rcpValue);
              } // if
          } // lock

          if (rcpValue != null)
            rcpValue.SetValue(0, value);

          var hwVersion = Ut.ParseAsciiHex(value,0,0);
          m_hasMassStorage = ((hwVersion & 0x00000002) != 0);
          SendPropertyChangedEvent(DBProperty.HWVersion);
      }
    }

    public override string SWVersion
    {
      get
      {
        var value = GetDeviceValue((ushort)0x002F /* software version */);
        if (value != null && !string.IsNullOrEmpty(value.GetString(0)))
          return value.GetString(0);

        return string.Empty;
      }
      set
      {
        RcpPlusValue pValue = null;
        lock (m_rcpPlusValues) // make thread safe
        {
            pValue = (RcpPlusValue)m_rcpPlusValues[(ushort)0x002F];
            if (pValue == null)
            {
                pValue = new RcpPlusValue(OpCode.DeviceSoftwareVersion, this);
                m_rcpPlusValues.Add(pValue.TagCode, pValue);
            } // if
        } // lock

        if (pValue != null)
          pValue.SetValue(0, value);

        if (String.IsNullOrEmpty(value))
        {
          m_swVersionInt = 0; // not digital, eg. JPEG
        }
        else
        {
          try
          {
            m_swVersionInt = Convert.ToUInt32(value, 16) & 0xFFFF;
          }
          catch
          {
            m_swVersionInt = 0;
          }
        }

        SendPropertyChangedEvent(DBProperty.SWVersion);
      }
    }

    public override string SWVersionHR
    {
      get { return VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, SWVersion, true, true); }
    }

    public override uint SWVersionInt
    {
      get { return m_swVersionInt; }
    }

    public override string SerialNumber
    {
      get
      {
        var cPValue = GetDeviceValue((ushort)0x0AE7 /* identification string */);
        if (cPValue != null)
        {
          if (cPValue.DataType == RcppDataType.POctet) // is IQN ?
          {
            return ConvertArray.GetDeviceSerialNumber(cPValue.GetByteArray(0));
          }
          else
          {
            return cPValue.GetString(0);
          }
        }

        return string.Empty;
      }

      set { }
    }

    internal ConfDeviceCapabilities ConfDeviceCapabilities { get; set; }

    public override string GUID
    {
      get
      {
          var guid = base.GUID;

        return GuidTools.FormatGUID(this, guid, m_xmlDeviceDetails?.DeviceGuid); 
      }
    }

    /// <summary>
    /// get/set the time (in ms) for a pending read command. Timeout is indicated with an error message.
    /// </summary>
    public override int ReadTimeout
    {
      get
      {
        return m_readTimeout;
      }
      set
      {
        m_readTimeout = value;
      }
    }

    /// <summary>
    /// get/set the time (in ms) for a pending write/write-read command. Timeout is indicated with an error message.
    /// </summary>
    public override int WriteTimeout
    {
      get
      {
        return m_writeTimeout;
      }
      set
      {
        m_writeTimeout = value;
      }
    }

    /// <summary>
    /// Device wide properties related to BiCom like IMSI in the case of UMTS devices
    /// </summary>
    internal BiComDeviceProperties BiComDeviceProperties
    {
      get { return m_biComDeviceProperties; }
    }

    // changed to int flags
    public override DisableConditionEnum HdRecordingActive
    {
      get
      {
        var flag = (m_recordingManager.RecordingRunning(RecordingType.Managed) ? (int)DisableConditionEnum.HdRecordingActiveChannel1 : 0) |
                   (m_recordingManager.RecordingRunning(RecordingType.Continuous) ? (int)DisableConditionEnum.HdRecordingActiveChannel2 : 0);

        return (DisableConditionEnum)flag;
      }
    }

    public override RecordingSettingsDump RecordingSettingsDump
    {
      get { return m_recordingSettingsDump; }
    }

    /// <summary>
    /// Hashtable containing all Harddisk Recording profiles
    /// </summary>
    public override System.Collections.Hashtable HDRecordProfiles
    {
      get { return m_HDRecordProfiles; }
      set { m_HDRecordProfiles = value; }
    }

    /// <summary>
    /// Hashtable containing all Harddisk Recording profiles
    /// </summary>
    public override System.Collections.Hashtable HDRecordProfilesSecondary
    {
      get { return m_HDRecordProfilesSecondary; }
      set { m_HDRecordProfilesSecondary = value; }
    }

    /// <summary>
    /// Hashtable containing all daymode-tables for Harddisk Recording 
    /// </summary>
    public override System.Collections.Hashtable HDRecordSchedule
    {
      get { return m_HDRecordSchedule; }
      set { m_HDRecordSchedule = value; }
    }

    /// <summary>
    /// Hashtable containing all daymode-tables for Harddisk Recording 
    /// </summary>
    public override System.Collections.Hashtable HDRecordScheduleSecondary
    {
      get { return m_HDRecordScheduleSecondary; }
      set { m_HDRecordScheduleSecondary = value; }
    }

    /// <summary>
    /// Hashtable containing all daymode-tables for Harddisk Recording 
    /// </summary>
    public override System.Collections.Hashtable HDRecordHolidays
    {
      get { return m_HDRecordHolidays; }
      set { m_HDRecordHolidays = value; }
    }

    /// <summary>
    /// Additional remote device discovery with IP return value CFG_ETHRLOC_INST[x]
    /// </summary>
    public override ConfAddRemoteDeviceCollection ConfAddRemoteDeviceCollection
    {
      get { return m_confAddRemoteDeviceCollection; }
    }

    public Hashtable RcpPlusValues
    {
      get { return m_rcpPlusValues; }
    }

    public Hashtable BiComValues
    {
      get { return m_biComValues; }
    }

    public override ClusterGroupSettings ClusterGroupSettings
    {
      get
      {
        if (m_clusterGroupSettings == null)
          GetDeviceValue(OpCode.NETClusterGroup); // try load from target

        return m_clusterGroupSettings;
      }
    }

    public override uint ClusterID
    {
      get { return m_clusterID; }
      set
      {
        if (m_clusterID == value)
          return;

        m_clusterID = value;
        // added device type definition for cluster member
        SendPropertyChangedEvent(DBProperty.Type);
      }
    }

    public override StorageReport StorageReport
    {
      get { return m_storageReport; }
    }

    public override RecordingManager RecordingManager
    {
      get { return m_recordingManager; }
    }

    public override RcpClient Client
    {
      get
      {
        var client = m_rcpClient;
        if (client == null && m_shutdown == false)
          client = CheckCreateRcppClient(10);

        return client;
      }
    }

    /// <summary>
    /// Returns true if the device is an IP storage device, VRM or VSG
    /// </summary>
    public override bool IsStorageManagerFamily
    {
      get { return IsStorageManagerFamilyT(m_type); }
    }

    public override bool IsTranscoder
    {
      get
      {
        if (ConfDeviceCapabilities != null)
          return ConfDeviceCapabilities.DeviceType == ConfDeviceCapabilities.DeviceTypeEn.Transcoder;

        return (m_typeInfo.FeatureSet & DeviceFeature.Transcoder) != 0;
      }
    }

    public override int ManagedRecordingInstance
    {
      get
      {
        if (m_xmlDeviceDetails == null)
          return 1; // unknown, no special recording functions

        return m_xmlDeviceDetails.ManagedRecordingInstance;
      }
      set
      {
        if (m_xmlDeviceDetails != null)
          m_xmlDeviceDetails.ManagedRecordingInstance = value;

        AssignIconSet();
      }
    }

    public override bool IsBackupServer
    {
      get { return m_isBackupServer; }
      set
      {
        if (m_isBackupServer == value)
          return;

        m_isBackupServer = value;
        AssignIconSet();
        SendPropertyChangedEvent(DBProperty.Type);
      }
    }

    public override bool Unconfigured
    {
      get
      {
        // added ununconfigured device support, change icons in device tree
        if (URL.ID == NotConfiguredIP)
          return true;

        // if we use tcp burst (payload scan) the flag will set asynchronically when the scan will be received,
        // the GUI will auto update, no explicit reload will be required
        if (XmlDeviceDetails != null && XmlDeviceDetails.FlagConfigured == false)
          return true;

        return false; // default
      }
    }

    public BiComSubComponentVersion BiComSubComponentVersion
    {
      get
      {
        return m_biComSubComponentVersion;
      }
      set
      {
        m_biComSubComponentVersion = value;
      }
    }

    public AutodetectXmlCollection AutodetectXmlCollection
    {
      get { return m_autodetectXmlCollection; }
    }

    public override ConfVirtualLines ConfVirtualLines
    {
      get { return m_confVirtualLines; }
    }

    public bool LoadBicomCameraFeatures
    {
      get
      {
        // we cannot use "URL.Fam==IpScanEx.EMAddrFam.AF_INET" because this value is not set in this phase, 
        // SWVersionINT has been set with arbitrary payload data
        // ignore wrong 3G 5.00 devices (they will fail in all later BiCom accesses)
        if (SWVersionInt > 0x0610 && DeviceTools.HasImagePipeFeatures(this) == true) return true;

        return false;
      }
    }

    /// <summary>
    /// True if payload scan supports device type IDs (4 byte)
    /// Discarded features will return true as well
    /// This flag may change after device was scanned (PROGID_UPDATED)
    /// </summary>
    public bool DeviceTypeIDsAvailable
    {
      get
      {
        // if it's scanned it returns 12 bytes, if not it will return NULL
        var value = GetDeviceValue((OpCode.DevScanDeviceTypeIDs));

        var data = value?.GetByteArray(0);
        if (data != null && data.Length >= 12) return true;

        // compatibility version with DiscardPayload options
        if (XmlDeviceDetails != null &&
            String.IsNullOrEmpty(XmlDeviceDetails.DeviceTypeIDs) == false)
          return true;

        return false;
      }
    }

    public bool LoadLocalHttpPort
    {
      get { return m_loadLocalHttpPort; }
      set { m_loadLocalHttpPort = value; }
    }

    /// <summary>
    /// standard property refectoring, may requires RCP+ value data (if data are unavailable)
    /// </summary>
    public override bool SupportSubDevices
    {
      get
      {
        switch (Type)
        // only AXIS demo may have no data and may fail
        {
          case DeviceType.Axis:
          case DeviceType.Videojet:
          case DeviceType.EncoderXF_Audio:
            return true;

          case DeviceType.Encoder_XF:
          case DeviceType.Encoder_XF_Audio:
          case DeviceType.MultiDomeXF:
          case DeviceType.MultiDomeXF_Audio:
            return SWVersionInt >= 0x950;

          default:
            if (SupportLinkedDevice == true)
              return true;

            return m_supportLinkedDevice;
        }
      }
    }

    /// <summary>
    /// Feature #462055: Linked device toggle
    /// Checks DeviceTypeIdString for 0x6f ("111")
    /// </summary>
    public override bool SupportLinkedDevice
    {
      get
      {
        if (m_supportLinkedDevice == true)
          return true; // once set try to avoid checks

        uint dtid0;
        uint dtid1;
        GetDeviceTypeIDs(out dtid0, out dtid1);
        if (dtid0 == 0x6f)
          m_supportLinkedDevice = true;

        return m_supportLinkedDevice;
      }
    }

    /// <summary>
    /// This property verifies that the device has a verified IP address
    /// Connected XS via LD32 cable may have an ID and subscribed state, with a network address assigned yet.
    ///
    /// See e.g. [PROGID.tree for VIP-XD XF (Variable "SUBDEVICE?NetworkIfcName1IPAddress")
    ///
    /// Feature #462058
    /// </summary>
    public override bool LinkedDeviceConnected
    {
      get
      {
        // could not be connected (works currently only with VIP-XD-XF cameras with LinkedDevice toggle (set manually))
        if (SupportLinkedDevice == false)
          return false;

        var value = GetDeviceValue(OpCode.LinkAddr); // IP address
        if (value == null)
          return false;

        var address = value.GetString(0);
        if (String.IsNullOrEmpty(address) || address == "0.0.0.0")
          return false;

        return true;
      }
    }

    private static IDictionary<OpCode, IRcppBeforeSendHook> RcppCommandBeforeSendHooks
    {
      get
      {
        if (s_rcppCommandBeforeSendHooks == null)
        {
          var commandBeforeSendHooks = new Dictionary<OpCode, IRcppBeforeSendHook>();
          var hooks = GlobalState.Instance.ServiceProvider.GetServices<IRcppBeforeSendHook>();
          if (hooks != null)
          {
            foreach (var section in hooks)
              commandBeforeSendHooks[(OpCode)section.OpCode] = section;
          }

          s_rcppCommandBeforeSendHooks = commandBeforeSendHooks;
        }

        return s_rcppCommandBeforeSendHooks;
      }
    }

    private static IDictionary<OpCode, IRcppAfterSendHook> RcppCommandAfterSendHooks
    {
      get
      {
        if (s_rcppCommandAfterSendHooks == null)
        {
          var commandAfterSendHooks = new Dictionary<OpCode, IRcppAfterSendHook>();
          var hooks = GlobalState.Instance.ServiceProvider.GetServices<IRcppAfterSendHook>();
          if (hooks != null)
          {
            foreach (var section in hooks)
              commandAfterSendHooks[(OpCode)section.OpCode] = section;
          }

          s_rcppCommandAfterSendHooks = commandAfterSendHooks;
        }

        return s_rcppCommandAfterSendHooks;
      }
    }

    #endregion


    #region public methods

    protected static string tr(string text)
    {
      return Translator.Translate("RcppDevice", text);
    } // tr

    /// <summary>
    /// Ping slave device for alive status
    /// </summary>
    public override void Ping(PingProtocolEn protocol = PingProtocolEn.Default, ValueOptions vo = null)
    {
      if (vo == null)
        vo = new ValueOptions();

      m_pingProtocol = protocol;

      var readTo = m_readTimeout;
      if (vo.ReadTimeout != 0) // overwrite with specified value
        readTo = vo.ReadTimeout;

			var client = CheckCreateRcppClient(10);
      if (m_pingProtocol == PingProtocolEn.Default)
			{
				// VRM version E UMTS, ISCAN E UMTS
				var tag = IsStorageManagerFamily ? OpCode.VRMSoftwareVersion : OpCode.FirmwareVersion;

        LogNet(LoggingType.BackgroundArrows, tag,0,null,vo,0);
				client.sendRequest(readTo, // vo.ReadTimeout increases sometimes
					tag, 0, 0, rcpCallbackPing, vo);
			} // if
      else if (m_pingProtocol == PingProtocolEn.BiCom)
			{
				LogNet(LoggingType.BackgroundArrows, OpCode.BiComClassActiveH,0,null,vo,0);

				var output = new RcpOutputStream();

				// Note: the M-ID is wrong and MOST LIKELY UNDEFINED, seee PROGID_TREE Vpsf/types/57773.lst for pitfalls 
				var data = BiComValue.GetCmdArr("bicom:0002011001ul");
				output.write(data, 0, data.Length);
				client.sendRequest(readTo, // vo.ReadTimeout increases sometimes
          OpCode.BiComClassActiveH,0,0, output, rcpCallbackPing, vo);
			} // if
		} // Ping
    #endregion
    #endregion
  }
}
