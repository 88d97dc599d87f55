/*
 * Backs a system configuration with a remote server reached through an RcppDevice. Connect builds
 * a SystemDataServerClient from the device URL, and the client's feedback callback later chooses
 * between OnDBOpened and OnDBClosed based on the result and the server's XML permissions. Reads
 * and writes go to that client and fall back to defaults while it is null. Device status changes,
 * URL changes, TLS certificate exceptions and DNS resolution all trigger reconnects, while
 * KillServerObject tears the client down on the synchronizing object's thread. License data read
 * from the device is parsed into VrmLicenseInformation, and CheckDatabase flags LUN-size
 * mismatches on pool devices and iSCSI storage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Britetec.RcpPlus;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
	public class SystemConfigServer : SystemConfig
	{
		#region Fields

		private RcppDevice m_device;
		public override IDevice Device
		{
			get
			{
				return m_device;
			}
		}

		private SystemDataServerClient m_server;
		/// <summary>
		/// Holds the last result reported to OnServerConnectionFeedback; a WrongPassword result
		/// stops Device_propertyChanged from reconnecting on Authenticated.
		/// </summary>
		protected SystemDataServerClient.ServerConnectionFeedbackEnum connectionFeedback;

		public override string Name
		{
			get
			{
				return m_device.Name;
			}
		}

		public override string IpAddress
		{
			get
			{
				return m_device.URL.IpAddress;
			}
		}

		public override bool IsPasswordProtected
		{
			get
			{
				// Server protection depends only on whether the device URL holds a non-empty
				// password.
				return m_device != null && m_device.URL.SecurePassword.Length > 0;
			}
		}

		private VrmLicenseInformation m_vrmLicenseInformation = new VrmLicenseInformation();

		public override VrmLicenseInformation VrmLicenseInformation
		{
			get
			{
				return m_vrmLicenseInformation;
			}
		}

		public override bool IsBackupServer
		{
			get
			{
				if (m_server == null)
					return false;
				return m_server.IsBackup;
			}
		}


		/// <summary>
		/// Starts as Unreachable, so the first status event that maps to Online or Authenticated
		/// counts as a change.
		/// </summary>
		private DeviceStatus lastStatus = DeviceStatus.Unreachable;

		public override bool IsStorageManagerFamily
		{
			get
			{
				return m_device.IsStorageManagerFamily;
			}
		}

		public override int ManagedRecordingInstance
		{
			get
			{
				return m_device.ManagedRecordingInstance;
			}
		}

		/// <summary>
		/// A value of -1 means not yet queried; the firmware comparison runs once and its result is
		/// cached as 1 or 0.
		/// </summary>
		private int m_supportPools = -1;
		public override bool SupportPools
		{
			get
			{
				if (m_supportPools < 0)
					m_supportPools = RcppUtil.IsDeviceFirmwareVersion(m_device, ">=", 0x00000300u) ? 1 : 0;	// storage pools need FW Version 3.0 or later
				return m_supportPools > 0;
			}
		}

		public override bool ReadOnly
		{
			get
			{
				// The configuration is also read-only whenever the server grants less than
				// ReadWrite, which includes NoAccess while no client exists.
				return base.ReadOnly || !(Permissions == SCDBPermissions.ReadWrite);
			}
		}

		protected override SCDBPermissions Permissions
		{
			get
			{
				if (m_server == null)
					return SCDBPermissions.NoAccess;

				return m_server.XmlPermissions;
			}
		}

		#endregion

		#region Construction

		/// <summary>
		/// Registers itself as the device's SystemConfig and subscribes to URL, property and TLS
		/// events; no connection is opened here.
		/// </summary>
		public SystemConfigServer(IDevice device, bool isRootConfig)
			: base(null)
		{
			m_type = SCDBType.Server;

			m_device = device.RcppDeviceClass;
			m_device.urlChanged += OnUrlChanged;

			m_device.SystemConfig = this;

			m_isRootConfig = isRootConfig;

			if (device != null)
			{
				ID = device.URL.ID;
			}

			ConnectDeviceEvents();
		}

		private void OnUrlChanged(IDevice device)
		{
			// A URL change starts an asynchronous reconnect whose task is discarded.
			_ = ConnectAsync();
		}

		#endregion

		#region Methods

		public override void Connect()
		{
			if (ConnectionStatus == SCDBConnectionStatus.Connected)
			{
				HandleAlreadyConnected();
				return;
			}

			// In this case Connect only starts DNS resolution and leaves the status Disconnected;
			// DnsUpdate_done calls Connect again once resolution succeeds.
			if (!m_device.URL.IsValidHost && m_device.URL.IsValidDomainName)
			{	// URL uses a domain name which must be resolved
				// The system is automatically added to the list of managed devices
				if (!DeviceManager.ContainsDevice(m_device))
					DeviceManager.Add(m_device);

				DnsUpdate.done += DnsUpdate_done;
				DnsUpdate.UpdateHostAddress(m_device.URL.DomainName);

				m_connectionStatus = SCDBConnectionStatus.Disconnected;
				return;
			}

			// A pending attempt is left alone, and any other state that is not Disconnected is
			// torn down first, so only one server client exists at a time.
			if (m_connectionStatus == SCDBConnectionStatus.ConnectPending) return;
			if (m_connectionStatus != SCDBConnectionStatus.Disconnected) Disconnect();

			if (m_device.InitialValuesState <= InitialValuesState.NotLoaded) // None, Off or NotLoaded: not loaded yet
				m_device.LoadInitialValues(LoadInitialValuesMode.All);

			// Connect returns while the status is still ConnectPending; the outcome arrives later
			// through OnServerConnectionFeedback.
			m_connectionStatus = SCDBConnectionStatus.ConnectPending;
			m_server = new SystemDataServerClient(m_device.URL, m_safetyLock, OnServerConnectionFeedback);

			m_server.DatabaseChanged += OnDBChanged;
			m_server.ChangeReply += OnDBChangeReply;
			m_server.ChangeReplyO += OnDBChangeReplyO;
			m_server.ConnectionLost += OnConnectionLost;
		}

		public override void FetchConfig(bool checkChildServer = false)
		{
			base.FetchConfig(checkChildServer);
			// Server settings are re-read after every fetch, so ManagedRecordingInstance follows
			// the stored value.
			ReadServerSettings();
		}

		public override void Disconnect()
		{
			base.Disconnect();
			OnDBClosed(Config.DbStatus.Closed, null);

			if (m_server != null)
				KillServerObject();
		}

		public override void Disconnect(bool silent)
		{
			base.Disconnect(silent);
			Disconnect();
		}

		private void KillServerObject()
		{
			// Off the synchronizing thread, the current client is captured and the teardown is
			// posted. When it runs, it tears down m_server only if that is still the captured
			// client; otherwise it releases only the captured one, leaving a newer connection
			// untouched. Example: if Connect replaces the client before the posted call runs, only
			// the old client is logged out.
			if (DeviceManager.SynchronizingObject.InvokeRequired)
			{
				SystemDataServerClient server = m_server;
				DeviceManager.SynchronizingObject.BeginInvoke((Action)(() => { if (m_server == server) KillServerObject(); else ReleaseServer(server); }), null);
				return;
			}

			// The status becomes Disconnected even when no client exists.
			m_connectionStatus = SCDBConnectionStatus.Disconnected;

			if (m_server == null)
				return;

			m_server.DatabaseChanged -= OnDBChanged;
			m_server.ChangeReply -= OnDBChangeReply;
			m_server.ChangeReplyO -= OnDBChangeReplyO;
			m_server.ConnectionLost -= OnConnectionLost;

			m_server.Logout();
			m_server = null;
		}

		/// <summary>
		/// Detaches and logs out one client without touching m_server or the connection status.
		/// </summary>
		private void ReleaseServer(SystemDataServerClient server)
		{
			if (server == null)
				return;

			server.DatabaseChanged -= OnDBChanged;
			server.ChangeReply -= OnDBChangeReply;
			server.ChangeReplyO -= OnDBChangeReplyO;
			server.ConnectionLost -= OnConnectionLost;
			server.Logout();
		}

		public override void Dispose()
		{
			if (m_disposed) return;

			base.Dispose();
			DisconnectDeviceEvents();
			if (m_device != null)
			{
				m_device.urlChanged -= OnUrlChanged;
			}
			KillServerObject();
		}

		public override string GetValue(string path, string defVal)
		{
			// Unlike the file variant, reads here need only a client, not an open database;
			// missing paths and exceptions both give defVal.
			if (m_server == null) return defVal;
			try
			{
				bool found = true;
				string sRtn = m_server.GetElement(path, ref found);
				if (!found) sRtn = defVal;
				return sRtn;
			}
			catch { }
			return defVal;
		}

		protected override XmlElement GetValueAsNode(string path)
		{
			if (m_server == null)
			{
				return null;
			}

			XmlElement xmlNode = null;
			try
			{
				xmlNode = m_server.GetElementAsNode(path);
			}
			catch { }
			return xmlNode;
		}

		public override string GetValue(string path, ref bool ok)
		{
			if (m_server == null)
			{
				ok = false;
				return "";
			}

			try
			{
				string result = m_server.GetElement(path, ref ok);
				if (!ok) result = "";
				return result;
			}
			catch { ok = false; }

			return "";
		}

		public override ISystemData GetConfigFileRef()
		{
			return m_server;
		}

		public override bool SetValue(string path, string val)
		{
			return SetValue(path, val, null);
		}

		public override bool SetValue(string path, string val, object oTag)
		{
			if (m_server == null)
				return false;

			return m_server.SetElement(path, val, oTag);
		}

		public override void SetVrmLicenseInformation(int licensedChannels, int usedChannels)
		{
			m_vrmLicenseInformation.LicensedChannels = licensedChannels;
			m_vrmLicenseInformation.UsedChannels = usedChannels;
		}

		/// <summary>
		/// Writes through SetElementLocal and reports no result, unlike SetValue.
		/// </summary>
		public void SetValueExternal(string path, string val)
		{
			if (m_server == null)
			{
				return;
			}
			m_server.SetElementLocal(path, val);
		}

		public override bool RemoveValue(string path)
		{
			if (m_server == null)
				return false;

			return m_server.RemoveElement(path);
		}

		public override bool RemoveValue(string path, object oTag)
		{
			if (m_server == null)
				return false;

			return m_server.RemoveElement(path, oTag);
		}

		public override void CheckDatabase(IEnumerable<IDevice> devices = null)
		{
			// Only whole-database calls are handled, so a device list returns at once. Pool
			// minimum firmware versions are collected by numeric pool ID, and pools whose IDs are
			// not numeric are skipped.
			if (devices != null)
				return;

			Dictionary<int, int> minFwVersions = new Dictionary<int, int>();

			foreach (SCPool pool in SCPoolCollection.Elements)
			{
				if (int.TryParse(pool.ID, out int poolID))
					minFwVersions[poolID] = pool.MinFwVersion;
			}

			foreach (SCiSCSI iscsi in SCStorageCollection.Elements)
			{
				// A large-LUN flag on any target marks the whole storage entry. The error is set
				// only when its pool is known and that pool's minimum firmware is below 0x276; a
				// null message clears any earlier error. The device is looked up by the entry's ID
				// as an IP address on port 3260, the standard iSCSI port.
				bool poolIsLarge = false;
				foreach (SCTarget scTarget in iscsi.Elements)
				{
					if (scTarget.GetNodeValue("properties/largelun") == "1")
						poolIsLarge = true;
				}

				bool poolLargeLun = minFwVersions.TryGetValue(iscsi.PoolID, out int minFwVersion) && poolIsLarge && minFwVersion < 0x276;

				IDevice device = DeviceManager.GetDeviceByIpAddress(iscsi.ID, 3260, 0, 0);
				if (device != null)
					device.SetMessage(Resources.Devices.Device.MessageType.ErrorLun, poolLargeLun ? tr("Drive contains large LUNs although pool is restricted to 2TB.") : null);
			}

			foreach (SCDevice scDevice in SCDeviceCollection.Elements)
			{
				string firmware = scDevice.Firmware;
				// A firmware string that is not eight characters long gives version 0, which never
				// raises the error. Otherwise the error is set when the device's pool requires a
				// higher minimum firmware than the device reports.
				int firmwareVersion = firmware.Length == 8 ? Ut.ParseInt(firmware, 4) : 0;

				bool devLargeLun = firmwareVersion > 0 && minFwVersions.TryGetValue(scDevice.PoolID, out int minFwVersion) && minFwVersion > firmwareVersion;

				IDevice device = DeviceManager.GetDeviceByUrlID(scDevice.URL.ID);
				if (device != null)
					device.SetMessage(Resources.Devices.Device.MessageType.ErrorLun, devLargeLun ? tr("The device firmware does not support large LUNs.") : null);
			}
		}

		public void ReadServerSettings()
		{

			// An empty or missing value leaves the instance unchanged, and a value that
			// Convert.ToInt32 rejects is ignored. XmlDeviceDetails is created before the
			// assignment when the device has none.
			string strInstance = GetValue("/system/config/managedrecordinginstance", "");
			if (strInstance.Length > 0)
			{
				try
				{
					Int32 inst = Convert.ToInt32(strInstance);
					if (m_device.XmlDeviceDetails == null) m_device.XmlDeviceDetails = new XmlDeviceDetails();
					m_device.ManagedRecordingInstance = inst;
				}
				catch
				{
				}
			}

		}

		public override void ReadLicenseInformation()
		{
			// The answer arrives asynchronously in OnLicenseResponse.
			m_device.ReadDeviceValue((OpCode)0xD0100C30u, 0, new ValueOptions(OnLicenseResponse));
		}

		public void ConnectDeviceEvents()
		{
			m_device.propertyChanged += Device_propertyChanged;
			m_device.TLS.CertificateExceptionAdded += TLS_CertificateExceptionAdded;
		}

		/// <summary>
		/// A new certificate exception forces a full disconnect followed by an asynchronous
		/// reconnect.
		/// </summary>
		private void TLS_CertificateExceptionAdded()
		{
			Disconnect();
			_ = ConnectAsync();
		}

		private void DisconnectDeviceEvents()
		{
			m_device.propertyChanged -= Device_propertyChanged;
			m_device.TLS.CertificateExceptionAdded -= TLS_CertificateExceptionAdded;
		}

		public override string ToString()
		{
			return IpAddress;
		}
		#endregion

		#region Events
		private void OnLicenseResponse(string id, object val, ValueOptions vo)
		{
			// Error replies and null values leave the current license data untouched; otherwise
			// the counts are reset, the bytes parsed and listeners notified.
			if (!vo.Error)
			{
				if (val != null)
				{
					m_vrmLicenseInformation.Reset();
					m_vrmLicenseInformation.Parse((byte[])val);
					SendLicenseInfoReadEvent();
				}
			}
		}

		CancellationTokenSource tokenSouce;
		/// <summary>
		/// Waits 3^request seconds; while the device is still Unreachable it reconnects, pings and
		/// schedules the next wait, up to request 3. Example: the default request 1 waits 3 s, then
		/// 9 s, then 27 s, giving at most three attempts. Only a call with request 0 stores its
		/// source in tokenSouce, which Online and Authenticated events cancel.
		/// </summary>
		void CheckOnlineStatus(int request = 1)
		{
			var tokenSource = new CancellationTokenSource();
			if (request == 0)
			{
				tokenSouce = tokenSource;
			}
			int delay = Convert.ToInt32(Math.Pow(3, request) * 1000);
			Task.Delay(delay, tokenSource.Token)
				.ContinueWith(t =>
				{
					if (t.IsCanceled || t.Exception != null)
					{
						return;
					}
					if (Device.Status == DeviceStatus.Unreachable)
					{
						m_device.Reconnect();
						m_device.Ping(PingProtocolEn.Default);
						if (++request <= 3)
						{
							CheckOnlineStatus(request);
						}
					}
				});
		}

		private void Device_propertyChanged(IDeviceBase source, DBProperty property)
		{
			if (property != DBProperty.Status) return;

			// Serializes status handling, so lastStatus is read and updated by one event at a
			// time.
			lock (this)
			{
				var status = m_device.Status;

				// An Unreachable status whose ZombieTTL is zero or less counts as Online. Repeated
				// statuses are then dropped through lastStatus, so each change is acted on once.
				if (status == DeviceStatus.Unreachable && m_device.ZombieTTL <= 0)
				{
					status = DeviceStatus.Online;
				}

				if (lastStatus == status)
				{
					return;
				}
				lastStatus = status;

				switch (status)
				{
					// Online with no connection reconnects the device and reloads its initial
					// values.
					case DeviceStatus.Online:
						tokenSouce?.Cancel();
						if (m_connectionStatus == SCDBConnectionStatus.Disconnected)
						{
							m_device.Reconnect();
							m_device.LoadInitialValues(LoadInitialValuesMode.All, null);
						}
						break;
					// Authenticated opens the server connection unless the last feedback was
					// WrongPassword, so a rejected password is not retried on every status change.
					case DeviceStatus.Authenticated:
						tokenSouce?.Cancel();
						if (m_connectionStatus == SCDBConnectionStatus.Disconnected && connectionFeedback != SystemDataServerClient.ServerConnectionFeedbackEnum.WrongPassword)
						{
							Connect();
						}
						break;
				}
			}
		}

		private void OnServerConnectionFeedback(SystemDataServerClient serverClient, SystemDataServerClient.ServerConnectionFeedbackEnum status)
		{
			connectionFeedback = status;
			// Failed and WrongPassword close the database with VServer or NoPrivilege. Connected
			// and any other result fall through to the permission check, where NoAccess closes the
			// database and any other permission sets the device's backup flag and opens it.
			switch (status)
			{
				case SystemDataServerClient.ServerConnectionFeedbackEnum.Connected:
					break;
				case SystemDataServerClient.ServerConnectionFeedbackEnum.Failed:
					OnDBClosed(Config.DbStatus.VServer, "");
					return;
				case SystemDataServerClient.ServerConnectionFeedbackEnum.WrongPassword:
					OnDBClosed(Config.DbStatus.NoPrivilege, "");
					return;
			}

			SCDBPermissions perm = Permissions;
			switch (perm)
			{
				case SCDBPermissions.NoAccess:
					OnDBClosed(Config.DbStatus.NoAccess, "");
					break;

				default:
					m_device.IsBackupServer = IsBackupServer;
					OnDBOpened();
					break;
			}
		}

		protected override void OnDBOpened()
		{
			// License information is requested before the base class's opened handling runs.
			ReadLicenseInformation();
			base.OnDBOpened();
		}

		private void OnDBChangeReply(string xpath, bool success)
		{
			SendDBChangeReplyEvent(xpath, success);
		}

		private void OnDBChangeReplyO(string xpath, bool success, object oTag)
		{
			SendDBChangeReplyOEvent(xpath, success, oTag);
		}

		// Connection was lost or could not be established
		private void OnConnectionLost(string message)
		{
			// Indicate disconnect
			m_dbIsOpen = false;
			m_isDBInitialized = false;

			m_connectionStatus = SCDBConnectionStatus.Disconnected;

			// since the connection was lost, this object might not be re-used because it triggered socket exceptions or because the socket which it uses is broken
			KillServerObject();

			// Trigger event
			SendConnectionStateChangedEvent(Config.DbStatus.ConnectionLost, message);
		}

		private void DnsUpdate_done(string domainName, bool successful)
		{
			// Results for other domain names are ignored and keep the subscription; a matching
			// result unsubscribes before reconnecting or reporting UnknownError.
			if ((m_device.URL.DomainName == domainName))
			{
				DnsUpdate.done -= DnsUpdate_done;
				if (successful)
				{
					Connect();
				}
				else
				{
					OnDBClosed(Config.DbStatus.UnknownError, "");
				}
			}
		}
		#endregion
	}
}

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
	/// <summary>
	/// Holds the license type, remaining days and channel counts for the server. Parse fills all
	/// four from the license reply, AddUsedChannels refuses counts beyond the remaining channels,
	/// and RemoveUsedChannels clamps the used count at zero.
	/// </summary>
	public class VrmLicenseInformation
	{
		#region Fields

		private LicenceTypeEn m_licenceType;
		public LicenceTypeEn Type
		{
			get
			{
				return m_licenceType;
			}
		}

		private Int32 m_remainingDays;
		public Int32 RemainingDays
		{
			get
			{
				return m_remainingDays;
			}
		}

		private Int32 m_licensedChannels;
		public Int32 LicensedChannels
		{
			get
			{
				return m_licensedChannels;
			}
			set
			{
				m_licensedChannels = value;
			}
		}

		private Int32 m_usedChannels;
		public Int32 UsedChannels
		{
			get
			{
				return m_usedChannels;
			}
			set
			{
				m_usedChannels = value;
			}
		}
		#endregion

		#region Methods

		public Boolean AddUsedChannels(Int32 channelsCount)
		{
			lock (this)
			{
				// Example: with 16 licensed and 12 used, 4 remain, so adding 5 returns false and
				// changes nothing, while adding 4 brings the used count to 16.
				Int32 remaining = m_licensedChannels - m_usedChannels;
				if (channelsCount > remaining)
					return false;

				m_usedChannels += channelsCount;
				return true;
			}
		}

		public void RemoveUsedChannels(Int32 channelsCount)
		{
			m_usedChannels -= channelsCount;
			if (m_usedChannels < 0)
				m_usedChannels = 0;
		}

		public void Reset()
		{
			// Only the channel counts are cleared; type and remaining days keep their last values
			// until the next Parse.
			m_licensedChannels = 0;
			m_usedChannels = 0;
		}


		public enum LicenceTypeEn
		{
			Unknown = 0,
			DemoVersion = 1,
			FullVersion = 2,
			LicenseExpired = 3,
			AioVersion = 4,
			BVMS = 5
		}

		public void Parse(byte[] arr)
		{
			// Replies shorter than eight bytes are ignored. Byte 0 gives the license type, and
			// 16-bit values at offsets 2, 4 and 6 give remaining days, licensed channels and used
			// channels; byte 1 is not read.
			if (arr == null || arr.Length < 8)
				return;

			m_licenceType = (LicenceTypeEn)arr[0];
			m_remainingDays = ConvertArray.ToUInt16(arr, 2);
			m_licensedChannels = ConvertArray.ToUInt16(arr, 4);
			m_usedChannels = ConvertArray.ToUInt16(arr, 6);
		}
		#endregion
	}
}
