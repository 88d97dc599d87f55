/*
 * The surface of a system
 * configuration (file, configuration server, cloud) as SystemConfig implements it, the cloud part of
 * it, the kinds of store, connection states and encryptions, and the arguments of its events.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
  /// <summary>
  /// The kind of store behind a configuration. FixedRootSystemConfig reports File.
  /// </summary>
  public enum SCDBType
  {
    File,
    Server,
    CBS
  }

  /// <summary>
  /// ConnectPending lies between the two end states. FixedRootSystemConfig goes straight to
  /// Connected when Connect is called.
  /// </summary>
  public enum SCDBConnectionStatus
  {
    Disconnected,
    ConnectPending,
    Connected
  }

  public enum SCDBEncryption
  {
    None,
    AES,
    Default
  }

  /// <summary>
  /// The part of a configuration that is specific to the cloud service: its company list,
  /// credentials, OAuth2 access and a settable remote ID.
  /// </summary>
  public interface ICloudConfig
  {
    IEnumerable<SystemConfigCBS.CbsCompany> Companies { get; }
    NetworkCredential NetworkCredential { get; }
    IOAuth2 OAuth2 { get; }
    string RemoteID { get; set; }
  }

  /// <summary>
  /// A configuration is addressed by xpath strings through GetValue, SetValue and RemoveValue. Its
  /// contents are also exposed as typed collections for devices, device groups, storages and pools.
  /// </summary>
  public interface ISystemConfig
  {
    event SystemConfig.ConnectionStateChangedEvent connectionStateChanged;
    event SystemConfig.SCDBChangedEvent scDBChanged;
    event SystemConfig.LicenseInfoReadEvent licenseInfoRead;

    SCDBType Type { get; }
    bool IsDBOpen { get; }
    bool IsDBInitialized { get; }
    bool IsConnectingToChildServer { get; }
    SCDBConnectionStatus ConnectionStatus { get; }
    /// <summary>
    /// Exposed so callers can take read or write locks around access to the configuration.
    /// </summary>
    ReaderWriterLockSlim SafetyLock { get; }
    string ID { get; }
    /// <summary>
    /// Write-only: callers can set the shutdown state but cannot read it back through this
    /// interface.
    /// </summary>
    bool Shutdown { set; }
    uint RuntimeID { get; }
    SCDeviceCollection SCDeviceCollection { get; }
    SCDeviceGroupCollection SCDeviceGroupCollection { get; }
    SCStorageCollection SCStorageCollection { get; }
    SCPoolsCollection SCPoolCollection { get; }
    bool IsRootConfig { get; set; }
    IDevice Device { get; }
    string Name { get; }
    string IpAddress { get; }
    bool ReadOnly { get; }
    string User { get; }
    bool IsPasswordProtected { get; }
    VrmLicenseInformation VrmLicenseInformation { get; }
    List<string> ChildServers { get; }
    bool IsBackupServer { get; }
    bool IsStorageManagerFamily { get; }
    int ManagedRecordingInstance { get; }
    bool SupportPools { get; }
    bool SupportDeviceGroups { get; }
    SCDBEncryption Encryption { get; }

    void Connect();
    /// <summary>
    /// The async variant reports its outcome as a DbStatus, while Connect returns nothing.
    /// </summary>
    Task<Britetec.VidosLite.Config.DbStatus> ConnectAsync();
    void Disconnect();
    void Disconnect(bool silent);
    void Dispose();
    void Flush(bool force = false);
    void FetchConfig(bool fetchSubConfigs = false);
    void CheckDatabase(IEnumerable<IDevice> devices = null);
    void CheckOpenChildServer();
    void DisconnectChildServer();
    bool ContainsChildSystemConfig(string srvID);
    /// <summary>
    /// One overload falls back to defVal, the other reports through ok whether the value was read.
    /// </summary>
    string GetValue(string path, string defVal);
    string GetValue(string path, ref bool ok);
    bool SetValue(string path, string val);
    /// <summary>
    /// The oTag overloads take an extra caller object alongside the path and value.
    /// </summary>
    bool SetValue(string path, string val, object oTag);
    bool RemoveValue(string path);
    bool RemoveValue(string path, object oTag);
    /// <summary>
    /// Lets callers turn scDBChanged notifications off and on again around a batch of changes.
    /// </summary>
    void SuspendDbChangedEvent(bool suspend);
    ISystemData GetConfigFileRef();
    void ReadLicenseInformation();
    void SetVrmLicenseInformation(int licensedChannels, int usedChannels);
    SCDevice GetDeviceByUrlID(string urlID);
    SCDevice GetDeviceByMAC(string mac);
    bool MakeBackup();
  }

  /// <summary>
  /// Every constructor chains to the first one, so Success is true unless the four-argument form
  /// passes false. XPath, OTag and CollectionsChanged stay null unless a constructor sets them.
  /// </summary>
  public class SCDBChangedEventArgs : System.EventArgs
  {
    public enum ActionEn
    {
      Changed,
      ChangedByExternal,
      ChangeReply,
      ChangeReplyO,
      CollectiveChanged
    }

    public ActionEn Action { get; }
    public string XPath { get; }
    public bool Success { get; }
    public object OTag { get; }
    public Dictionary<SCNodeType, bool> CollectionsChanged { get; }

    public SCDBChangedEventArgs(ActionEn action)
    {
      Action = action;
      Success = true;
    }

    public SCDBChangedEventArgs(ActionEn action, string xpath)
      : this(action)
    {
      XPath = xpath;
    }

    public SCDBChangedEventArgs(ActionEn action, string xpath, bool success, object oTag)
      : this(action, xpath)
    {
      Success = success;
      OTag = oTag;
    }

    /// <summary>
    /// Sets only CollectionsChanged, so XPath and OTag are null here. The action can be any value,
    /// not only CollectiveChanged.
    /// </summary>
    public SCDBChangedEventArgs(ActionEn action, Dictionary<SCNodeType, bool> collections)
      : this(action)
    {
      CollectionsChanged = collections;
    }
  }

  /// <summary>
  /// RootSystemConfig is filled from systemConfig whatever isRootConfig says. IsRootConfig is the
  /// only field that tells whether that configuration is actually the root.
  /// </summary>
  public class SCConnectEventArgs : System.EventArgs
  {
    public Britetec.VidosLite.Config.DbStatus Status { get; }
    public string Message { get; }
    public ISystemConfig RootSystemConfig { get; }
    public bool IsRootConfig { get; }

    public SCConnectEventArgs(Britetec.VidosLite.Config.DbStatus status, string message, ISystemConfig systemConfig, bool isRootConfig)
    {
      Status = status;
      Message = message;
      RootSystemConfig = systemConfig;
      IsRootConfig = isRootConfig;
    }
  }

  /// <summary>
  /// A mutable pair of values. The parameterless constructor leaves both values at their type
  /// defaults until they are set.
  /// </summary>
  public class GenericContainer2<T1, T2>
  {
    public T1 Value1 { get; set; }
    public T2 Value2 { get; set; }

    public GenericContainer2()
    {
    }

    public GenericContainer2(T1 value1, T2 value2)
    {
      Value1 = value1;
      Value2 = value2;
    }
  }
}
