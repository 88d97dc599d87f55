/*
 * Reacts to URL and credential changes, runs the timer ticks that reload initial values and ping
 * the device, forwards ONVIF-path value requests to a companion ONVIF device, and handles HTTP
 * responses for the config script and the autodetect XML. A real URL change sets the reconnect
 * flag, refreshes the unconfigured state and the name, and rebuilds the HTTP client. Dispose stops
 * the timers, detaches handlers and empties shared collections under their locks. Static tables
 * convert values to output streams by data type, give BiCom error texts, sort connection error
 * codes into two groups and map device types to feature flags.
 */
using Mivotra.Config.ConfigManager.Shared.Converters.Unicode;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public partial class RcppDevice : Device
    {
		/// <summary>
		/// Nothing is reconnected when the compared values match and the stored credential has the
		/// same user name and password as the URL's current credential. Otherwise m_reconnect is
		/// set before base.OnUrlChanged runs, so the next connect uses the new URL.
		/// </summary>
		protected override void OnUrlChanged(DBProperty name, object oldVal, object newVal)
		{
			NetworkCredential cred = m_url.Credential;
			if (object.Equals(oldVal, newVal) && m_credential != null && m_credential.UserName == cred.UserName && SecureStringTools.IsEqual(m_credential.SecurePassword, cred.SecurePassword))
			{
				// scheme/ip/port not changed (most likely the enabled state was changed)
				// let's not disconnect the device and just exit
				return;
			}

			// set reconnect flag after change so the altered url is going to be used for next connect
			m_reconnect = true;
			base.OnUrlChanged(name, oldVal, newVal);

			if (name == DBProperty.URL || name == DBProperty.UrlID)
			{
				// Null counts as empty text, so a change from null to a URL, or back, still counts
				// as a change.
				string oldUrl = oldVal != null ? oldVal.ToString() : string.Empty;
				string newUrl = newVal != null ? newVal.ToString() : string.Empty;
				if (oldUrl != newUrl)
				{
					// Both states are tested as substrings of the URL text that are not followed by
					// a further digit. Entering the unconfigured state writes a value through
					// AddRcppValue. TrySetName is forced when either side was unconfigured or no
					// device name is known yet.
					bool wasNotConfigured = ContainsNotConfiguredIP(oldUrl);
					bool nowNotConfigured = ContainsNotConfiguredIP(newUrl);
					if (nowNotConfigured)
					{
						// Device is not configured anymore
						AddRcppValue((OpCode)0x00241430, 0, null, null, true);
					}

					// Update device name
					TrySetName(wasNotConfigured || nowNotConfigured || m_deviceName == null);
				}
			}

			// The client is rebuilt only if one already exists, so this path never creates an HTTP
			// client for a device that had none.
			if (m_httpClient != null)
			{
				InitHttpClient();
			}
		}
		private static bool ContainsNotConfiguredIP(string url)
		{
			int i = url.IndexOf(NotConfiguredIP, StringComparison.Ordinal);
			while (i >= 0)
			{
				int end = i + NotConfiguredIP.Length;
				if (end >= url.Length || !char.IsDigit(url[end]))
				{
					return true;
				}
				i = url.IndexOf(NotConfiguredIP, i + 1, StringComparison.Ordinal);
			}
			return false;
		}

		/// <summary>
		/// The timer is disabled first, so each tick runs as a one-shot and a slow load is not
		/// overlapped by a further tick.
		/// </summary>
		private void LoadInitialValuesTimerEvent(object source, ElapsedEventArgs e)
		{
			m_loadInitialValuesTimer.Enabled = false;
			LoadInitialValues(LoadInitialValuesMode.All, null);
		}

		/// <summary>
		/// Ticks that arrive after shutdown do nothing. The timer is disabled so it stays quiet
		/// until something re-enables it, and the device is marked Unreachable before the ping is
		/// sent.
		/// </summary>
		private void PingTimerEvent(object source, ElapsedEventArgs e)
		{
			if (m_shutdown)
			{
				return;
			}

			m_pingTimer.Enabled = false;
			Status = DeviceStatus.Unreachable;
			Ping(PingProtocolEn.Default, new ValueOptions { ReadTimeout = 1000 });
		}

		/// <summary>
		/// Only requests whose path starts with "onvif" are forwarded. If the ONVIF device exists
		/// and its initial-values state is anything but None, the requests go straight to it.
		/// Otherwise a new ONVIF device is created and given this device's MAC address. It loads
		/// all initial values using the first request's Sync option, and when that completes the
		/// requests are sent on; if loading did not complete, each request gets error -1.
		/// </summary>
		public override void RequestAsync(IEnumerable<DeviceValueRequest> requestList)
		{
			IEnumerable<DeviceValueRequest> onvifRequests = requestList.Where(r => r.Path.StartsWith("onvif"));
			if (onvifRequests.Count() > 0)
			{
				if (m_onvifDevice != null && m_onvifDevice.InitialValuesState != InitialValuesState.None)
				{
					m_onvifDevice.RequestAsync(onvifRequests);
					return;
				}
				else
				{
					CreateOnvifDevice();
					m_onvifDevice.MacAddress = MacAddress;
					m_onvifDevice.LoadInitialValues(
						LoadInitialValuesMode.All,
						onvifRequests.First().ValueOptions.Sync,
						() =>
						{
							if (m_onvifDevice.InitialValuesState == InitialValuesState.Complete)
							{
								m_onvifDevice.RequestAsync(onvifRequests);
							}
							else
							{
								foreach (DeviceValueRequest request in onvifRequests)
								{
									request.ValueOptions?.SendError(-1, "Loading initial values failed.");
								}
							}
						});
					return;
				}
			}
		}

		/// <summary>
		/// The subscriber check happens here, but the event itself is raised later through
		/// DeviceManager.SynchronizingObject.BeginInvoke. The callback is queued asynchronously and
		/// does not run on the recording manager's calling thread.
		/// </summary>
		private void OnRecordingManagerStatusChanged(RMAction action, int recording, bool succeeded, IDeviceBase device)
		{
			if (recordingManagerStatusChanged != null)
			{
				DeviceManager.SynchronizingObject.BeginInvoke(new Action<IDevice, RMAction, int, bool>(RecordingManagerStatusChangedSync), new object[] { this, action, recording, succeeded });
			}
			// This runs whether or not anyone subscribed. Only a successful StartRecording
			// triggers RecordingStatusMonitor.CheckStatus for this URL's ID.
			if (action == RMAction.StartRecording && succeeded == true)
			{
				// Trigger checking Recording Status for all recordings
				RecordingStatusMonitor.CheckStatus(URL.ID);
			}
		}
		/// <summary>
		/// The event is null-checked again because subscribers may detach between the BeginInvoke
		/// and this call.
		/// </summary>
		private void RecordingManagerStatusChangedSync(IDevice device, RMAction action, int recording, bool succeeded)
		{
			recordingManagerStatusChanged?.Invoke(device, action, recording, succeeded);
		}

		/// <summary>
		/// vo.Tag carries the requested path and selects how the body is handled. Responses that
		/// arrive after shutdown are dropped, as are responses without a tag or with an unknown
		/// path.
		/// </summary>
		private void OnHttpValueResponse(string id, object val, ValueOptions vo)
		{
			if (m_shutdown)
			{
				return;
			}

			if ((vo?.Tag) == null)
			{
				return;
			}

			String type = vo.Tag.ToString();
			string content = val?.ToString();

			// If Capabilities has no BiCom properties, a new set is created for this device type
			// and stored before the parsed subcomponents are assigned.
			if (type == "/config.js")
			{
				if (!vo.Error)
				{
					if (!Capabilities.TryGetBiCom(out BiComDeviceProperties biComProperties))
					{
						biComProperties = new BiComDeviceProperties(Type);
						m_biComDeviceProperties = biComProperties;
					}
					biComProperties.SubcomponentCollection = ConfigJS.Parse(content);
				}
				// This is raised on error as well, so listeners learn the request finished even
				// when nothing was parsed.
				SendPropertyChangedEvent(new DBProperty[] { DBProperty.ConfigJS });
			}
			else if (type == "/autodetect.xml")
			{
				if (!vo.Error)
				{
					if (m_autodetectXmlCollection == null)
					{
						m_autodetectXmlCollection = new AutodetectXmlCollection();
					}
					// Old items are cleared before parsing, so repeated loads replace the previous
					// result rather than adding to it.
					m_autodetectXmlCollection.AutodetectItems.Clear();
					m_autodetectXmlCollection.Parse(content);
					SendLoadAutodetectXmlResponseEvent(true, "");
				}
				else
				{
					SendLoadAutodetectXmlResponseEvent(false, vo.ErrorMessage);
				}
			}
		}

		#region INITIAL_VALUES

		// Level 0 of the RCP+ initial values (ported from the 003 snapshot): reads the new-cam code,
		// the software version and the 12-byte type IDs; ProcessReceivedInitialValues goes on to level 1.
		public override async void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, System.ComponentModel.ISynchronizeInvoke sync = null)
		{
			if (m_shutdown)
			{
				return;
			}

			// The update is running (upload and flashing); once the device boots the new firmware, the update waits for its values.
			if (FirmwareUpdate.State == FirmwareUpdateState.Running)
			{
				//Disregard any initial value requests if we started the Firmware Update
				this.SendInitialValuesReceivedEvent();
				return;
			}

			if (m_initialValuesState == InitialValuesState.Loading)
			{
				// Already loading - only begin again when the running load is stale.
				if ((DateTime.UtcNow - m_lastInitialValuesStarted).TotalSeconds <= 5)
				{
					return;
				}
			}
			else if ((DateTime.UtcNow - m_lastInitialValuesLoaded).TotalMilliseconds < 1000)
			{
				this.SendInitialValuesReceivedEvent();
				return;
			}

			// Initial values, new connection needed.
			if (m_lastInitialValuesLoaded.Ticks > 0 && Status != DeviceStatus.Authenticated && m_rcpClient != null)
			{
				m_reconnect = true;
				CheckCreateRcppClient(10);
			}

			if (URL.IpAddress == DefaultIP || !EncryptionPassed())
			{
				this.SendInitialValuesReceivedEvent(InitialValuesState.LoadFailed);
				return;
			}

			LoadInitialValuesMode loadMode = LoadInitialValuesMode.All;
			if (mode == LoadInitialValuesMode.MissingValuesOnly
				&& XmlDeviceDetails != null
				&& XmlDeviceDetails.HWVersion != null && XmlDeviceDetails.HWVersion == HWVersion
				&& XmlDeviceDetails.SWVersion != null && XmlDeviceDetails.SWVersion == SWVersion)
			{
				loadMode = LoadInitialValuesMode.MissingValuesOnly;
			}

			m_sid = new object();
			m_waitForAllInitialValuesSend = true;
			m_initialValuesState = InitialValuesState.Loading;
			m_initialValuesReceiveSucceeded = 0;
			m_initialValuesReceiveFailed = 0;
			m_loadInitialValuesLevel = 0;
			m_initialValuesRequested = 0;
			m_loadInitialValuesOld = false;
			m_checkAccessOption = false;
			m_lastInitialValuesStarted = DateTime.UtcNow;
			m_loadInitialValuesMode = loadMode;

			if (m_onvifDevice != null)
			{
				m_onvifDevice.LoadInitialValues(mode);
			}

			bool loadAllData = true;
			bool loadRcpPlusData = false;
			if (loadMode == LoadInitialValuesMode.MissingValuesOnly)
			{
				RcpPlusValue hwType = GetDeviceValue(OpCode.VariantID);
				if (hwType != null)
				{
					byte[] t = hwType.GetByteArray(0);
					loadAllData = (t == null || (t.Length < 12));
				}
			}
			else
			{
				if (m_rcpPlusValues != null)
				{
					lock (m_rcpPlusValues)
					{
						m_rcpPlusValues.Clear();
					}
				}
				ReadDeviceValue(RCP_Commands.RCP_NEWCAMCODE_REQ, 0, GetValueOption());
				ReadDeviceValue(RCP_Commands.RCP_SW_VERSION_REQ, 0, GetValueOption());
				loadRcpPlusData = true;
			}

			if (loadAllData)
			{
				ReadDeviceValue(OpCode.VariantID, 0, GetValueOption());
			}

			if (!loadAllData && !loadRcpPlusData)
			{
				// All RCP+ and BiCom initial values are already loaded, proceed to layer1.
				LoadInitialValuesL1();
			}
			else
			{
				// Requests are pending; the answers call ProcessReceivedInitialValues again.
				m_waitForAllInitialValuesSend = false;
				ProcessReceivedInitialValues();
			}
		}
		#endregion INITIAL_VALUES

		public override void Dispose()
		{
			base.Dispose();
			Disconnect();

			m_loadInitialValuesTimer?.Stop();
			m_loadInitialValuesTimer = null;

			if (m_pingTimer != null)
			{
				m_pingTimer.Stop();
				m_pingTimer.Elapsed -= PingTimerEvent;
			}

			if (m_recordingManager != null)
			{
				m_recordingManager.actionStatusChanged -= OnRecordingManagerStatusChanged;
				m_recordingManager.Dispose();
			}

			if (m_recordingSettingsDump != null)
			{
				m_recordingSettingsDump.Dispose();
				m_recordingSettingsDump = null;
			}

			m_HDRecordProfilesSecondary?.Clear();
			m_HDRecordProfiles?.Clear();
			m_HDRecordSchedule?.Clear();
			m_HDRecordScheduleSecondary?.Clear();
			m_HDRecordHolidays?.Clear();
			m_HDRecordProfilesSecondary = null;
			m_HDRecordProfiles = null;
			m_HDRecordSchedule = null;
			m_HDRecordScheduleSecondary = null;
			m_HDRecordHolidays = null;

			m_confAddRemoteDeviceCollection?.Clear();
			m_messageSubscriptions?.Clear();

			// Each collection is cleared while its own lock is held, so the clear is serialized
			// with any other code that locks the same object.
			if (m_rcpPlusValues != null)
			{
				lock (m_rcpPlusValues)
				{
					m_rcpPlusValues.Clear();
				}
			}

			if (m_biComValues != null)
			{
				lock (m_biComValues)
				{
					m_biComValues.Clear();
				}
			}

			if (m_rcpCallbackWriteQueue != null)
			{
				lock (m_rcpCallbackWriteQueue.SyncRoot)
				{
					m_rcpCallbackWriteQueue.Clear();
				}
			}

			if (m_rcpCallbackReadQueue != null)
			{
				lock (m_rcpCallbackReadQueue.SyncRoot)
				{
					m_rcpCallbackReadQueue.Clear();
				}
			}

			// This lock is taken without a null check, so m_bicomCommandQueue must be non-null
			// here.
			lock (m_bicomCommandQueue)
			{
				m_bicomProgressList.Clear();
				m_bicomCommandQueue.Clear();
				m_biComValues?.Clear();
			}

			m_cameras?.Clear();

			// References are dropped after the collections are emptied, so a later use of these
			// fields sees null.
			m_biComDeviceProperties = null;
			m_storageReport = null;
			ConfDeviceCapabilities = null;
			m_pingTimer = null;
			m_clusterGroupSettings = null;
			m_rcpClient = null;
			m_autodetectXmlCollection = null;
			m_biComSubComponentVersion = null;

			XmlDeviceDetails?.Dispose();
			XmlDeviceDetails = null;

			base.Dispose();
		}

		#region Nested Types

		/// <summary>
		/// Pairs the request bytes with a TaskCompletionSource that completes with the response
		/// bytes.
		/// </summary>
		internal class RcpRequestState : IDisposable
        {
            public TaskCompletionSource<byte[]> TaskCompletionSource { get; set; }

            public byte[] RequestData { get; set; }

            public void Dispose()
            {
				if (RequestData != null)
				{
					// Zeroes the request buffer in place. The array stays allocated, and the
					// TaskCompletionSource is left untouched.
					Array.Clear(RequestData, 0, RequestData.Length);
				}
            }
        }
        /// <summary>
        /// Bundles a BiCom descriptor number, the value to send and its ValueOptions.
        /// </summary>
        internal class BicomCommand
        {
            public ushort numDescr;
            public object Value;
            public ValueOptions vo;

            public BicomCommand(ushort numDescr, object val, ValueOptions vo)
            {
                this.numDescr = numDescr;
                this.Value = val;
                this.vo = vo;
                // Links the options back to this command, so a holder of the ValueOptions can
                // reach it. vo must be non-null.
                vo.ProtocolManagerTag = this;
            }
        }

        #endregion

        #region internal members
        /// <summary>
        /// These timers are static, so every RcppDevice instance shares them.
        /// </summary>
        private static Timer m_rcpCallbackReadTimer = null;
		private static Timer m_rcpCallbackWriteTimer = null;

		public delegate void LoadAutodetectXmlResponseEvent(IDevice device, CMEventArgs e);
		public delegate void RcpPlusMessageReceivedEvent(IDevice device, OpCode opCode, ushort num, object val);
		public delegate void RcpPlusValueWrittenEvent(IDevice source, String id, ValueOptions vo);
		/// <summary>
		/// Unassigned members count on from the previous explicit value. For example, BadParameter
		/// is 258, WouldBlock is 265 and IConnectionSuspend is 293. Inserting a member between them
		/// renumbers every later one.
		/// </summary>
		public enum RcppErrorCodes
		{
			InvalidAuthorizationLevel = 160,
			ResponseTimeout = 257,
			BadParameter,
			RegistrationFailed,
			InvalidAddress,
			AddressNotFound,
			ExtensionMismatch,
			ConnectionReset,
			ConnectionError,
			WouldBlock,
			CertificateValidationFailed = 272,
			ISessionEnd = 289,
			IApplicationDisconnect,
			IConnectionRelease,
			ISessionTimeout,
			IConnectionSuspend,
			SocketError = 305,
			TPTKMismatch,
			TLSHandshake = 320,
			TLSTemporaryKey,
			TLSNoCommonCipherSpec,
			TLSClientCertificateNotFound,
			TLSInvalidClientCertificate
		}
		public delegate void RecordingManagerStatusChangedEvent(IDevice device, RMAction action, int recording, bool succeeded);
		public delegate void SendCmCameraNameChangedEvent(string urlID, ushort numDescr, string rcpPlusValue);
		public delegate void SendCmMonitorNameChangedEvent(string urlID, ushort numDescr, string rcpPlusValue);
		public delegate void SendCmUnitIPAddressChangedEvent(string urlID, string newIpAddress);
		public delegate void SendValueChangedEvent(string urlID, string id, object value);
		public delegate void SendcmUnitNameChangedEvent(string urlID, string rcpPlusValue);
		public delegate void SendcmUnitPasswordChangedEvent(string urlID, ushort numDescr, string rcpPlusValue);
		#endregion

		#region internal properties

		/// <summary>
		/// volatile covers only the dictionary reference. Reads see the latest assigned dictionary,
		/// but its contents have no synchronization of their own.
		/// </summary>
		private static volatile Dictionary<OpCode, IRcppBeforeSendHook> s_rcppCommandBeforeSendHooks = null;
		private static volatile Dictionary<OpCode, IRcppAfterSendHook> s_rcppCommandAfterSendHooks = null;

		/// <summary>
		/// In OnUrlChanged this value is matched as a substring of the URL text.
		/// </summary>
		public static String NotConfiguredIP = "192.168.0.1";
		/// <summary>
		/// A ConcurrentDictionary, so all threads and instances can share one image byte array per
		/// device type.
		/// </summary>
		private static readonly ConcurrentDictionary<DeviceType, byte[]> s_deviceImages = new ConcurrentDictionary<DeviceType, byte[]>();

		#endregion
		internal static LoggingType IoErrorLogTypes = LoggingType.Network | LoggingType.RcpPlus;
		/// <summary>
		/// A single shared zero-length array.
		/// </summary>
		private static readonly byte[] EmptyReponse = Enumerable.Empty<byte>().ToArray();
        /// <summary>
        /// Each entry turns a value into the output stream for its data type. None yields null.
        /// Flag becomes byte 1 or 0 via Convert.ToBoolean. The numeric types use Convert, which
        /// throws OverflowException out of range; for example, 70000 fails for TWord. A data type
        /// with no entry has no converter.
        /// </summary>
        private static readonly Dictionary<RcppDataType, Func<object, RcpOutputStream>> Converters = new Dictionary<RcppDataType, Func<object, RcpOutputStream>>
        {
            {
                RcppDataType.None, ( val ) => null
            },
            {
                RcppDataType.Flag, ( val ) => new RcpOctet( Convert.ToByte( Convert.ToBoolean( CheckBoolString(val) ) ) )
            },
            {
                RcppDataType.TOctet, ( val ) => new RcpOctet( Convert.ToByte(CheckBoolString(val))  )
            },
            {
                RcppDataType.TWord, ( val ) => new RcpUShort( Convert.ToUInt16(CheckBoolString(val)) )
            },
            {
                RcppDataType.TInt, ( val ) => new RcpInt( Convert.ToInt32(CheckBoolString(val)) )
            },
            {
                RcppDataType.TDWord, ( val ) => new RcpULong( Convert.ToUInt32(CheckBoolString(val)) )
            },
            {
                RcppDataType.POctet, ( val ) =>
                {
                    byte[] data = null;
                    if( val is string s )
                    {
                        // Strings that Ut.IsAsciiHex accepts and that have even length are parsed
                        // as hex. Any other string is sent as ASCII bytes; for example, "ABC" has
                        // odd length and becomes 0x41 0x42 0x43.
                        if( Ut.IsAsciiHex(s) && ( (s.Length % 2) == 0) )
                            data = Ut.ParseAsciiHexToByteArr( s, 0, 0 );
                        else
                            data = Encoding.ASCII.GetBytes(s);
                    }
                    else
                    {
                        // Non-string values must be byte arrays, or the cast throws
                        // InvalidCastException.
                        data = (byte[])val;
                    }

                    RcpOutputStream ros = new RcpOutputStream();
                    // A null value leaves the stream empty rather than failing.
                    if( data != null )
                    {
                        ros.write(data, 0, data.Length);
                    }
                    return ros;
                }
            },
            {
                RcppDataType.PString, ( val ) => new RcpString( val.ToString() )
            },
            {
                RcppDataType.PUnicode, (val) => val is byte[] data ? new RcpWString( UnicodeConverter.ArrayToUnicode(data) ) : new RcpWString( val.ToString() )
            }
        };

        /// <summary>
        /// Maps BiCom errors to display texts. Errors not listed have no entry.
        /// </summary>
        private static readonly Dictionary<BiComError, string> BiComErros = new Dictionary<BiComError, string>
        {
            {
                BiComError.BCERR_ILLEGAL_OBJID, "Illegal object id"
            },
            {
                BiComError.BCERR_ILLEGAL_MEMBID, "Illegal member id"
            },
            {
                BiComError.BCERR_ILLEGAL_OPERATION, "Illegal operation"
            },
            {
                BiComError.BCERR_OUT_OF_RANGE, "Out of range"
            },
            {
                BiComError.BCERR_ILLEGAL_DATASIZE, "Illegal data size"
            },
            {
                BiComError.BCERR_NOT_ALLOWED, "Not allowed"
            },
            {
                BiComError.BCERR_OSD_ACTIVE, "OSD active"
            },
            {
                BiComError.BCERR_HW_ERROR, "Hardware error general"
            },
            {
                BiComError.BCERR_TIMEOUT, "Hardware timeout error"
            },
            {
                BiComError.BCERR_RCPWRITE, "RcpPlus write error"
            },
            {
                BiComError.BCERR_REPOSITORY_READ, "Repository read failed"
            },
            {
                BiComError.BCERR_REPOSITORY_WRITE, "Repository write failed"
            }
        };

        /// <summary>
        /// This array and OfflineConnectionErrors share no codes. BadParameter and WouldBlock
        /// appear in neither.
        /// </summary>
        private static readonly RcppErrorCodes[] ReachableConnectionErrors = new[]
        {
            RcppErrorCodes.InvalidAuthorizationLevel,
            RcppErrorCodes.ExtensionMismatch,
            RcppErrorCodes.ConnectionReset,
            RcppErrorCodes.CertificateValidationFailed,
            RcppErrorCodes.ISessionEnd,
            RcppErrorCodes.IApplicationDisconnect,
            RcppErrorCodes.IConnectionRelease,
            RcppErrorCodes.ISessionTimeout,
            RcppErrorCodes.IConnectionSuspend,
            RcppErrorCodes.TPTKMismatch,
            RcppErrorCodes.TLSHandshake,
            RcppErrorCodes.TLSTemporaryKey,
            RcppErrorCodes.TLSNoCommonCipherSpec,
            RcppErrorCodes.TLSClientCertificateNotFound,
            RcppErrorCodes.TLSInvalidClientCertificate
        };

        private static readonly RcppErrorCodes[] OfflineConnectionErrors = new[]
        {
            RcppErrorCodes.ResponseTimeout,
            RcppErrorCodes.RegistrationFailed,
            RcppErrorCodes.InvalidAddress,
            RcppErrorCodes.AddressNotFound,
            RcppErrorCodes.ConnectionError,
            RcppErrorCodes.SocketError
        };
        /// <summary>
        /// Camera maps to two combined flags; each other type maps to one.
        /// </summary>
        private static readonly Dictionary<ConfDeviceCapabilities.DeviceTypeEn, DeviceFeature> FeaturesByDeviceType =
            new Dictionary<ConfDeviceCapabilities.DeviceTypeEn, DeviceFeature>
        {
            { ConfDeviceCapabilities.DeviceTypeEn.Encoder, DeviceFeature.Encoder },
            { ConfDeviceCapabilities.DeviceTypeEn.Decoder, DeviceFeature.Decoder },
            { ConfDeviceCapabilities.DeviceTypeEn.Camera, DeviceFeature.Camera | DeviceFeature.VCA },
            { ConfDeviceCapabilities.DeviceTypeEn.Transcoder, DeviceFeature.Transcoder }
        };
    }
}
