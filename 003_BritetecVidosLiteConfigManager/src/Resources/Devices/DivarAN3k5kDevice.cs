/*
 * Drives one family of network video recorders over HTTP CGI requests. Commands go out through
 * ReadDeviceValue or WriteDeviceValue, and answers are handled in SendValueResponse, which caches
 * their key=value lines in a CgiValueCollection keyed by CGI action. Initial values load as a
 * queue: LoadInitialValues picks command set V1 or V2 by device type, LoadNextInitialValues sends
 * the head entry, and ProcessInitialValues parses each answer before the next is sent, ending with
 * a rebuilt capability list and camera collection. A 3000 ms ping timer started by
 * NotifyDeviceIsOnline sends getSoftwareVersion until the device answers, and may then start the
 * load. Firmware upload is handed to a DahuaRpc2 client whose status callbacks are posted to the
 * device manager's synchronizing object, and a custom TLS validator accepts one specific
 * product-root certificate case.
 */
namespace Britetec.VidosLite.ConfigManager.Resources.Devices {
	using ConfigManager;
	using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
	using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
	using ConfigManager.Utility;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Net;
	using System.Text;
	using Britetec.VidosLite.ConfigManager.DBControls;
	using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
	using Britetec.VidosLite.ConfigManager.FirmwareUpload;
	using Britetec.VidosLite.ConfigManager.Logging;
	using Britetec.VidosLite.ConfigManager.RcppTools;
	using Britetec.VidosLite.ConfigManager.Resources;
	using Britetec.VidosLite.ConfigManager.Resources.Devices;
	using Britetec.VidosLite.ConfigManager.Utility;

	/// <summary>
	/// Implementation of the DIVAR AN 3000 and AN 5000 series. (DIVR-3000-00N, DIVR-5000-00N)
	/// </summary>
	public class DivarAN3k5kDevice : Device {
		#region Class CMD 
		/// <summary>
		/// Available commands
		/// </summary>
		public class CMD {
			/// <summary>
			/// magicBox.cgi?action=getProductDefinition 
			/// DIVAR-3000 firmware 2.13
			/// <code>
			/// AlarmIn=
			/// AlarmOut=
			/// AudioIn=
			/// Channels=
			/// VideoOut=
			/// </code>
			/// </summary>
			public const string GetProductDefinition = "magicBox.cgi?action=getProductDefinition";
			/// <summary>
			/// configManager.cgi?action=getConfig&name=ChannelTitle
			/// DIVAR-3000 firmware 2.13
			/// <code>
			/// table.ChannelTitle[0].Name=BDAVN
			/// table.ChannelTitle[1].Name=CDA123
			/// table.ChannelTitle[2].Name=
			/// table.ChannelTitle[3].Name=
			/// ..
			/// table.ChannelTitle[0].Name=BDAVN
			/// table.ChannelTitle[1].Name=123
			/// table.ChannelTitle[2].Name=
			/// table.ChannelTitle[3].Name=
			/// </code>
			/// </summary>
			public const string GetConfigChannelTitle = "configManager.cgi?action=getConfig&name=ChannelTitle";
			/// <summary>
			/// magicBox.cgi?action=getFirmwareVersion 
			/// DIVAR-3000 firmware 2.13
			/// <code>
			/// MCUVersion=v1.50
			/// Revision=2.840.0000000.13.R
			/// Type=1
			/// version=v2.418.0000000.0.R.2015-9-18
			/// </code>
			/// </summary>
			public const string GetFirmwareVersion = "magicBox.cgi?action=getFirmwareVersion";
			/// <summary>
			/// magicBox.cgi?action=getMachineName 
			/// DIVAR-3000 firmware 2.13
			/// <code>
			/// name=WD001974
			/// o k
			/// </code>
			/// </summary>
			public const string GetMachineName = "magicBox.cgi?action=getMachineName";
			/// <summary>
			/// configManager.cgi?action=getConfig&name=Network 
			/// DIVAR-3000 firmware 2.13
			/// <code>
			/// table.Network.AvailableEthList[0]=eth1
			/// table.Network.GetAllNetcardInterface=False
			/// table.Network.PhysicalAddress=00:00:5e:00:53:01
			/// </code>
			/// </summary>
			public const string GetConfigNetwork = "configManager.cgi?action=getConfig&name=Network";
			/// <summary>
			/// magicBox.cgi?action=getDeviceClass
			/// </summary>
			public const string GetDeviceClass = "magicBox.cgi?action=getDeviceClass";
			/// <summary>
			/// magicBox.cgi?action=getSoftwareVersion
			/// version=2.240.0000000.12.R, build: 2015-08-17
			/// </summary>
			public const string GetSoftwareVersion = "magicBox.cgi?action=getSoftwareVersion";
			/// <summary>
			/// configManager.cgi?action=getConfig&name=DeviceCaps.MaxRemoteInputChannels
			/// 2.440, 3.00, 5.00 kein p
			/// </summary>
			public const string GetConfigDeviceCapsMaxRemoteInputChannels = "configManager.cgi?action=getConfig&name=DeviceCaps.MaxRemoteInputChannels";
			/// <summary>
			/// configManager.cgi?action=getConfig&name=DeviceCaps.AlarmInputChannels
			/// 2.440, 3.00, 5.00 kein p
			/// </summary>
			public const string GetConfigDeviceCapsAlarmInputChannels = "configManager.cgi?action=getConfig&name=DeviceCaps.AlarmInputChannels";
			/// <summary>
			/// configManager.cgi?action=getConfig&name=DeviceCaps.AlarmOutputChannels
			/// 2.440, 3.00, 5.00 kein p
			/// </summary>
			public const string GetConfigDeviceCapsAlarmOutputChannels = "configManager.cgi?action=getConfig&name=DeviceCaps.AlarmOutputChannels";
			/// <summary>
			/// configManager.cgi?action=getConfig&name=DeviceCaps.AudioInputChannels
			/// 2.440, 3.00, 5.00 kein p
			/// </summary>
			public const string GetConfigDeviceCapsAudioInputChannels = "configManager.cgi?action=getConfig&name=DeviceCaps.AudioInputChannels";
			/// <summary>
			/// magicBox.cgi?action=reboot
			/// 2.440, 3.00, 5.00 kein p
			/// </summary>
			public const string Reboot = "magicBox.cgi?action=reboot";
		}
		#endregion

		#region private InitialValuesContainer
		/// <summary>
		/// Collects the channel counts and channel titles gathered during one initial-values load.
		/// ProcessInitialValues and its parsers fill it, and once the queue is empty its contents
		/// become the capability list and camera collection. LoadInitialValues and ResetHardware
		/// replace it with a fresh instance, so counts never carry over between loads.
		/// </summary>
		public class InitialValuesContainer {
			public int videoIntputCount = 0;
			public int videoOutputCount = 0;
			public int audioInputCount = 0;
			public int audioOutputCount = 0;
			public int digitalInputCount = 0;
			public int digitalOutputCount = 0;
			/// <summary>
			/// Keyed by zero-based channel index and holding only channels whose title was
			/// non-empty, so its Count is the number of cameras created.
			/// </summary>
			public Dictionary<int, string> camera = new Dictionary<int, string>();
		}
		#endregion

		#region private FirmwareUpgradeTask
		/// <summary>
		/// Plain holder of upgrade progress and flags; Reset puts every field back to its declared
		/// initial value.
		/// </summary>
		public class FirmwareUpgradeTask {
			public int LoginID = 0;
			public int UpgradeID = 0;
			public int Progress = 0;
			public bool Error = false;
			public bool ShowTooltipFileTransfer = true;
			public bool ShowTooltipUpdateDevice = true;
			public void Reset() {
				LoginID = 0;
				UpgradeID = 0;
				Progress = 0;
				Error = false;
				ShowTooltipFileTransfer = true;
				ShowTooltipUpdateDevice = true;
			}
		}
		#endregion

		/// <summary>
		/// CgiValueCollection contains a dictionary of CgiValues indexed by function name, i.e. getLogServerConfig 
		/// </summary>
		public class CgiValueCollection {
			#region private
			/// <summary>
			/// Keyed by the CGI action alone, so every getConfig response is merged into one shared
			/// CgiValues whatever its name query. This is why callers look up "getConfig" with keys
			/// such as "DeviceCaps.AlarmInputChannels" or "ChannelTitle[2].Name".
			/// </summary>
			private Dictionary<string, CgiValues> m_items = new Dictionary<string, CgiValues>();
			#endregion

			#region Public properties
			/// <summary>
			/// Exposes the live dictionary, and ReadDeviceValue edits cached values through it.
			/// </summary>
			public Dictionary<string, CgiValues> Items { get { return m_items; } }
			#endregion

			#region Public methods
			/// <summary>
			/// Adds or updates the CgiValues object, parses and adds the response.
			/// </summary>
			/// <param name="urlPath"></param>
			/// <param name="response"></param>
			/// <param name="query"></param>
			/// <returns></returns>
			public CgiValues ParseAddValue(string urlPath, string response, out string query) {
				// query stays null on every early return and when the path carries no parameters
				// after the action.
				query = null;
				// For example, "configManager.cgi?action=getConfig&name=ChannelTitle" yields
				// action "getConfig" and querys ["ChannelTitle"].
				bool ok = ParseCgiPath(urlPath, out string cgiFile, out string action, out List<string> querys);
				if (!ok || string.IsNullOrEmpty(action))
					return null;
				// An empty response leaves the collection untouched, so no entry is created for an
				// action that returned nothing.
				if (string.IsNullOrEmpty(response))
					return null;
				CgiValues cgi;
				// The first response for an action creates its entry; later ones merge into it,
				// overwriting repeated keys and keeping the rest.
				if (!m_items.TryGetValue(action, out cgi)) {
					cgi = new CgiValues();
					m_items.Add(action, cgi);
				}
				cgi.ParseAddValue(response);
				// Only the first parameter is reported back; SendValueResponse uses it as the key
				// that picks the value returned to the caller.
				if (querys != null && querys.Count > 0)
					query = querys.FirstOrDefault();
				return cgi;
			}

			/// <summary>
			/// Returns the CgiValues object for the CgiAction, for example "getConfig" 
			/// </summary>
			/// <param name="action"></param>
			/// <returns></returns>
			public CgiValues GetValues(string action) {
				// Null for an action never received, unlike GetValue, which returns an empty
				// string.
				if (!m_items.TryGetValue(action, out CgiValues val))
					return null;
				return val;
			}
			public string GetValue(string action, string key) {
				// Returns "" both when the action is unknown and when the key is missing, so
				// callers treat empty and absent alike.
				if (!m_items.TryGetValue(action, out CgiValues val))
					return "";
				return val.GetValue(key);
			}
			#endregion
		}
		/// <summary>
		/// The response of one specific CGI call returns a list of key, value pairs, for example:
		/// 
		/// 		voIn[0].Name	=Video In	(key: voIn[0].Name' value='Video In')	
		/// 		voIn[0].Name	= SONY-CAM	(key: voIn[0].Name' value='Video In')	
		/// 		voIn[1].Name	=	(key: 'voIn[1].Name' value='')	
		/// 		voIn[2].Name	=	(key: 'voIn[2].Name' value='')	
		/// 		voIn[3].Name	=	(key: 'voIn[3].Name' value='')	
		/// 		voIn[4].Name	=	(key: 'voIn[4].Name' value='')	
		/// 		voIn[0].Name	=Video In	(key: 'voIn[0].Name' value='Video In')	
		/// 		voIn[0].Name	= SONY-CAM	(key: 'voIn[0].Name' value='Video In')	
		/// 		voIn[1].Name	=	(key: 'voIn[1].Name' value='')	
		/// 		voIn[2].Name	=	(key: 'voIn[2].Name' value='')	
		/// 		voIn[3].Name	=	(key: 'voIn[3].Name' value='')	
		/// 		voIn[4].Name	=	(key: 'voIn[4].Name' value='')	
		/// </summary>
		public class CgiValues {
			#region private vars
			/// <summary>
			/// Keys have the "table." prefix already removed, and values are the raw text after the
			/// first '='.
			/// </summary>
			private Dictionary<string, string> m_values = new Dictionary<string, string>();
			#endregion

			#region Public properties
			public Dictionary<string, string> Values { get { return m_values; } }
			#endregion

			#region public methods
			/// <summary>
			/// With no key it returns the first stored value, which suits single-line answers such
			/// as getSoftwareVersion's "version=..."; an empty dictionary gives "".
			/// </summary>
			public string GetValue(string key = null) {
				if (key == null)
					return m_values.Values.FirstOrDefault() ?? "";
				if (m_values.TryGetValue(key, out string val))
					return val;
				return "";
			}

			/// <summary>
			/// Parses the input and adds the extracted values to the dictionary of values. Existing values will be update, all prefix "table." will be removed.
			/// </summary>
			/// <param name="response"></param>
			public void ParseAddValue(string response) {
				// Splitting on both CR and LF with empty entries removed treats CRLF and bare LF
				// line ends alike.
				var ss = response.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				if (ss == null || ss.Length == 0)
					return;
				foreach (var s in ss) {
					// p > 0 skips lines without '=' (such as a bare status line) and lines
					// starting with '=', which would give an empty key.
					int p = s.IndexOf('=');
					if (p > 0) {
						// Example: "table.ChannelTitle[1].Name=CDA123" is stored under key
						// "ChannelTitle[1].Name" with value "CDA123".
						string key = s.Substring(0, p);
						if (key.StartsWith("table."))
							key = key.Substring(6);
						// Substring(p + 1) keeps everything after the first '=', so values that
						// themselves contain '=' stay intact. clearValues is false, so earlier
						// keys remain.
						Add(key, s.Substring(p + 1), false);
					}
				}
			}

			/// <summary>
			/// The key parameter must not be null.
			/// </summary>
			/// <param name="key"></param>
			/// <param name="value"></param>
			/// <param name="clearValues">will clear all values.</param>
			public void Add(string key, string value, bool clearValues = false) {
				// Passing true discards every earlier key before storing this one.
				if (clearValues)
					m_values.Clear();
				// Overwrites rather than throwing on a duplicate key, so repeated responses for
				// the same CGI simply refresh the value.
				if (m_values.ContainsKey(key)) {
					m_values[key] = value;
				} else {
					m_values.Add(key, value);
				}
			}
			#endregion
		}

		#region private delegates
		private delegate void CallbackDisconnect(int lLoginID, string chDVRIP, int nDVRPort, IntPtr dwUser);
		private delegate void CallbackUpgrade(int lLoginID, int lUpgradeChannel, int nTotalSize, int nSendSize, uint dwUser);
		#endregion

		#region private vars
		/// <summary>
		/// Created fresh at the start of each load; ProcessInitialValues writes into it as answers
		/// arrive.
		/// </summary>
		private InitialValuesContainer m_initialValuesContainer = null;
		/// <summary>
		/// Work queue of CGI paths for the running load, with the head entry the one in flight.
		/// SendValueResponse removes an entry when its answer returns, which then leads to the next
		/// request.
		/// </summary>
		private List<string> m_initialValuesToLoad = new List<string>();
		/// <summary>
		/// Volatile so that reads from callback and timer threads see the latest value. While it is
		/// true, further LoadInitialValues calls return immediately.
		/// </summary>
		private volatile bool m_loadInitialValuesRunning = false;
		private string m_swVersion = "";
		/// <summary>
		/// Derived by ParseVersion from the version string with its dots removed.
		/// StartFirmwareUpload compares it with 768 to choose the RPC type and port.
		/// </summary>
		private uint m_swVersionInt = 0;
		/// <summary>
		/// Fires every 3000 ms while enabled. Each tick sends one ping and disables the timer until
		/// the answer decides whether to resume.
		/// </summary>
		private System.Timers.Timer m_pingTimer;
		/// <summary>
		/// Set by NotifyDeviceIsOnline and consumed once by the first successful ping to start
		/// loading initial values.
		/// </summary>
		private bool m_reloadWhenOnline;
		private CgiValueCollection m_values = new CgiValueCollection();
		/// <summary>
		/// Tag value that marks a request as a ping, so SendValueResponse routes its answer to
		/// PingResponse instead of the value cache.
		/// </summary>
		private const string PingTag = "__PING__";
		private string m_firmwareUploadFile = "";
		/// <summary>
		/// One-shot delay started after a finished firmware upgrade; it restarts pinging so the
		/// device is picked up again after its reboot.
		/// </summary>
		private System.Timers.Timer m_startPingTimer = null;
		/// <summary>
		/// Maps each supported device type to the internal name the device reports from
		/// getDeviceClass and that GetHwSwKey returns. The same seven types are the ones
		/// LoadInitialValues accepts.
		/// </summary>
		private static Dictionary<DeviceType, string /*InternalType*/> m_internalTypeByDeviceType = new Dictionary<DeviceType, string> () { { DeviceType.DivarAN3k5kDVR3000, "DVR-3000" },
																																		 { DeviceType.DivarAN3k5kDVR5000, "DVR-5000" },
																																		 { DeviceType.DivarAN3k5kDRH5000, "DRH5000" },
																																		 { DeviceType.DivarAN3k5kDDH3000, "DDH3000" },
																																		 { DeviceType.DivarAN3k5kDDN2000, "DDN2000" },
																																		 { DeviceType.DivarAN3k5kDDN3000, "DDN3000" },
																																		 { DeviceType.DivarAN3k5kDRN5000, "DRN5000" },
		};
		/// <summary>
		/// Reverse of the map above, filled lazily by InitVariables and shared by all instances.
		/// </summary>
		private static Dictionary<string /*InternalType*/, DeviceType> m_deviceTypeByInternalType = new Dictionary<string, DeviceType> ();
		/// <summary>
		/// Exists only during a firmware upload. DisposemDahuaRpcClient releases it on failure, on
		/// cleanup, on dispose or after the post-upgrade delay.
		/// </summary>
		private DahuaRpc2 m_dahuaRpcClient = null;
		/// <summary>
		/// Set when the upgrade finished; the next successful ping reports Completed and clears it.
		/// </summary>
		private bool m_sendFUEventIfOnline = false;
		private NetworkDataTransferDialog.StateEn m_fuState = NetworkDataTransferDialog.StateEn.None;
		/// <summary>
		/// Command set for the DVR 3000/5000 types, and the fallback when a V2-only command fails.
		/// Here the hardware counts come from getProductDefinition.
		/// </summary>
		List<string> InitValuesV1 = new List<string> {
								"magicBox.cgi?action=getFirmwareVersion",
								"magicBox.cgi?action=getMachineName",
								"magicBox.cgi?action=getProductDefinition",
								"configManager.cgi?action=getConfig&name=ChannelTitle",
		};
		/// <summary>
		/// Command set for the other models, whose counts come from the DeviceCaps entries.
		/// getMachineName and ChannelTitle appear in both lists, so a failure of either never
		/// triggers the fallback to V1.
		/// </summary>
		List<string> InitValuesV2 = new List<string> {
								"magicBox.cgi?action=getDeviceClass",
								"magicBox.cgi?action=getSoftwareVersion",
								"magicBox.cgi?action=getMachineName",
								"configManager.cgi?action=getConfig&name=DeviceCaps.MaxRemoteInputChannels",
								"configManager.cgi?action=getConfig&name=DeviceCaps.AlarmInputChannels",
								"configManager.cgi?action=getConfig&name=DeviceCaps.AlarmOutputChannels",
								"configManager.cgi?action=getConfig&name=DeviceCaps.AudioInputChannels",
								"configManager.cgi?action=getConfig&name=ChannelTitle",
		};
		#endregion

		#region c'tor
		/// <summary>
		/// Uses the class name as translation context, so texts from this class are looked up under
		/// one scope.
		/// </summary>
		protected static string tr(string text) {
			return Britetec.Translator.Translate(nameof(DivarAN3k5kDevice), text);
		}
		public DivarAN3k5kDevice(DeviceType type, string name, Url url) : base(type, name, url) {
			IconSet = IconIndexSet.Divar;
			// Builds the shared reverse type map before any instance needs it.
			InitVariables();
			// Installs the certificate override used for HTTPS connections to this device.
			CustomHttpCertificateValidator = ValidateTLSCert;
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Ready only, until API supports this.
		/// </summary>
		/// <returns></returns>
		public override DeviceClassType DeviceClassType { get { return DeviceClassType.DivarAN3k5k; } }
		/// <summary>
		/// Built lazily from this device once cameras exist. While there are none it stays null,
		/// and construction is tried again on the next read; ProcessInitialValues may replace it.
		/// </summary>
		public override ConfCapabilityList DeviceCapability => m_deviceCapability ??= (Camera.Count() > 0) ? new ConfCapabilityList(this) : null;
		public override string SWVersion {
			get { return m_swVersion; }
			set {
				// Raises the property-changed event only on an actual change.
				if (m_swVersion != value) {
					m_swVersion = value;
					SendPropertyChangedEvent(DBProperty.SWVersion);
				}
			}
		}
		public override uint SWVersionInt => m_swVersionInt;
		#endregion

		#region Public methods
		public override void Dispose() {
			// Base disposal runs first, then the cached responses, both timers and the RPC client
			// are released. Each is nulled, so a repeated Dispose skips it.
			base.Dispose();
			m_values.Items.Clear();
			if (m_pingTimer != null) {
				m_pingTimer.Stop();
				m_pingTimer.Dispose();
				m_pingTimer = null;
			}
			if (m_startPingTimer != null) {
				m_startPingTimer.Stop();
				m_startPingTimer.Dispose();
				m_startPingTimer = null;
			}
			DisposemDahuaRpcClient();
		}
		/// <summary>
		/// Does nothing when no client exists, so the several teardown paths may all call it.
		/// </summary>
		private void DisposemDahuaRpcClient() {
			if (m_dahuaRpcClient != null) {
				m_dahuaRpcClient.Dispose();
				m_dahuaRpcClient = null;
			}
		}

		/// <summary>
		/// Using firmware 2.150 the root certificate DOES NOT appear in the chain.
		/// It is simply cert.Subject = "CN=Product Root",  cert.Issuer = "CN=Product Root, ...".
		/// Handled cases:
		///  SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateChainErrors && cert.Issuer is the product root issuer
		///  && the certificate chains to a root CA the program bundles (CMSecurity.TrustedCACerts) with no other chain error
		/// </summary>
		/// <param name="url"></param>
		/// <param name="cert"></param>
		/// <param name="chain"></param>
		/// <param name="err"></param>
		/// <returns></returns>
		private Utility.CMSecurity.HttpCertificateVaidationResult ValidateTLSCert(string url, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, IEnumerable<System.Security.Cryptography.X509Certificates.X509Certificate2> chain, System.Net.Security.SslPolicyErrors err) {
			// Applied stays false unless every condition below holds, leaving the policy errors as
			// they were.
			var o = new Utility.CMSecurity.HttpCertificateVaidationResult() { Applied = false };
			// Chain engine seeded with the presented chain certificates. It is used both to build
			// the device certificate's chain and to compare its root with the bundled CAs.
			var x509 = Utility.CMSecurity.TrustedChain(chain);
			// Acceptance needs four things. The error set must be exactly name mismatch plus chain
			// errors, the issuer must equal the fixed product-root name, and the chain must either
			// build or fail only with untrusted-root or unknown/offline revocation status.
			// Finally, its root must match one of CMSecurity.TrustedCACerts. Any other error
			// combination, or a null certificate, falls through.
			if (cert != null && err == (System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch | System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) && cert.Issuer == "CN=Product Root, OU=ST-VS, O=Ixdalin Security Systems B.V., L=Eindhoven, S=The Netherlands, C=NL"
				&& (x509.Build(cert) || x509.ChainStatus.All(s => s.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot || s.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.RevocationStatusUnknown || s.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.OfflineRevocation))
				&& Utility.CMSecurity.TrustedCACerts.Any(c => Utility.CMSecurity.RootMatching(x509, c))) {
				// Clears the policy errors and marks the connection as successfully encrypted and
				// trusted.
				o.Applied = true;
				o.SslPolicyErrors = System.Net.Security.SslPolicyErrors.None;
				o.Error = null;
				o.Encryption = Utility.CMSecurity.ConnectionReqStatus.Success;
				o.TrustLevel = Utility.CMSecurity.TrustLevel.Trusted;
			}
			return o;
		}

		/// <summary>
		/// Fills the reverse map once. The Count check before the lock lets later calls skip
		/// locking, and ContainsKey keeps an internal name from being added twice.
		/// </summary>
		private static void InitVariables() {
			if (m_deviceTypeByInternalType.Count == 0) {
				lock (m_deviceTypeByInternalType) {
					foreach (var kv in m_internalTypeByDeviceType) {
						if (!m_deviceTypeByInternalType.ContainsKey(kv.Value)) {
							m_deviceTypeByInternalType.Add(kv.Value, kv.Key);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the type inside DefaultAuthTable.csv entry reflecting this hw type.
		/// </summary>
		/// <returns></returns>
		public override string GetHwSwKey() {
			// Example: a DivarAN3k5kDDN3000 yields "DDN3000"; unmapped types yield "".
			if (m_internalTypeByDeviceType.TryGetValue(this.Type, out string key))
				return key;
			return "";
		}

		public static DeviceType GetDeviceTypeByInternalName(string name) {
			// Ensures the reverse map exists even when no instance has been built yet.
			InitVariables();
			if (m_deviceTypeByInternalType.TryGetValue(name, out DeviceType type))
				return type;
			// Unknown names give default(DeviceType), which ProcessInitialValues rejects by
			// checking for zero.
			return default(DeviceType);
		}
		/// <summary>
		/// Returns the collected response of the action. Returns null if the action has not been used.
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		public CgiValues GetValues(string action) {
			// Reads the device-level cache filled by SendValueResponse; null means the action was
			// never answered.
			if (!m_values.Items.TryGetValue(action, out CgiValues vals))
				return null;
			return vals;
		}
		public string GetValue(string action, string key) {
			if (!m_values.Items.TryGetValue(action, out CgiValues vals))
				return "";
			return vals.GetValue(key);
		}

		/// <summary>
		/// Returns true if a http response with such a key has been received.
		/// </summary>
		/// <param name="action"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool ExistValue(string action, string key) {
			if (!m_values.Items.TryGetValue(action, out CgiValues vals))
				return false;
			// True even when the stored value is empty, since ReadDeviceValue blanks values rather
			// than removing keys.
			return vals.Values.ContainsKey(key);
		}

		/// <summary>
		/// Reset camera list.
		/// </summary>
		public override void ResetHardware(bool sendCommand = true) {
			ZombieTTL = 1;  // ping timeout 1 sec.
			// Marks the device unreachable and discards all loaded state, so the next successful
			// ping starts a full reload.
			Status = DeviceStatus.Unreachable;
			m_initialValuesContainer = new InitialValuesContainer();
			m_initialValuesToLoad.Clear();
			m_initialValuesState = InitialValuesState.Off;
			if (sendCommand) {
				// The reboot goes through ReadDeviceValue with the command itself as tag. It is
				// not in the initial-values queue, so its answer is only passed to the base
				// response handler.
				ReadDeviceValue(CMD.Reboot, new ValueOptions() { Tag = CMD.Reboot });
			}
			// Starts pinging with reload enabled, so the rebooted device's initial values are
			// loaded again once it answers.
			NotifyDeviceIsOnline(true, true);
		}

		public override void NotifyDeviceIsOnline(bool start, bool reloadInitialValues) {
			// The timer is created once and reused; later calls only change its enabled state and
			// the reload flags.
			if (m_pingTimer == null) {
				m_pingTimer = new System.Timers.Timer(3000);
				m_pingTimer.Elapsed += new System.Timers.ElapsedEventHandler(PingTimerEvent);
			}
			m_reloadInitialValues = reloadInitialValues;
			m_reloadWhenOnline = start; // this starts the device as it gets online.
			// start false stops pinging but keeps the timer allocated for a later restart.
			m_pingTimer.Enabled = start;
		}

		/// <summary>
		/// Used for the device startup sequence
		/// </summary>
		/// <param name="vo"></param>
		public override void Ping(PingProtocolEn protocol = PingProtocolEn.Default, ValueOptions vo = null) {
			vo ??= new ValueOptions();
			// Any supplied options are reused, but their tag is overwritten so the answer always
			// reaches PingResponse.
			vo.Tag = PingTag;
			ReadDeviceValue(CMD.GetSoftwareVersion, vo);
		}
		private void PingResponse(ValueOptions vo) {
			if (vo == null)
				return;
			// A failed ping re-enables the timer, so the next try comes 3000 ms later. A
			// successful one leaves the timer disabled, and pinging stops.
			if (vo.Error) {
				if (m_pingTimer != null)
					m_pingTimer.Enabled = true;
				return;
			}
			// Only Unreachable is promoted to Online; any other status is left as it is.
			if (Status == DeviceStatus.Unreachable) {
				Status = DeviceStatus.Online;
			}
			// Runs once per NotifyDeviceIsOnline(true, …) because the flag is cleared first.
			// MissingValuesOnly skips the reload when values are already complete.
			if (m_reloadWhenOnline) {
				m_reloadWhenOnline = false;
				if (m_reloadInitialValues) {
					LoadInitialValues(LoadInitialValuesMode.MissingValuesOnly);
				}
			}
			// Completion of a firmware upgrade is reported only after the rebooted device answers
			// a ping.
			if (m_sendFUEventIfOnline) {
				m_sendFUEventIfOnline = false;
				SendFirmwareUploadStatusChangedEvent(new FirmwareUploadEventArgs(this, FirmwareUploadStatusEn.Completed, 0, "", ""));
			}
		}
		public override CMMethodReturnValue PrepareToFirmwareUpload(StartFirmwareUploadArgs args) {
			// Nothing to prepare; returns a default result without side effects.
			return new CMMethodReturnValue();
		}
		public override CMMethodReturnValue StartFirmwareUpload(StartFirmwareUploadArgs args) {
			try {
				m_fuState = NetworkDataTransferDialog.StateEn.Started;
				m_firmwareUploadFile = args.File.FullPath;
				// The default RPC type uses port 0. Firmware whose numeric version is below 768
				// switches to the alternative type name and port 10000.
				string type = "Dahua3.0-Web3.0";
				int port = 0;
				if (SWVersionInt < 768) {    //v3.00   -> minversion: 2.240-> 576
					type = "IXDALIN-Web3.0";
					port = 10000;
				}
				// The client is stored so that TerminateFirmwareUpload, CleanupFirmwareUpload and
				// the status handler can reach it; progress arrives through
				// onFirmwareUploadStatus.
				m_dahuaRpcClient = new DahuaRpc2(this, type, port);
				m_dahuaRpcClient.onFirmwareUploadStatus += OnFirmwareUploadStatus;
				m_dahuaRpcClient.UploadFirmware(m_firmwareUploadFile);
			} catch (Exception ex) {
				// Any exception during setup marks the state as error, logs it, raises a Failed
				// event and returns an error result carrying the message. Otherwise success is
				// returned while the upload runs on.
				m_fuState = NetworkDataTransferDialog.StateEn.Error;
				LogError($"DivarAN3k5kDevice.UploadFirmware: {ex.Message}");
				SendFirmwareUploadStatusChangedEvent(new FirmwareUploadEventArgs(this, FirmwareUploadStatusEn.Failed, "", ex.Message));
				return new CMMethodReturnValue(true, ex.Message);
			}
			return new CMMethodReturnValue();
		}
		private void OnFirmwareUploadStatus(DahuaRpc2.FirmwareUploadStatus status, string msg, int progress) {
			// Status callbacks are wrapped and posted with BeginInvoke to
			// DeviceManager.SynchronizingObject, so events and timer setup run through that object
			// rather than on the caller's thread.
			EventHandler eh = new EventHandler(delegate {
				switch (status) {
				case DahuaRpc2.FirmwareUploadStatus.Upgrading:
					SendFirmwareUploadStatusChangedEvent(new FirmwareUploadEventArgs(this, FirmwareUploadStatusEn.UploadingFile, progress));
					Log(LoggingCategory.None, $"DivarAN3k5kDevice: Firmware upload progress: {progress}");
					break;
				case DahuaRpc2.FirmwareUploadStatus.Upgraded:
					m_fuState = NetworkDataTransferDialog.StateEn.Done;
					// Reboot is reported first; the Completed event waits for the first successful
					// ping after the restart.
					SendFirmwareUploadStatusChangedEvent(new FirmwareUploadEventArgs(this, FirmwareUploadStatusEn.Reboot, progress));
					Log(LoggingCategory.None, $"DivarAN3k5kDevice: Firmware upload done");
					m_sendFUEventIfOnline = true;
					// Created only if absent, so repeated Upgraded notifications restart the same
					// timer instead of adding new ones.
					if (m_startPingTimer == null) {
						m_startPingTimer = new System.Timers.Timer(3000);
						m_startPingTimer.AutoReset = false;
						// The 3000 passed to the constructor is replaced by 5000, so pinging
						// restarts about five seconds after the upgrade reports done.
						m_startPingTimer.Interval = 5000;
						m_startPingTimer.Elapsed += delegate {
							// The one-shot timer disposes itself and clears the field, then
							// restarts pinging with reload and releases the RPC client.
							m_startPingTimer.Stop();
							m_startPingTimer.Dispose();
							m_startPingTimer = null;
							NotifyDeviceIsOnline(true, true);
							DisposemDahuaRpcClient();
						};
					}
					m_startPingTimer.Start();
					break;
				case DahuaRpc2.FirmwareUploadStatus.Failed:
					m_fuState = NetworkDataTransferDialog.StateEn.Error;
					SendFirmwareUploadStatusChangedEvent(new FirmwareUploadEventArgs(this, FirmwareUploadStatusEn.Failed, "", msg));
					LogError($"DivarAN3k5kDevice: Firmware upload failed {msg}");
					// A failure frees the RPC client at once; no reboot report or ping restart
					// follows.
					DisposemDahuaRpcClient();
					break;
				default:
					break;
				}
			});
			DeviceManager.SynchronizingObject.BeginInvoke(eh, null);
		}
		public override void TerminateFirmwareUpload(IFirmwareUpload firmwareUpload) {
			// Null-conditional, so terminating when no upload is running does nothing.
			m_dahuaRpcClient?.TerminateFirmwareUpload();
		}
		public override void CleanupFirmwareUpload() {
			DisposemDahuaRpcClient();
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Parses the received values
		/// </summary>
		/// <param name="urlPath"></param>
		/// <param name="response"></param>
		private void ProcessInitialValues(string urlPath, string response) {
			// Dispatches on the exact CGI path used as tag. Commands not listed fall to default
			// but still advance the queue below.
			switch (urlPath) {
			case CMD.GetDeviceClass: {
				// The answer has already been merged into m_values under its action, so values are
				// read from there rather than from the raw text.
				var val = m_values.GetValue("getDeviceClass", "class");
				if (!string.IsNullOrEmpty(val)) {
					string key = val;
					// Adopts the type the device reports; for example, class "DDN3000" maps to
					// DivarAN3k5kDDN3000. Unknown class names leave Type as is, and the zero check
					// rejects default(DeviceType).
					if (!string.IsNullOrEmpty(key) && m_deviceTypeByInternalType.TryGetValue(key, out DeviceType tmp)) {
						if ((uint)tmp != 0 && Type != tmp) {
							Type = tmp;
						}
					}
				}
				break;
			}
			case CMD.GetProductDefinition:
				// getProductDefinition, the two version commands and the network command are
				// parsed from the raw response text instead of the cache.
				ParseGetProductDefinition(response);
				break;
			case CMD.GetConfigChannelTitle:
				ParseChannelTitle();
				break;
			case CMD.GetFirmwareVersion:
				// Firmware version lines look like "version=v2.418...", so the key includes the
				// "v" to strip it.
				ParseVersion(ParseValue(response, "version=v"));
				break;
			case CMD.GetSoftwareVersion:
				ParseVersion(ParseValue(response, "version="));
				break;
			case CMD.GetMachineName: {
				var val = m_values.GetValue("getMachineName", "name");
				if (!string.IsNullOrEmpty(val)) {
					Name = val;
				}
				break;
			}
			case CMD.GetConfigNetwork: {
				// The MAC is reformatted with dashes, e.g. "00:00:5e:00:53:01" becomes
				// "00-00-5e-00-53-01". ParseValue returns "" when the key is absent, which leaves
				// MacAddress unchanged.
				var addr = ParseValue(response, "PhysicalAddress=").Replace(':', '-');
				if (!string.IsNullOrEmpty(addr)) {
					MacAddress = addr;
				}
				break;
			}
			case CMD.GetConfigDeviceCapsMaxRemoteInputChannels: {
				var val = m_values.GetValue("getConfig", "DeviceCaps.MaxRemoteInputChannels");
				if (!string.IsNullOrEmpty(val)) {
					// Only non-empty values overwrite the container's default count of 0.
					m_initialValuesContainer.videoIntputCount = GuardedConvert.ToInt32(val);
				}
				break;
			}
			case CMD.GetConfigDeviceCapsAlarmInputChannels: {
				var val = m_values.GetValue("getConfig", "DeviceCaps.AlarmInputChannels");
				if (!string.IsNullOrEmpty(val)) {
					m_initialValuesContainer.digitalInputCount = GuardedConvert.ToInt32(val);
				}
				break;
			}
			case CMD.GetConfigDeviceCapsAlarmOutputChannels: {
				var val = m_values.GetValue("getConfig", "DeviceCaps.AlarmOutputChannels");
				if (!string.IsNullOrEmpty(val)) {
					m_initialValuesContainer.digitalOutputCount = GuardedConvert.ToInt32(val);
				}
				break;
			}
			case CMD.GetConfigDeviceCapsAudioInputChannels: {
				var val = m_values.GetValue("getConfig", "DeviceCaps.AudioInputChannels");
				if (!string.IsNullOrEmpty(val)) {
					m_initialValuesContainer.audioInputCount = GuardedConvert.ToInt32(val);
				}
				break;
			}
			default:
				break;
			}

			// Every processed answer marks the device Authenticated, then either requests the next
			// queued command or finishes the load.
			Status = DeviceStatus.Authenticated;
			if (m_initialValuesToLoad.Count > 0) {
				// The next command is sent only after this answer, so requests run one at a time
				// in list order.
				LoadNextInitialValues();
			} else {
				if (m_deviceCapability != null) {
					// A cached capability list is discarded when any compared count differs from
					// what this load found, so it is rebuilt from fresh values.
					if (m_deviceCapability.VideoInputCount != m_initialValuesContainer.videoIntputCount ||
						m_deviceCapability.VideoOutputCount != m_initialValuesContainer.videoOutputCount ||
						m_deviceCapability.AudioInputCount != m_initialValuesContainer.audioInputCount ||
						m_deviceCapability.AudioInputCount != m_initialValuesContainer.audioInputCount ||
						m_deviceCapability.DigitalInputCount != m_initialValuesContainer.digitalInputCount ||
						m_deviceCapability.DigitalOutputCount != m_initialValuesContainer.digitalOutputCount) {
						m_deviceCapability = null;
					}
				}
				if (m_deviceCapability == null)
					m_deviceCapability = new ConfCapabilityList(m_initialValuesContainer.camera, m_initialValuesContainer.videoOutputCount, m_initialValuesContainer.audioInputCount, m_initialValuesContainer.audioOutputCount, m_initialValuesContainer.digitalInputCount, m_initialValuesContainer.digitalOutputCount);
				// A different camera count rebuilds the whole camera collection; an equal count
				// only renames cameras whose titles changed, keeping the existing objects.
				if (Camera.Count() != m_initialValuesContainer.camera.Count) {
					SortedList<int, ISubDevice> newCameraCol = new SortedList<int, ISubDevice>();
					foreach (var c in m_initialValuesContainer.camera) {
						newCameraCol.Add(c.Key, new Camera(c.Key, c.Value, this));
					}
					UpdateCameras(newCameraCol);
				} else {
					foreach (var c in m_initialValuesContainer.camera) {
						if (TryGetCamera(c.Key, out ISubDevice cam)) {
							if (cam.Name != c.Value)
								cam.Name = c.Value;
						}
					}
				}
				// The state is Complete before the event fires, and the running flag is cleared
				// afterwards, which allows the next LoadInitialValues.
				m_initialValuesState = InitialValuesState.Complete;
				SendInitialValuesReceivedEvent(null);
				m_loadInitialValuesRunning = false;
			}
		}

		private void ParseGetProductDefinition(string res) {
			if (res == null || res.Length == 0)
				return;
			// Lines are split on LF, and each recognised prefix sets one count from the text after
			// '='; for example, "Channels=16" gives a video input count of 16.
			string[] lines = res.Split("\n".ToCharArray());
			foreach (string line in lines) {
				if (line.StartsWith("Channels=")) {
					m_initialValuesContainer.videoIntputCount = GuardedConvert.ToInt32(line.Substring(9));
				} else if (line.StartsWith("AlarmIn=")) {
					m_initialValuesContainer.digitalInputCount = GuardedConvert.ToInt32(line.Substring(8));
				} else if (line.StartsWith("AlarmOut=")) {
					m_initialValuesContainer.digitalOutputCount = GuardedConvert.ToInt32(line.Substring(9));
				} else if (line.StartsWith("AudioIn=")) {
					m_initialValuesContainer.audioInputCount = GuardedConvert.ToInt32(line.Substring(8));
				} else if (line.StartsWith("VideoOut=")) {
					m_initialValuesContainer.videoOutputCount = GuardedConvert.ToInt32(line.Substring(9));
				}
			}
		}

		private void ParseChannelTitle() {
			// Titles come from the merged getConfig entry, where "table." has been stripped,
			// giving keys like "ChannelTitle[0].Name".
			var cgi = m_values.GetValues("getConfig");
			if (cgi == null || cgi.Values.Count == 0)
				return;
			// Scans at most 32 channels. Indices already present keep their first title, and empty
			// titles produce no camera.
			for (int i = 0; i < 32; i++) {
				if (!m_initialValuesContainer.camera.ContainsKey(i)) {
					string camName = cgi.GetValue($"ChannelTitle[{i}].Name");
					if (!string.IsNullOrEmpty(camName)) {
						m_initialValuesContainer.camera.Add(i, camName);
					}
				}
			}
		}

		/// <summary>
		/// input format XXX.YYY.ZZZ..., the version ends at the first character that is neither a digit nor a dot.
		/// Sets SWVersion and the numeric version without dots.
		/// </summary>
		/// <param name="rawData"></param>
		private void ParseVersion(string rawData) {
			// Collects the leading run of digits and dots, and the first other character ends it.
			var sb = new StringBuilder();
			bool endOfVersion = false;
			// Example: "2.840.0000000.13.R" yields "2.840.0000000.13." because the scan stops at
			// 'R'.
			foreach (char c in rawData) {
				switch (c) {
				case '.': sb.Append(c); break;
				case '0': sb.Append(c); break;
				case '1': sb.Append(c); break;
				case '2': sb.Append(c); break;
				case '3': sb.Append(c); break;
				case '4': sb.Append(c); break;
				case '5': sb.Append(c); break;
				case '6': sb.Append(c); break;
				case '7': sb.Append(c); break;
				case '8': sb.Append(c); break;
				case '9': sb.Append(c); break;
				default:
					endOfVersion = true;
					break;
				}
				if (endOfVersion)
					break;
			}
			SWVersion = sb.ToString();
			// Removes the dots and converts the remaining digits in base 10; for example, "3.00"
			// gives 300.
			m_swVersionInt = GuardedConvert.ToUInt32(StringTools.KillChars(SWVersion, "."), 10);
		}

		private bool ResponseContainsError(string response, out string respErrMsg) {
			respErrMsg = null;
			// A null or empty response counts as no error.
			if (string.IsNullOrEmpty(response))
				return false;
			// When "ErrorID=" appears anywhere, everything from it to the end, minus trailing
			// CR/LF, becomes the message.
			int pos = response.IndexOf("ErrorID=");
			if (pos >= 0) {
				respErrMsg = response.Substring(pos).TrimEnd(new char[] { '\r', '\n' });
				return true;
			}
			// Otherwise an "Error:" marker yields the rest of its line; with neither marker the
			// response is treated as success.
			respErrMsg = ParseValue(response, "Error:");
			if (!string.IsNullOrEmpty(respErrMsg))
				return true;
			return false;
		}
		#endregion

		public bool SupportHttps() {
			return SupportHttps(Type, SWVersion);
		}
		public static bool SupportHttps(DeviceType type, string swVersion) {
			// The newer hardware types always qualify, and DVR 3000/5000 need a VersionTools value
			// of at least 234. Every other type returns false.
			switch (type) {
			case DeviceType.DivarAN3k5kDDH3000:
			case DeviceType.DivarAN3k5kDRH5000:
			case DeviceType.DivarAN3k5kDDN2000:
			case DeviceType.DivarAN3k5kDDN3000:
			case DeviceType.DivarAN3k5kDRN5000:
				return true;
			case DeviceType.DivarAN3k5kDVR3000:
			case DeviceType.DivarAN3k5kDVR5000:
				int v = VersionTools.ConvertToInt(swVersion);
				if (v > 0 && v >= 234) // v2.34 * 100
					return true;
				break;
			default:
				return false;
			}
			return false;
		}

		#region Overrides from IDevice

		/// <summary>
		/// Requests the initial values from the device.
		/// </summary>
		/// <param name="mode"></param>
		/// <param name="sync"></param>
		public override void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, ISynchronizeInvoke sync = null) {
			// Ignored while a load is running or the device is shutting down, so overlapping calls
			// never share the queue.
			if (m_loadInitialValuesRunning || m_shutdown)
				return;
			// When encryption checks have not passed, the load fails at once and listeners still
			// get the event.
			if (!EncryptionPassed()) {
				m_initialValuesState = InitialValuesState.LoadFailed;
				SendInitialValuesReceivedEvent(null);
				return;
			}
			// MissingValuesOnly with values already complete just repeats the notification without
			// any request.
			if (mode == LoadInitialValuesMode.MissingValuesOnly && m_initialValuesState == InitialValuesState.Complete) {
				SendInitialValuesReceivedEvent(null);
				return;
			}
			m_loadInitialValuesRunning = true;
			m_initialValuesContainer = new InitialValuesContainer();
			m_initialValuesToLoad.Clear();
			// DVR 3000/5000 use command set V1 and the other listed models V2; any other type
			// fails the load.
			switch (Type) {
			case DeviceType.DivarAN3k5kDVR3000:
			case DeviceType.DivarAN3k5kDVR5000:
				SetInitialValuesToLoad(1);
				break;
			case DeviceType.DivarAN3k5kDDH3000:
			case DeviceType.DivarAN3k5kDRH5000:
			case DeviceType.DivarAN3k5kDDN2000:
			case DeviceType.DivarAN3k5kDDN3000:
			case DeviceType.DivarAN3k5kDRN5000:
				SetInitialValuesToLoad(2);
				break;
			default:
				m_initialValuesState = InitialValuesState.LoadFailed;
				SendInitialValuesReceivedEvent(null);
				return;
			}
			LoadNextInitialValues();
		}

		private void SetInitialValuesToLoad(int protocolVersion) {
			m_initialValuesToLoad.Clear();
			switch (protocolVersion) {
			case 1:
				m_initialValuesToLoad.AddRange(InitValuesV1);
				break;
			case 2:
				m_initialValuesToLoad.AddRange(InitValuesV2);
				break;
			}
			// The network config is queued only while the MAC address is unknown.
			if (MacAddress.Length == 0)
				m_initialValuesToLoad.Add(CMD.GetConfigNetwork);
		}

		private void LoadNextInitialValues() {
			// Sends only the head of the queue. SendValueResponse removes it when its answer
			// arrives, and ProcessInitialValues then calls here again.
			if (m_initialValuesToLoad.Count > 0) {
				// The tag is the command path itself, which SendValueResponse matches against the
				// queue.
				HttpDownloadStringAsync(new DeviceValueRequest("/cgi-bin/" + m_initialValuesToLoad[0]
						, new ValueOptions() { Tag = m_initialValuesToLoad[0] }));
			}
		}
		public override void ReadDeviceValue(string cmd, ValueOptions vo) {
			if (m_disposed || m_shutdown)
				return;
			vo.Device = this;
			// A "cgidrh:" prefix is dropped, then HTML entities are decoded, so "&amp;" in a
			// stored command becomes "&".
			if (cmd.StartsWith("cgidrh:"))
				cmd = cmd.Substring(7);
			var aa = WebUtility.HtmlDecode(cmd);

			// The following block is necessary to prevent a never ending recursion for certain
			// CGI of FW 3.0 running on a Divar AN series DR 5000 device.
			// If one CGI has been spotted in SdkUsrDriver returning an empty response
			// (due to the device returning an HTTP status 404 not found), then empty the respective list
			// of command information, so that it can be repopulated after the next call of the respective CGI.
			bool ok = ParseCgiPath(aa, out string cgiFile, out string action, out List<string> querys);
			// Paths that do not parse as a CGI action are dropped without any request.
			if (!ok)
				return;
			// Earlier getUserInfoAll entries are all cleared, so the new answer rebuilds the set
			// from scratch.
			if (action.StartsWith("getUserInfoAll")) {
				CgiValues vals = GetValues(action);
				if (vals != null)
					vals.Values.Clear();
			} else if (action.StartsWith("get")) {
				// For other get actions, only the keys for the requested names are blanked: either
				// the exact key or those below it. For example, query "Network" blanks
				// "Network.PhysicalAddress", which stays an empty string until the new answer
				// fills it.
				CgiValues vals = GetValues(action);
				if (vals != null && querys != null && querys.Count > 0) {
					foreach (string query in querys) {
						if (vals.Values.ContainsKey(query)) {
							vals.Values[query] = "";
						} else {
							var keys = new List<string>();
							foreach (var kvp in vals.Values)
								if (kvp.Key.StartsWith(query + ".")) {
									keys.Add(kvp.Key);
								}
							foreach (string key in keys)
								vals.Values[key] = "";
						}
					}
				}
			}
			HttpDownloadStringAsync(new DeviceValueRequest("/cgi-bin/" + aa, vo));
		}

		public override void WriteDeviceValue(string cmd, object val, ValueOptions vo) {
			if (m_disposed)
				return;
			vo.Device = this;
			vo.IsReadOperation = false;
			if (cmd.StartsWith("cgidrh:"))
				cmd = cmd.Substring(7);
			// Turns a read path into a write. "configManager.cgi?action=getConfig&name=Network.X"
			// becomes "configManager.cgi?action=setConfig&Network.X", and then "=value" is
			// appended.
			var b = WebUtility.HtmlDecode(cmd).Replace("=get", "=set")
							.Replace("&name=", "&");
			HttpDownloadStringAsync(new DeviceValueRequest($"/cgi-bin/{b}={val.ToString()}", vo));
		}

		/// <summary>
		/// Sends an already complete query path as a write, without the get-to-set rewriting above.
		/// </summary>
		public void WriteDeviceValue(string query, ValueOptions vo) {
			if (m_disposed)
				return;
			vo.Device = this;
			vo.IsReadOperation = false;
			HttpDownloadStringAsync(new DeviceValueRequest($"/cgi-bin/{query}", vo));
		}

		#endregion

		#region Private event handler
		private void Log(LoggingCategory cat, string msg) {
			// Verbose lines are written only when Divar logging is active, while LogError below
			// always logs.
			if (CmLog.Active.HasFlag(LoggingCategory.Divar))
				CmLog.Log(LoggingCategory.Divar | cat, $"{URL.ID} {msg}");
		}
		private void LogError(string msg) {
			CmLog.Log(LoggingType.Error, $"{URL.ID}  {msg}");
		}

		/// <summary>
		/// Parses the URL path in behalf of CgiFile, Action and Values
		/// </summary>
		/// <param name="urlPath"></param>
		/// <param name="cgiFile"></param>
		/// <param name="action"></param>
		/// <param name="querys"></param>
		/// <returns></returns>
		public static bool ParseCgiPath(string urlPath, out string cgiFile, out string action, out List<string> querys) {
			cgiFile = "";
			action = "";
			querys = null;
			if (string.IsNullOrEmpty(urlPath))
				return false;
			// Example: "magicBox.cgi?action=reboot" gives cgiFile "magicBox.cgi", action "reboot"
			// and querys null.
			int cgiEndIdx = urlPath.IndexOf(".cgi?");
			if (cgiEndIdx < 0)
				return false;
			// The +4 keeps ".cgi" but drops the "?".
			cgiFile = urlPath.Substring(0, cgiEndIdx + 4);
			int actionIdx = urlPath.IndexOf("action=", cgiEndIdx);
			if (actionIdx < 0)
				return false;
			// Searching from one past the first action character means an '&' is accepted only
			// after an action at least one character long.
			int andIdx = urlPath.IndexOf("&", actionIdx + 8);
			if (andIdx < 0) {
				action = urlPath.Substring(actionIdx + 7);
			} else {
				action = urlPath.Substring(actionIdx + 7, andIdx - (actionIdx + 7));
				// Each parameter after the action becomes one entry. TrimStart strips leading
				// characters found in "name=", so "name=ChannelTitle" gives "ChannelTitle".
				var ss = urlPath.Substring(andIdx + 1).Split('&');
				if (ss != null && ss.Length > 0) {
					querys = new List<string>();
					foreach (var s in ss) {
						querys.Add(s.TrimStart("name=".ToCharArray()));
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Parses a string like this 
		/// 		key="value"
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		private string ParseValue(string val, string key) {
			// Returns "" for empty input, a missing key or any exception.
			if (string.IsNullOrEmpty(val))
				return "";
			// Uses the first occurrence of the key and returns the rest of that line; for example,
			// key "PhysicalAddress=" on "table.Network.PhysicalAddress=00:00:5e:00:53:01" gives
			// the address.
			var i = val.IndexOf(key);
			if (i < 0)
				return "";
			string a = "";
			try {
				a = val.Substring(i + key.Length);
				var b = new StringBuilder();
				bool stop = false;
				foreach (var c in a) {
					switch (c) {
					case '\n':
					case '\r':
						stop = true;
						break;
					default:
						b.Append(c);
						break;
					}
					if (stop)
						break;
				}
				return b.ToString();
			} catch {
				return "";
			}
		}

		protected override void OnUrlChanged(DBProperty name, object oldVal, object newVal) {
			base.OnUrlChanged(name, oldVal, newVal);
			// The HTTP client is rebuilt for the new URL before any reload request goes out.
			InitHttpClient();
			// Reloads only when the handler is enabled and values have been requested before.
			if (m_onUrlChangedEventHandlerEnabled && InitialValuesState != InitialValuesState.Off)
				LoadInitialValues();
		}
		private void PingTimerEvent(object source, System.Timers.ElapsedEventArgs e) {
			if (m_shutdown)        // Stop this when device is closed
				return;
			// Disabling the timer keeps a single ping outstanding, and the status stays
			// Unreachable until PingResponse sees an answer.
			m_pingTimer.Enabled = false;
			Status = DeviceStatus.Unreachable;
			// A one-second read timeout keeps a missing device from holding up the next tick.
			Ping(PingProtocolEn.Default, new ValueOptions() { ReadTimeout = 1000 });
		}

		public override void SendValueResponse(ValueOptions vo, object val = null) {
			if (vo == null || vo.Tag == null)
				return;

			// Ping answers go to PingResponse, and everything else goes through the value cache.
			if (vo.sTag == PingTag) {
				PingResponse(vo);
			} else {
				vo.CommandID = vo.sTag;
				var tag = vo.Tag.ToString();
				bool loadnext = false;
				// A response whose tag is queued belongs to the initial-values load; removing it
				// here is what lets the load advance.
				if (m_initialValuesToLoad.Contains(tag)) {
					m_initialValuesToLoad.Remove(tag);
					loadnext = true;
				}
				var respStr = val != null ? val.ToString() : null;
				string respErrMsg = null;
				// Either a transport error or an error text inside a successful response counts as
				// failure.
				if (vo.Error || ResponseContainsError(respStr, out respErrMsg)) {
					// Example: a failing getDeviceClass resets the queue to the V1 list, plus the
					// network command if the MAC is unknown, and sends its first entry.
					if (loadnext && InitValuesV2.Contains(vo.CommandID) && !InitValuesV1.Contains(vo.CommandID)) {
						// When we get for example divarAn cameras with firmware 2.140, then the command set will fail,
						// because this is used for Firmware 3.0 and later. We'll use V1 command set then.
						SetInitialValuesToLoad(1);
						LoadNextInitialValues();
					} else {
						// A message found in the response body replaces the error message only
						// when the transport itself reported no error.
						if (!vo.Error && !string.IsNullOrEmpty(respErrMsg))
							vo.ErrorMessage = respErrMsg;
						Log(LoggingCategory.Error, vo.ErrorMessage);
						if (loadnext) {     // just an verbose error message, but values loading is broken
							// The load ends as failed, and the device is set Online because it did
							// answer. The running flag is cleared so another load may start.
							m_initialValuesState = InitialValuesState.LoadFailed;
							Status = DeviceStatus.Online;
							m_loadInitialValuesRunning = false;
							SendInitialValuesReceivedEvent(this);
						}
						base.SendValueResponse(vo);
					}
				} else {
					CgiValues values = null;
					string query;
					// Locked because all answers, whatever thread delivers them, share m_values.
					lock (m_values) {
						values = m_values.ParseAddValue(tag, respStr, out query);
					}
					if (respStr != null)
						Log(LoggingCategory.None, $"Received data, URL path: {tag}\n{respStr}");
					// Initial-values processing runs after the cache update, because
					// ProcessInitialValues reads from m_values.
					if (loadnext)
						ProcessInitialValues(tag, respStr);
					string value = "";
					if (values != null) {
						// The caller receives the cached value for the first query name, or the
						// first stored value when the path has no parameters; it is "" when
						// nothing was stored.
						value = values.GetValue(query);
					}
					base.SendValueResponse(vo, value);
				}
			}
		}
		#endregion
	}
}
