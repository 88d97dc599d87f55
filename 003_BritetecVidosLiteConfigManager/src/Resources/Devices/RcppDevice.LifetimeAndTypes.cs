/*
 * Handles the lifetime side of an RCP+ device. ONVIF value requests go to a companion ONVIF
 * device, which is created and loaded on demand. The initial-value load decides whether cached
 * values can be reused, issues the first RCP+ reads, and then hands over either to the
 * received-values processing or straight to the next load layer. Dispose tears down the
 * connection, timers, recording objects and cached value collections, using the same locks as
 * elsewhere for the shared caches. The remaining members are error-code groups, value converters,
 * the BiCom message table, callback and command holders, and a TLS view that reads certificates
 * and protocol version from the live RCP+ client.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Timers;
using Mivotra.Config.ConfigManager.Resources.Enumerators;
using Mivotra.Config.ConfigManager.Shared.Connect.Converters;
using Mivotra.Config.ConfigManager.Shared.Connect.Tokens;
using Mivotra.Config.ConfigManager.Shared.Converters.Unicode;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Factors;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Properties;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Recorders;
using Britetec.VidosLite.ConfigManager.Resources.VcaSources;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
  public partial class RcppDevice : Device
  {
    /// <summary>
    /// Only requests whose path starts with "onvif" are handled, and the rest of the list is
    /// ignored here. The filtered sequence is lazy, so Count, First and the load callback each
    /// evaluate it again.
    /// </summary>
    public override void RequestAsync(IEnumerable<DeviceValueRequest> requestList)
    {
      IEnumerable<DeviceValueRequest> onvifRequests = requestList.Where( r => r.Path.StartsWith("onvif") );
      if(onvifRequests.Count() > 0)
      {
        // A state equal to the default value is treated as never loaded, so the requests wait
        // behind a fresh initial-value load instead of being forwarded.
        if(m_onvifDevice != null && m_onvifDevice.InitialValuesState != default(InitialValuesState))
        {
          m_onvifDevice.RequestAsync(onvifRequests);
        }
        else
        {
          // CreateOnvifDevice is expected to assign m_onvifDevice, and the MAC address is copied
          // before loading. The sync option is taken from the first request only.
          CreateOnvifDevice();
          m_onvifDevice.MacAddress = this.MacAddress;
          m_onvifDevice.LoadInitialValues(LoadInitialValuesMode.All,
                                          onvifRequests.First().ValueOptions.Sync,
                                          ( ) =>
                                          {
                                            // Any state other than Complete fails every pending
                                            // ONVIF request with code -1, so no caller is left
                                            // waiting for a reply.
                                            if(m_onvifDevice.InitialValuesState == InitialValuesState.Complete)
                                            {
                                              m_onvifDevice.RequestAsync(onvifRequests);
                                            }
                                            else
                                            {
                                              foreach(DeviceValueRequest r in onvifRequests)
                                              {
                                                r.ValueOptions?.SendError(-1, @"Loading initial values failed.");
                                              }
                                            }
                                          });
        }
      }
    }

#region INITIAL_VALUES

    // If modifying these scopes, be sure to also change ONVIF Device Service's capabiltities interface.
    private async void LoadInitialValues(LoadInitialValuesMode mode)
    {
      // None of the early returns below reset state, so the counters and mode from the previous
      // run stay as they were.
      if(m_shutdown)
      {
        return;
      }

      // This range test relies on the firmware update states from DeviceUpdating to RollingBack
      // being declared contiguously in that order.
      if(FirmwareUpdate.State >= FirmwareUpdateState.DeviceUpdating && FirmwareUpdate.State <= FirmwareUpdateState.RollingBack)
      {
        //Disregard any initial value requests if we started the Firmware Update
        this.SendInitialValuesReceivedEvent();
        return;
      }

      // Example: a load started 3 s ago returns here, while one started 6 s ago counts as stale
      // and is restarted from scratch.
      if(m_initialValuesState == InitialValuesState.Loading)
      {
        // Already loading - only begin again when the running load is stale.
        if((DateTime.UtcNow - m_lastInitialValuesStarted).TotalSeconds <= 5)
        {
          return;
        }
      }
      else if((DateTime.UtcNow - m_lastInitialValuesLoaded).TotalMilliseconds < 1000)
      {
        // Values loaded less than a second ago are reused: listeners get the received event again
        // and no new reads are sent.
        this.SendInitialValuesReceivedEvent();

        return;
      }

      // Initial values, new connection needed.
      if(m_lastInitialValuesLoaded.Ticks > 0
        && Status != DeviceStatus.Authenticated
        && m_rcpClient != null)
      {
        // A previous load exists but the client is not authenticated, so the connection is rebuilt
        // before reading. The 10 is passed unchanged to CheckCreateRcppClient.
        m_reconnect = true;
        CheckCreateRcppClient(10);
      }

      // An unset address fails the load at once instead of trying to reach the device.
      if(URL.IpAddress == DefaultIP)
      {
        this.SendInitialValuesReceivedEvent(InitialValuesState.LoadFailed);
        return;
      }


      if(!EncryptionPassed())
      {
        this.SendInitialValuesReceivedEvent(InitialValuesState.LoadFailed);
        return;
      }

      LoadInitialValuesMode loadMode = LoadInitialValuesMode.All;

      // MissingValuesOnly is honoured only when the cached XML details carry hardware and software
      // versions equal to the current ones; otherwise the load falls back to All.
      if(mode == LoadInitialValuesMode.MissingValuesOnly)
      {

        if(this.XmlDeviceDetails!= null
           && this.XmlDeviceDetails.HWVersion != null
           && this.XmlDeviceDetails.HWVersion == this.HWVersion
           && this.XmlDeviceDetails.SWVersion != null
           && this.XmlDeviceDetails.SWVersion == this.SWVersion)
        {
          loadMode = LoadInitialValuesMode.MissingValuesOnly;
        }

        // ESM device types always reload everything, even when the versions match.
        switch(this.TypeInfo.DeviceType)
        {
          case DeviceType.Esm:
          case DeviceType.EsmDome:
          case DeviceType.EsmBox:
          case DeviceType.EsmArrayCamera:

            // Case decoder ESM is already connected and authenticated, request all values.
            // For encoder ESMs, the RCP+ object 0x080a0012, number 0 must be changed to
            // true to connect to the ESM. For decoder ESMs, we only have to wait until
            // it's authenticated, in client.

            loadMode = LoadInitialValuesMode.All;
            break;
        }
      }

      // Every started load replaces m_sid with a new object, so each run has its own identity
      // instance.
      m_sid = new object();

      // Counters and flags are reset before any read is issued. m_waitForAllInitialValuesSend
      // stays true while the reads below are sent and is cleared only after all of them are out.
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

      if(m_onvifDevice != null)
      {
        // The ONVIF device gets the caller's original mode, not the possibly downgraded loadMode.
        m_onvifDevice.LoadInitialValues(mode);
      }

      bool loadAllData = true;

      bool loadRcpPlusData = false;
      // In missing-values mode the full load is skipped only when the cached interface type value
      // holds at least 12 bytes. For example, a cached 8-byte array or no cached value at all
      // keeps loadAllData true.
      if(loadMode == LoadInitialValuesMode.MissingValuesOnly)
      {
        RcpPlusValue hwType = this.GetDeviceValue(HsDeviceInterfaceTypeReadOnly);
        if(hwType != null)
        {
          byte[] t = hwType.GetByteArray(0);

          loadAllData = (t == null || (t.Length < 12));
        }
      }
      else
      {
        //M NEW CAM CODE PROCESSING  071011
        if(m_rcpPlusValues!= null)
        {
          // A full load empties the whole RCP+ value cache under its lock before re-reading.
          lock(m_rcpPlusValues)
          {
            m_rcpPlusValues.Clear();
          }
        }

        // Assume all devices spport NewCamCode 27.10.2014.
        ReadDeviceValue(RCP_Commands.RCP_NEWCAMCODE_REQ);

        ReadDeviceValue(RCP_Commands.RCP_SW_VERSION_REQ);

        // Marks RCP+ replies as pending, which sends the flow to ProcessReceivedInitialValues
        // below.
        loadRcpPlusData = true;
      }

      if(loadAllData)
      {
        ReadDeviceValue(HsDeviceInterfaceTypeReadOnly);
      }

      // Example: missing-values mode with a cached 12-byte interface type leaves both flags false
      // and goes straight to layer 1 without any new read.
      if(!loadAllData && !loadRcpPlusData)
      {
        // All RCP+ and BiCom initial values are already loaded, proceed to layer1.
        this.LoadInitialValuesL1();
      }
      else
      {
        // One or both types of initial values are pending response, check again
        // when done.
        m_waitForAllInitialValuesSend = false;

        ProcessReceivedInitialValues();
      }
    }
    #endregion INITIAL_VALUES


    /// <summary>
    /// Releases this device in order: base cleanup, disconnection, timers, recording objects, then
    /// cached collections. Each collection is cleared before its reference is dropped.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();

      Disconnect();

      if(m_loadInitialValuesTimer != null)

        m_loadInitialValuesTimer.Stop();

      m_loadInitialValuesTimer = null;
      if(m_pingTimer != null)
      {
        m_pingTimer.Stop();
        // Unhooking the handler removes the timer's reference to this device's PingTimerEvent.
        m_pingTimer.Elapsed -= PingTimerEvent;
      }

      if(m_recordingManager != null)
      {
        // The status handler is detached before the recording manager is disposed, so status
        // changes raised from then on no longer reach this device.
        m_recordingManager.actionStatusChanged -= OnRecordingManagerStatusChanged;
        m_recordingManager.Dispose();
      }
      if(m_recordingSettingsDump != null)
      {
        m_recordingSettingsDump.Dispose();
        m_recordingSettingsDump = null;
      }

      if(m_HDRecordProfilesSecondary != null)

        m_HDRecordProfilesSecondary.Clear();

      if(m_HDRecordProfiles != null)

        m_HDRecordProfiles.Clear();

      if(m_HDRecordSchedule != null)

        m_HDRecordSchedule.Clear();

      if(m_HDRecordScheduleSecondary != null)

        m_HDRecordScheduleSecondary.Clear();

      if(m_HDRecordHolidays != null)

        m_HDRecordHolidays.Clear();

      m_HDRecordProfilesSecondary = null;

      m_HDRecordProfiles = null;

      m_HDRecordSchedule = null;

      m_HDRecordScheduleSecondary = null;

      m_HDRecordHolidays = null;
      if(m_confAddRemoteDeviceCollection != null)
      {
        m_confAddRemoteDeviceCollection.Clear();
      }
      if(m_messageSubscriptions != null)
        m_messageSubscriptions.Clear();
      if (m_rcpPlusValues != null)
      {
        // The shared value caches are cleared under their own lock, as LoadInitialValues does, and
        // the callback queues under their SyncRoot.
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
      // The BiCom progress list, command queue and value cache are cleared together under the
      // command-queue lock.
      lock (m_bicomCommandQueue)
      {
        m_bicomProgressList.Clear();
        m_bicomCommandQueue.Clear();
        m_biComValues?.Clear();
      }
      m_cameras?.Clear();

      m_biComDeviceProperties = null;
      m_storageReport =null;
      ConfDeviceCapabilities =null;
      m_pingTimer = null;
      m_clusterGroupSettings = null;
      m_rcpClient = null;
      m_autodetectXmlCollection = null;
      m_biComSubComponentVersion = null;
      XmlDeviceDetails?.Dispose();
      XmlDeviceDetails = null;
      base.Dispose();
    }

    #region STATIC


    /// <summary>
    /// These timers are static, so one read timer and one write timer are shared by all RcppDevice
    /// instances.
    /// </summary>
    private static Timer m_rcpCallbackReadTimer = null;

    private static Timer m_rcpCallbackWriteTimer = null;

    #endregion STATIC

    #region ENUMERATORS

    /// <summary>
    /// RCP+ error codes in hex; the trailing comments give the decimal value of some entries.
    /// </summary>
    public enum RcppErrorCodes : int
    {
      InvalidAuthorizationLevel = 0x00A0,
      ResponseTimeout = 0x0101,
      BadParameter = 0x0102,
      RegistrationFailed = 0x0103,
      InvalidAddress = 0x0104,
      AddressNotFound = 0x0105,
      ExtensionMismatch = 0x0106,
      ConnectionReset = 0x0107,
      ConnectionError = 0x0108,
      WouldBlock = 0x0109,
      CertificateValidationFailed = 0x0110, // 272
      ISessionEnd = 0x0121,
      IApplicationDisconnect = 0x0122,
      IConnectionRelease = 0x0123,
      ISessionTimeout = 0x0124,
      IConnectionSuspend = 0x0125, // 293
      SocketError = 0x0131, // 305
      TPTKMismatch = 0x0132, // 306
      TLSHandshake = 0x0140, // 320
      TLSTemporaryKey = 0x0141, // 321
      TLSNoCommonCipherSpec = 0x0142, // 322
      TLSClientCertificateNotFound = 0x0143, // 323
      TLSInvalidClientCertificate = 0x0144, // 324
    }

    #endregion ENUMERATORS

    #region EVENTS

    public delegate void RcpPlusValueWrittenEvent(IDevice source, string id, ValueOptions vo);
    public delegate void RcpPlusMessageReceivedEvent(
      IDevice device,
      OpCode opCode,
      ushort num,
      object val);

    #endregion EVENTS

    #region FIELDS

    public static string NotConfiguredIP = "192.168.0.1";

    /// <summary>
    /// Process-wide hook tables for before-send and after-send hooks, keyed by opcode. They are
    /// volatile, so every thread sees a newly assigned table.
    /// </summary>
    private static volatile Dictionary<OpCode,IRcppBeforeSendHook> s_rcppCommandBeforeSendHooks = null;
    private static volatile Dictionary<OpCode,IRcppAfterSendHook> s_rcppCommandAfterSendHooks = null;
    /// <summary>
    /// Thread-safe cache holding one image byte array per device type, shared by all instances.
    /// </summary>
    private static ConcurrentDictionary<DeviceType, byte[]> s_deviceImages = new ConcurrentDictionary<DeviceType, byte[]>();

    internal static LoggingType IoErrorLogTypes = LoggingType.RCPP | LoggingType.PROTOCOL;

    #endregion FIELDS
    /// <summary>
    /// Pairs a pending RCP+ request with the task completion source that receives its reply bytes.
    /// </summary>
    internal class RcpRequestState : IDisposable
    {
      public TaskCompletionSource<byte[]> TaskCompletionSource { get; set; }
      public byte[] RequestData { get; set; }

      /// <summary>
      /// Only the request bytes are zeroed, in place; the completion source is left untouched.
      /// </summary>
      public void Dispose()
      {
        if(RequestData!= null)
        {
          Array.Clear(this.RequestData, 0, this.RequestData.Length);
        }
      }
    }

    /// <summary>
    /// A shared zero-length reply, so an empty response needs no new allocation.
    /// </summary>
    private static readonly byte[] EmptyReponse = Array.Empty<byte>();

    /// <summary>
    /// Maps each RCP+ data type to a function that turns a loose value into an output stream for
    /// writing. Scalar types pass the value through CheckBoolString before System.Convert, and Flag
    /// is turned into a boolean, then into 0 or 1. None yields null.
    /// </summary>
    private static Dictionary<RcppDataType, Func<object, RcpOutputStream>> Converters = new Dictionary<RcppDataType, Func<object, RcpOutputStream>>
    {
      {RcppDataType.None, (val) => null},
      { RcppDataType.Flag, (val) =>new RcpOctet(Convert.ToByte(Convert.ToBoolean(CheckBoolString(val))))},
      { RcppDataType.TOctet, val => new RcpOctet(Convert.ToByte(CheckBoolString(val)))},
      { RcppDataType.TWord, val => new RcpUShort(Convert.ToUInt16(CheckBoolString(val)))},
      { RcppDataType.TInt, val => new RcpInt(Convert.ToInt32(CheckBoolString(val)))},
      { RcppDataType.TDWord, val => new RcpULong(Convert.ToUInt32(CheckBoolString(val)))},
      {
          RcppDataType.POctet, val =>
          {
            // Example: "0A1B" is hex of even length and becomes two bytes, while "ABC" has odd
            // length and is sent as its three ASCII bytes. Values that are not strings must be
            // byte arrays or the cast throws; null gives an empty stream.
            byte[] arr = null;
            if(val is string str)
            {
              // possible ASCII HEX STRING
              if(str.IsAsciiHex()
                && str.Length % 2 == 0)
              {
                arr = str.ParseAsciiHexToByteArr();
              }
              else
              {
                arr = Encoding.ASCII.GetBytes(str);
              }
            }
            else
            {
              arr = (byte[]) val;
            }

            var retVal = new RcpOutputStream();
            if(arr != null)
              retVal.write(arr, 0, arr.Length);
            return retVal;
          }
      },
      { RcppDataType.PString, val => new RcpString(val.ToString())},
      {
          RcppDataType.PUnicode, val =>
          {
            // Byte arrays are decoded as Unicode first; any other value is written as its ToString
            // text.
            if(val is byte[] unicodeBytes)
            {
              var unicodeString = UnicodeConverter.ArrayToUnicode(unicodeBytes);
              return new RcpWString(unicodeString);
            }

            return new RcpWString(val.ToString());
          }
      }
    };

    /// <summary>
    /// The descriptive BiCom status strings by error code.
    /// </summary>
    private static Dictionary<BiComError,string> BiComErros
      = new Dictionary<BiComError,string>
      {
          {BiComError.IllegalObjectId, "Illegal object id"},
          {BiComError.IllegalMemberId, "Illegal member id"},
          {BiComError.IllegalOperation, "Illegal operation"},
          {BiComError.OutOfRange, "Out of range"},
          {BiComError.IllegalDataSize, "Illegal data size"},
          {BiComError.NotAllowed, "Not allowed"},
          {BiComError.OsdActive, "OSD active"},
          {BiComError.HardwareErrorGeneral, "Hardware error general"},
          {BiComError.HardwareErrorTimeout, "Hardware timeout error"},
          {BiComError.WriteError, "RcpPlus write error"},
          {BiComError.RepositoryReadFailed, "Repository read failed"},
          {BiComError.RepositoryWriteFailed, "Repository write failed"}
      };


    /// <summary>
    /// The connection error codes are split into this group and OfflineConnectionErrors;
    /// BadParameter and WouldBlock are in neither.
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
        RcppErrorCodes.TLSInvalidClientCertificate,
    };

    private static readonly RcppErrorCodes[] OfflineConnectionErrors = new[]
    {
        RcppErrorCodes.ResponseTimeout,
        RcppErrorCodes.RegistrationFailed,
        RcppErrorCodes.InvalidAddress,
        RcppErrorCodes.AddressNotFound,
        RcppErrorCodes.ConnectionError,
        RcppErrorCodes.SocketError,
    };

    public delegate void RecordingManagerStatusChangedEvent(
      IDevice device,
      Britetec.VidosLite.ConfigManager.RcppTools.RMAction action,
      int recording,
      bool succeeded);
    public delegate void LoadAutodetectXmlResponseEvent(IDevice device, CMEventArgs e);

    /// <summary>
    /// Camera maps to two combined flags, Camera and VCA. Device types not listed here have no
    /// entry.
    /// </summary>
    private static Dictionary<ConfDeviceCapabilities.DeviceTypeEn, DeviceFeature> FeaturesByDeviceType = new Dictionary<ConfDeviceCapabilities.DeviceTypeEn, DeviceFeature>
    {
      { ConfDeviceCapabilities.DeviceTypeEn.Encoder, DeviceFeature.Encoder },
      { ConfDeviceCapabilities.DeviceTypeEn.Decoder, DeviceFeature.Decoder },
      { ConfDeviceCapabilities.DeviceTypeEn.Camera, DeviceFeature.Camera | DeviceFeature.VCA },
      { ConfDeviceCapabilities.DeviceTypeEn.Transcoder, DeviceFeature.Transcoder },
    };

    #region Bicom

    /// <summary>
    /// Holds one queued BiCom write: the object number, the value, and the options used to report
    /// its outcome.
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
        // Stores a back-reference in the options, so vo must not be null or the constructor
        // throws.
        vo.ProtocolManagerTag = this;
      }
    }
    #endregion Bicom

    public delegate void SendcmUnitNameChangedEvent(string urlID, string rcpPlusValue);

    public delegate void SendcmUnitPasswordChangedEvent(
      string urlID,
      ushort numDescr,
      string rcpPlusValue);

    public delegate void SendValueChangedEvent(string urlID, string id, object value);

    public delegate void SendCmUnitIPAddressChangedEvent(string urlID, string newIpAddress);

    public delegate void SendCmCameraNameChangedEvent(
      string urlID,
      ushort numDescr,
      string rcpPlusValue);

    public delegate void SendCmMonitorNameChangedEvent(
      string urlID,
      ushort numDescr,
      string rcpPlusValue);
  }

  /// <summary>
  /// Bundles what a queued RCP+ callback needs: the device, the object, the header and the input
  /// stream.
  /// </summary>
  internal class RcpCallbackItem
  {
    public RcppDevice Device;
    public object Obj;
    public RcpHeader Hdr;
    public RTRcpInputStream Ris;

    public RcpCallbackItem(RcppDevice device, object obj, RcpHeader hdr, RTRcpInputStream ris)
    {
      this.Device = device;
      this.Obj = obj;
      this.Hdr = hdr;
      this.Ris = ris;
    }
  }

  internal class CLock
  { }

  /// <summary>
  /// Exposes TLS details of the device's RCP+ connection. Certificates are fetched lazily from
  /// m_rcpClient and cached once found.
  /// </summary>
  internal class RcpTLS : HttpTLS
  {
    private const int LocalCertificateInfo = 1;
    private const int VersionInfo = 0x8001;

    private RcppDevice Device
    {
      get
      {
        return this.m_device as RcppDevice;
      }
    }

    public override IEnumerable<System.Security.Cryptography.X509Certificates.X509Certificate2> ClientCertificate
    {
      get
      {
        // While the list is empty, every access tries again until the client returns data. With no
        // client, the null result compares false and nothing is fetched.
        if(m_clientCerts.Count == 0)
        {
          byte[] r = null;
          if(this.Device.m_rcpClient?.getInfo(LocalCertificateInfo, ref r) > 0)
          {
            m_clientCerts = new List<System.Security.Cryptography.X509Certificates.X509Certificate2>
            {
                new System.Security.Cryptography.X509Certificates.X509Certificate2( r )
            };
          }
        }

        return m_clientCerts;
      }
    }

    public override IEnumerable<System.Security.Cryptography.X509Certificates.X509Certificate2> ServerCertificate
    {
      get
      {
        // Server certificates are fetched only while the list is empty and a client exists.
        if(m_serverCerts.Count == 0)
        {
          RcpClient c = this.Device.m_rcpClient;
          if(c != null)
            m_serverCerts = c?.GetRemoteCertificates();
        }

        return m_serverCerts;
      }
    }
    public override Version Version
    {
      get
      {
        RcpClient c = this.Device.m_rcpClient;
        if(c != null)
        {
          // Example: 0x0303 gives ((0x0303 - 0x0200) >> 8, 0x03 - 1) = 1.2, and 0x0301 gives 1.0.
          // Exactly 0x0300 gives 3.0, and lower values or a missing client give 0.0.
          int version = c.getInfo(VersionInfo);
          if(version> 0x0300)
            return new Version((version- 0x0200) >> 8, (version & 0xff)- 1);
          else if(version== 0x0300)
            return new Version(3, 0);
        }

        return new Version(0, 0);
      }
    }
    internal RcpTLS(RcppDevice d)
        : base(d, null)
    {
    }
  }

  public static class RcppClientCertificateExtension {
    /// <summary>
    /// Builds certificate objects from the client's remote certificate blobs. A null client or no
    /// data gives an empty list, and any blob that fails to parse is skipped, so the result can be
    /// shorter than the input.
    /// </summary>
    public static List<System.Security.Cryptography.X509Certificates.X509Certificate2> GetRemoteCertificates(this RcpClient client)
    {
      byte[][] data = client?.getRemoteCertificate();
      var retList = new List<System.Security.Cryptography.X509Certificates.X509Certificate2>();
      if(data != null
          && data.Length > 0)
      {
        foreach(var d in data)
        {
          try
          {
            var x509 = new System.Security.Cryptography.X509Certificates.X509Certificate2(d);
            retList.Add(x509);
          }
          catch
          { }
        }
      }

      return retList;
    }

  }
}
