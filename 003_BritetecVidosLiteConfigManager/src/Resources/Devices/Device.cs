using Cds = Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Extensions;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Britetec.RcpPlus;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Timer = System.Timers.Timer;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
	public abstract class Device : IDevice
	{
        /// <summary>
        /// Calls a function which can be used for custom certificate handling
        /// </summary>
        public Func<string/*host*/, X509Certificate2/*serverCertificate*/, IEnumerable<X509Certificate2>/*chain*/, SslPolicyErrors, HttpCertificateVaidationResult> CustomHttpCertificateValidator;

		protected bool m_disposed;
		protected bool m_shutdown;

		#region members

		protected Cds.DeviceType m_type;
		protected DeviceTypeInfo m_typeInfo;
		private string m_macAddress = "";
		protected string m_progID = "";
		protected string m_ctn;
		protected string m_name;
		protected DeviceStatus m_status;
		protected bool m_locked;
		private int m_iconID;
		protected bool m_reconnect;
		protected Url m_url;
		IconIndexSet m_iconSet = IconIndexSet.Device;
		private ICommonDeviceCapabilities m_commonDeviceCapabilities;
		protected ConfCapabilityList m_deviceCapability;
		protected XmlDeviceDetails m_xmlDeviceDetails;
		protected TrustLevel m_trustLevel;
		private ConnectionReqStatus m_conReqStatus;

		protected DateTime m_lastInitialValuesLoaded;
		protected DateTime m_lastInitialValuesStarted;

		protected UsernameInfo m_usernameInfo;
		protected ConcurrentQueue<DeviceValueRequest> m_httpClientRequestList;
		protected IAdvHttpClient m_httpClient;

		protected int m_transmittedCount;
		protected int m_receivedCount;

		// Error / Warning / Info
		private Dictionary<MessageType, string> m_errorReasons;
		protected InitialValuesState m_initialValuesState;
		private Timer m_startLoadInitialValuesTimer;
		private IFirmwareUpdate m_firmwareUpdate;

		// query version for available firmware 
		private System.Version m_firmwareUpdateVersion = null;
		protected bool m_reloadInitialValues;

		/// <summary>
		/// Used on DeviceManagerControl to decide removal of a device in query "Ping" (or onvifdiscovery).
		/// If FALSE, OnDeviceListChanged removes the devices in query "ping".
		/// </summary>
		protected bool m_keepDeviceInDeviceManagerWhileUnreachable;

		/// <summary>
		/// if true, the device tree update triggers a search for a connected device that needs to be switched from Unreachable to Offline  
		/// </summary>
		protected bool m_updateDeviceTreeOnInitialValuesLoaded;

		protected ITLS m_tls;

		protected SortedList<int, ISubDevice> m_cameras = new SortedList<int, ISubDevice>();
		protected SortedList<int, IDevice> m_devices = new SortedList<int, IDevice>();
		protected int m_zombieTTL = ZombieTTL_NotSeen;

		/// <summary>
		/// A new device (like a new onvif camera hanging on an onvif device) is created. In this case the device has to log-in, 
		/// so it needs the http client
		/// This method: connect device --> LoadInitialValues(All)
		/// </summary>
		protected readonly SemaphoreSlim m_preConnectSemaphore = new SemaphoreSlim(1, 1);
		protected readonly AsyncLocal<bool> m_runningPreConnect = new AsyncLocal<bool>();

		protected bool m_onUrlChangedEventHandlerEnabled = true;

		private readonly ConcurrentDictionary<string, byte[]> m_lastValidSnapshots = new ConcurrentDictionary<string, byte[]>();

		private static readonly string[] RcppNonCameraNames = { "VIP", "VIDEOJET", "VJT" };

		private static RcpPlusValue rcpp = new RcpPlusValue(0, null);
		private static BiComValue bicom = new BiComValue(string.Empty, null);
		private static readonly Image s_noVideo = Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImage("mivotra_logo_800x600.jpg");
		private static byte[] s_noVideoJpeg = null;

		// Time to live for device zombies
		// Checked in DeviceManagerControl.Discover_ResultReceived

		/// <summary>
		/// Time to live for device zombies.
		/// This device instance has either have been merely created for out-of-system configuration or not been discovered
		/// in more than 1 discover cycles. They cannot be saved in vdb, as they do not exist at the moment.
		/// </summary>
		public const int ZombieTTL_NotSeen = 999;

		/// <summary>
		/// This device was discovered as slave from a master device.
		/// If the master does not report it in discover, it is removed from the device manager instantly.
		/// </summary>
		public const int ZombieTTL_Slave = -2;

		/// <summary>
		/// This device was just discovered. If it is no longer there in the next discover cycle,
		/// it can be removed instantly from the device manager. 
		/// -> Used in particular for local RCP discover. There is no other way to identify removed devices.
		/// </summary>
		public const int ZombieTTL_Discovered = -1;

		/// <summary>
		/// Maximum value for ZombieTTL. Above this, the device is a zombie.
		/// </summary>
		public const int ZombieTTL_Max = 3;

		/// <summary>
		/// Force offline even if it has a TTL value < ZombieTTL_Max (e.g. on "Other Devices" page when the connection check fails).
		/// </summary>
		public const int ZombieTTL_ForceOffline = 99;

		// ========================================================================
		// Interface members and methods
		#region publics

		public abstract CMMethodReturnValue PrepareToFirmwareUpload(FirmwareUpload.StartFirmwareUploadArgs args);
		public abstract CMMethodReturnValue StartFirmwareUpload(FirmwareUpload.StartFirmwareUploadArgs args);
		public abstract void TerminateFirmwareUpload(IFirmwareUpload firmwareUpload);
		public abstract void CleanupFirmwareUpload();

		public event InitialValuesReceivedEvent initialValuesReceived;
		public event URLChangedEvent urlChanged;
		public event StatusChangedEvent statusChanged;
		public event FirmwareUploadStatusChangedEvent firmwareUploadStatusChanged;
		public event Action<IDeviceBase, DBProperty> propertyChanged;
		public event Action<IDeviceBase, DBProperty[]> propertiesChanged;
		public event Action<IDevice, string> valueMissingInCache;



        public bool Shutdown
		{
			set
			{
				m_shutdown = value;
				if (m_shutdown) { m_disposed = true; }
			}
		}

		/// <summary>
		/// Overrride as sample implementation returns Device.Device
		/// </summary>
		public virtual DeviceClassType DeviceClassType
		{
			get { return DeviceClassType.Unknown; }	// virtual Property
		}

		public virtual RcppDevice RcppDeviceClass
		{
			get { return null; }
		}

		public virtual OnvifDevice OnvifDeviceClass
		{
			get { return null; }
		}

		public Cds.DeviceType Type
		{
			get
			{
				return m_type;
			}

			set
			{
				Cds.DeviceType oldType = m_type;
				m_type = value;
				m_typeInfo = DeviceTypes.GetDeviceTypeInfo(m_type);

				if (m_type != 0)
				{
					// synchronize cameras
					CreateCameras();

					// must before IconSet,  becuase UpdateIconID() is called in SetIconSet()
					SendPropertyChangedEvent(DBProperty.Platform);		// ok, checked
					SendPropertyChangedEvent(DBProperty.ProjectCodeName);		// ok, checked
				}

				if (oldType != m_type)
				{
					if (TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera))
					{
						IconSet = (IsPTZCamera ? IconIndexSet.DomeCamera : IconIndexSet.Camera);
					}
					else
					{
						if (this is IscsiDevice)
						{
							IconSet = IconIndexSet.iSCSI;
						}
						else
						{
							// vrm
							IconSet = (IsStorageManagerFamily ? IconIndexSet.VRM : IconIndexSet.Device);
						}
					}

					SendPropertyChangedEvent(DBProperty.Type);
				}
			}
		}

		/// <summary>
		/// Http URL of the device in system configuration L1 (no trailing '/')
		/// </summary>
		public virtual string HttpUrl
		{
			get
			{
				if (URL.Protocol == null || !URL.Protocol.StartsWith("http"))
				{
					return URL.ToProtocol("http", URL.Port);
				}

				return URL.URL;
			}
		}

		/// <summary>
		/// Http URL of the device in system configuration L1 (no trailing '/')
		/// </summary>
		public virtual SecureString SecureHttpUrl
		{
			get
			{
				if (URL.Protocol == null || !URL.Protocol.StartsWith("http"))
				{
					Url url = new Url(URL.SecureURL);
					url.Protocol = "http";
					return url.SecureURL;
				}

				return URL.SecureURL;
			}
		}

		public IAdvHttpClient HttpClient
		{
			get
			{
				if (m_httpClient == null)
				{
					InitHttpClient();
				}

				return m_httpClient;
			}
		}

		public IAdvHttpClient NativeNetHttpClient
		{
			get
			{
				if (m_httpClient == null)
				{
					InitHttpClient();
				}

				return m_httpClient;
			}
		}

		public DeviceTypeInfo TypeInfo
		{
			get { return m_typeInfo; }
		}

		public virtual string CTN
		{
			get
			{
				return m_ctn;
			}

			set
			{
				if (value != m_ctn)
				{
					m_ctn = value;
					SendPropertyChangedEvent(DBProperty.CTN);			// ok, checked
				}
			}
		}

		/// <summary>
		/// Gets the type string to display to the user.
		/// Note that product and variant IDs take precendence if available.
		/// </summary>
		public virtual string TypeStringOEM
		{
			get
			{
				switch (Type)
				{
					case Cds.DeviceType.DivarIp2000:
					case Cds.DeviceType.DivarIp4000:
					case Cds.DeviceType.DivarIp6000:
					case Cds.DeviceType.DivarIp6000Family:
                    case Cds.DeviceType.VideojetXF:
						if (RcppDeviceClass != null)
						{
							if (XmlDeviceDetails != null && !string.IsNullOrEmpty(XmlDeviceDetails.DeviceTypeGUI))
							{
								return XmlDeviceDetails.DeviceTypeGUI + "/" + RcppDeviceClass.ClusterID.ToString();
							}

							return TypeInfo.Name + "/" + RcppDeviceClass.ClusterID.ToString();
						}
						break;
					case Cds.DeviceType.GenericVCA:
					case Cds.DeviceType.VCAServer:
					case Cds.DeviceType.OSNServer:
					case Cds.DeviceType.VidosDataPlane:
						BiComDeviceProperties prop;
						if (Capabilities.TryGetBiCom(out prop))
						{
							if (prop.Type != BiComDeviceType.Unknown)
							{
								return prop.GetDeviceTypeString();
							}
						}
						break;
					default:
						break;
				}

				if (IsStorageManagerFamily)
				{
					string failover = (IsBackupServer) ? tr("(failover)") : "";
					// prefer type string from TypesIDs firmware extension - even if references a unknown model id
					if (XmlDeviceDetails != null && !string.IsNullOrEmpty(XmlDeviceDetails.DeviceTypeGUI) && XmlDeviceDetails.VariantID >= 0)
					{
						return XmlDeviceDetails.DeviceTypeGUI + failover;
					}

					// try to read from device capability items (rcpp)
					RcpPlusValue val = GetDeviceValue((ushort)TagCode.Device_Type_Gui);
					if (val != null && val.GetString(0).Length > 0)
					{
						return val.GetString(0);
					}

					return TypeInfo.Name + failover;
				}

				return TypeInfo.Name;
			}
		}

		public string ProgID
		{
			get
			{
				return m_progID;
			}

			set
			{
				m_progID = value;
			}
		}

		public virtual bool HasMassStorage
		{
			get
			{
				return false;
			}
		}

		public virtual string Name
		{
			get
			{
				return m_name;
			}

			set
			{
				if (m_name != value)
				{
					m_name = value;
					SendPropertyChangedEvent(DBProperty.Name);		// ok, checked
				}
			}
		}

		// Fires the event URLChanged, if the new URL is different to the old one
		public Url URL
		{
			get
			{
				return m_url;
			}

			private set
			{
				Url oldUrl = m_url;
				SecureString oldPwd = m_url.SecurePassword;
				string oldId = m_url.ID;
				string oldIpAddress = m_url.IpAddress;
				bool reset = false;

				if (oldIpAddress != value.IpAddress)
				{
					reset = true;
				}

				if (m_url != null)
				{
					m_url.changed -= UrlChanged;
					m_url.credentialChanged -= OnUrlCredentialChanged;
				}

				m_url = value;

				if (m_url != null)
				{
					m_url.changed += UrlChanged;
					m_url.credentialChanged += OnUrlCredentialChanged;
				}

				if (!oldUrl.Equals(m_url) || reset)
				{
					OnUrlChanged(DBProperty.URL, oldUrl.URL, m_url.URL);
				}

				if (oldId != m_url.ID)
				{
					OnUrlChanged(DBProperty.UrlID, oldId, m_url.ID);
				}
			}
		}

		public virtual string MacAddress
		{
			get
			{
				return m_macAddress;
			}

			set
			{
				string oldValue = m_macAddress;
				m_macAddress = value;

				if (oldValue != value)
				{
					SendPropertyChangedEvent(DBProperty.MacAddress);		// Checked
				}
			}
		}

		public virtual string HWVersion
		{
			get
			{
				return "";
			}

			set
			{
			}
		}

		public virtual string SWVersion
		{
			get
			{
				return "";
			}

			set
			{
			}
		}

		public virtual string SWVersionHR
		{
			get
			{
				return SWVersion;
			}
		}

		public virtual uint SWVersionInt
		{
			get
			{
				return 0;
			}
		}

		public virtual string SerialNumber
		{
			get
			{
				return "";
			}
			set
			{
			}
		}

		/// <summary>
		/// Returns the generic unique id for devices.
		/// At the moment this is implemented and used for VSGs.
		/// </summary>
		public virtual string GUID
		{
			get
			{
				return string.Empty;
			}
		}

		public virtual uint ClusterID
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		public virtual XmlDeviceDetails XmlDeviceDetails
		{
			get
			{
				return m_xmlDeviceDetails;
			}
			set
			{
				m_xmlDeviceDetails = value;
			}
		}

		public DeviceStatus Status
		{
			get
			{
				if (m_status == DeviceStatus.Invalid) { return DeviceStatus.Unreachable; }
				return m_status;
			}

			set
			{
				if (m_status != value)
				{
					m_status = value;
					Action act = () =>
					{
						UpdateIconID();
						statusChanged?.Invoke(this, m_status);
					};
					DeviceManager.SynchronizingObject.BeginInvoke(act, null);
				}
			}
		}

		public bool StatusAvailable
		{
			get
			{
				return Status == DeviceStatus.Online || Status == DeviceStatus.Authenticated;
			}
		}

		public bool Locked
		{
			get { return m_locked; }
			set
			{
				m_locked = value;
				UpdateIconID();
			}
		}

		/// <summary>
		/// Setter is protected because we do not want the user to set
		/// the trust level - the connect method should update this param.
		/// In order to distinguish betweek TrustLevel Unknown and Untrusted if the user clicks ignore,
		/// TrustLevel Warning is introduced.
		/// </summary>
		public TrustLevel TrustLevel
		{
			get
			{
				return m_trustLevel;
			}

			protected set
			{
				bool oldTrustLevel = m_trustLevel != value;
				m_trustLevel = value;

				if (oldTrustLevel)
				{
					trustLevelChanged?.Invoke(m_trustLevel);
					UpdateIconID();
					UpdateSecurityMessage();
					EncryptionPassed();
				}
			}
		}

		public Action<TrustLevel> trustLevelChanged;

		public IconIndexSet IconSet
		{
			get
			{
				return m_iconSet;
			}

			internal set
			{
				if (m_iconSet != value)
				{
					m_iconSet = value;
					UpdateIconID();
				}
			}
		}

		public virtual int IconID
		{
			get
			{
				return m_iconID;
			}
		}

		public virtual int ReadTimeout
		{
			set
			{
			}

			get
			{
				return 0;
			}
		}

		public virtual int WriteTimeout
		{
			set
			{
			}

			get
			{
				return 0;
			}
		}

		public ICommonDeviceCapabilities Capabilities
		{
			get
			{
				return m_commonDeviceCapabilities;
			}
		}

		/// <summary>
		/// RCPP capability tags that were loaded via CapabilitiesByAuxAccessTags
		/// </summary>
		public virtual ConfCapabilityList DeviceCapability
		{
			get
			{
				return m_deviceCapability;
			}
		}

		public virtual DisableConditionEnum HdRecordingActive
		{
			get
			{
				return 0;
			}
		}

		public Func<IDevice, Task> PreConnect { protected get; set; }

		public virtual RecordingSettingsDump RecordingSettingsDump
		{
			get { return null; }
		}

		public virtual Hashtable HDRecordProfiles
		{
			get { return new Hashtable(); }
			set { }
		}

		public virtual Hashtable HDRecordProfilesSecondary
		{
			get { return new Hashtable(); }
			set { }
		}

		public virtual Hashtable HDRecordSchedule
		{
			get { return new Hashtable(); }
			set { }
		}

		public virtual Hashtable HDRecordScheduleSecondary
		{
			get { return new Hashtable(); }
			set { }
		}

		public virtual Hashtable HDRecordHolidays
		{
			get { return new Hashtable(); }
			set { }
		}

		/// <summary>
		/// add a new remote device manually
		/// </summary>
		public virtual ConfAddRemoteDeviceCollection ConfAddRemoteDeviceCollection
		{
			get { return null; }
		}

		/// <summary>
		/// Time to live for device zombies
		/// </summary>
		public virtual int MaxTTL
		{
			get { return ZombieTTL_Max; }
		}

		public virtual int ZombieTTL
		{
			get
			{
				return m_zombieTTL;
			}
			set
			{
				m_zombieTTL = value;
				UpdateIconID();
			}
		}

		public static string BootingWarning
		{
			get
			{
				return tr("The device is booting.");
			}
		}

		public void SetMessage(MessageType type, string text)
		{
			if (m_errorReasons == null)
			{
				if (text == null)
				{
					return;
				}

				m_errorReasons = new Dictionary<MessageType, string>();
			}

			string oldMessage = null;
			lock (m_errorReasons)
			{
				m_errorReasons.TryGetValue(type, out oldMessage);

				if (text != null)
				{
					m_errorReasons[type] = text;
				}
				else
				{
					m_errorReasons.Remove(type);
				}
			}

			var propertyList = new List<DBProperty>();
			if (type >= MessageType.Error && type <= MessageType.ErrorEnd)
			{
				propertyList.Add(DBProperty.Error);
			}

			if (type >= MessageType.Warning && type <= MessageType.WarningEnd)
			{
				propertyList.Add(DBProperty.Warning);
			}

			if (text != oldMessage && propertyList.Count > 0)
			{
				SendPropertyChangedEvent(propertyList.ToArray());		// Checked
				UpdateIconID();
			}
		}

		public void SetUrl(IUrl url)
		{
			URL = url.Clone();
		}

		public void SetDeviceCapability(ConfCapabilityList list)
		{
			m_deviceCapability = list;
		}

		public bool HasErrorMessage(MessageType message)
		{
			if (m_errorReasons != null)
			{
				lock (m_errorReasons)
				{
					string msg = null;
					if (m_errorReasons.TryGetValue(message, out msg))
					{
						return (!string.IsNullOrEmpty(msg));
					}
				}
			}

			return false;
		}

		#region Get-Error and -Warning
		private string GetMessage(MessageType from, MessageType to)
		{
			if (m_errorReasons != null)
			{
				lock (m_errorReasons)
				{
					var msgs = m_errorReasons.Where((kvp) => { return kvp.Key >= from && kvp.Key <= to; });
					if (msgs.Count() > 0)
					{
						return string.Join("\n", msgs.Select(x => x.Value));
					}
				}
			}

			return null;
		}

		public Dictionary<MessageType, string> GetMessages()
		{
			Dictionary<Device.MessageType, string> msgs = new Dictionary<MessageType, string>();

			if (m_errorReasons == null)
				return msgs;

			lock (m_errorReasons)
			{
				foreach (var kvp in m_errorReasons)
				{
					msgs.Add(kvp.Key, kvp.Value);
				}
			}

			return msgs;
		}

		public string Warning
		{
			get
			{
				return GetMessage(MessageType.Warning, MessageType.WarningEnd);
			}
		}

		public bool HasError
		{
			get
			{
				if (m_errorReasons == null)
					return false;

				lock (m_errorReasons)
				{
					var errors = m_errorReasons.Where(kvp => { return kvp.Key >= MessageType.Error && kvp.Key <= MessageType.ErrorEnd; }).Count();
					return (errors > 0);
				}
			}
		}

		public string Error
		{
			get
			{
				return GetMessage(MessageType.Error, MessageType.ErrorEnd);
			}
		}

		public static bool HasErrorMessage(IDevice device, MessageType from, MessageType to)
		{
			Device dev = device as Device;
			return (dev != null && !string.IsNullOrEmpty(dev.GetMessage(from, to)));
		}

		#endregion

		/// <summary>
		/// not used - always returns null!
		/// </summary>
		public virtual ClusterGroupSettings ClusterGroupSettings
		{
			get { return null; }
		}

		public virtual StorageReport StorageReport
		{
			get { return null; }
		}

		// also collection for devices of class VSG
		public SortedList<int, ISubDevice> Camera
		{
			get
			{
				return new SortedList<int, ISubDevice>(m_cameras);
			}
		}

        /// <summary>
        /// Access to Subdevices (similar to Cameras). These Subdevices can be cameras or other devices.
        /// Thus, as this property is more generic, we use this for new (header) controls.
        /// Cameras will be summarized as Subdevices - but the camera property still exists for the moment.
        /// </summary>
        public IEnumerable<KeyValuePair<Int32, IDevice>> SubDevices
        {
            get { return m_devices; }
        }

		public virtual bool UpdateStatus
		{
			set { /* do what ever you want with the bool */ }
		}

		public int TransmittedCount
		{
			get { return m_transmittedCount; }
		}

		public int ReceivedCount
		{
			get { return m_receivedCount; }
		}

		public InitialValuesState InitialValuesState
		{
			get { return m_initialValuesState; }
		}

		public virtual RecordingManager RecordingManager
		{
			get { return null; }
		}

		public virtual MivoTra.VideoSystems.RcppNet.Wrapper.RcpClient Client
		{
			get { return null; }
		}

		public virtual bool IsStorageManagerFamily
		{
			get { return false; }
		}

		public virtual bool IsTranscoder
		{
            get { return false; }
		}

        /// <summary>
        /// this is just a simple flag identifying cloud-based virtual devices
        /// </summary>
        public virtual bool IsCBSDevice
        {
            get
            {
                return URL.ID.Contains("cbs.cloudservice.example");
            }
        }

        public virtual int ManagedRecordingInstance
		{
			get
			{
				return 1;
			}

			set
			{
			}
		}

		public virtual bool IsBackupServer
		{
			get
			{
				return false;
			}

			set
			{
				// does nothing
			}
		}

		public virtual bool Unconfigured
		{
			get
			{
				return false;
			}
		}

		// flag to enable or disable the event handler OnUrlChanged (in Device.cs)
		public virtual bool OnUrlChangedEventHandlerEnabled
		{
			get { return m_onUrlChangedEventHandlerEnabled; }
			set { m_onUrlChangedEventHandlerEnabled = value; }
		}

		/// <summary>
		/// return path to LoginHandler Page
		/// </summary>
		public virtual string HttpLoginPath
		{
			get { return ""; }
		}

		public virtual bool RebootNeeded
		{
			get { return false; }
			set { }
		}

		/// <summary>
		/// If FALSE, DeviceManagerControl.OnDeviceListChanged removes the device in query Discover (onvifdiscovery).
		/// </summary>
		public bool KeepDeviceInDeviceManagerWhileUnreachable
		{
			get { return m_keepDeviceInDeviceManagerWhileUnreachable; }
			set { m_keepDeviceInDeviceManagerWhileUnreachable = value; }
		}

		public virtual ConfVirtualLines ConfVirtualLines
		{
			get { return null; }
		}

		public virtual bool SupportSubDevices
		{
			get
			{
				return false;
			}
		}

		public virtual bool SupportLinkedDevice
		{
			get
			{
				return false;
			}
		}

		public virtual bool LinkedDeviceConnected
		{
			get
			{
				return false;
			}
		}

		#endregion

		internal static string tr(string text)
		{
			return Translator.Translate("Device", text);
		}

		// ------------------------------------------------------------------------
		public Device(Cds.DeviceType type, string name, Url url)
		{
			m_name = name;
			m_type = type;

			m_typeInfo = DeviceTypes.GetDeviceTypeInfo(m_type);

			m_url = url.Clone();
			m_url.changed += UrlChanged;

			m_commonDeviceCapabilities = new CommonDeviceCapabilities(this);

			UpdateIconID();
		}

		#region CertificateManagement

		private X509Certificate2 Find(string thumbprint, StoreLocation location)
		{
			X509Store store = new X509Store(location);
			store.Open(OpenFlags.OpenExistingOnly);
			X509Certificate2Collection col = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, true);
			store.Close();

			return col.OfType<X509Certificate2>().FirstOrDefault();
		}

		public X509Certificate2 GetClientCert()
		{
			X509Certificate2 cert = null;
			if (TLS != null && TLS.ClientCertificate != null && TLS.ClientCertificate.Count() > 0)
			{
				var tp = TLS.ClientCertificate.FirstOrDefault().Thumbprint;

				// try load certificate from CurrentUser store
				// if not found, try from LocalMachine store
				cert = Find(tp, StoreLocation.CurrentUser) ?? Find(tp, StoreLocation.LocalMachine);
			}

			return cert;
		}

		#endregion

		#region InitHttpClient / DisposeHttpClient
		/// <summary>
		/// Creates the IAdvHttpClient object
		/// </summary>
		protected virtual void InitHttpClient()
		{
			m_preConnectSemaphore.Wait();
			try
			{
				DisposeHttpClient();

				if (PreConnect != null && !m_runningPreConnect.Value)
				{
					RunPreConnect();
				}

				m_httpClient = new AdvHttpClient(this, false);
				m_httpClient.OnConnectionCertificate += OnConnectionCertificate;
			}
			finally
			{
				m_preConnectSemaphore.Release();
			}
		}

		protected void RunPreConnect()
		{
			Task.Run(async () =>
			{
				m_runningPreConnect.Value = true;
				try
				{
					await PreConnect(this).ConfigureAwait(false);
				}
				finally
				{
					m_runningPreConnect.Value = false;
				}
			}).GetAwaiter().GetResult();
		}

		protected void OnConnectionCertificate(TrustLevel trusted, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslErrors, string error)
		{
			if (certificate == null)
			{
				return;
			}

			if (m_tls == null || m_tls.ServerCertificate.Count() == 0)
			{
				if (m_tls == null)
				{
					m_tls = new HttpTLS(this, certificate);
				}
				else
				{
					m_tls.AddServerCertificate(certificate);
				}

				var enumerator = chain.ChainElements.GetEnumerator();
				while (enumerator.MoveNext())
				{
					X509ChainElement element = enumerator.Current;
					if (element.Certificate != null)
					{
						m_tls.AddServerCertificate(element.Certificate);
					}
				}

				CertificateValidationFinished(
							new X509Certificate2Collection(m_tls.ServerCertificate.ToArray()), trusted, error);
			}
		}

		protected void DisposeHttpClient()
		{
			if (m_httpClient != null)
			{
				m_httpClient.OnConnectionCertificate -= OnConnectionCertificate;
				m_httpClient.Dispose();
				m_httpClient = null;
			}
		}
		#endregion

		#region IsPTZCamera

        /// <summary>
        /// Checks whether the device is a PTZ camera
        /// </summary>
		public bool IsPTZCamera
		{
			get
			{
				ConfDeviceCapabilities confDevCap;

				if (Capabilities.TryGetRcpp(out confDevCap))
				{
					return confDevCap.PtzCamera;
				}

				if (Capabilities.DeviceCategory == CommonDeviceCapabilities.DeviceCategoryEn.Camera)
				{
					if (m_type != 0 && TypeInfo.FeatureSet.HasFlag(DeviceFeature.PTZ))
					{
						return true;
					}
				}

				return false;
			}
		}

		#endregion IsPTZCamera

		#region TLS

		/// <summary>
		/// Gets the TLS context for this Device
		/// </summary>
		public virtual ITLS TLS
		{
			get
			{
				if (m_tls == null)
				{
					m_tls = new HttpTLS(this, null);
				}

				return m_tls;
			}
		}

		#endregion TLS

		#region Dispose
		virtual public void Dispose()
		{
			DisposeHttpClient();
			if (m_startLoadInitialValuesTimer != null)
			{
				m_startLoadInitialValuesTimer.Stop();
				m_startLoadInitialValuesTimer.Elapsed -= StartLoadInitialValuesTimerEvent;
			}
			m_startLoadInitialValuesTimer = null;
			(m_commonDeviceCapabilities as IDisposable)?.Dispose();
			m_commonDeviceCapabilities = DummyCommonDeviceCapabilities.Instance;

			// unsubscribe event OnUrlChanged
            if (m_url != null)
            {
                m_url.changed -= UrlChanged;
            }

			m_disposed = true;
		}
		#endregion

		public virtual void Ping(PingProtocolEn protocol = PingProtocolEn.Default, ValueOptions vo = null)
		{
		}

		/// <summary>
		/// Spawning device class of specific type.
		/// Sets type-specific attributes of the returned class object.
		/// </summary>
		public static IDevice Create(Cds.DeviceType type, string name, Url url)
		{
			DeviceClassType deviceClassType = GetDeviceClassType(type);
			switch (deviceClassType)
			{
				case DeviceClassType.Divar:
					return new DivarDevice(type, name, url);
				case DeviceClassType.DivarAN3k5k:
					return new DivarAN3k5kDevice(type, name, url);
				case DeviceClassType.DiBos:
					return new DiBosDevice(type, name, url);
				case DeviceClassType.Bvms:
					return new BvmsDevice(type, name, url);
				case DeviceClassType.Onvif:
					return new OnvifDevice(type, name, url);
				case DeviceClassType.Rcpp:
					return new RcppDevice(type, name, url);
				case DeviceClassType.Iscsi:
					return new IscsiDevice(type, name, url);

				default:
					return new UnknownDevice(type, name, url);
			}
		}

		public static IconIndexSet GetIconSet(string typeName)
		{
			IconIndexSet iconIndexSet = IconIndexSet.Device;

			if (string.IsNullOrEmpty(typeName))
			{
				return iconIndexSet;
			}

			string type = typeName.Replace(" ", "");

			bool foundRcppDevice = true;
			foreach (var name in RcppNonCameraNames)
			{
				if (type.StartsWith(name, StringComparison.InvariantCultureIgnoreCase))
				{
					foundRcppDevice = false;
					break;
				}
			}

			if (foundRcppDevice)
			{
				// vip modules etc are still camera icons
				iconIndexSet = IconIndexSet.Camera;

				// lower case types later
				type = type.ToLowerInvariant();

				if (type.Contains("autodome") || type.StartsWith("mic"))
					iconIndexSet = IconIndexSet.DomeCamera;
			}

			return iconIndexSet;
		}

		public static IDevice Create(SCDevice scDevice, string name = null)
		{
			Device device = null;
			Cds.DeviceType type = DeviceTypes.GetType(scDevice.Type);
			if (type == 0 && scDevice.TypeIDsDefined)
			{
				type = Cds.DeviceType.VcaSetup;
			}

			DeviceTypeInfo typeInfo = DeviceTypes.GetDeviceTypeInfo(type);
			Url url = scDevice.URL.Clone();
			uint variantId;

			if (type == 0)
			{
				device = new UnknownDevice(type, name != null ? name : scDevice.Name, url);
			}
			else if (typeInfo.Platform == DTPlatform.DivarAnalog)
			{
				device = new DivarDevice(type, name != null ? name : scDevice.Name, url);
			}
			else if (typeInfo.Platform == DTPlatform.DivarAN3k5k)
			{
				device = new DivarAN3k5kDevice(type, name != null ? name : scDevice.Name, url);
			}
			else if (typeInfo.Platform == DTPlatform.DiBos)
			{
				device = new DiBosDevice(type, name != null ? name : scDevice.Name, url);
			}
			else if (typeInfo.Platform == DTPlatform.Bvms)
			{
				device = new BvmsDevice(type, name != null ? name : scDevice.Name, url);
			}
			else if (typeInfo.Platform == DTPlatform.Onvif)
			{
				device = new OnvifDevice(type, name != null ? name : scDevice.Name, url);
			}
			else if (typeInfo.Platform == DTPlatform.ISCSI)
			{
				device = new IscsiDevice(type, name != null ? name : scDevice.Name, url);
			}
			else // typeInfo.Platform == RCP / IP
			{
				device = new RcppDevice(type, name != null ? name : scDevice.Name, url);
				if (scDevice.TypeIDsDefined)
				{
					variantId = scDevice.VariantID;
					// actual known device protocol, no brandnew or unlocked device
					if (scDevice.VariantID >= 0)
					{
						device.RcppDeviceClass.AddRcppValue(RcppTools.RcppOpCodes.CONF_DEVICE_TYPE_IDS, 0, scDevice.TypesIDs, null);
					}
					else
					{
						// unknown devices
						device.RcppDeviceClass.AddRcppValue(RcppTools.RcppOpCodes.VRM_SUBMODEL_TYPE, 0, variantId, null);
						if (device.XmlDeviceDetails == null)
						{
							device.XmlDeviceDetails = new XmlDeviceDetails
							{
								VariantID = variantId
							};
						}
					}
				}

				if (scDevice.Count > 0 && device.Type != Cds.DeviceType.VideojetXF)
				{
					device.UpdateCameras(scDevice.Elements, scDevice.Count);
				}
			}

			if (scDevice.m_systemConfig != null && scDevice.m_systemConfig.Type != SCDBType.Server)
			{
				scDevice.MoveFirmwareNode();
			}

			if (!string.IsNullOrEmpty(scDevice.Firmware))
			{
				device.SWVersion = scDevice.Firmware;
			}

			if (!string.IsNullOrEmpty(scDevice.CTN))
			{
				device.CTN = scDevice.CTN;
			}

			// only for unknown, rcpp, divar devices - non IP/conventional analog devices
			// xls test suites use an "old" scd containing "IPDomeCamera", this string being then the fallback
			// when "CPP13" is not available in VidosLite.scd
			if (!string.IsNullOrEmpty(scDevice.Type))
			{
				if (type == 0 || type == Cds.DeviceType.VcaSetup)
				{
					Cds.DeviceType devType = DeviceTypes.ComposeDeviceType(scDevice.ProductID, scDevice.VariantID);
					// scanned out of band or newer device models not in device list
					DeviceTypeInfo newTypeInfo = DeviceTypes.GetDeviceTypeInfo(devType);
					if (newTypeInfo.DeviceType != 0 && newTypeInfo.DeviceType != Cds.DeviceType.VcaSetup)
					{
						device.m_typeInfo = newTypeInfo;
						device.m_type = newTypeInfo.DeviceType;
					}
					else
					{
						// fallback Reg.String
						newTypeInfo = new DeviceTypeInfo(device.TypeInfo, 0, scDevice.Type, DTPlatform.Unknown);
						device.m_typeInfo = newTypeInfo;
						device.m_type = newTypeInfo.DeviceType;
					}
					// determine IconSet
					device.IconSet = GetIconSet(device.TypeInfo.Name);
				}
			}

			// SC might have been saved with non backward compatible IDs or types (e.g. IPDomeCamera)
			var deviceClassType = device.DeviceClassType;

			if (deviceClassType == DeviceClassType.Divar ||
				deviceClassType == DeviceClassType.DivarAN3k5k ||
				deviceClassType == DeviceClassType.DiBos ||
				deviceClassType == DeviceClassType.Onvif)
			{
				SortedList<int, ISubDevice> slist = new SortedList<int, ISubDevice>();
				foreach (var scCam in scDevice.Elements)
				{
					slist.Add(scCam.IDNum, new Camera(scCam.IDNum, scCam.Name, device));
				}

				device.UpdateCameras(slist);

				if (device.m_deviceCapability == null)
				{
					device.m_deviceCapability = new ConfCapabilityList(device);
				}
			}

			return device;
		}

		public virtual void SubscribeMessage(IMessageConsumer receiver, OpCode[] opcodes, ISynchronizeInvoke sync)
		{
		}

		public virtual void UnSubscribeMessage(IMessageConsumer receiver, OpCode[] opcodes)
		{
		}

		public virtual void Disconnect()
		{
		}

		/// <summary>
		/// not used - does nothing
		/// </summary>
		public virtual void AddClusterGroupSettings(ClusterGroupSettings cgs)
		{
		}

		#region Reboot
		public async Task Reboot(CancellationToken cancellationToken)
		{
			ResetHardware();
			ZombieTTL = ZombieTTL_ForceOffline;
			await this.DiscoverAsync(200000, 5000, cancellationToken);
		}
		#endregion

		/// <summary>
		/// Vanilla RCP+ request for the device
		/// </summary>
		/// <param name="opcode">The opcode in form 0x01234567 as required by protocol</param>
		/// <param name="numericDescriptor">The payload descriptor</param>
		/// <param name="body">The payload data</param>
		/// <param name="cancellationToken">Support cancellation</param>
		/// <returns></returns>
		public virtual async Task<byte[]> DoRcppRequest(uint opcode, int numericDescriptor, byte[] body, CancellationToken cancellationToken)
		{
			var tcs = new TaskCompletionSource<byte[]>();
			tcs.RaiseException(tr("Not a RCPP Device"));
			var response = await tcs.Task;

			return response;
		}

		/// <summary>
		/// HTTP request for the device
		/// </summary>
		/// <param name="request">Full request (path may be relative)</param>
		/// <param name="cancellationToken">Support cancellation</param>
		/// <returns></returns>
		public async Task<HttpResponseMessage> DoHttpRequest(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var httpClient = HttpClient;

			if (httpClient == null)
			{
				throw new InvalidOperationException($"{nameof(HttpClient)} not initialized");
			}

			// Full control of URI
			if (request.RequestUri != null)
			{
				// Derive base Address from Device config
				var baseUri = new Uri(HttpUrl);

				// Re-create request path
				var path = request.RequestUri.OriginalString;
				if (path.StartsWith("/"))
				{
					path = path.TrimStart('/');
				}
				request.RequestUri = new Uri(baseUri, path);
			}

			var response = await httpClient.SendAsync(request, cancellationToken);

			return response;
		}

		/// <summary>
		/// Get Snapshot
		/// </summary>
		/// <param name="videoInput">Video input ID</param>
		/// <param name="quality">JPEG quality level</param>
		/// <param name="cancellationToken">Support cancellation</param>
		/// <returns></returns>
		public Task<byte[]> GetSnapshot(int videoInput, string quality, CancellationToken cancellationToken)
		{
			var tcs = new TaskCompletionSource<byte[]>();
			GetSnapshotInternal(tcs, videoInput, quality, cancellationToken);
			return tcs.Task;
		}

		/// <summary>
		/// Returns the device live image
		/// </summary>
		/// <param name="cancellationToken">Support cancellation</param>
		/// <returns></returns>
		public virtual Task<Image> GetDeviceImage(CancellationToken cancellationToken)
		{
			return Task.FromResult(s_noVideo);
		}

		/// <summary>RTSP over WebSocket to a video line (IDeviceInterop); devices that stream override it.</summary>
		public virtual Task<System.Net.WebSockets.WebSocket> GetRtspWebSocket(int line, CancellationToken cancellationToken)
		{
			throw new NotSupportedException();
		}

		/// <summary>Frames of a video stream (IDeviceInterop); devices that stream override it.</summary>
		public virtual Task<IDisposable> Stream(int line, int stream, Action<byte[]> receiveFrame, CancellationToken cancellationToken)
		{
			throw new NotSupportedException();
		}

		public async Task<bool> TryUpdateCredentials(System.Net.NetworkCredential networkCredential)
		{
			var updateUrl = new Url(URL.SecureURL);
			updateUrl.Username = networkCredential.UserName;
			updateUrl.SecurePassword = networkCredential.SecurePassword;
			URL = updateUrl;

			Reconnect();

			return true;
		}

		public async Task<bool> TryUpdateHost(IPAddress ipv4, IPAddress ipv6)
		{
			var updateUrl = new Url(URL.SecureURL);
			if (ipv4 != null)
			{
				updateUrl.IpAddressV4 = ipv4.ToString();
			}

			if (ipv6 != null)
			{
				updateUrl.IpAddressV6 = ipv6.ToString();
			}
			URL = updateUrl;

			Reconnect();

			return true;
		}

		/// <summary>
		/// virtual device value request
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="val"></param>
		/// <param name="vo"></param>
		public virtual void WriteDeviceValue(string cmd, object val, ValueOptions vo)
		{
			vo.SendError(-559026163, tr("Not implemented"));
		}

		/// <summary>
		/// virtual device value request
		/// </summary>
		/// <param name="opCode"></param>
		/// <param name="numDescr"></param>
		/// <param name="val"></param>
		/// <param name="vo"></param>
		public virtual void WriteDeviceValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo)
		{
			vo.SendError(-559026163, tr("Not implemented"));
		}

		/// <summary>
		/// virtual device value request
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="vo"></param>
		public virtual void ReadDeviceValue(string cmd, ValueOptions vo)
		{
			vo.SendError(-559026163, tr("Not implemented"));
		}

		/// <summary>
		/// virtual device value request
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="val"></param>
		/// <param name="dataType"></param>
		/// <param name="vo"></param>
		public virtual void ReadDeviceValue(string cmd, object val, RcppDataType dataType, ValueOptions vo)
		{
			vo.SendError(-559026163, tr("Not implemented"));
		}

		/// <summary>
		/// virtual device value request
		/// </summary>
		/// <param name="opCode"></param>
		/// <param name="numDescr"></param>
		/// <param name="vo"></param>
		public virtual void ReadDeviceValue(OpCode opCode, ushort numDescr, ValueOptions vo)
		{
			vo.SendError(-559026163, tr("Not implemented"));
		}

		/// <summary>
		/// virtual device value request
		/// </summary>
		/// <param name="opCode"></param>
		/// <param name="numDescr"></param>
		/// <param name="val"></param>
		/// <param name="vo"></param>
		public virtual void ReadDeviceValue(OpCode opCode, ushort numDescr, object val, RcppDataType dataType, ValueOptions vo)
		{
			vo.SendError(-559026163, tr("Not implemented"));
		}
		public virtual void WriteBiComValue(string cmd, object val, ValueOptions vo)
		{
			// not supported by virtual devices
		}

		public virtual void ReadBiComValue(string cmd, ValueOptions vo)
		{
			// not supported by virtual devices
		}

		public virtual void ReadBiComValue(string cmd, object val, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder byteOrder, ValueOptions vo)
		{
			// not supported by virtual devices
		}

		/// <summary>
		/// virtual device value request
		/// Base method sets the "not implemented" error to any ValueOptions in the request list
		/// </summary>
		/// <param name="requestList"></param>
		public virtual void RequestAsync(IEnumerable<DeviceValueRequest> requestList)
		{
			foreach (DeviceValueRequest request in requestList)
			{
				if (request != null)
				{
					request.ValueOptions?.SendError(-1, "Not implemented");
				}
			}
		}

		/// <summary>
		/// virtual device value request
		/// </summary>
		/// <param name="request"></param>
		public void RequestAsync(DeviceValueRequest request)
		{
			RequestAsync(new DeviceValueRequest[] { request });
		}

		public void HttpDownloadStringAsync(DeviceValueRequest valueRequest)
		{
			if (m_httpClientRequestList == null)
			{
				m_httpClientRequestList = new ConcurrentQueue<DeviceValueRequest>();
			}

			m_httpClientRequestList.Enqueue(valueRequest);
			HttpDownloadStringAsync();
		}

		private void HttpDownloadStringAsync()
		{
			if (m_shutdown)
			{
				return;
			}

			// get next request
			DeviceValueRequest valueRequest = null;
			if (!m_httpClientRequestList.TryDequeue(out valueRequest))
				return;

			if (m_httpClient == null)
			{
				InitHttpClient();
			}

			// assign vo.Timeout
			if (valueRequest.ValueOptions != null)
			{
				var t = (valueRequest.ValueOptions.ReadTimeout != 0) ? valueRequest.ValueOptions.ReadTimeout : 5000;
				m_httpClient.Timeout = t / 1000; // seconds
			}

			try
			{
				// path: /?string=?
				// filtered for enum / section tags
				m_httpClient.GetAsync(HttpUrl + valueRequest.Path, new AdvHttpClient.Response(OnResponse), valueRequest);
			}
			catch (ArgumentNullException e)
			{
				LogHttpClient(LoggingCategory.Error, valueRequest, "Device.HttpDownloadStringAsync: " + e.Message);
				valueRequest.ValueOptions?.SendError(-1, e.Message);
				HttpDownloadStringAsync();
			}
			catch (WebException e)
			{
				LogHttpClient(LoggingCategory.Error, valueRequest, "Device.HttpDownloadStringAsync: " + e.Message);
				valueRequest.ValueOptions?.SendError(-1, e.Message);
				HttpDownloadStringAsync();
			}
		}

		protected virtual void OnResponse(AdvHttpClientResponse r)
		{
			if (m_shutdown || !r.Completed)
			{
				return;
			}

			if (r == null || r.UserToken == null)
			{
				return;
			}

			DeviceValueRequest valueRequest = (DeviceValueRequest)r.UserToken;

			if (!r.Error && r.StringContent != null)
			{
                if (CmLog.Active.HasFlag(LoggingCategory.ContentHTTP))
                {
                    var contentLength = r.HttpResponseMessage?.Content?.Headers?.ContentLength;
                    if (!contentLength.HasValue)
                    {
                        // Content body is non-seekable (streamed/chunked) - logging would drain the stream
                        CmLog.Log(LoggingCategory.HTTPClient, "[Content logging skipped: streamed/chunked response without Content-Length]");
                    }
                    else if (contentLength.Value == 0)
                    {
                        CmLog.Log(LoggingCategory.HTTPClient, "[Empty content]");
                    }
                    else if (contentLength.Value > 4096L)
                    {
                        CmLog.Log(LoggingCategory.HTTPClient, string.Format("[Content logging skipped: size {0} bytes exceeds {1} byte limit]", contentLength.Value, 4096));
                    }
                    else
                    {
                        CmLog.Log(LoggingCategory.HTTPClient, r.StringContent);
                    }
                }
			}

			SendValueResponseEvent(valueRequest, r);

			HttpDownloadStringAsync();
		}

		protected virtual DateTime GetDateTime()
		{
			return DateTime.UtcNow;
		}

		protected void CheckDateTime(DateTime dateTime)
		{
			if (DynDateTime.CheckTimeOffset(dateTime, true))
			{
				SetMessage(MessageType.WarningTime, DynDateTime.s_inconstentTime.Message);
			}
			else
			{
				SetMessage(MessageType.WarningTime, null);
			}
		}

		private void SetTrustWarning(string errorMessage, MessageType messageType)
		{
			if (m_errorReasons != null)
			{
				m_errorReasons.TryGetValue(MessageType.ErrorSecurity, out errorMessage);
			}

			bool localTrustExcempt;
			var certificateErrors = TLS.TrustException(out localTrustExcempt);
			string trustWarning = CMSecurity.GetTrustWarning(this, certificateErrors, localTrustExcempt);
			if (trustWarning != null && !string.IsNullOrEmpty(errorMessage) && !certificateErrors)
			{  // append errorMessage to trustWarning
				trustWarning += "\r\n" + errorMessage;
			}

			SetMessage(messageType, trustWarning);
		}

		protected void CertificateValidationFinished(X509Certificate2Collection certificates, TrustLevel trustLevel, string errorMessage)
		{
			// set error and store if trusted ""
			if (trustLevel == TrustLevel.Trusted)
			{
				errorMessage = null;
			}

			bool localTrustExcempt;
			var certificateErrors = TLS.TrustException(out localTrustExcempt);

			if (certificateErrors)
			{
				trustLevel = TrustLevel.Trusted;
			}

			TrustLevel = trustLevel;

			DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
			{
				SetStatusFromCertificateValidation(errorMessage);
			}), null);
		}

		private void SetStatusFromCertificateValidation(string errorMessage)
		{
			SetMessage(MessageType.WarningValidation, errorMessage);

			bool localTrustExcempt;
			bool certificateErrors = TLS.TrustException(out localTrustExcempt);

			if (certificateErrors)
			{
				errorMessage = null;
			}

			EncryptionPassed();

			if (CMSecurity.EncryptConnection == EncryptionEn.Required)
			{
				SetMessage(MessageType.ErrorSecurity, errorMessage);
			}

			UpdateIconID();
			UpdateSecurityMessage();
		}

		#region GetDeviceValue

		public virtual RcpPlusValue GetDeviceValue(ushort tagCode)
		{
			return rcpp;
		}

		public virtual RcpPlusValue GetDeviceValue(OpCode opCode)
		{
			return rcpp;
		}

		public virtual BiComValue GetBiComValue(string opCode)
		{
			return bicom;
		}

		public virtual T GetDeviceValue<T>(ushort tagCode, ushort numDescr)
		{
			return default(T);
		}

		#endregion GetDeviceValue

		#region firmware packet info

		/// <summary>
		/// get a key with hw and sw version
		/// </summary>
		public virtual string GetHwSwKey()
		{
			return "";
		}

		#endregion firmware packet info

		#region Get video coder-ID from camera

		public virtual ushort GetVideoCoderId(ushort id, int streamID)
		{
			return 0;
		}
		#endregion Get video coder-ID from camera

		#region Get Camera by ID

		public bool TryGetCamera(int id, out ISubDevice camera)
		{
			camera = null;

			if (!m_cameras.TryGetValue(id, out camera))
			{
				return false;
			}

			return camera != null;
		}

		public bool TryGetCamera(int id, out Camera camera)
		{
			camera = null;
			ISubDevice genericCamera = null;

			if (m_cameras.TryGetValue(id, out genericCamera) && genericCamera != null)
			{
				camera = genericCamera as Camera;
			}

			return camera != null;
		}

		#endregion Device GetCamera

		#region Get Device Class Type

		public static DeviceClassType GetDeviceClassType(Cds.DeviceType type)
		{
			switch (type)
			{
				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.NONE:
					return DeviceClassType.Unknown;

				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.DivarIp2000:
				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.DivarIp4000:
				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.DivarIp6000:
				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.DivarIp6000Family:
					return DeviceClassType.Divar;

				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.IV9x60_DINR5_HDD4_16_2Lan:
				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.IV9x60_DINR5_SSD16_2Lan:
				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.IV9x80_HPNVR_HDD2_2:
				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.IV9x80_HPNVR_HDD4_1:
				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.IV_FLEXIDOME:
				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.IV_AUTODOME:
				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.IVG4_AUTODOME:
					return DeviceClassType.DivarAN3k5k;

				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.DivarHybrid:
				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.VRM:
					return DeviceClassType.DiBos;

				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.BVMS:
					return DeviceClassType.Bvms;

				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.ONVIF:
					return DeviceClassType.Onvif;

				case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.iSCSI:
					return DeviceClassType.Iscsi;

				default:
					uint typeBase = ((uint)type) & 0xF000000;
					if (typeBase == (uint)Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.Target)
					{
						return DeviceClassType.Iscsi;
					}

					return DeviceClassType.Rcpp;
			}
		}

		#endregion Get Device Class Type

		private static byte[] GetNoVideoJpeg()
		{
			lock (s_noVideo)
			{
				if (s_noVideoJpeg == null && s_noVideo != null)
				{
					using (MemoryStream jpegMem = new MemoryStream())
					{
						s_noVideo.Save(jpegMem, System.Drawing.Imaging.ImageFormat.Jpeg);
						s_noVideoJpeg = jpegMem.ToArray();
					}
				}
			}

			return s_noVideoJpeg;
		}

		private static string GetSnapshotCacheKey(int videoInput, string quality)
		{
			return videoInput.ToString() + "|" + (quality ?? string.Empty);
		}

		private byte[] GetNoVideoOrCachedSnapshot(int videoInput, string quality)
		{
			byte[] cachedSnapshot;
			if (m_lastValidSnapshots.TryGetValue(GetSnapshotCacheKey(videoInput, quality), out cachedSnapshot))
			{
				return cachedSnapshot;
			}

			return GetNoVideoJpeg();
		}

		private void GetSnapshotInternal(TaskCompletionSource<byte[]> tcs, int videoInput, string quality, CancellationToken cancellationToken)
		{
			var snapshotUrl = GetSnapshotURL(videoInput, quality, false);
			if (string.IsNullOrEmpty(snapshotUrl))
			{
				tcs.SetResult(GetNoVideoOrCachedSnapshot(videoInput, quality));
				return;
			}

			var uri = new Uri(snapshotUrl);
			var path = uri.PathAndQuery;

			HttpClient.SendAsync(path, null, new AdvHttpClient.Response((response) =>
			{
				if (response.Error)
				{
					byte[] cachedSnapshot;
					if (m_lastValidSnapshots.TryGetValue(GetSnapshotCacheKey(videoInput, quality), out cachedSnapshot))
					{
						tcs.SetResult(GetNoVideoOrCachedSnapshot(videoInput, quality));
						return;
					}

					tcs.RaiseException(response.ErrorMessage);
					return;
				}

				if (response.Completed)
				{
					if (response.Stream == null)
					{
						tcs.SetResult(GetNoVideoOrCachedSnapshot(videoInput, quality));
						return;
					}

					using (var memoryStream = new MemoryStream())
					{
						response.Stream.CopyTo(memoryStream);
						response.Stream.Close();

						try
						{
							var bytes = memoryStream.ToArray();
							if (WebImageLoader.InvalidImageTypes.Contains(WebImageLoader.ImageCheck(bytes)))
							{
								tcs.SetResult(GetNoVideoOrCachedSnapshot(videoInput, quality));
							}
							else
							{
								m_lastValidSnapshots[GetSnapshotCacheKey(videoInput, quality)] = bytes;
								tcs.SetResult(bytes);
							}
						}
						catch (OperationCanceledException)
						{
							tcs.TrySetCanceled();
						}
						catch (Exception e)
						{
							tcs.RaiseException(e.Message);
						}
					}
				}
			}), null, null, cancellationToken);
		}

		/// <summary>
		/// Gets the snapshot URL for the device
		/// </summary>
		/// <param name="videoInput"></param>
		/// <param name="quality"></param>
		/// <param name="vcd">Use VCD API where available</param>
		/// <returns>Complete URL to snapshot (cache-busted, no trailing slash)</returns>
		public virtual string GetSnapshotURL(int videoInput, string quality = "", bool vcd = true)
		{
			return string.Empty;
		}

		public virtual uint GetVariantIdOrSubmodelType()
		{
			return 0;
		}

		/// <summary>
		/// The firmware platform of the device type: the CPP platforms one to one, CPP13 fixed or
		/// moving (PTZ), CPP14 by its sub-type (CPP14.1/.2/.3, CPP14M); Unknown for the others.
		/// </summary>
		public virtual FirmwareUpload.FirmwarePlatform GetFirmwarePlatform()
		{
			switch (TypeInfo?.Platform ?? DTPlatform.Unknown)
			{
				case DTPlatform.CPP3: return FirmwareUpload.FirmwarePlatform.CPP3;
				case DTPlatform.CPP4: return FirmwareUpload.FirmwarePlatform.CPP4;
				case DTPlatform.CPP5: return FirmwareUpload.FirmwarePlatform.CPP5;
				case DTPlatform.CPP6: return FirmwareUpload.FirmwarePlatform.CPP6;
				case DTPlatform.CPP7: return FirmwareUpload.FirmwarePlatform.CPP7;
				case DTPlatform.CPP7_3: return FirmwareUpload.FirmwarePlatform.CPP7_3;
				case DTPlatform.CPP_ENC: return FirmwareUpload.FirmwarePlatform.CPP_ENC;
				case DTPlatform.CPP13: return IsPTZCamera ? FirmwareUpload.FirmwarePlatform.CPP13_moving : FirmwareUpload.FirmwarePlatform.CPP13_fixed;
				case DTPlatform.CPP15: return FirmwareUpload.FirmwarePlatform.CPP15;
				case DTPlatform.CPP16: return FirmwareUpload.FirmwarePlatform.CPP16;
				case DTPlatform.CPP14:
					switch (TypeInfo.PlatformSubType?.Replace(".SMARC", ""))
					{
						case DeviceTypeInfo.Cpp14SubTypes.CPP14_1: return FirmwareUpload.FirmwarePlatform.CPP14_1;
						case DeviceTypeInfo.Cpp14SubTypes.CPP14_2: return FirmwareUpload.FirmwarePlatform.CPP14_2;
						case DeviceTypeInfo.Cpp14SubTypes.CPP14_3: return FirmwareUpload.FirmwarePlatform.CPP14_3;
						case DeviceTypeInfo.Cpp14SubTypes.CPP14_M: return FirmwareUpload.FirmwarePlatform.CPP14_M;
					}
					break;
			}
			return FirmwareUpload.FirmwarePlatform.Unknown;
		}

		#region Connect

		/// <summary>
		/// Asynchronously loads initial class values
		/// </summary>
		public Task Connect(CancellationToken cancellationToken)
		{
			var tcs = new TaskCompletionSource<bool>();
			CancellationTokenRegistration ctr = new CancellationTokenRegistration();

			InitialValuesReceivedEvent handler = null;
			handler = (device, _) =>
			{
				// Remove handler
				this.initialValuesReceived -= handler;
				ctr.Dispose();

				if (InitialValuesState == InitialValuesState.Complete || InitialValuesState == InitialValuesState.PartialComplete)
				{
					tcs.TrySetResult(true);
				}
				else
				{
					tcs.TrySetException(new Exception(tr("Failed to load initial values")));
				}
			};

			// Subscribe
			this.initialValuesReceived += handler;

			if (cancellationToken.CanBeCanceled)
			{
				ctr = cancellationToken.Register(() =>
				{
					this.initialValuesReceived -= handler;
					tcs.TrySetCanceled(cancellationToken);
				});
			}

			// Start
			try
			{
				LoadInitialValues();
			}
			catch (Exception e)
			{
				this.initialValuesReceived -= handler;
				ctr.Dispose();
				tcs.TrySetException(e);
			}

			return tcs.Task;
		}
		#endregion

		/// <summary>
		/// Implemented in derived class
		/// </summary>
		public virtual async void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, ISynchronizeInvoke sync = null)
		{
		}

		protected void LoadInitialValues(int sec)
		{
			if (m_startLoadInitialValuesTimer == null)
			{
				m_startLoadInitialValuesTimer = new Timer(1000);
				m_startLoadInitialValuesTimer.Elapsed += StartLoadInitialValuesTimerEvent;
			}

			m_startLoadInitialValuesTimer.Interval = sec * 1000;
			m_startLoadInitialValuesTimer.Enabled = true;
		}

		private void StartLoadInitialValuesTimerEvent(Object source, System.Timers.ElapsedEventArgs e)
		{
			if (m_shutdown)
			{
				return;
			}

			m_startLoadInitialValuesTimer.Enabled = false;
			LoadInitialValues();
		}
		#endregion

		#region IFirmwareUpdate member
		/// <summary>
		/// Firmware update handler of this device, created on first access.
		/// </summary>
		public IFirmwareUpdate FirmwareUpdate
		{
			get
			{
				if (m_firmwareUpdate == null)
				{
					m_firmwareUpdate = new DeviceFirmwareUpdate(this, new Action<FirmwareUpdateState, int, string>(UpdateFirmwareUpdateLock));
				}

				return m_firmwareUpdate;
			}
		}
		#endregion IFirmwareUpdate member

		#region FirmwareUpdateAvailable Property

		/// <summary>
		/// are queried when showing a device tree +  used in menu to decide to update the icon
		/// </summary>
		public Version FirmwareUpdateAvailable
		{
			get
			{
				return m_firmwareUpdateVersion;
			}

			set
			{
				m_firmwareUpdateVersion = value;
				UpdateIconID();
			}
		}
		#endregion FirmwareUpdateAvailable Property

		private void UpdateFirmwareUpdateLock(FirmwareUpdateState status, int progress, string errorMessage)
		{
			// edit lock message
			string s = null;

			if (status >= FirmwareUpdateState.Init && status < FirmwareUpdateState.Success)
			{
				s = "[" + URL.ID + "] " + tr("Device configuration temporarily not supported. Firmware update is in progress.");

				if (status == FirmwareUpdateState.Running)
				{
					s += " ";
					s += string.Format(tr("Progress: {0}%"), progress);
				}
				else
				{
					if (!string.IsNullOrEmpty(errorMessage))
					{
						s += " ";
						s += errorMessage;
					}
				}
			}
			SetMessage(MessageType.InfoFirmwareUpdate, s);

			// reset locked status
			if (status >= FirmwareUpdateState.Success)
			{
				Status = DeviceStatus.Online;
			}

			UpdateIconID();
		}

		#region Event Sending
		protected void SendInitialValuesReceivedEvent(IDevice device = null)
		{
			m_lastInitialValuesLoaded = DateTime.UtcNow;

			// fix for bogus certificate
			CheckDateTime(GetDateTime());

			// Update device
			if (device == null)
			{
				device = this;
			}

			// Send a ev
			initialValuesReceived?.Invoke(device, m_initialValuesState == InitialValuesState.Complete);
		}

		protected void SendURLChangedEvent(IDevice device)
		{
			urlChanged?.Invoke(device);
		}

		public void SendPropertyChangedEvent(params DBProperty[] properties)
		{
			// Not interested in changes from shutting down devices
			if (m_shutdown)
			{
				return;
			}

			if (propertyChanged != null)
			{
				foreach (var p in properties)
				{
					propertyChanged?.Invoke(this, p);
				}
			}

			propertiesChanged?.Invoke(this, properties);
		}

        protected void SendFirmwareUploadStatusChangedEvent(FirmwareUpload.FirmwareUploadEventArgs args)
        {
			firmwareUploadStatusChanged?.Invoke(args);
        }

		private void SendValueResponseEvent(DeviceValueRequest valueRequest, AdvHttpClientResponse r, bool read = true)
		{
			if (m_shutdown)
			{
				return;
			}

			// Fill ValueOptions from request
			if (r.Error)
			{
				valueRequest.ValueOptions.ErrorMessage = r.ErrorMessage;
			}

			if (valueRequest.ValueOptions.IsReadOperation)
			{
				valueRequest.ValueOptions.IsReadOperation = read;
			}

			valueRequest.ValueOptions.CommandID = valueRequest.Path;

			SendValueResponse(valueRequest.ValueOptions, (!r.Error) ? r.StringContent : null);
		}

		#endregion

		#region Device Class Type

		/// <summary>
		/// Determine if the specified device type is a particular device type
		/// or device class type
		/// This should be used to logically group devices instead of checking device type
		/// against device types
		/// </summary>
		public static bool IsDeviceClassType(Cds.DeviceType deviceType, DeviceClassType deviceClassType)
		{
			switch (deviceClassType)
			{
				case DeviceClassType.Rcpp:
					switch (deviceType)
					{
						case Cds.DeviceType.NONE:
						case Cds.DeviceType.DivarIp2000:
						case Cds.DeviceType.DivarIp4000:
						case Cds.DeviceType.DivarIp6000:
						case Cds.DeviceType.DivarIp6000Family:
						case Cds.DeviceType.DivarHybrid:
						case Cds.DeviceType.VRM:
						case Cds.DeviceType.IV9x60_DINR5_HDD4_16_2Lan:
						case Cds.DeviceType.IV9x60_DINR5_SSD16_2Lan:
						case Cds.DeviceType.ONVIF:
						case Cds.DeviceType.IV9x80_HPNVR_HDD2_2:
						case Cds.DeviceType.IV9x80_HPNVR_HDD4_1:
						case Cds.DeviceType.IV_AUTODOME:
						case Cds.DeviceType.IV_FLEXIDOME:
						case Cds.DeviceType.IVG4_AUTODOME:
							return false;
						default:
							return true;
					}

				case DeviceClassType.Divar:
					switch (deviceType)
					{
						case Cds.DeviceType.DivarIp2000:
						case Cds.DeviceType.DivarIp4000:
						case Cds.DeviceType.DivarIp6000:
						case Cds.DeviceType.DivarIp6000Family:
						case Cds.DeviceType.IV9x60_DINR5_HDD4_16_2Lan:
						case Cds.DeviceType.IV9x60_DINR5_SSD16_2Lan:
						case Cds.DeviceType.IV9x80_HPNVR_HDD2_2:
						case Cds.DeviceType.IV9x80_HPNVR_HDD4_1:
						case Cds.DeviceType.IV_AUTODOME:
						case Cds.DeviceType.IV_FLEXIDOME:
						case Cds.DeviceType.IVG4_AUTODOME:
							return true;
						default:
							break;
					}
					break;
				case DeviceClassType.DivarAN3k5k:
					switch (deviceType)
					{
						case Cds.DeviceType.IV9x60_DINR5_HDD4_16_2Lan:
						case Cds.DeviceType.IV9x60_DINR5_SSD16_2Lan:
						case Cds.DeviceType.IV9x80_HPNVR_HDD2_2:
						case Cds.DeviceType.IV9x80_HPNVR_HDD4_1:
						case Cds.DeviceType.IV_AUTODOME:
						case Cds.DeviceType.IV_FLEXIDOME:
						case Cds.DeviceType.IVG4_AUTODOME:
							return true;
						default:
							break;
					}
					break;
				case DeviceClassType.DiBos:
					switch (deviceType)
					{
						case Cds.DeviceType.DivarHybrid:
						case Cds.DeviceType.VRM:
							return true;
						default:
							break;
					}
					break;
				case DeviceClassType.Onvif:
					switch (deviceType)
					{
						case Cds.DeviceType.ONVIF:
							return true;
						default:
							break;
					}
					break;
				case DeviceClassType.Unknown:
					switch (deviceType)
					{
						case Cds.DeviceType.NONE:
							return true;
						default:
							break;
					}
					break;

				default:
					break;
			}
			return false;
		}

		#endregion

		// ----------------------------- EncryptionPassed ------------------------------
		public event Action<ConnectionReqStatus> encryptionPassedChanged;

		/// <summary>
		/// If the connection request passed the current encryption setting.
		/// </summary>
		/// <returns></returns>
		public virtual bool EncryptionPassed()
		{
			ConnectionReqStatus result = ConnectionReqStatus.Unknown;

			// Do not write encrypt errors until we have updated it
			if (Status != DeviceStatus.Unreachable)
			{
				result = CMSecurity.EncryptionPassed(this);
				if (m_conReqStatus != result)
				{
					m_conReqStatus = result;
					UpdateIconID();
					UpdateSecurityMessage();
					encryptionPassedChanged?.Invoke(result);
				}
			}

			return (result != ConnectionReqStatus.Failed);
		}

		#region Hardware & Settings

		public virtual void NotifyDeviceIsOnline(bool start, bool reloadInitialValues)
		{
		}

		/// <summary>
		/// Sets the device to "Not configured" status
		/// On Vsgs & Cameras this also triggers a reboot unless "sendCommand" is false
		/// </summary>
		/// <param name="sendCommand">Indicate whether to inform the device</param>
		public virtual void ResetHardware(bool sendCommand = true)
		{
		}

		public virtual void SetHardwareToDefaults()
		{
		}

		public virtual void SetHardwareToFactoryDefaults()
		{
		}

		#endregion

		#region ISubDevice List etc.

		/// <summary>
		/// Resolves the physical network camera object for this logical camera
		/// </summary>
		/// <param name="cameras"></param>
		/// <param name="count"></param>
		public virtual void UpdateCameras(IEnumerable<SCCamera> cameras, int count)
		{
		}

		public void UpdateCameras(SortedList<int, ISubDevice> cameras)
		{
			m_cameras = new SortedList<int, ISubDevice>(cameras);
		}

		public virtual void ResetCapabilities()
		{
		}

		public virtual void Reconnect()
		{
			m_reconnect = true;

			// clear old cert data
			TLS.Clear();

			// Assume worst case
			TrustLevel = TrustLevel.Unknown;
		}

		public virtual void SendValueResponse(ValueOptions vo, object val = null)
		{
			if (vo.Device == null)
			{
				vo.Device = this;
			}

			vo.SendResponse(val);
		}

		public virtual bool GetProtocolAndPort(ref string protocol, ref ushort port)
		{
			protocol = URL.Protocol;
			port = URL.Port;

			return true;
		}

		// Reset the type to another type
		public void SetDeviceTypeInfo(DeviceTypeInfo typeInfo)
		{
			m_typeInfo = typeInfo;
			IconSet = GetIconSet(m_typeInfo.Name);

            SendPropertyChangedEvent(DBProperty.Platform);		// ok, checked
            SendPropertyChangedEvent(DBProperty.ProjectCodeName);		// ok, checked
        }

		#endregion

		/// <summary>
		/// Creates the list of cameras
		/// </summary>
		public virtual void CreateCameras()	// Virtual
		{
			// List of ISubDevices in generic Device.cs is always empty
		}

		/// <summary>
		/// Update of device status
		/// Call this method after the status has been changed to update the status icon
		/// </summary>
		protected void UpdateIconID()
		{
			CM_DeviceStatusIcon status = CM_DeviceStatusIcon.Online;
			DeviceStatusFlag statusFlags = DeviceStatusFlag.None;
			FirmwareUpdateStatus firmwareUpdateStatus = FirmwareUpdateStatus.None;
			IconList.GetDeviceInfo(this, out status, out statusFlags, out firmwareUpdateStatus);
			int newIconID = IconList.MapIndex(status, statusFlags, m_iconSet, firmwareUpdateStatus);

			if (m_iconID != newIconID)
			{
				m_iconID = newIconID;
				SendPropertyChangedEvent(DBProperty.Status);		// Checked
			}
		}

		/// <summary>
		/// Blocked (encrytion failed), Not trusted or warning etc.
		/// To fix this: check message to find any warning / encryption issues.
		/// </summary>
		protected void UpdateSecurityMessage()
		{
			ConnectionReqStatus status = CMSecurity.EncryptionPassed(this);
			bool found = !string.IsNullOrEmpty(GetMessage(MessageType.ErrorSecurity, MessageType.ErrorSecurity));

			if (status == ConnectionReqStatus.Failed)
			{
				// Set default encryption error message
				if (!found)
				{
					SetMessage(MessageType.ErrorSecurity, tr("Secure connection failed."));
				}
			}
			else
			{
				SetMessage(MessageType.ErrorSecurity, null);
			}

			// Set default trust message
			if (status == ConnectionReqStatus.Warning)
			{
				SetTrustWarning(null, MessageType.WarningTrust);
			}
		}

		protected void CheckSyncCameras(Dictionary<int, string> cameraName)
		{
			// Need to add list
			if (cameraName.Count > 0 && cameraName.Count != this.Camera.Count())
			{
				var camList = new SortedList<int, ISubDevice>();

				foreach (var nameByID in cameraName)
				{
					var camera = new Camera(nameByID.Key, nameByID.Value, this);
					camList.Add(nameByID.Key, camera);

					// changes the camera name in VidosDb
					SCUtil.SynchronizeVDBDeviceCameraName(this, (ushort)nameByID.Key, nameByID.Value);
				}

				UpdateCameras(camList);
			}
			else
			{
				foreach (var nameByID in cameraName)
				{
					Camera camera = null;
					if (TryGetCamera(nameByID.Key, out camera) && camera.Name != nameByID.Value)
					{
						camera.Name = nameByID.Value;

						SCUtil.SynchronizeVDBDeviceCameraName(this, (ushort)nameByID.Key, nameByID.Value);

						camera.SendPropertyChangedEvent(DBProperty.Name);		// ok, checked
					}
				}
			}
		}

		// These events are just called internally now - no need for a proper event model. Yet.
		#region OnValueMissingInCache
		public void OnValueMissingInCache(string command)
		{
			valueMissingInCache?.Invoke(this, command);
		}
		#endregion

		#region Various URL Changed events

		private void LogHttpClient(LoggingCategory cat, DeviceValueRequest valueRequest, string msg)
		{
			CmLog.Log(LoggingCategory.HTTPClient | cat, URL.ID + valueRequest.Path + "\t" + msg);
		}

		private static DBProperty[] s_urlProperties = { DBProperty.URL, DBProperty.UrlID };

		protected void OnUrlCredentialChanged()
		{
			OnUrlChanged(DBProperty.Undefined, null, null);
		}

		protected void UrlChanged(string oldVal, string newVal)
		{
			// Set dirty event fires
			OnUrlChanged(DBProperty.URL, oldVal, newVal);
		}

		protected virtual void OnUrlChanged(DBProperty name, object oldVal, object newVal)
		{
			// Invalidate InitialValuesState
			if (m_initialValuesState > InitialValuesState.FullComplete)
			{
				m_initialValuesState = InitialValuesState.Off;
			}

			m_lastInitialValuesLoaded = DateTime.MinValue;
			SendURLChangedEvent(this);

			// Assume worst case
			TrustLevel = TrustLevel.Unknown;

			// Update the padlock
			bool oldIsHttps = oldVal != null ? oldVal.ToString().StartsWith("https") : false;
			bool newIsHttps = newVal != null ? newVal.ToString().StartsWith("https") : false;

			if (oldIsHttps ^ newIsHttps)
			{
				UpdateIconID();
				UpdateSecurityMessage();
			}

			if (s_urlProperties.Contains(name))
			{
				SendPropertyChangedEvent(s_urlProperties);
			}
		}
		#endregion

		#region Delegate Definitions

		public delegate void InitialValuesReceivedEvent(IDevice device, bool succeeded);
		public delegate void StatusChangedEvent(IDevice device, DeviceStatus status);
		public delegate void URLChangedEvent(IDevice device);
		public delegate void ValueResponseEvent(string id, object val, ValueOptions vo);
		public delegate void FirmwareUploadStatusChangedEvent(FirmwareUpload.FirmwareUploadEventArgs args);

		#endregion
		public enum IconIndexSet
		{
			None,
			Device,
			Camera,
			DomeCamera,
			VRM,
			VRM_Secondary,
			VRM_Failover,
			VRM_Secondary_Failover,
			iSCSI,
			Target,
			Lun,
			Divar,
			Unknown,
			Folder,
			Pool,
			Site,
			Locked,
			Error,
			Intelligent_Config_GUI_Client
		};

		#region Error & Warning enum

		/// <summary>
		/// To add a new message, add it to the enum and add it in "MessageListing" in DeviceMessageBox.cs
		/// </summary>
		public enum MessageType
		{
			Info				= 0x01,
			InfoFirmwareUpdate	= 0x02,
			InfoEnd				= 0x3F,
			
			Warning				= 0x40,
			WarningTrust		= 0x41,
			WarningTime			= 0x42,
			WarningSeal			= 0x43,
			WarningValidation	= 0x44,
			WarningBooting		= 0x45,
			WarningEnd			= 0x7F,
			
			Error					= 0x80,
			ErrorDuplicateAddress	= 0x81,
			ErrorLocked				= 0x82,
			ErrorLun				= 0x83,
			ErrorSecurity			= 0x84,
			ErrorEnd				= 0xFF
		};
		#endregion
	}
}
