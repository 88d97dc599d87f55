/*
 * Models one camera channel of a networked video device and the capability queries made against
 * such devices. Camera takes most of its identity from the IDevice it is built with, picks a
 * display name from device values or platform rules, and reads per-profile analytics configuration
 * over the device's RCP+ client. Those loads return through a ValueOptions callback that a
 * TaskCompletionSource turns into a Task, and the results are cached in the Vca dictionary under
 * VcaSyncRoot. CommonDeviceCapabilities answers each capability from the RCPP capability block
 * first, then from the device's common capability list, then from a default.
 * DummyCommonDeviceCapabilities is a shared instance that answers every query with zero, false,
 * null or Unknown.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Britetec.RcpPlus;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// One channel of an IDevice, identified by m_id. Per-channel device values are read with that
    /// id as index, and most identity properties forward straight to the device.
    /// </summary>
    public class Camera : ISubDevice, IDeviceBase, IDeviceIdentifiers, IDisposable
    {
        /// <summary>
        /// Stored name. Name returns it only when it is forced, on certain platforms, or when
        /// device value 25 is absent; it starts as empty and is set by the constructor, the Name
        /// setter or CheckAndSendRcpNamePropertyChange.
        /// </summary>
        private string m_name = "";
        /// <summary>
        /// Once ForceDefaultName sets this, Name returns m_name and skips every device lookup.
        /// </summary>
        private bool   m_forcedName;
        private int    m_id;
        private IDevice m_device;
        /// <summary>
        /// Lock object for Vca. It is a separate readonly object because VcaConfigReset replaces
        /// the Vca dictionary, and locking on the dictionary itself would stop guarding the new
        /// instance.
        /// </summary>
        public readonly object VcaSyncRoot = new object();

// Very important.
// You must not iterate thru the collection without using the lock!
        public SortedDictionary<uint, VCAConfigProfile> Vca = new SortedDictionary<uint, VCAConfigProfile> ();
        public ConcurrentQueue<ValueOptions>            VcaLoadQueue;
        /// <summary>
        /// Same storage as the RuleEngine property; VcaConfigReset sets it to null together with
        /// the profile cache.
        /// </summary>
        private VCAConfiguration m_ruleEngine;
        /// <summary>
        /// Cached algorithm name. An empty string means not yet read, so the VCAAlgorithm getter
        /// goes back to the device.
        /// </summary>
        private string           m_vcaAlgorithm = "";
        public  string           VcaProfileNameMap = "";
        public  byte[]           VcaAlarmState;
        public  uint             NumberOfVcaProfiles;
        /// <summary>
        /// Created on first access of Lock and kept for the camera's lifetime.
        /// </summary>
        private ProfileLock      m_lock;
        /// <summary>
        /// While true, the name check and the property change events below return without doing
        /// anything.
        /// </summary>
        protected bool           m_shutdown;

        /// <summary>
        /// Lazily creates a ProfileLock bound to this camera, so the same instance is returned on
        /// every later call.
        /// </summary>
        public ProfileLock Lock
        {
            get
            {
                if (m_lock == null)
                {
                    m_lock = new ProfileLock ( this );
                }

                return m_lock;
            }
        }

        //Enhanced VCA With Floor Mask
        public VCAConfiguration RuleEngine
        {
            get => m_ruleEngine;

            set => m_ruleEngine = value;
        }

        //VCA Configuration
        public string VCAAlgorithm
        {
            // Returns the cached name when there is one. Otherwise it reads device value 2052 at
            // this channel's index, applies the same "viproc" to "motion" rewrite as the setter,
            // caches the result and returns it.
            get
            {
                if (m_vcaAlgorithm != "")
                {
                    return m_vcaAlgorithm;
                }

                // Both lookups read device-wide values; the per-channel entry is picked below with
                // m_id as the index.
                var algoVal   = m_device.GetDeviceValue ( ( ushort )2052 );
                var deviceVal = m_device.GetDeviceValue ( ( ushort )2051 );

                if (algoVal != null)
                {
                    m_vcaAlgorithm = algoVal.GetString ( ( ushort )m_id );

                    if (deviceVal != null)
                    {
                        var value = deviceVal.GetUInt32 ( ( ushort )m_id );

                        // The shift binds tighter than the mask, so this tests bits 8 to 15. For
                        // example a value of 0x0F00 gives (0x0F00 >> 8) & 0xFF = 15, so the
                        // rewrite runs even when the firmware check is false.
                        if ( ( value >> 8 & 0xFF ) == 15 || RcppUtil.IsDeviceFirmwareVersion ( m_device, ">=", 1536 ) )
                        {
                            if (m_vcaAlgorithm == "viproc")
                            {
                                m_vcaAlgorithm = "motion";
                            }
                        }
                    }

                    return m_vcaAlgorithm;
                }

                // Nothing is cached on this path, so the next read queries the device again.
                return "unknow";
            }

            // Stores the value given, then rewrites "viproc" to "motion" under the same
            // bits-or-firmware test the getter uses. If device value 2051 is missing, the value is
            // stored as given.
            set
            {
                var deviceVal = m_device.GetDeviceValue ( ( ushort )2051 );

                m_vcaAlgorithm = value;

                if (deviceVal != null)
                {
                    var v = deviceVal.GetUInt32 ( ( ushort )m_id );

                    if ( ( v >> 8 & 0xFF ) == 15 || RcppUtil.IsDeviceFirmwareVersion ( m_device, ">=", 1536 ) )
                    {
                        if (m_vcaAlgorithm == "viproc")
                        {
                            m_vcaAlgorithm = "motion";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops all cached analytics state under VcaSyncRoot. The cached profile-id read and write
        /// values are removed from the device's RCP+ value store, so they are fetched again on the
        /// next use.
        /// </summary>
        public void VcaConfigReset()
        {
            lock ( VcaSyncRoot )
            {
                Device.RcppDeviceClass.RcpPlusValues.Remove ( RcppDevice.OpCodeConvert ( OpCode.VcaProfileIdRd ) );
                Device.RcppDeviceClass.RcpPlusValues.Remove ( RcppDevice.OpCodeConvert ( OpCode.VcaProfileIdWr ) );
                // A fresh dictionary is assigned, not cleared. Code must read the Vca field again
                // inside the lock, because a reference taken before the reset still points at the
                // old contents.
                Vca            = new SortedDictionary<uint, VCAConfigProfile> ();
                VcaLoadQueue   = null;
                m_ruleEngine   = null;
            }
        }

        /// <summary>
        /// Raised by SendPropertyChangedEvent: propertyChanged once per property, then
        /// propertiesChanged once with the whole array.
        /// </summary>
        public event Action<IDeviceBase, DBProperty>   propertyChanged;
        public event Action<IDeviceBase, DBProperty[]> propertiesChanged;

        /// <summary>
        /// Sets the flag before assigning, so the Name getter returns the stored "Camera {id}" from
        /// then on and ignores any name the device reports.
        /// </summary>
        public void ForceDefaultName ()
        {
            m_forcedName = true;
            Name         = FormattedCameraName ();
        }

        public int ID
        {
            get => m_id;

            set => m_id = value;
        }

        /// <summary>
        /// Order of checks: a forced name; then the stored name for listed platforms; then device
        /// value 25 at this channel's index if a description is set there; then the stored name if
        /// it is non-empty. Anything else falls back to "Camera {id}". The setter only stores the
        /// value and raises no event.
        /// </summary>
        public string Name
        {
            get
            {
                if (m_forcedName)
                {
                    return m_name;
                }

                if (m_device != null)
                {
                    // One platform counts only when the device Type is non-zero; the other three
                    // count whatever the type is. Their names come only from m_name.
                    if ( ( ( ( m_device.Type != 0 ) && ( m_device.TypeInfo.Platform == DTPlatform.DivarAnalog ) ) || m_device.TypeInfo.Platform == DTPlatform.DivarAN3k5k || m_device.TypeInfo.Platform == DTPlatform.DiBos || m_device.TypeInfo.Platform == DTPlatform.Onvif ) )
                    {
                        return m_name;
                    }

                    // If value 25 exists but has no description for this channel, the stored
                    // m_name is ignored and the formatted default is returned.
                    var names = m_device.GetDeviceValue ( ( ushort )25 );

                    if (names != null)
                    {
                        if (names.IsNumDescrSet ( ( ushort )m_id ) == true)
                        {
                            return names.GetString ( ( ushort )m_id );
                        }

                        // For example, with m_id 3 and no description set for index 3, this
                        // returns "Camera 3".
                        return FormattedCameraName ();
                    }

                    // Reached only when the device has no value 25 at all, so a name given to the
                    // constructor or setter is used here.
                    if (m_name.Length > 0)
                    {
                        return m_name;
                    }

                    return FormattedCameraName ();
                }

                return FormattedCameraName ();
            }

            set => m_name = value;
        }

        /// <summary>
        /// Builds the default name from the channel id: id 0 gives "Camera 0". The outer Format
        /// receives the already formatted text as its format string.
        /// </summary>
        private string FormattedCameraName ()
        {
            return string.Format ( string.Format ( "Camera {0}", m_id ) );
        }

        /// <summary>
        /// Null-conditional chain, so a missing device or type info yields an empty string rather
        /// than an exception.
        /// </summary>
        public string ModelName => m_device?.TypeInfo?.Name ?? "";

        public IDevice Device => m_device;

        public bool Shutdown
        {
            get => m_shutdown;
            set => m_shutdown = value;
        }

        public int IconID => ( -1 );

        /// <summary>
        /// This and the forwarding properties below dereference m_device without a check, so they
        /// need a camera built with a non-null device.
        /// </summary>
        public Url URL =>  m_device.URL;

        public string TypeStringOEM => m_device.TypeStringOEM;

        public string CTN
        {
            get => m_device.CTN;
            set => m_device.CTN = value;
        }

        public string MacAddress
        {
            get => m_device.MacAddress;
            set => m_device.MacAddress = value;
        }

        public string SWVersion
        {
            get => m_device.SWVersion;
            set => m_device.SWVersion = value;
        }

        public string HWVersion => m_device.HWVersion;

        public bool StatusAvailable => m_device.StatusAvailable;

        public bool VirtualLine { get; set; }

        /// <summary>
        /// Inherited from IDeviceIdentifiers
        /// </summary>
        public string GUID => ( ( IDeviceIdentifiers )Device ).GUID;

        /// <summary>
        /// True only for a device with RCPP capabilities that report a thermal video source, and
        /// only when this channel's id equals the device's VideoInputCount. Every other case
        /// returns false, including a missing device or missing capabilities.
        /// </summary>
        public bool IsThermalVideo
        {
            get
            {
                if (m_device == null)
                {
                    return false;
                }

                if (m_device.Capabilities == null)
                {
                    return false;
                }

                if ( m_device.Capabilities.TryGetRcpp ( out ConfDeviceCapabilities cap ) == true )
                {
                    if ( ( cap.VideoSourceType == ConfDeviceCapabilities.VideoSourceTypeEn.ThermalVideo ) && ( m_id == m_device.Capabilities.VideoInputCount ) )
                    {
                        return true; // Thermal video has ID beyond live video channels
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Leaves the name empty, so Name falls back to device values or to "Camera {id}".
        /// </summary>
        public Camera ( int id, IDevice device )
        {
            m_id     = id;
            m_device = device;
        }

        /// <summary>
        /// The given name is used by Name only in the cases that read m_name.
        /// </summary>
        public Camera ( int id, string name, IDevice device )
        {
            m_id     = id;
            m_device = device;
            m_name   = name;
        }

        #region Profile

        /// <summary>
        /// Turns the callback-based LoadVCAConfig into a Task. The ValueOptions callback either
        /// faults the task with a generic exception when vo.Error is set, or completes it with the
        /// raw bytes. The task stays pending until that callback runs.
        /// </summary>
        private Task<byte[]> LoadProfile ( uint profile )
        {
            var tcs = new TaskCompletionSource<byte[]> ();
            LoadVCAConfig ( profile, new ValueOptions ( ( id, val, vo ) =>
                                                        {
                                                            if ( vo.Error )
                                                            {
                                                                tcs.SetException ( new Exception ( "Failed to load VCA profile" ) );
                                                                return;
                                                            }

                                                            tcs.SetResult ( (byte[])val );
                                                        }, null ) );
            return tcs.Task;
        }

        /// <summary>
        /// Returns the cached profile when present. Otherwise it loads and parses the profile, and
        /// the parse step adds it to the cache. The result can be null if the reply has no item
        /// 2050.
        /// </summary>
        public async Task<VCAConfigProfile> GetProfileConfig ( uint profile )
        {
            bool found;
            VCAConfigProfile value;

            // Only the lookup is locked; the await below cannot run inside a lock statement. Two
            // concurrent misses for the same profile can therefore both load it, and the second
            // load updates the same dictionary entry.
            lock ( VcaSyncRoot )
            {
                found = Vca.TryGetValue ( profile, out value );
            }

            if ( found == false )
            {
                // ConfigureAwait(false) lets parsing continue on a thread-pool thread. That is why
                // OnVcaConfigLoaded takes VcaSyncRoot itself.
                byte[] data = await LoadProfile ( profile ).ConfigureAwait ( false );
                value = OnVcaConfigLoaded ( data );
            }

            return value;
        }

        /// <summary>
        /// Sends a profile config read for this camera's id. The request payload is a tagged config
        /// for the requested profile that holds item 2050 with four zero bytes. The reply arrives
        /// on the RCP+ client's callback with vo passed back as its state object.
        /// </summary>
        public void LoadVCAConfig ( uint profile, ValueOptions vo )
        {
            var config = new ViprocTaggedConfig ( profile );
            config.AddItem ( 2050, new byte[ 4 ] );
            var outstream = new RcpOutputStream ();
            outstream.write ( config.GetByteArray (), 0, ( int )config.Length () );
            // The state object given as the last argument comes back as obj, so the reply can be
            // routed to the caller's ValueOptions.
            Device.RcppDeviceClass.Client.sendRequest ( 0, OpCode.VcaProfileConfigRd, 0, ( ushort ) ID, outstream, ( obj, hdr, payload ) =>
                                                                                                                   {
                                                                                                                       // Replies whose state is not a ValueOptions are
                                                                                                                       // dropped silently, and no response or error is
                                                                                                                       // sent.
                                                                                                                       if ( ( obj as ValueOptions ) == null )
                                                                                                                       {
                                                                                                                           return;
                                                                                                                       }

                                                                                                                       var options = ( ValueOptions ) obj;

                                                                                                                       // Treated as success only when the reply has payload
                                                                                                                       // bytes and the header action is 1. All remaining
                                                                                                                       // payload bytes are copied and passed on unparsed.
                                                                                                                       if ( ( payload.available () > 0 ) && ( hdr.action == 1 ) )
                                                                                                                       {
                                                                                                                           var data = new byte[ payload.available () ];
                                                                                                                           payload.read ( data, 0, payload.available () );

                                                                                                                           options.SendResponse ( data, null );
                                                                                                                       }

                                                                                                                       else
                                                                                                                       {
                                                                                                                           // The error code is the first payload byte, or 0x90
                                                                                                                           // when the reply is empty.
                                                                                                                           var error = payload.available () <= 0 ? 0x90 : payload.readOctet ();
                                                                                                                           options.SendError ( error, "" );
                                                                                                                       }
                                                                                                                   }, vo );
        }

        /// <summary>
        /// Parses a raw reply into a tagged config and stores item 2050's payload in the Vca entry
        /// keyed by the reply's own ConfigID, creating the entry if needed. The profile object is
        /// returned from inside the lock. Returns null when item 2050 is absent.
        /// </summary>
        private VCAConfigProfile OnVcaConfigLoaded ( byte[] data )
        {
            var config = new ViprocTaggedConfig ( data );

            if (config != null)
            {
                var pconfig = config.GetItem ( 2050 );

                if (pconfig != null)
                {
                    lock ( VcaSyncRoot )
                    {
                        // Entries are reused, so a reload calls Load on the existing
                        // VCAConfigProfile instead of replacing it. References held elsewhere
                        // therefore see the new data.
                        if (Vca.ContainsKey ( config.ConfigID ) == false)
                        {
                            Vca.Add ( config.ConfigID, new VCAConfigProfile () );
                        }

                        Vca[ config.ConfigID ].Load ( pconfig.Payload );
                        return Vca[ config.ConfigID ];
                    }
                }
            }

            return null;
        }

        #endregion

        #region PropertyChanged

        /// <summary>
        /// Takes this channel's string from the given RCP+ value and raises a Name change only when
        /// it differs from the stored name. Repeated identical updates raise nothing.
        /// </summary>
        public void CheckAndSendRcpNamePropertyChange ( RcpPlusValue rcppValue )
        {
            if (m_shutdown)
            {
                return;
            }

            string name = rcppValue.GetString ( ( ushort )m_id );

            if (m_name != name)
            {
                m_name = name;
                SendPropertyChangedEvent ( DBProperty.Name );
            }
        }

        /// <summary>
        /// Does nothing after shutdown. With an empty array no single-property events fire, but
        /// propertiesChanged is still raised with the empty array.
        /// </summary>
        public void SendPropertyChangedEvent ( params DBProperty[] properties )
        {
            if (m_shutdown)
            {
                return;
            }

            foreach ( var prop in properties )
            {
                propertyChanged?.Invoke ( this, prop );
            }

            // The batch event runs after all single-property handlers have run.
            propertiesChanged?.Invoke ( this, properties );
        }
        #endregion

        #region IDISPOSABLE
        public void Dispose ()
        {
        }
        #endregion

        /// <summary>
        /// Forwards to the owning device, so the URL change affects every camera that shares that
        /// device.
        /// </summary>
        public void SetUrl ( IUrl url )
        {
            m_device.SetUrl ( url );
        }

        #region IFastRcpp
        /// <summary>
        /// The device resolves the coder from this channel id and the stream index.
        /// </summary>
        public ushort GetVideoCoderId ( int stream )
        {
            return Device.GetVideoCoderId ( ( ushort )ID, stream );
        }

        #endregion
    }

    /// <summary>
    /// Answers capability queries for one IDevice. Each answer comes from the RCPP
    /// ConfDeviceCapabilities when the device is an RcppDevice that has them, otherwise from the
    /// device's ConfCapabilityList, otherwise from a fixed default.
    /// </summary>
    public class CommonDeviceCapabilities : ICommonDeviceCapabilities, IReflectionAware, IDisposable
    {
        #region ICommonDeviceCapabilities

        /// <summary>
        /// Cleared by Dispose. Members that read it after that have no device to query.
        /// </summary>
        protected IDevice m_device;

        /// <summary>
        /// RCPP input count first, then the common list, then 0 when neither is present.
        /// </summary>
        public virtual int VideoInputCount
        {
            get
            {
                if ( TryGetRcpp( out ConfDeviceCapabilities caps ) )
                {
                    return caps.NbrVideoIn;
                }

                if ( TryGetCommon( out ConfCapabilityList list ) )
                {
                    return list.VideoInputCount;
                }

                return 0;
            }
        }

        /// <summary>
        /// Does not include VirtualLines which are used for Loop through for recording offset
        /// </summary>
        public virtual int VideoInputCountNonVirtual
        {
            // Virtual lines are subtracted only when RCPP capabilities report some and the device
            // has a virtual line configuration. For example, 16 inputs with 4 configured lines
            // gives 12. Without that configuration the full RCPP count is returned.
            get
            {
                if ( TryGetRcpp( out ConfDeviceCapabilities caps ) )
                {
                    // Remove virtual lines which are not used for recording in example DIVAR AN 3.5
                    if ( caps.VirtualLines > 0 )
                    {
                        if ( m_device.ConfVirtualLines != null )
                        {
                            return ( caps.NbrVideoIn - m_device.ConfVirtualLines.LinesCount );
                        }
                    }

                    return caps.NbrVideoIn;
                }

                if ( TryGetCommon( out ConfCapabilityList list ) )
                {
                    return list.VideoInputCount;
                }

                return 0;
            }
        }

        /// <summary>
        /// Read only from the common list; RCPP capabilities are not consulted here.
        /// </summary>
        public virtual int VideoOutputCount
        {
            get
            {
                if ( TryGetCommon( out ConfCapabilityList list ) )
                {
                    return list.VideoOutputCount;
                }

                return 0;
            }
        }

        /// <summary>
        /// Same RCPP-then-common order as VideoInputCount.
        /// </summary>
        public virtual int AudioInputCount
        {
            get
            {
                if ( TryGetRcpp( out ConfDeviceCapabilities caps ) )
                {
                    return caps.NbrAudioIn;
                }

                if ( TryGetCommon( out ConfCapabilityList list ) )
                {
                    return list.AudioInputCount;
                }

                return 0;
            }
        }

        public virtual int AudioOutputCount
        {
            get
            {
                if ( TryGetRcpp( out ConfDeviceCapabilities caps ) )
                {
                    return caps.NbrAudioOut;
                }

                if ( TryGetCommon( out ConfCapabilityList list ) )
                {
                    return list.AudioOutputCount;
                }

                return 0;
            }
        }

        /// <summary>
        /// This and the other audio option flags exist only in RCPP capabilities, so any other
        /// device reports false.
        /// </summary>
        public virtual bool AudioLineIn
        {
            get
            {
                if ( TryGetRcpp( out ConfDeviceCapabilities caps ) )
                {
                    return caps.AudioOptions.LineIn;
                }
                return false;
            }
        }

        public virtual bool AudioLineOut
        {
            get
            {
                if ( TryGetRcpp( out ConfDeviceCapabilities caps ) )
                {
                    return caps.AudioOptions.LineOut;
                }
                return false;
            }
        }

        public virtual bool AudioMic
        {
            get
            {
                if ( TryGetRcpp( out ConfDeviceCapabilities caps ) )
                {
                    return caps.AudioOptions.Microphone;
                }
                return false;
            }
        }

        public virtual bool AudioLoudspeaker
        {
            get
            {
                if ( TryGetRcpp( out ConfDeviceCapabilities caps ) )
                {
                    return caps.AudioOptions.Loudspeaker;
                }
                return false;
            }
        }

        /// <summary>
        /// Digital I/O counts come only from the common list, and are 0 without one.
        /// </summary>
        public virtual int DigitalInputCount
        {
            get
            {
                if ( TryGetCommon( out ConfCapabilityList list ) )
                {
                    return list.DigitalInputCount;
                }

                return 0;
            }
        }

        public virtual int DigitalOutputCount
        {
            get
            {
                if ( TryGetCommon( out ConfCapabilityList list ) )
                {
                    return list.DigitalOutputCount;
                }

                return 0;
            }
        }

        /// <summary>
        /// When RCPP capabilities exist their count is returned, even if it is 0. Only devices
        /// without them fall back to the two device types that report 4.
        /// </summary>
        public virtual int TranscoderCount
        {
            get
            {
                if ( TryGetRcpp( out ConfDeviceCapabilities caps ) )
                {
                    return caps.NbrTranscoder;
                }
                else
                {
                    if ( m_device.Type == DeviceType.VideoJetX20 )
                    {
                        return 4;
                    }

                    if ( m_device.Type == DeviceType.VideoJetX40 )
                    {
                        return 4;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Video and Metadata streams
        /// DIVAR AN 3.1 only has one stream per channel.
        /// STOREM delivers the same bitrates over 2x streams and Audio
        /// Audio runs at 20% of stream->
        ///  -- Therefore removing Audio streams for now and check it on the legacy xml configuration.
        /// </summary>
        public virtual int RecordingStreamCount
        {
            // Order matters: a device without an RCP+ client gives 0 before its type is checked,
            // and one device type is fixed at 1. For the rest, a camera with SWVersionInt below
            // 1040 gives 1 (for example 1030), and everything else gives 2.
            get
            {
                if ( m_device.RcppDeviceClass == null )
                {
                    return 0; // No NVR
                }

                if ( m_device.Type == DeviceType.Divar3100 )
                {
                    return 1; // Divar 3100 => 1
                }

                var info     = m_device.TypeInfo;
                var isCamera = info.FeatureSet.HasFlag ( DeviceFeature.Camera );
                var sw1040   = m_device.SWVersionInt >= 1040;

                if ( isCamera && sw1040 == false )
                {
                    return 1;
                }

                return 2;
            }
        }

        /// <summary>
        /// Maps the RCPP device type when it is one of the five known values. Any other RCPP value
        /// falls through to the feature flags below.
        /// </summary>
        public virtual DeviceCategoryEn DeviceCategory
        {
            get
            {
                if ( TryGetRcpp( out ConfDeviceCapabilities caps ) )
                {
                    switch ( caps.DeviceType )
                    {
                        case ConfDeviceCapabilities.DeviceTypeEn.Camera:
                        {
                            return DeviceCategoryEn.Camera;
                        }
                        case ConfDeviceCapabilities.DeviceTypeEn.Encoder:
                        {
                            return DeviceCategoryEn.Encoder;
                        }
                        case ConfDeviceCapabilities.DeviceTypeEn.Decoder:
                        {
                            return DeviceCategoryEn.Decoder;
                        }
                        case ConfDeviceCapabilities.DeviceTypeEn.Transcoder:
                        {
                            return DeviceCategoryEn.Transcoder;
                        }
                        case ConfDeviceCapabilities.DeviceTypeEn.VRM:
                        {
                            return DeviceCategoryEn.VRM;
                        }
                    }
                }

                // The Camera flag is checked before Decoder, so a type with both flags is reported
                // as Camera.
                if ( m_device.TypeInfo.FeatureSet.HasFlag ( DeviceFeature.Camera ) )
                {
                    return DeviceCategoryEn.Camera;
                }

                if ( m_device.TypeInfo.FeatureSet.HasFlag ( DeviceFeature.Decoder ) )
                {
                    return DeviceCategoryEn.Decoder;
                }

                if ( m_device.IsStorageManagerFamily )
                {
                    return DeviceCategoryEn.VRM;
                }

                // Other is returned only for an RCPP device whose type is zero and that matched
                // none of the checks above. Everything else ends as Unknown.
                if ( TryGetRcpp ( out caps ) )
                {
                    if ( caps.DeviceType == 0 )
                    {
                        return DeviceCategoryEn.Other;
                    }
                }

                return DeviceCategoryEn.Unknown;
            }
        }

        /// <summary>
        /// Falls back to 80 when the device has no XML details.
        /// </summary>
        public virtual ushort HTTPPort
        {
            get => m_device.XmlDeviceDetails != null ? m_device.XmlDeviceDetails.HttpPort : ( ushort )80;
        }

        public virtual ushort HTTPSPort
        {
            // Precedence: the XML HTTPS port when XML details are present and enabled; then, for
            // ONVIF devices, 0 if TLS is 0 and 443 otherwise. Any other device gets 443, including
            // one whose XML details have HTTPS disabled.
            get
            {
                // If we have XmlDeviceDetails for RCPP with https enabled we use them, if not we use the TlsEnable flag returned by ONVIF.
                if ( m_device.XmlDeviceDetails != null && m_device.XmlDeviceDetails.HTTPSPortEnabled )
                {
                    return m_device.XmlDeviceDetails.HttpsPort;
                }

                if (m_device.OnvifDeviceClass != null)
                {
                    if (m_device.OnvifDeviceClass.OnvifDeviceInfo.TLS == 0)
                    {
                        return 0;
                    }

                    return 443;
                }

                return 443;
            }
        }

        /// <summary>
        /// RCPP reports a flag directly; the common list is reduced to true when its port count is
        /// above zero.
        /// </summary>
        public bool SerialPort
        {
            get
            {
                if ( TryGetRcpp( out ConfDeviceCapabilities caps ) )
                {
                    return caps.SerialPort;
                }

                if ( TryGetCommon( out ConfCapabilityList list ) )
                {
                    return list.SerialPortCount > 0;
                }

                return false;
            }
        }

        /// <summary>
        /// Only RCPP capabilities carry this flag; any other device reports false.
        /// </summary>
        public bool IsInForcePwdMode
        {
            get
            {
                if ( TryGetRcpp( out ConfDeviceCapabilities caps ) )
                {
                    return caps.IsInForcePwdMode;
                }

                return false;
            }
        }

        /// <summary>
        /// Succeeds only for an RcppDevice whose BiComDeviceProperties is non-null. The out value
        /// is null whenever this returns false.
        /// </summary>
        public bool TryGetBiCom( out BiComDeviceProperties caps )
        {
            caps = null;

            if ( ( m_device is RcppDevice ) == false )
            {
                return false; // BiCom only on NVRs
            }

            caps = ( m_device as RcppDevice ).BiComDeviceProperties;
            return caps != null;
        }

        /// <summary>
        /// The type test comes first, so devices of any other type return false without reading
        /// their capabilities.
        /// </summary>
        public bool TryGetRcpp ( out ConfDeviceCapabilities caps )
        {
            caps = null;

            if ( ( m_device is RcppDevice ) == false )
            {
                return false; // RCPP only on non security devices
            }

            caps = ( m_device as RcppDevice ).ConfDeviceCapabilities;
            return caps != null;
        }

        /// <summary>
        /// Applies to any device type; it fails only when the device has no capability list.
        /// </summary>
        public bool TryGetCommon( out ConfCapabilityList list )
        {
            list = m_device.DeviceCapability;
            return list != null;
        }

        #endregion

        /// <summary>
        /// Decided only by the common list; RCPP-only devices report false.
        /// </summary>
        public bool IsHD
        {
            get
            {
                if (TryGetCommon(out ConfCapabilityList list))
                {
                    return list.IsHD();
                }

                return false;
            }
        }

        public CommonDeviceCapabilities ( IDevice device )
        {
            m_device = device;
        }

        /// <summary>
        /// Result of DeviceCategory. Unknown is the fallback and Other is kept for an RCPP device
        /// type of zero.
        /// </summary>
        public enum DeviceCategoryEn
        {
            Unknown,
            Other,
            Camera,
            Encoder,
            Decoder,
            Transcoder,
            VRM,
        }

        /// <summary>
        /// Returns, as text, the smallest value of the named capability across all devices, with
        /// flags counted as 1 or 0. For example, input counts 4, 8 and 16 give "4". An empty list
        /// returns int.MaxValue as text.
        /// </summary>
        public static string Get ( ArrayList devices, string property )
        {
            var min = int.MaxValue;

            foreach ( IDevice dev in devices )
            {
                var prop = 0;
                // One device without capabilities ends the whole search with "0", whatever the
                // other devices report.
                if ( dev.Capabilities == null )
                {
                    return "0";
                }

                // An unrecognised property name leaves prop at 0 for every device, so the result
                // is "0".
                switch ( property )
                {
                    case "VideoInputCount":
                        prop = dev.Capabilities.VideoInputCount;
                        break;
                    case "VideoOutputCount":
                        prop = dev.Capabilities.VideoOutputCount;
                        break;
                    case "AudioInputCount":
                        prop = dev.Capabilities.AudioInputCount;
                        break;
                    case "AudioOutputCount":
                        prop = dev.Capabilities.AudioOutputCount;
                        break;
                    case "AudioLineIn":
                        prop = ( ( dev.Capabilities.AudioLineIn == true ) ? 1 : 0 );
                        break;
                    case "AudioLineOut":
                        prop = ( ( dev.Capabilities.AudioLineOut == true ) ? 1 : 0 );
                        break;
                    case "AudioMic":
                        prop = ( ( dev.Capabilities.AudioMic == true ) ? 1 : 0 );
                        break;
                    case "AudioLoudspeaker":
                        prop = ( ( dev.Capabilities.AudioLoudspeaker == true ) ? 1 : 0 );
                        break;
                    case "DigitalInputCount":
                        prop = dev.Capabilities.DigitalInputCount;
                        break;
                    case "DigitalOutputCount":
                        prop = dev.Capabilities.DigitalOutputCount;
                        break;
                    case "HTTPPort":
                        prop = dev.Capabilities.HTTPPort;
                        break;
                    case "HTTPSPort":
                        prop = dev.Capabilities.HTTPSPort;
                        break;
                    case "SerialPort":
                        prop = ( ( dev.Capabilities.SerialPort == true ) ? 1 : 0 );
                        break;
                }

                // Keeps the running minimum, so one device that lacks a feature brings the
                // combined answer down to 0.
                if ( prop < min )
                {
                    min = prop;
                }
            }

            return min.ToString ();
        }

        /// <summary>
        /// Breaks the back-reference to the device so this object does not keep the whole
        /// configuration alive.
        /// </summary>
        public void Dispose()
        {
            // Nuke circular references to avoid to hold the entire configuration.
            m_device = null;
        }
    }

    /// <summary>
    /// As we use the same objects for all device in scanning devicesets,
    /// we added the dummy. Previously we set null -> NRE's (TVI 12638)
    /// </summary>
    public class DummyCommonDeviceCapabilities : ICommonDeviceCapabilities, IReflectionAware
    {
        private static DummyCommonDeviceCapabilities s_instance;

        /// <summary>
        /// Created on first access and shared by every caller. The constructor is private, so this
        /// is the only way to get an instance.
        /// </summary>
        public static DummyCommonDeviceCapabilities Instance
        {
            get
            {
                if ( s_instance == null )
                {
                    s_instance = new DummyCommonDeviceCapabilities ();
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Every count is 0 and every flag false, so code that sums or combines capabilities treats
        /// the device as having none.
        /// </summary>
        public int VideoInputCount => 0;
        public int VideoInputCountNonVirtual => 0;

        public int VideoOutputCount => 0;

        public int AudioInputCount => 0;

        public int AudioOutputCount => 0;

        public bool AudioLineIn => false;

        public bool AudioLineOut => false;

        public bool AudioMic => false;

        public bool AudioLoudspeaker => false;

        public int DigitalInputCount => 0;

        public int DigitalOutputCount => 0;

        public int TranscoderCount => 0;

        public int RecordingStreamCount => 0;

        public CommonDeviceCapabilities.DeviceCategoryEn DeviceCategory => CommonDeviceCapabilities.DeviceCategoryEn.Unknown;

        /// <summary>
        /// Unlike CommonDeviceCapabilities, which falls back to 80 and 443, both ports are reported
        /// as 0 here.
        /// </summary>
        public ushort HTTPPort => 0;

        public ushort HTTPSPort => 0;

        public bool SerialPort => false;

        public bool IsInForcePwdMode => false;

        public bool IsHD => false;

        /// <summary>
        /// Private, so the shared Instance is the only instance.
        /// </summary>
        private DummyCommonDeviceCapabilities ()
        {
        }

        /// <summary>
        /// All three Try methods fail and return null, matching the values reported by the
        /// properties above.
        /// </summary>
        public bool TryGetBiCom ( out BiComDeviceProperties caps )
        {
            caps = null;
            return false;
        }

        public bool TryGetCommon ( out ConfCapabilityList list )
        {
            list = null;
            return false;
        }

        public bool TryGetRcpp ( out ConfDeviceCapabilities caps )
        {
            caps = null;
            return false;
        }
    }
}
