using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Britetec.RcpPlus;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using System.Reflection;
using System.Security;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public interface IDeviceBase : Mivotra.Config.ConfigManager.WebAppsHost.Abstractions.IDeviceIdentifiers, IDisposable
    {
        /// <summary>
        /// let the device shutdown. If value is set to true, the device will be shut down immediately.
        /// </summary>
        bool Shutdown { set; }

        /// <summary>
        /// icon which indicates the type of device, e.g. camera
        /// </summary>
        int IconID { get; }

        Url URL { get; }

        /// <summary>
        /// returns the version of the hard- and software in human readable form
        /// </summary>
        string TypeStringOEM { get; }

        string SWVersion
        {
            get;
            set;
        }

        string HWVersion { get; }

        bool StatusAvailable { get; }


        event Action<IDeviceBase, DBProperty> propertyChanged;
        event Action<IDeviceBase, DBProperty[]> propertiesChanged;

        void SendPropertyChangedEvent(params DBProperty[] properties);


        // update settings when URL has changed
        void SetUrl(IUrl url);
    }


    public interface IDevice : IDeviceBase, Mivotra.Config.ConfigManager.WebAppsHost.Abstractions.IDeviceIdentifiers, IDisposable, Mivotra.Config.ConfigManager.WebAppsHost.Abstractions.IDeviceInterop
    {
        /// <summary>
        /// fired when all initial values are read in from the device
        /// </summary>
        event Device.InitialValuesReceivedEvent initialValuesReceived;

        /// <summary>
        /// fired when one of the device's url's has changed
        /// </summary>
        event Device.URLChangedEvent urlChanged;
        event Device.StatusChangedEvent statusChanged;
        event Device.FirmwareUploadStatusChangedEvent firmwareUploadStatusChanged;

        /// <summary>
        /// Notifies the device about missing RCPP / BiCom values. Used to handle lazy loading.
        /// </summary>
        event Action<IDevice, string> valueMissingInCache;


        string CTN
        {
            get;
            set;
        }

        string MacAddress
        {
            get;
            set;
        }

        /// <summary>
        /// gets or sets the name of the device
        /// </summary>
        string Name { get; set; }

        DeviceClassType DeviceClassType { get; }

        RcppDevice RcppDeviceClass { get; }

        OnvifDevice OnvifDeviceClass { get; }

        bool IsPTZCamera { get; }

        /// <summary>
        /// gets or sets the device type of the device regarding the configuration <see cref="DeviceType"/>
        /// </summary>
        DeviceType Type { get; set; }

        DeviceTypeInfo TypeInfo { get; }
        
        /// <summary>
        /// gets or sets the string that identifies the configuration handling code used by this device
        /// </summary>
        string ProgID { get; set; }

        /// <summary>
        /// checks if the device is a storage manager and has a mass storage device attached
        /// </summary>
        bool HasMassStorage { get; }

        /// <summary>
        /// returns the swversion as comparable unsigned int
        /// </summary>
        uint SWVersionInt { get; }


        string SerialNumber
        {
            get;
            set;
        }


        IAdvHttpClient HttpClient { get; }


        /// <summary>
        /// the url of the HTTP server of the device
        /// </summary>
        string HttpUrl
        {
            get;
        }

        SecureString SecureHttpUrl { get; }
        
        XmlDeviceDetails XmlDeviceDetails { get; set; }

        DeviceStatus Status { get; }

        /// <summary>
        /// indicates if the device is locked by encryption password
        /// </summary>
        bool Locked { get; set; }

        Device.IconIndexSet IconSet { get; }

        TrustLevel TrustLevel { get; }

        IFirmwareUpdate FirmwareUpdate { get; }

        System.Version FirmwareUpdateAvailable { get; }


        int MaxTTL { get; }


        /// <summary>
        /// returns or sets the default read timeout time of a request
        /// </summary>
        int ReadTimeout { get; set; }

        /// <summary>
        /// returns or sets the default write timeout time of a request
        /// </summary>
        int WriteTimeout { get; set; }


        ICommonDeviceCapabilities Capabilities { get; }

        ConfCapabilityList DeviceCapability { get; }

        DisableConditionEnum HdRecordingActive { get; }

        RecordingSettingsDump RecordingSettingsDump { get; }


        /// <summary>
        /// returns or sets recording profiles stored on the device
        /// </summary>
        Hashtable HDRecordProfiles { get; set; }

        /// <summary>
        /// returns or sets recording secondary profiles stored on the device
        /// </summary>
        Hashtable HDRecordProfilesSecondary { get; set; }

        /// <summary>
        /// returns or sets recording schedules stored on the device
        /// </summary>
        Hashtable HDRecordSchedule { get; set; }

        /// <summary>
        /// returns or sets secondary recording schedules stored on the device
        /// </summary>
        Hashtable HDRecordScheduleSecondary { get; set; }

        /// <summary>
        /// returns or sets recording holidays stored on the device
        /// </summary>
        Hashtable HDRecordHolidays { get; set; }


        ConfAddRemoteDeviceCollection ConfAddRemoteDeviceCollection { get; }

        ITLS TLS { get; }


        int ZombieTTL { get; set; }


        void SetMessage(Device.MessageType type, string text);

        /// <summary>
        /// returns or sets the error string
        /// </summary>
        string Error { get; }

        /// <summary>
        /// returns true if an error exists(filled)
        /// </summary>
        bool HasError { get; }

        string Warning { get; }

        ClusterGroupSettings ClusterGroupSettings { get; }

        StorageReport StorageReport { get; }


        SortedList<int, ISubDevice> Camera { get; }

        IEnumerable<KeyValuePair<int, IDevice>> SubDevices { get; }

        int TransmittedCount { get; }

        int ReceivedCount { get; }

        InitialValuesState InitialValuesState { get; }

        RecordingManager RecordingManager { get; }

        bool IsStorageManagerFamily { get; }

        bool IsTranscoder { get; }

        /// <summary>
        /// returns true, if the device represents CBS with BiCom protocol support or a camera that is part of such a control unit
        /// </summary>
        bool IsCBSDevice { get; }


        Func<IDevice, Task> PreConnect { set; }

        int ManagedRecordingInstance { get; set; }

        /// <summary>
        /// Indicates whether this device is a backup server in a multi device backup configuration setup.
        /// </summary>
        bool IsBackupServer { get; set; }

        bool Unconfigured { get; }

        bool OnUrlChangedEventHandlerEnabled { get; set; }

        bool RebootNeeded { get; }

        /// <summary>
        /// Set to true will prevent removing the device from the device manager while the device is not available.
        /// </summary>
        bool KeepDeviceInDeviceManagerWhileUnreachable { get; set; }

        /// <summary>
        /// List of configured virtual lines.
        /// Created in ConfigManager preferences and transfered to Telencipher for forwarding.
        /// </summary>
        ConfVirtualLines ConfVirtualLines { get; }

        bool SupportSubDevices { get; }

        bool SupportLinkedDevice { get; }

        bool LinkedDeviceConnected { get; }

        void Ping(PingProtocolEn protocol = PingProtocolEn.Default, ValueOptions vo = null);

        void SubscribeMessage(IMessageConsumer receiver, OpCode[] opcodes, ISynchronizeInvoke sync);
        void UnSubscribeMessage(IMessageConsumer receiver, OpCode[] opcodes = null);

        void Disconnect();

        void AddClusterGroupSettings(ClusterGroupSettings cgs);

        void WriteDeviceValue(string cmd, object val, ValueOptions vo);

        void WriteDeviceValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo);


        void ReadDeviceValue(string cmd, ValueOptions vo);

        void ReadDeviceValue(string cmd, object val, RcppDataType dataType, ValueOptions vo);

        void ReadDeviceValue(OpCode opCode, ushort numDescr, ValueOptions vo);

        void ReadDeviceValue(OpCode opCode, ushort numDescr, object val, RcppDataType dataType, ValueOptions vo);


        void WriteBiComValue(string cmd, object val, ValueOptions vo);

        void ReadBiComValue(string cmd, ValueOptions vo);

        void ReadBiComValue(string cmd, object val, ByteOrder byteOrder, ValueOptions vo);


        void HttpDownloadStringAsync(DeviceValueRequest valueRequest);


        void RequestAsync(DeviceValueRequest valueRequest);

        void RequestAsync(IEnumerable<DeviceValueRequest> requestList);

        RcpPlusValue GetDeviceValue(ushort tagCode);
        RcpPlusValue GetDeviceValue(OpCode opCode);


        BiComValue GetBiComValue(string opCode);

        string GetHwSwKey();

        void CreateCameras();

        bool TryGetCamera(int id, out ISubDevice subDevice);

        bool TryGetCamera(int id, out Camera camera);

        ushort GetVideoCoderId(ushort videoInput, int streamID);

        string GetSnapshotURL(int videoInput, string quality = "", bool vcd = true); //Using vcd=true, connection between client and VRM server will be MC. vcd=false would be UC

        uint GetVariantIdOrSubmodelType();

        /// <summary>The platform whose firmware files fit the device (FirmwareHelper).</summary>
        FirmwareUpload.FirmwarePlatform GetFirmwarePlatform();


        void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, ISynchronizeInvoke sync = null);


        CMMethodReturnValue PrepareToFirmwareUpload(StartFirmwareUploadArgs args);


        CMMethodReturnValue StartFirmwareUpload(StartFirmwareUploadArgs args);

        void TerminateFirmwareUpload(IFirmwareUpload firmwareUpload);

        void CleanupFirmwareUpload();


        void NotifyDeviceIsOnline(bool start, bool reloadInitialValues = false);

        void SendValueResponse(ValueOptions vo, object val);


        void ResetHardware(bool sendCommand = true);

        void SetHardwareToDefaults();

        void SetHardwareToFactoryDefaults();



        void UpdateCameras(IEnumerable<SCCamera> cameras, int count);

        void UpdateCameras(SortedList<int, ISubDevice> cameras);


        void ResetCapabilities();

        void Reconnect();

        X509Certificate2 GetClientCert();

        Dictionary<Device.MessageType, string> GetMessages();

        void OnValueMissingInCache(string command);
    }

    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public interface IDeviceTypeInfo
    {
        bool IsOEM { get; }
        DeviceType BaseType { get; }
        string ProjectCodeName { get; }
        DeviceType DeviceType { get; }
        string Name { get; }
        DTProtocol Protocol { get; }
        DTPlatform Platform { get; }
        DeviceFeature FeatureSet { get; }
        DeviceClassEn DeviceClass { get; }
        string PlatformVersion { get; }
        string PlatformGuiString { get; }
    }
}
