/*
 * Central static store of the application's settings, addressed by slash-separated config paths.
 * Init registers each path in Items with a default and an optional change handler. The typed
 * getters read the app config through Config, fall back to the registered default, and cache the
 * result in m_cacheByPath once the app config is loaded. SendMessage is how a changed value
 * reaches both the cache and its handler, while the Set methods only touch the cache. The class
 * also builds the SQL connection string, debounces database reconnects, keeps a date-bound
 * expert-mode flag, and probes the registry, WMI and System32 for installed components.
 */
using CommandLine;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.SystemData;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Settings
{
    /// <summary>
    /// Every member is static, and the typed getters call Init on first use, so registration
    /// happens lazily on whichever thread first reads a setting.
    /// </summary>
    public class Settings
    {
        // Redirectors
        private static Dictionary<string, Url> m_redirectVideoSourceURLs;

        // Dialog hotkeys
        public const Keys ConfigEditorDialogKey = Keys.F7;
        /// <summary>
        /// F7 through F12 each open one dialog, so a new dialog hotkey has to avoid this range.
        /// </summary>
        public const Keys AboutDialogKey = Keys.F8;
        public const Keys DeviceInfoKey = Keys.F9;
        public const Keys ControlInfoKey = Keys.F10;
        public const Keys DeviceValueViewerKey = Keys.F11;
        public const Keys ControlObjectBrowserKey = Keys.F12;

        /// <summary>
        /// Holds whatever object callers assign through GuiThreadSynchronizingObject; this class
        /// only stores it and hands it back.
        /// </summary>
        private static ISynchronizeInvoke m_guiThreadSynchronizingObject;

        /// <summary>
        /// Bit flags combined into Restrictions. LockAll (0xFFFF) covers LockVCA, LockPrivacyMasks,
        /// LockOthers (0xFFF0) and the unnamed bits 0x4 and 0x8. SnapshotOnly and NoVideo lie above
        /// the low 16 bits, so LockAll does not include them; LockAll | NoVideo is 0x2FFFF.
        /// </summary>
        [Flags]
        public enum RestrictionFlags
        {
            LockAll = 0xFFFF,

            LockVCA = 1,
            LockPrivacyMasks = 2,
            LockOthers = 0xFFF0,

            SnapshotOnly = 0x10000,
            NoVideo = 0x20000,
        }

        /// <summary>
        /// NotChecked (-1) is the marker that makes LoadMediaFeatureSettings probe. Once the state
        /// moves to NotInstalled or Installed, the probe is not repeated in this process.
        /// </summary>
        public enum MediaFeatureCheckState
        {
            NotChecked = -1,
            NotInstalled = 0,
            Installed = 1
        }
        
        /// <summary>
        /// Starts with no flags. Init reads it from the config and registers its change handler
        /// only in expert mode, so otherwise it stays 0 unless assigned directly.
        /// </summary>
        public static RestrictionFlags Restrictions = 0;

        /// <summary>
        /// These path constants are shared by the Init registrations and the getters, so both sides
        /// hit the same Items and cache entries.
        /// </summary>
        public const string IxdalinRemotePortalURLPath = "/config/ConfigManager/Network/IxdalinRemotePortalURL";
        public const string IxdalinRemotePortalLicensingURLPath = "/config/ConfigManager/Network/IxdalinRemotePortalLicensingURL";
        public const string PackageRepositoryUriPath = "/config/ConfigManager/FirmwareUpload/PackageRepositoryUri";
        /// <summary>
        /// The auth-server getter below compares the configured portal URL with this exact string
        /// to choose between the two identity URLs.
        /// </summary>
        public const string IxdalinRemotePortalDefaultURL = "https://api.remote.portal.example";
        public const string IxdalinRemotePortalLicensingDefaultURL = "https://api.remote.portal.example";
        public const string GarnerexIDDevURL = "https://stage.account.identity.example";
        public const string GarnerexIDProdURL = "https://account.identity.example";

        /// <summary>
        /// Set at the very start of Init, before any registration, so getters called from inside
        /// Init, such as the Restrictions read, do not re-enter Init.
        /// </summary>
        private static bool s_inited = false;

        /// <summary>
        /// Loaded by ReadExpertMode in Init and later changed only in memory or through
        /// SetExpertMode; neither change raises expertModeChanged by itself.
        /// </summary>
        private static bool m_expertMode = false;
        /// <summary>
        /// Filled by GetBVCInstalled during Init. The install location and version stay null when
        /// the uninstall key is missing or its values cannot be read.
        /// </summary>
        private static bool m_bvcInstalled = false;
        private static string m_bvcInstallLocation = null;
        private static string m_bvcVersion = null;
        /// <summary>
        /// Holds the full path of ConfigTool.exe as resolved from the registry in Init, or an empty
        /// string when every lookup came back empty.
        /// </summary>
        private static string m_divarConfigToolExe = null;
        // is for smoke/accsptance testing
        public static bool TestAut = false;

        /// <summary>
        /// Lazily built set behind OnvifFakeOperations. Once built it is never rebuilt, so later
        /// edits to the FakeOperations setting are not seen in this process.
        /// </summary>
        private static HashSet<String> m_onvifFakeOperations = null;
        public static bool OnvifFakeOperationsAvailable = false;

        /// <summary>
        /// Registry of known paths. Each SettingsItemDescription carries the default the typed
        /// getters fall back to and the handlers SendMessage runs; registering a path twice keeps
        /// only the last entry.
        /// </summary>
        public static Dictionary<String, SettingsItemDescription> Items = new();
        /// <summary>
        /// Typed value cache keyed by path. The getters unbox with a fixed type, so a path must
        /// always be read with the getter it was cached with: a cached Boolean read through GetInt
        /// throws InvalidCastException. Writers and the getters' cache lookups take the lock.
        /// </summary>
        private static Dictionary<String, Object> m_cacheByPath = new();

        private static MediaFeatureCheckState mediaFeature = MediaFeatureCheckState.NotChecked;
        
        /// <summary>
        /// Handler shape for expertModeChanged: the config path and the new value exactly as passed
        /// to the change handler.
        /// </summary>
        public delegate void SettingsChangedEvent(String path, Object val);
        public static  event SettingsChangedEvent expertModeChanged;
        

        
        /// <summary>
        /// Resolves the string for path in this order: the cached value when useCache is set and
        /// present, otherwise the app config value. The registered default (empty when the path is
        /// unregistered) is the fallback, and it must be a string because it is cast directly.
        /// </summary>
        static public string GetString(String path,
                                        Boolean getDefaultOnEmpty = false,
                                        Boolean useCache = true)
        {
            if (!s_inited)
            {
                Init();
            }

            Object val;
            // A cache hit is returned as stored, so whether empty-to-default substitution applied
            // depends on the call that first filled the entry.
            lock (m_cacheByPath)
            {
                if (useCache && m_cacheByPath.TryGetValue(path, out val))
                {
                    return (String)val;
                }
            }
            // get not chaches value
            SettingsItemDescription item;
            string defaultInConfigEntry = "";
            if (Items.TryGetValue(path, out item))
            {
                defaultInConfigEntry = (String)item.DefaultValue; // set defaultvalue taken from settings dictionary
            }

            // Config.GetValue already receives the default for a missing entry. The branch below
            // additionally covers an entry that exists but is empty.
            string stringVal = Config.GetValue(Config.ConfigFile.AppConfig, path, defaultInConfigEntry); 

            // Nothing is cached before the app config is loaded, so early reads go to Config every
            // time. getDefaultOnEmpty is also honoured only on this branch, so before loading an
            // empty value is returned as is.
            if (Config.IsAppConfigLoaded == true)
            {
                if (getDefaultOnEmpty && string.IsNullOrEmpty(stringVal)) stringVal = defaultInConfigEntry;// replace empty variables by default value
                // The lock serialises this write with the Set methods and SendMessage. Even with
                // useCache false, the freshly read value replaces any cached entry.
                lock (m_cacheByPath)
                {
                    m_cacheByPath[path] = stringVal;// save in cache
                }
            }
            return stringVal;
        }

        /// <summary>
        /// Follows the same order as GetString, but always consults the cache first and uses a
        /// Boolean default, false when the path is unregistered. A registered default of another
        /// type makes the unboxing cast throw.
        /// </summary>
        static public Boolean GetBool(String path)
        {
            if (!s_inited)
            {
                Init();
            }

            Object val;
            lock (m_cacheByPath)
            {
                if (m_cacheByPath.TryGetValue(path, out val))
                {
                    return (Boolean)val;
                }
            }
            SettingsItemDescription item;
            Boolean defaultInConfigEntry = false;
            if (Items.TryGetValue(path, out item))
            {
                defaultInConfigEntry = (Boolean)item.DefaultValue;
            }

            // Config.GetBoolValue gets defaultInConfigEntry as its fallback, so an unregistered
            // path that is also absent from the app config reads as false.
            Boolean boolVal = Config.GetBoolValue(Config.ConfigFile.AppConfig, path, defaultInConfigEntry);

            if (Config.IsAppConfigLoaded == true)
            {
                lock (m_cacheByPath)
                {
                    m_cacheByPath[path] = boolVal;
                }
            }
            return (boolVal);
        }


        /// <summary>
        /// Integer counterpart of GetBool: cache first, then Config.GetInt32Value with the
        /// registered default, or 0 when the path is unregistered. The registered default must be a
        /// boxed Int32 for the cast to succeed.
        /// </summary>
        static public Int32 GetInt(String path)
        {
            if (!s_inited)
            {
                Init();
            }

            Object val;
            lock (m_cacheByPath)
            {
                if (m_cacheByPath.TryGetValue(path, out val))
                {
                    return (Int32)val;
                }
            }
            SettingsItemDescription item;
            Int32 defaultInConfigEntry = 0;
            if (Items.TryGetValue(path, out item))
            {
                defaultInConfigEntry = (Int32)item.DefaultValue; // set defaultvalue taken from settings dictionary
            }
            Int32 intVal = Config.GetInt32Value(Config.ConfigFile.AppConfig, path, defaultInConfigEntry);


            if (Config.IsAppConfigLoaded == true)
            {
                lock (m_cacheByPath)
                {
                    m_cacheByPath[path] = intVal;
                }
            }
            return (intVal);
        }



        /// <summary>
        /// Reads the value as text through GetString and converts it with GuardedConvert.ToFloat.
        /// The cache entry for such a path therefore holds the string, not the float.
        /// </summary>
        static public float GetFloat(String path)
        {
            if (!s_inited)
            {
                Init();
            }
            return GuardedConvert.ToFloat(GetString(path));
        }

        /// <summary>
        /// Writes only the in-memory cache. The app config file is not changed and no change
        /// handler runs, so the value lasts until the entry is replaced or the process ends;
        /// SendMessage is the route that also notifies handlers.
        /// </summary>
        public static void SetString(String path, String val)
        {
            lock (m_cacheByPath)
            {
                if (m_cacheByPath.ContainsKey(path))
                {
                    m_cacheByPath[path] = (Object)val;
                }
                else
                {
                    m_cacheByPath.Add(path, (Object)val);
                }
            }
        }

        /// <summary>
        /// Cache-only write like SetString. It stores a boxed Boolean that later GetBool calls
        /// unbox, so it must not be used for a path read through GetString or GetInt.
        /// </summary>
        public static void SetBool(String path, Boolean val)
        {
            lock (m_cacheByPath)
            {
                if (m_cacheByPath.ContainsKey(path))
                {
                    m_cacheByPath[path] = (Object)val;
                }
                else
                {
                    m_cacheByPath.Add(path, (Object)val);
                }
            }
        }

        /// <summary>
        /// Cache-only write storing a boxed Int32. The paths it is used for must be read through
        /// GetInt, or the typed unboxing there fails.
        /// </summary>
        public static void SetInt(String path, Int32 val)
        {
            lock (m_cacheByPath)
            {
                if (m_cacheByPath.ContainsKey(path))
                {
                    m_cacheByPath[path] = (Object)val;
                }
                else
                {
                    m_cacheByPath.Add(path, (Object)val);
                }
            }
        }

        /// <summary>
        /// True whenever the uninstall key was found in Init, even if reading its values failed
        /// afterwards.
        /// </summary>
        static public bool BVCInstalled
        {
            get { return m_bvcInstalled; }
        }

        static public string BVCInstallationPath
        {
            get { return m_bvcInstallLocation; }
        }

        static public string BVCVersion
        {
            get { return m_bvcVersion; }
        }

        /// <summary>
        /// Appends \VideoClient.exe to the registry InstallLocation, so a location C:\Apps\VC gives
        /// C:\Apps\VC\VideoClient.exe. It returns null when no location was read.
        /// </summary>
        static public string BVCExe
        {
            get
            {
                if (m_bvcInstallLocation == null)
                {
                    return null;
                }

                return m_bvcInstallLocation + "\\VideoClient.exe";
            }
        }

        static public string DivarConfigToolExe
        {
            get
            { return m_divarConfigToolExe; }
        }

        /// <summary>
        /// Reflects m_expertMode as set in Init or afterwards. It does not re-check the stored key,
        /// which only matches on the day it was written.
        /// </summary>
        public static bool ExpertMode
        {
            get { return m_expertMode; }
        }

        public static bool DbCamNameConjuncted
        {
            get { return GetBool("/config/ConfigManager/Appearance/DbCamNameConjuncted"); }
        }

        /// <summary>
        /// The scan switches below are cached GetBool reads; their defaults come from the Add calls
        /// in Init.
        /// </summary>
        public static bool ContinuousNetworkScan
        {
            get { return GetBool("/config/ConfigManager/NetworkScan/RunContinuous"); }
        }

        public static bool NetworkScanRcpp
        {
            get { return GetBool("/config/ConfigManager/NetworkScan/RcppNsEnabled"); }
        }

        public static bool NetworkScanESeries
        {
            get { return GetBool("/config/ConfigManager/NetworkScan/ESeriesNsEnabled"); }
        }

        public static bool NetworkScanDivarAN3k5
        {
            get { return GetBool("/config/ConfigManager/NetworkScan/DivarAN3k5kNsEnabled"); }
        }

        public static bool NetworkScanONVIF
        {
            get { return GetBool("/config/ConfigManager/NetworkScan/ONVIFNsEnabled"); }
        }
        public static bool ONVIFNsEnabledDetectBoshDevices
        {
            get { return GetBool("/config/ConfigManager/NetworkScan/ONVIFNsEnabledDetectBoshDevices"); }
        }

        public static bool NetworkScanPhotonFlow
        {
            get { return GetBool("/config/ConfigManager/NetworkScan/VsdkNsEnabled"); }
        }

        /// <summary>
        /// This and the next two getters return false without reading any setting, so the matching
        /// VsdkNsEnabled entries registered in Init do not affect them.
        /// </summary>
        public static bool NetworkScanPhotonFlowNsEnabledDivar600
        {
            get { return false; }
        }

        public static bool NetworkScanPhotonFlowNsEnabledDivar700
        {
            get { return false; }
        }

        public static bool NetworkScanPhotonFlowNsEnabledDiBos
        {
            get { return false; }
        }

        public static bool NetworkScanPhotonFlowNsEnabledONVIF
        {
            get { return GetBool("/config/ConfigManager/NetworkScan/VsdkNsEnabledONVIF"); }
        }

        public static bool NetworkScanAutodetectXmlDevice
        {
            get { return GetBool("/config/ConfigManager/NetworkScan/AutodetectXmlDevice"); }
        }

        /// <summary>
        /// Bypasses the cache (useCache false), so a relay host edited in the app config is seen on
        /// the next read; the fresh value still replaces the cached entry. A null from Config is
        /// turned into an empty string.
        /// </summary>
        public static string NetworkScanRcpRelayHost
        {
            get
            {
                string val = GetString("/config/ConfigManager/NetworkScan/RcpRelayHost", false, false);
                if (val == null) val = string.Empty;
                return val;
            }
        }

        public static string NetworkScanAutodetectXmlDeviceURL
        {
            get { return GetString("/config/ConfigManager/NetworkScan/AutodetectXmlDeviceURL"); }
        }
        /// The value containing the URL of the remote portal.
        public static string IxdalinRemotePortalURL
        {
            get { return GetString(IxdalinRemotePortalURLPath, true); }
        }

        public static string IxdalinRemotePortalLicensingURL
        {
            get { return GetString(IxdalinRemotePortalLicensingURLPath, true); }
        }

        /// <summary>
        /// Picks the production identity URL only when the configured portal URL equals the default
        /// exactly. Any other value, even one differing only by a trailing slash or letter case,
        /// selects the stage URL. An empty setting is first replaced by the registered default, so
        /// it maps to production.
        /// </summary>
        public static string IxdalinRemotePortalAuthServer
        {
            get
            {
                return GetString(IxdalinRemotePortalURLPath, true) == IxdalinRemotePortalDefaultURL ? GarnerexIDProdURL : GarnerexIDDevURL;
            }
        }

        public static Uri PackageRepositoryUri
        {
            get
            {
                string value = GetString(PackageRepositoryUriPath, true);

                if (string.IsNullOrWhiteSpace(value))
                {
	                return null;
                }

                if (Uri.TryCreate(value, UriKind.Absolute, out var uri))
                {
	                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
	                {
		                return uri;
	                }
                }
            
                CmLog.Log(LoggingCategory.Error, $"Invalid PackageRepositoryUri: {value}.");
                return null;
            }
        }

        /////////////////////////////////////
        // Advanced settings General
        /////////////////////////////////////

        public static bool DBCreateDeviceGUID
        {
            get { return GetBool("/config/ConfigManager/Advanced/Database/CreateDeviceGUID"); }
        }

        public static bool UserManagement
        {
            get { return GetBool("/config/userManagement"); }
        }

        public static bool ConfigServiceEnabled
        {
            get { return GetBool("/config/ConfigManager/Appearance/ConfigServiceEnabled"); }
        }

        public static bool DBUpdateIpAddress
        {
            get { return GetBool("/config/ConfigManager/Advanced/DatabaseUpdate/UpdateIpAddress"); }
        }

        public static bool SuspendDevSysMonitor
        {
            get { return GetBool("/config/ConfigManager/Advanced/DevSysMonitor/Suspend"); }
        }

        public static bool OnvifDisableSetOperations
        {
            get { return GetBool("/config/ConfigManager/Advanced/onvif/DisableSetOperations"); }
        }

        public static bool OnvifEventsEnabled
        {
            get { return GetBool("/config/ConfigManager/Advanced/onvif/EventsEnabled"); }
        }

        public static int OnvifPullMessagesTimeout
        {
            get { return GetInt("/config/ConfigManager/Advanced/onvif/PullMessagesTimeout"); }
        }

        public static int OnvifPullMessagesLimit
        {
            get { return GetInt("/config/ConfigManager/Advanced/onvif/PullMessagesLimit"); }
        }

        /// <summary>
        /// The stored integer is cast straight to SMServiceVersionEn without a range check, so an
        /// undefined number yields an enum value that has no name.
        /// </summary>
        public static SMServiceVersionEn OnvifServiceVersionMedia
        {
            get { return (SMServiceVersionEn)GetInt("/config/ConfigManager/Advanced/onvif/ServiceVersionMedia"); }
        }

        public static bool OnvifAnTransformationEnabled
        {
            get { return GetBool("/config/ConfigManager/Advanced/onvif/AnTransformationEnabled"); }
        }

        public static bool NetAppSANtricityEnabled
        {
            get { return GetBool("/config/ConfigManager/Advanced/NetAppSANtricityEnabled"); }
        }

        /// <summary>
        /// Builds a new Transform on every read, so a caller may modify the returned object without
        /// affecting the settings or other callers.
        /// </summary>
        public static OnvifSettingsAnalytics.Transform OnvifAnTransformation
        {
            get
            {
                OnvifSettingsAnalytics.Transform transform = new OnvifSettingsAnalytics.Transform();
                transform.Translate.X = GetFloat("/config/ConfigManager/Advanced/onvif/AnTransformationTranslateX");
                transform.Translate.Y = GetFloat("/config/ConfigManager/Advanced/onvif/AnTransformationTranslateY");
                transform.Scale.X = GetFloat("/config/ConfigManager/Advanced/onvif/AnTransformationScaleX");
                transform.Scale.Y = GetFloat("/config/ConfigManager/Advanced/onvif/AnTransformationScaleY");
                return transform;
            }
        }

        public static string OnvifFakeOperationsPath
        {
            get { return GetString("/config/ConfigManager/Advanced/onvif/FakeOperationsPath"); }
        }

        /// <summary>
        /// Splits the FakeOperations setting on '|' into a set, skipping empty parts and
        /// duplicates. For example, "GetProfiles||SetImaging|GetProfiles" yields {GetProfiles,
        /// SetImaging}.
        /// </summary>
        public static HashSet<String> OnvifFakeOperations
        {
            get
            {
                if (m_onvifFakeOperations == null)
                {
                    m_onvifFakeOperations = new HashSet<String>();

                    String val = GetString("/config/ConfigManager/Advanced/onvif/FakeOperations");
                    if (String.IsNullOrEmpty(val) == false)
                    {
                        foreach (String operation in val.Split("|".ToCharArray()))
                        {
                            if (!String.IsNullOrEmpty(operation) && !m_onvifFakeOperations.Contains(operation))
                            {
                                m_onvifFakeOperations.Add(operation);
                            }
                        }
                    }
                }

                return m_onvifFakeOperations;
            }
        }


        /////////////////////////////////////
        // New GUI: dialog Settings
        /////////////////////////////////////
        public static bool DeviceInfoDialogTopMost
        {
            get { return GetBool("/config/ConfigManager/DeviceInfoDialog/TopMost"); }
        }

        /// <summary>
        /// The stored integer is cast to FormStartPosition unchecked; Init registers
        /// WindowsDefaultLocation as its default.
        /// </summary>
        public static FormStartPosition DeviceInfoDialogStartPosition
        {
            get { return (FormStartPosition)GetInt("/config/ConfigManager/DeviceInfoDialog/StartPosition"); }
        }

        public static bool LiveVideoDialogTopMost
        {
            get { return GetBool("/config/ConfigManager/LiveVideoDialog/TopMost"); }
        }

        public static string CameraControlDialogStartPosition
        {
            get { return GetString("/config/ConfigManager/CameraControlDialog/StartPosition"); }
        }
        /// <summary>
        /// Probes at most once per process, returning at once when mediaFeature is no longer
        /// NotChecked. WMI is tried first. The registry and DLL fallback runs whenever WMI did not
        /// report the feature, including when WMI threw.
        /// </summary>
        public static void LoadMediaFeatureSettings()
        {
            if (mediaFeature != MediaFeatureCheckState.NotChecked)
            {
                return;
            }
            try
            {
                // Set before the query so that any failure below leaves NotInstalled. That both
                // marks the probe as done and sends control to the fallback.
                mediaFeature = MediaFeatureCheckState.NotInstalled;
                
                // First attempt: Try WMI query for Win32_OptionalFeature
                using (var searcher = new ManagementClass("Win32_OptionalFeature"))
                using (var instances = searcher.GetInstances())
                {
                    // Each instance is disposed by the inner using. A failure reading one instance
                    // is logged, and the loop moves on to the next one.
                    foreach (ManagementObject instance in instances)
                    {
                        try
                        {
                            using (instance)
                            {
                                var nameProperty = instance.Properties["Name"];
                                // The feature name must match exactly and case-sensitively. The
                                // break stops the enumeration at the first hit.
                                if (nameProperty?.Value != null && 
                                    nameProperty.Value.ToString() == "MediaPlayback" &&
                                    Convert.ToInt32(instance["InstallState"]) == 1)
                                {
                                    mediaFeature = MediaFeatureCheckState.Installed;
                                    break;
                                }
                            }
                        }
                        catch (Exception propEx)
                        {
                            Logger.Log("Settings->MediaFeatureInstalled", 
                                $"Error reading ManagementObject property: {propEx.Message}");
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException authEx)
            {
                // Every WMI failure is logged and swallowed here, so the fallback below still runs
                // and nothing propagates to the caller.
                Logger.Log(LoggingType.Error, "Settings->MediaFeatureInstalled",
                    $"Access denied to WMI (Win32_OptionalFeature): {authEx.Message}");
            }
            catch (System.Management.ManagementException mgmtEx)
            {
                Logger.Log(LoggingType.Error, "Settings->MediaFeatureInstalled",
                    $"WMI error checking Win32_OptionalFeature: ErrorCode={mgmtEx.ErrorCode}, {mgmtEx.Message}");
            }
            catch (COMException comEx)
            {
                Logger.Log(LoggingType.Error, "Settings->MediaFeatureInstalled",
                    $"COM error accessing WMI: HRESULT=0x{comEx.HResult:X8}, {comEx.Message}");
            }
            catch (Exception ex)
            {
                Logger.Log(LoggingType.Error, "Settings->MediaFeatureInstalled",
                    $"Unexpected error checking media feature: {ex.GetType().Name}: {ex.Message}");
            }
            
            // Fallback check: Registry-based detection (more reliable on some systems)
            if (mediaFeature == MediaFeatureCheckState.NotInstalled)
            {
                // Only a WMI miss or failure reaches the fallback, and its answer is final either
                // way.
                mediaFeature = MediaFeatureState();
            }
        }
        
        /// <summary>
        /// Fallback method to check media feature via registry and system files
        /// </summary>
        private static MediaFeatureCheckState MediaFeatureState()
        {
            // Check multiple registry locations (user and machine level)
            string[] registryKeys = new[]
            {
                @"SOFTWARE\Microsoft\MediaPlayer\Preferences",
                @"SOFTWARE\Microsoft\MediaPlayer\Setup",
                @"SOFTWARE\Wow6432Node\Microsoft\MediaPlayer\Setup"
            };

            // Each key path is tried in HKLM and, only if it is absent there, in HKCU; the first
            // key that opens means Installed. Errors such as denied access are ignored, and the
            // next path is tried.
            foreach (var keyPath in registryKeys)
            {
                try
                {
                    using var key = Registry.LocalMachine.OpenSubKey(keyPath) 
                                 ?? Registry.CurrentUser.OpenSubKey(keyPath);
                    if (key != null)
                    {
                        Logger.Log("Settings->LoadMediaFeatureSettings", 
                            $"Found Media Player registry key at: {keyPath}");
                        return MediaFeatureCheckState.Installed;
                    }
                }
                catch { }
            }
            
            // Secondary check: Windows Media Player DLLs in System32
            var system32 = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // The DLLs are checked only when no registry key was found. Three of the four files
            // suffice: with mf.dll missing, found is 3 and the result is Installed; with two files
            // missing it is NotInstalled.
            var mediaDlls = new[] { "mfplat.dll", "mf.dll", "wmvcore.dll", "mfreadwrite.dll" };
            
            int found = mediaDlls.Count(dll => 
                System.IO.File.Exists(System.IO.Path.Combine(system32, dll)));
            
            if (found >= 3) // Most media DLLs present
            {
                Logger.Log("Settings->MediaFeatureState", 
                    $"Found {found}/4 media DLLs in System32");
                return MediaFeatureCheckState.Installed;
            }
            
            return MediaFeatureCheckState.NotInstalled;
        }
        
        /// <summary>
        /// Runs the probe on first use and reports true only for Installed, so NotInstalled and a
        /// failed probe both give false.
        /// </summary>
        public static bool MediaFeatureInstaled()
        {
            if (mediaFeature == MediaFeatureCheckState.NotChecked)
            {
                LoadMediaFeatureSettings();
            }
            return mediaFeature == MediaFeatureCheckState.Installed;
        }

        /// <summary>
        /// Checks HKLM only, in the listed order, and returns true at the first key whose pv value,
        /// or else DisplayVersion value, is non-empty. A key without either value does not count.
        /// Any exception ends the whole search with false, so later paths are not tried.
        /// </summary>
        public static bool WebView2RuntimeInstalled()
        {
            try
            {
                // Check registry entries for WebView2 Runtime installation
                // Edge WebView2 GUID: {F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}
                string[] registryPaths = new[]
                {
                    @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}",
                    @"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}",
                    @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\Microsoft EdgeWebView",
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Microsoft EdgeWebView"
                };

                foreach (var regPath in registryPaths)
                {
                    using var key = Registry.LocalMachine.OpenSubKey(regPath);
                    if (key != null)
                    {
                        string version = key.GetValue("pv") as string ?? key.GetValue("DisplayVersion") as string;
                        if (!string.IsNullOrEmpty(version))
                        {
                            Logger.Log("Settings->CheckWebView2RegistryEntries", $"Found WebView2 version: {version} at {regPath}");
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Log("Settings->CheckWebView2RegistryEntries", $"Registry check failed: {ex.Message}");
                return false;
            }
        }
        /// <summary>
        /// Without the media feature the getter returns JPEG whatever the setting holds. The setter
        /// writes only the cache, so the chosen encoder is not persisted to the app config and
        /// still yields to JPEG on reads without the media feature.
        /// </summary>
        public static MonitorEncoder MonitorEncoder
        {
            get
            {
                //MF feature not installed, use JPEG
                if (!MediaFeatureInstaled())
                    return MonitorEncoder.JPEG;

                return (MonitorEncoder)GetInt("/config/ConfigManager/Video/MonitorEncoder");
            }
            set { SetInt("/config/ConfigManager/Video/MonitorEncoder", (int)value); }
        }

        /// <summary>
        /// Init registers -1 as the default. Like the encoder setter, this setter only updates the
        /// cache.
        /// </summary>
        public static Int32 MonitorEncoderStream
        {
            get { return GetInt("/config/ConfigManager/Video/MonitorDefaultStream"); }
            set { SetInt("/config/ConfigManager/Video/MonitorDefaultStream", value); }
        }

        public static string MonitorOnvifProtocolMedia1
        {
            get { return GetString("/config/ConfigManager/Video/MonitorOnvifProtocolMedia1"); }
        }

        public static string MonitorOnvifProtocolMedia2
        {
            get { return GetString("/config/ConfigManager/Video/MonitorOnvifProtocolMedia2"); }
        }

        public static bool EnableAudio
        {
            get { return GetBool("/config/ConfigManager/Video/EnableAudio"); }
        }

        public static bool RenderVCD
        {
            get { return GetBool("/config/ConfigManager/Video/RenderVCD"); }
        }

        public static ISynchronizeInvoke GuiThreadSynchronizingObject
        {
            get { return m_guiThreadSynchronizingObject; }
            set { m_guiThreadSynchronizingObject = value; }
        }

        /// <summary>
        /// Values below 1000 are treated as seconds and scaled to milliseconds. A stored 30 returns
        /// 30000 and 1500 returns 1500 unchanged, while 0 stays 0 and negative numbers are scaled
        /// as well.
        /// </summary>
        public static Int32 HttpTimeout
        {
            get
            {
                int timeout = GetInt("/config/ConfigManager/Advanced/onvif/HttpTimeout");
                if (timeout < 1000)
                {
                    timeout *= 1000;
                }

                return timeout;
            }
        }

        public static bool CustomDeviceConfigFilesEnabled
        {
            get { return GetBool("/config/ConfigManager/General/CustomDeviceConfigFilesEnabled"); }
        }

        public static string CustomDeviceConfigFiles
        {
            get { return GetString("/config/ConfigManager/General/CustomDeviceConfigFiles"); }
        }

        public static int WebBrowser
        {
            get { return GetInt("/config/ConfigManager/General/WebBrowser"); }
        }

        public static bool TesterMode { get; private set; } = false; // for standalone testing

        public static bool ShowChildNodesOnMatch
        {
            get { return GetBool("/config/ConfigManager/TreeFilter/ShowChildNodesOnMatch"); }
        }


        public static bool ForceCheckAppUpdateOnDevelBuild
        {
            get { return GetBool("/config/ConfigManager/OnlineUpdate/ForceCheckAppUpdateOnDevelBuild"); }
        }

        public static bool CheckAppUpdate
        {
            get { return GetBool("/config/ConfigManager/OnlineUpdate/CheckUpdate"); }
        }

        public static string OnlineUpdateServerUrl
        {
            get { return GetString("/config/ConfigManager/OnlineUpdate/ServerUrl"); }
        }


        /// <summary>
        /// Built once on first read and returned unchanged afterwards. With RedirectVideoSource off
        /// the result is an empty dictionary; otherwise each pair from
        /// ValueMapCreator.ParseValueMap becomes a Url. Callers get the shared instance, so
        /// modifying it changes what every later reader sees.
        /// </summary>
        public static Dictionary<String, Url> RedirectVideoSourceURLs
        {
            get
            {
                if (m_redirectVideoSourceURLs == null)
                {
                    m_redirectVideoSourceURLs = new Dictionary<String, Url>();
                    if (GetBool("/config/ConfigManager/Video/RedirectVideoSource"))
                    {
                        Dictionary<String, String> urls = ValueMapCreator.ParseValueMap(GetString("/config/ConfigManager/Video/RedirectVideoSourceURLs"));
                        if (urls.Count > 0)
                        {
                            foreach (KeyValuePair<String, String> pair in urls)
                            {
                                m_redirectVideoSourceURLs.Add(pair.Key, new Url(pair.Value));
                            }
                        }
                    }
                }

                return m_redirectVideoSourceURLs;
            }
        }

        public static bool EnableRcppCmdEmulator
        {
            get { return GetBool("/config/ConfigManager/Advanced/EnableRcppCmdEmulator"); }
        }

        public static bool Oauth2CheckClipboardForAuthCode
        {
            get { return GetBool("/config/ConfigManager/Advanced/OAuth2/CheckClipboardForAuthCode"); }
        }

        public static bool Oauth2CloseAuthCodeDialogOnClipboardEvent
        {
            get { return GetBool("/config/ConfigManager/Advanced/OAuth2/CloseAuthCodeDialogOnClipboardEvent"); }
        }

        public static bool AutoLoginToCBS
        {
            get { return GetBool("/config/ConfigManager/General/AutoLoginToCBS"); }
        }


        public static bool AutoSave
        {
            get { return GetBool("/config/ConfigManager/General/AutoSave"); }
        }

        /// <summary>Gets or sets lastly selected user name on the login dialog</summary>
        public static string LastSelectedCBSUser
        {
            get { return GetString("/config/ConfigManager/General/LastSelectedCBSUser"); }
            set
            {
                // Updates the cache and also writes the app config, so unlike the video setters
                // this choice persists. Neither write runs a change handler.
                SetString("/config/ConfigManager/General/LastSelectedCBSUser", value);
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/LastSelectedCBSUser",
                    value);
            }
        }

        /// <summary>Gets or sets lastly selected user name on the login dialog of licensing</summary>
        public static string LastSelectedCBSLicenseUser
        {
            get { return GetString("/config/ConfigManager/General/LastSelectedCBSLicenseUser"); }
            set
            {
                SetString("/config/ConfigManager/General/LastSelectedCBSLicenseUser", value);
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/LastSelectedCBSLicenseUser",
                    value);
            }
        }

        public static bool ShowLicenseAgreementDialog
        {
            get { return GetBool("/config/ConfigManager/General/ShowLicenseAgreementDialog"); }
            set
            {
                // Persisted as the text from bool.ToString, that is "True" or "False", after the
                // cache has been updated.
                SetBool("/config/ConfigManager/General/ShowLicenseAgreementDialog", value);
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/ShowLicenseAgreementDialog",
                    value.ToString());
            }
        }

        public static int UseHttpClientType
        {
            get { return GetInt("/config/ConfigManager/Advanced/UseHttpClientType"); }
        }

        /// <summary>
        /// Wraps the column secret as a new SecureString on every read. The plain text still passes
        /// through the string cache first and is substituted by the registered empty default when
        /// missing.
        /// </summary>
        public static SecureString DatabaseColumnPassword
        {
            get { return SecureStringTools.SecureString(GetString(DbColumnSecret, true), false); }
        }
        /// <summary>
        /// Init registers 10 as the default. OnDbDetectChanges hands the value to the SQL Server
        /// configuration as seconds.
        /// </summary>
        public static int DatabaseChangesCheckInterval
        {
            get { return GetInt(DBDetectChanges); }
        }

        //******* Database access
        // stored in app config. these configs will be read synchronously to avoid needful sequence execution
        //
        private enum DbConfigType
        { 
            /// <summary>
            /// Stored as dbConfigType: 0 builds the string from the individual fields, and 1 uses
            /// the stored connection string as is.
            /// </summary>
            Parmaeters, // parameters (user name, password) set by manually
            ConenctString, // Configured by connectring string
        }
        private enum DbAuthMode
        {
            /// <summary>
            /// Stored as dbAuthType: 0 uses Windows integrated security, and 1 uses the SQL login
            /// and password fields.
            /// </summary>
            WindowsAuth,
            SqlPass,
        }
        private enum DbEncryptionMode
        { 
            /// <summary>
            /// Stored as dbEncryption with registered default 2, which encrypts and validates the
            /// server certificate. 1 encrypts but trusts any certificate, and 0 disables
            /// encryption.
            /// </summary>
            None,
            WithoutCertCheck,
            WithCertCheck
        }

        /// <summary>
        /// Public, unlike the other database keys, and its string instance also serves as the lock
        /// object in OnDBPropertyChange.
        /// </summary>
        public static readonly string DbMode = "/config/directories/dbMode";
        private const string DBConfigType = "/config/directories/dbConfigType";
        private const string DBConnctString = "/config/directories/dbConnectionString";
        private const string DbDatabase = "/config/directories/dbDatabase";
        private const string DbServerName = "/config/directories/dbServerName";
        private const string DbAuth = "/config/directories/dbAuthType";
        private const string DbLogin = "/config/directories/dbLogin";
        private const string DbPass = "/config/directories/dbPassword";
        private const string DbEncryption = "/config/directories/dbEncryption";
        // advanced stored in db if database is not sqlfile
        private const string DbColumnSecret = "/config/directories/dbColumnPassword";
        private const string DBDetectChanges = "/config/directories/dbDetectChanges";

        public static bool LicensingDoNotAskMeAgain
        {
            get { return GetBool("/config/ConfigManager/Licensing/DoNotAskMeAgain"); }
            set
            {
                // Updates the cache and persists the Boolean to the app config; no change handler
                // runs.
                SetBool("/config/ConfigManager/Licensing/DoNotAskMeAgain", value);
                Config.SetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Licensing/DoNotAskMeAgain",
                    value);
            }
        }

        /// <summary>
        /// Read straight from HKCU on every call, bypassing the settings cache and the
        /// Telemetry/Enabled item registered in Init. A missing value defaults to "1". Only "1" or
        /// "true" in any letter case count as enabled, so "0", "yes" or "on" disable it.
        /// </summary>
        public static bool TelemetryEnabled
        {
            get
            {
                // NOTE: registry retrieval is because the option is private and not exposed via options panel
                // but is exposed to the admin to do what they need once the installer is handed off
                // This 'flag' will be read after Installation or after a software update where they all live
                // In HKCU, this will be per cm user, this key is not installer wide {for now}
                var regEntry =
                    RegistryAccess.GetValue(@"winreg:HKEY_CURRENT_USER\Software\MIVOTRA\ConfigurationManager\TelemetryEnabled", 1.ToString());

                bool telemetryEnabled = (regEntry == "1" || bool.TrueString.Equals(regEntry, StringComparison.OrdinalIgnoreCase));

                return telemetryEnabled;
            }
        }

        /// <summary>
        /// The stored integer is cast to the enum without validation; the registered default is 0.
        /// </summary>
        public static SystemTreeNodesModeEn SystemTreeNodesMode
        {
            get => (SystemTreeNodesModeEn)GetInt("/config/ConfigManager/MainViewResource/SystemDeviceResourceView/SystemTreeNodesMode");
        }

        public static int MaxContentLength
        {
            get { return Settings.GetInt("/config/logging/MaxContentLength"); }
        }

        /// <summary>
        /// Looks up UI text through the translator under the "Settings" context and is used for the
        /// RepairAppConfig message boxes.
        /// </summary>
        static string tr(string text) { return Translator.Translate("Settings", text); }


        /// <summary>
        /// Registers defaults and handlers for every known path, then resolves component installs
        /// from the registry. Registering runs no handler; handlers fire only when SendMessage
        /// delivers a change. Expert mode is read first because the Restrictions block near the end
        /// depends on it.
        /// </summary>
        public static void Init()
        {
            s_inited = true;
            m_expertMode = ReadExpertMode();

            // Check if BVC is installed
            m_bvcInstalled = GetBVCInstalled();

            Add("/config/ConfigManager/Appearance/ConfigServiceEnabled", false);
            Add("/config/ConfigManager/MainViewResource/SystemDeviceResourceView/SystemTreeNodesMode", 0);

            // The handler ignores the path and the value and only calls
            // SCUtil.SetVDBDeviceCameraNames.
            Add("/config/ConfigManager/Appearance/DbCamNameConjuncted", false, (p, v) =>
            {
                SCUtil.SetVDBDeviceCameraNames();
            });


            // This handler only raises expertModeChanged; m_expertMode itself changes through
            // SetExpertMode or SetExpertModeForRuntime, not here.
            Add("/config/ConfigManager/ExpertMode", false, (p, v) =>
            {
                expertModeChanged?.Invoke(p, v);
            });

            // Every proxy entry forwards to the same ProxyConfig handler, which receives the path
            // of whichever entry changed together with its new value.
            Add("/config/ConfigManager/NetworkProxy/Mode", 1,   // 1: use IE settings  (Default)
                (String p, Object v) =>
                {
                    ProxyConfig.Instance.OnProxyConfigChanged(p, v);
                });
            Add("/config/ConfigManager/NetworkProxy/HTTPProxy", "",
                (String p, Object v) =>
                {
                    ProxyConfig.Instance.OnProxyConfigChanged(p, v);
                });
            Add("/config/ConfigManager/NetworkProxy/HTTPProxyPort", 8080,
                (String p, Object v) =>
                {
                    ProxyConfig.Instance.OnProxyConfigChanged(p, v);
                });
            Add("/config/ConfigManager/NetworkProxy/HTTPProxyAutoURL", "",
                (String p, Object v) =>
                {
                    ProxyConfig.Instance.OnProxyConfigChanged(p, v);
                });
            Add("/config/ConfigManager/NetworkProxy/HTTPProxyExceptions", "",
                (String p, Object v) =>
                {
                    ProxyConfig.Instance.OnProxyConfigChanged(p, v);
                });
            Add("/config/ConfigManager/NetworkProxy/HTTPProxyDomian", "",
                (String p, Object v) =>
                {
                    ProxyConfig.Instance.OnProxyConfigChanged(p, v);
                });
            Add("/config/ConfigManager/NetworkProxy/HTTPProxyUser", "",
                (String p, Object v) =>
                {
                    ProxyConfig.Instance.OnProxyConfigChanged(p, v);
                });
            Add("/config/ConfigManager/NetworkProxy/HTTPProxyPass", "",
                (String p, Object v) =>
                {
                    ProxyConfig.Instance.OnProxyConfigChanged(p, v);
                });

            Add("/config/ConfigManager/NetworkScan/RunContinuous", true);
            // The handler converts through the non-throwing GetInt(Object) and scales seconds to
            // milliseconds: 30 becomes 30000, and text that does not convert becomes 0.
            Add("/config/ConfigManager/NetworkScan/ScanInterval", 30,
                (String p, Object v) =>
                {
                    NetworkScanRcpPlusDevices.Interval = Settings.GetInt(v) * 1000;
                });
            Add("/config/ConfigManager/NetworkScan/AutodetectXmlDevice", false);
            Add("/config/ConfigManager/NetworkScan/AutodetectXmlDeviceURL", "");

            // A change of relay host discards the RcpUnicastUdpDeviceDiscovery instance; the new
            // value itself is not passed on.
            Add("/config/ConfigManager/NetworkScan/RcpRelayHost", "",
                (String p, Object v) => RcpUnicastUdpDeviceDiscovery.DeleteInstance());
            // All ten range endpoints share one handler, which re-applies the whole IP filter
            // whichever endpoint changed.
            Add("/config/ConfigManager/NetworkScan/IpRangeFrom1", "", OnNetworkScanIpRangeChange);
            Add("/config/ConfigManager/NetworkScan/IpRangeFrom2", "", OnNetworkScanIpRangeChange);
            Add("/config/ConfigManager/NetworkScan/IpRangeFrom3", "", OnNetworkScanIpRangeChange);
            Add("/config/ConfigManager/NetworkScan/IpRangeFrom4", "", OnNetworkScanIpRangeChange);
            Add("/config/ConfigManager/NetworkScan/IpRangeFrom5", "", OnNetworkScanIpRangeChange);
            Add("/config/ConfigManager/NetworkScan/IpRangeTo1", "", OnNetworkScanIpRangeChange);
            Add("/config/ConfigManager/NetworkScan/IpRangeTo2", "", OnNetworkScanIpRangeChange);
            Add("/config/ConfigManager/NetworkScan/IpRangeTo3", "", OnNetworkScanIpRangeChange);
            Add("/config/ConfigManager/NetworkScan/IpRangeTo4", "", OnNetworkScanIpRangeChange);
            Add("/config/ConfigManager/NetworkScan/IpRangeTo5", "", OnNetworkScanIpRangeChange);

            Add("/config/ConfigManager/NetworkScan/RcppNsEnabled", true);
            Add("/config/ConfigManager/NetworkScan/ESeriesNsEnabled", true);
            Add("/config/ConfigManager/NetworkScan/DivarAN3k5kNsEnabled", true);
            Add("/config/ConfigManager/NetworkScan/ONVIFNsEnabled", true);
            Add("/config/ConfigManager/NetworkScan/ONVIFNsEnabledDetectBoshDevices", false);
            Add("/config/ConfigManager/NetworkScan/VsdkNsEnabled", true);
            Add("/config/ConfigManager/NetworkScan/VsdkNsEnabledDivar600", true);
            Add("/config/ConfigManager/NetworkScan/VsdkNsEnabledDivar700", true);
            Add("/config/ConfigManager/NetworkScan/VsdkNsEnabledDVR5000", true);
            Add("/config/ConfigManager/NetworkScan/VsdkNsEnabledDiBos", true);
            Add("/config/ConfigManager/NetworkScan/VsdkNsEnabledONVIF", true);

            Add("/config/ConfigManager/NetworkScan/NetworkScanOnvifSource", 1);  // 1: ws-dicsovery (default), 2: sent messages

            // The handler converts with GetInt(Object), so a Boolean true becomes 1 and a value
            // Convert.ToInt32 rejects sets ScanMode to 0.
            Add("/config/ConfigManager/NetworkScan/ScanMode", false,
                (String p, Object v) =>
                {
                    NetworkScanRcpPlusDevices.ScanMode = Settings.GetInt(v);
                });
            Add(PackageRepositoryUriPath, "");

            // DbMode switches the whole database backend, while the connection fields share the
            // debounced OnDBPropertyChange, so a burst of field edits leads to a single reconnect.
            Add(DbMode, 0, OnDBModeChange);
            Add(DBConfigType, 0, OnDBPropertyChange);
            Add(DbServerName, "", OnDBPropertyChange);
            Add(DBConnctString, "", OnDBPropertyChange);
            Add(DbDatabase, "", OnDBPropertyChange);
            Add(DbAuth, 0, OnDBPropertyChange);
            Add(DbLogin, "", OnDBPropertyChange);
            Add(DbPass, "", OnDBPropertyChange);
            Add(DbEncryption, 2, OnDBPropertyChange);
            // Items is keyed by path, so this Add replaces the DbDatabase entry registered above:
            // the item ends up with default "obvaria-cm" and the same change handler.
            Add(DbDatabase, "obvaria-cm", OnDBPropertyChange);        // economic                
            // Registered through AddAdv so that its handler also receives the previous secret,
            // which re-encryption needs.
            AddAdv(DbColumnSecret, "", OnDBSecretChange);
            Add(DBDetectChanges, 10, OnDbDetectChanges);

            Add("/config/logging/MaxContentLength", 50000);

            // Converts through GetBool(Object), which maps any text other than True or False,
            // including "1", to false. The audit folder comes from Config.
            Add("/config/ConfigManager/Logging/Audit/Enabled", false,
                (String p, Object v) =>
                {
                    Audit.DefaultAuditLogger().UpdateSettings(GetBool(v), Config.AuditFolder);
                });

            // Keeps the current enabled state from Config.Audit and passes the new value's text as
            // the folder.
            Add("/config/ConfigManager/Logging/Audit/Folder", "",
                (String p, Object v) =>
                {
                    Audit.DefaultAuditLogger().UpdateSettings(Config.Audit, v.ToString());
                });

            Add(IxdalinRemotePortalURLPath, IxdalinRemotePortalDefaultURL);
            Add(IxdalinRemotePortalLicensingURLPath, IxdalinRemotePortalDefaultURL);

            ////Advanced
            Add("/config/userManagement", false);

            Add("/config/ConfigManager/Advanced/Database/CreateDeviceGUID", false);
            Add("/config/ConfigManager/Advanced/DatabaseUpdate/UpdateIpAddress", true);
            Add("/config/ConfigManager/Advanced/DatabaseUpdate/UpdateIpAddressServer", false);
            Add("/config/ConfigManager/Advanced/DevSysMonitor/Suspend", false);
            Add("/config/ConfigManager/Advanced/EnableRcppCmdEmulator", false);
            // HttpClient: If enabled, always use the HTTP variant instead of HTTPS (the URL will still be https)
            Add("/config/ConfigManager/Advanced/AdvHttpClientForceHTTP", false);
            // OAuth
            Add("/config/ConfigManager/Advanced/OAuth2/CheckClipboardForAuthCode", true);
            Add("/config/ConfigManager/Advanced/OAuth2/CloseAuthCodeDialogOnClipboardEvent", false);
            Add("/config/ConfigManager/Advanced/UseHttpClientType", 0);
            Add("/config/ConfigManager/Advanced/NetAppSANtricityEnabled", false);
            Add("/config/ConfigManager/Advanced/onvif/DisableSetOperations", false);
            Add("/config/ConfigManager/Advanced/onvif/EventsEnabled", false);
            Add("/config/ConfigManager/Advanced/onvif/PullMessagesTimeout", 5);
            Add("/config/ConfigManager/Advanced/onvif/PullMessagesLimit", 20);
            Add("/config/ConfigManager/Advanced/onvif/ServiceVersionMedia", 0);
            Add("/config/ConfigManager/Advanced/onvif/AnTransformationEnabled", false);
            Add("/config/ConfigManager/Advanced/onvif/AnTransformationTranslateX", "0");
            Add("/config/ConfigManager/Advanced/onvif/AnTransformationTranslateY", "0");
            Add("/config/ConfigManager/Advanced/onvif/AnTransformationScaleX", "1");
            Add("/config/ConfigManager/Advanced/onvif/AnTransformationScaleY", "1");
            Add("/config/ConfigManager/Advanced/onvif/FakeOperationsPath", "");
            Add("/config/ConfigManager/Advanced/onvif/FakeOperations", "");

            Add("/config/ConfigManager/DeviceInfoDialog/TopMost", false);
            // Converted through the non-throwing GetInt(Object), so a non-numeric value sets the
            // viewer limit to 0.
            Add("/config/ConfigManager/LogViewer/MaxTextLength", 50000,
                (String p, Object v) => { LogViewer.MaxTextLength = GetInt(v); });
            Add("/config/ConfigManager/DeviceInfoDialog/StartPosition", (int)FormStartPosition.WindowsDefaultLocation);
            Add("/config/ConfigManager/LiveVideoDialog/StartPosition", (int)FormStartPosition.WindowsDefaultLocation, null);
            Add("/config/ConfigManager/CameraControlDialog/StartPosition", "Right", null);
            Add("/config/ConfigManager/LiveVideoDialog/TopMost", false);
            Add("/config/ConfigManager/Video/MonitorEncoder", 0);
            Add("/config/ConfigManager/Video/MonitorDefaultStream", -1);
            Add("/config/ConfigManager/Video/MonitorOnvifProtocolMedia1", "default");
            Add("/config/ConfigManager/Video/MonitorOnvifProtocolMedia2", "default");
            Add("/config/ConfigManager/Video/EnableAudio", true);
            Add("/config/ConfigManager/Video/RenderVCD", false);
            Add("/config/ConfigManager/Video/RedirectVideoSource", false);
            Add("/config/ConfigManager/Video/RedirectVideoSourceURLs", "");
            // Uses Convert.ToBoolean, which throws on text other than True or False. Such an
            // exception leaves SendMessage, whose lock statement still releases the cache lock.
            Add("/config/ConfigManager/Security/SealIntegrity", false,
                (p, v) => CMSecurity.SealCheckEnabled = Convert.ToBoolean(v));

            Add("/config/ConfigManager/Repository/LiveCheck", false,
                (p, v) => LiveCompare.Active = Convert.ToBoolean(v));
            Add("/config/ConfigManager/General/AutoLoginToCBS", false);
            Add("/config/ConfigManager/General/AutoSave", false);
            Add("/config/ConfigManager/General/LastSelectedCBSUser", "");
            Add("/config/ConfigManager/General/CustomDeviceConfigFilesEnabled", false);
            Add("/config/ConfigManager/General/CustomDeviceConfigFiles", "");
            Add("/config/ConfigManager/General/WebBrowser", 0);
            Add("/config/ConfigManager/General/ShowLicenseAgreementDialog", true);
            Add("/config/ConfigManager/TreeFilter/ShowChildNodesOnMatch", true);
            Add("/config/ConfigManager/OnlineUpdate/ForceCheckAppUpdateOnDevelBuild", true);
            Add("/config/ConfigManager/OnlineUpdate/CheckUpdate", false);
            Add("/config/ConfigManager/OnlineUpdate/ServerUrl", "https://downloadstore.vendor.example", null);

            Add("/config/ConfigManager/Licensing/DoNotAskMeAgain", false);

            Add("/config/ConfigManager/Appearance/NetworkScanTree/Platform", "", OnNSTreeViewColumnChanged);
            Add("/config/ConfigManager/Appearance/NetworkScanTree/ProjectCodeName", "", OnNSTreeViewColumnChanged);

            Add("/config/ConfigManager/Appearance/SCTreeView/CTN", "", OnSCTreeViewColumnChanged);
            Add("/config/ConfigManager/Appearance/SCTreeView/MACAddress", "", OnSCTreeViewColumnChanged);
            Add("/config/ConfigManager/Appearance/SCTreeView/Platform", "", OnSCTreeViewColumnChanged);
            Add("/config/ConfigManager/Appearance/SCTreeView/ProjectCodeName", "", OnSCTreeViewColumnChanged);

            // Opens the telemetry logger when the new value converts to true and closes it
            // otherwise. Convert.ToBoolean throws on text it cannot read.
            Add("/config/ConfigManager/Telemetry/Enabled", true,
                (p, v) =>
                {
                    if (Convert.ToBoolean(v))
                    {
                        TelemetryLogger.Instance.Open();
                    }
                    else
                    {
                        TelemetryLogger.Instance.Close();
                    }
                });

            // Stored as an integer: 0 turns the policy off and any other number turns it on, so
            // the default 1 leaves it on.
            Add("/config/ConfigManager/Security/PasswordPolicy", 1,
                (p, v) => CMSecurity.PasswordPolicy = Convert.ToBoolean(Convert.ToInt32(v)));
            // Enum.ToObject accepts any integer without validation, so an out-of-range stored
            // number becomes an unnamed enum value. Both this entry and Trust default to 2.
            Add("/config/ConfigManager/Security/Encryption", 2,
                (p, v) => CMSecurity.EncryptConnection = (CMSecurity.EncryptionEn)Enum.ToObject(typeof(CMSecurity.EncryptionEn), Convert.ToInt32(v)));
            Add("/config/ConfigManager/Security/Trust", 2,
                (p, v) =>
                {
                    int val = Convert.ToInt32(v);
                    CMSecurity.CertificateVerificationLevel =
                        (CMSecurity.X509CertificateVerification)Enum.ToObject(typeof(CMSecurity.X509CertificateVerification), val);
                }
            );


            // The value is read before its Add, so GetInt falls back to 0 rather than a registered
            // default. Only in expert mode is it read at all and its handler registered.
            if (ExpertMode)
            {
                Restrictions = (RestrictionFlags)GetInt("/config/ConfigManager/Security/Restrictions");
                Add("/config/ConfigManager/Security/Restrictions", 0,
                    (p, v) => Restrictions = (RestrictionFlags)Convert.ToInt32(v));
            }
            PasswordVault.Init();

            //// read DivarConfigTool from registry
            // 64-bit
            m_divarConfigToolExe =
                RegistryAccess.GetValue(
                    @"winreg:HKEY_LOCAL_MACHINE\Software\Wow6432Node\Ixdalin\DivarXF\Path",
                    "");
            // Each fallback lookup runs only while the path is still empty. The order is the
            // 64-bit registry view, then the 32-bit one, then on NT versions below 6 the uninstall
            // entry's InstallLocation. Every source yields a directory, to which \ConfigTool.exe
            // is then appended.
            if (m_divarConfigToolExe.Length <= 0)
            {
                m_divarConfigToolExe =
                    RegistryAccess.GetValue(
                        @"winreg:HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths\Ixdalin Divar 700 Series %s\path",
                        "");
            }

            // 32-bit
            if (m_divarConfigToolExe.Length <= 0)
            {
                m_divarConfigToolExe =
                    RegistryAccess.GetValue(
                        @"winreg:HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Ixdalin Divar 700 Series %s\path",
                        "");
            }

            if (m_divarConfigToolExe.Length <= 0)
            {
	            OperatingSystem os = System.Environment.OSVersion;
	            if (os != null && os.Platform == PlatformID.Win32NT)
	            {
		            // NT 5.1 = Win XP,  Security version x86 only
		            if (os.Version.Major < 6)
		            {
			            m_divarConfigToolExe = RegistryAccess.GetValue(
				            @"winreg:HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{C439237F-B211-4A96-9FF8-757B40DF534C}\InstallLocation",
				            "");
		            }
	            }
            }

            // c3xx, wg733xdm case: dir only
            if (m_divarConfigToolExe.Length > 0)
            {
                // add string
                m_divarConfigToolExe += @"\ConfigTool.exe";
            }


            // Only a set cmtest variable changes TesterMode. An unset variable leaves it false,
            // and a set one is converted by GuardedConvert.ToBoolean.
            string test = Environment.GetEnvironmentVariable("cmtest");
            if (test != null)
            {
                // using static call as it is before the property is set that uses Settings.GetBool
                TesterMode = GuardedConvert.ToBoolean(test);
            }
        }




        /// <summary>
        /// These overloads convert through Convert directly. Unlike GetBool(Object) and
        /// GetInt(Object) below, a value that does not convert raises an exception to the caller.
        /// </summary>
        private static void Assign(ref bool variable, Object value) { variable = Convert.ToBoolean(value); }

        private static void Assign(ref int variable, Object value) { variable = Convert.ToInt32(value); }

        private static void Assign(ref string variable, Object value) { variable = Convert.ToString(value); }

        public static String GetBinDirectory()
        {
            return Config.GetBinDirectory();
        }

        /// <summary>
        /// Get path of device driver object files
        /// </summary>
        public static String GetDriverPath()
        {
            // Resolves to the PhotonFlow folder plus \pd_dlls. For a bin directory C:\App\bin that
            // is C:\App\bin\PhotonFlow\pd_dlls.
            return Settings.GetPhotonFlowPath(PhotonFlowComponent.BVIP) + @"\pd_dlls";
        }

        /// <summary>
        /// The pfComponent argument plays no part in the result; every component gets the same
        /// folder.
        /// </summary>
        public static String GetPhotonFlowPath(PhotonFlowComponent pfComponent)
        {
            return GetBinDirectory() + @"\PhotonFlow"; // all dlls are now in the BinDirectory unless AxPhotonflow
        }

        /// <summary>
        /// Never throws: null gives false through Convert, and anything Convert.ToBoolean rejects
        /// also gives false. String input must be "True" or "False" in any case, so "1" yields
        /// false, while a boxed integer 1 yields true.
        /// </summary>
        public static bool GetBool(Object val)
        {
            bool retVal = false;

            try
            {
                retVal = Convert.ToBoolean(val);
            }
            catch
            {
            }

            return retVal;
        }

        /// <summary>
        /// Handlers pass their Object value here, and the static type Object selects this overload
        /// over the path-based GetInt(String). Null gives 0, "42" gives 42, and "4.2" or "abc" give
        /// 0.
        /// </summary>
        private static int GetInt(Object val)
        {
            int retVal = 0;

            try
            {
                retVal = Convert.ToInt32(val);
            }
            catch
            {
            }

            return retVal;
        }

        /// <summary>
        /// Matches three names exactly and case-sensitively. Anything else, including null,
        /// "Manual" or "centerscreen", maps to WindowsDefaultLocation.
        /// </summary>
        public static FormStartPosition ParseFormStartPosition(string val)
        {
            switch (val)
            {
                case "WindowsDefaultLocation":
                    return FormStartPosition.WindowsDefaultLocation;
                case "CenterScreen":
                    return FormStartPosition.CenterScreen;
                case "CenterParent":
                    return FormStartPosition.CenterParent;
                default:
                    return FormStartPosition.WindowsDefaultLocation;
            }
        }

        /// <summary>
        /// Delivers a changed value: the value is cached and then the registered handlers run.
        /// Handlers run while the m_cacheByPath lock is held. The lock is reentrant for the same
        /// thread, but other threads writing the cache block until every handler returns.
        /// </summary>
        public static void SendMessage(String path, Object val, String oldValue = null)
        {
            lock (m_cacheByPath)
            {
                SettingsItemDescription item;
                if (Items.TryGetValue(path, out item))
                {
                    // The cache gets the value converted to the registered type code so that later
                    // typed getters can unbox it. The handlers, however, receive val unconverted.
                    m_cacheByPath[path] = GuardedConvert.ConvertToTypeCodeObject(val, item.TypeCode);
                    // Both handler kinds run if present; oldValue reaches only the advanced
                    // handler registered through AddAdv.
                    item.OnChange?.Invoke(path, val);
                    item.OnChangeAdv?.Invoke(path, val, oldValue);
                }
                else
                {
                    // An unregistered path is cached exactly as given, so the value must already
                    // have the type its getter will unbox.
                    m_cacheByPath[path] = val;
                }
            }
        }

        /// <summary>
        /// Raises expertModeChanged directly, without touching the cache or m_expertMode.
        /// </summary>
        public static void SendExpertModeChanged(string path, object val)
        {
            expertModeChanged?.Invoke(path, val);
        }

        /// <summary>
        /// Asks the user before touching anything; declining returns false and leaves the file
        /// alone. On consent the template in the application root overwrites the corrupt file. A
        /// copy failure is shown in a second message box and returns false, and the settings cache
        /// is not cleared either way.
        /// </summary>
        public static bool RepairAppConfig()
        {
            DialogResult res = TopMostMessageBox.Show(
                tr("The following configuration file is corrupt:") + " " + Config.AppConfigPath + "\n" +
                tr("Do you want to overwrite the file and restore the default settings?"),
                tr("Error"),
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Error);

            if (res != DialogResult.Yes)
            {
                return false;
            }

            try
            {
                System.IO.File.Copy(Config.AppConfigPathInAppRoot, Config.AppConfigPath, true);
            }
            catch (Exception oEx)
            {
                TopMostMessageBox.Show(tr("Error creating the following file:") + " " + oEx.Message,
                    tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty stored value means off. Otherwise the stored hex text is parsed back into bytes
        /// and compared with a fresh encryption of GenKey. The flag therefore holds only while the
        /// first adapter's MAC, the product version and the current date all match those at
        /// SetExpertMode time, so on a later day it reads as off.
        /// </summary>
        public static bool ReadExpertMode()
        {
            string expertmode = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/ExpertMode", "");

            if (expertmode.Length == 0)
            {
                return false;
            }

            byte[] key = Cryptography.Encrypt(GenKey());
            byte[] cval = Ut.ParseAsciiHexToByteArr(expertmode, 0, 0);

            return Cryptography.Match(key, cval);
        }

        /// <summary>
        /// Updates the in-memory flag and persists it. On stores the hex of today's encrypted key,
        /// and off stores an empty string. Neither expertModeChanged nor any change handler is
        /// raised here.
        /// </summary>
        public static void SetExpertMode(bool on)
        {
            m_expertMode = on;

            // Save in config
            if (on)
            {
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/ExpertMode",
                    ConvertArray.ToBinAscii(Cryptography.Encrypt(GenKey())));
            }
            else
            {
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/ExpertMode", "");
            }
        }

        /// <summary>
        /// Changes the flag in memory only. The stored value is untouched, so the next Init reads
        /// the persisted state again.
        /// </summary>
        public static void SetExpertModeForRuntime(bool on)
        {
            m_expertMode = on;
        }

        /// <summary>
        /// Joins the first network adapter's MAC (nothing when there is none), the product version
        /// and today's local date as dd.MM.yyyy with underscores. With no adapters the key
        /// therefore starts with an underscore.
        /// </summary>
        private static string GenKey()
        {
            string key = "";

            if (NetUtil.NetworkInfos.Count > 0)
                key = NetUtil.NetworkInfos[0].MACAddress;

            key += "_" + VersionInfo.ProductVersion;
            key += "_" + DateTime.Now.Date.ToString("dd.MM.yyyy");
            return key;
        }

        private static void OnNetworkScanIpRangeChange(String path, Object val) { NetworkScanRcpPlusDevices.IpFilter.SetFilter(); }

        /// <summary>
        /// Set to true by the column handlers below; nothing in this class resets it.
        /// </summary>
        public static bool SCTreeViewColumnChanged { get; set; } = false;

        private static void OnSCTreeViewColumnChanged(String path, Object val) { SCTreeViewColumnChanged = true; }

        public static bool NSTreeViewColumnChanged { get; set; } = false;

        private static void OnNSTreeViewColumnChanged(String path, Object val) { NSTreeViewColumnChanged = true; }

        /// <summary>
        /// Looks for the uninstall key in the native registry view first and, only in a 64-bit
        /// process, under WOW6432Node. The key's presence alone makes the result true.
        /// InstallLocation and DisplayVersion are read as strings and become null when absent or of
        /// another type.
        /// </summary>
        private static bool GetBVCInstalled()
        {
            RegistryKey oKey = Registry.LocalMachine.OpenSubKey(
                "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{1E6F8C25-CFF5-4CEC-BE96-89011AB60C89}");
            if (oKey == null && Environment.Is64BitProcess)
            {
                oKey = Registry.LocalMachine.OpenSubKey(
                    "Software\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{1E6F8C25-CFF5-4CEC-BE96-89011AB60C89}");
            }

            if ((oKey != null))
            {
                try
                {
                    m_bvcInstallLocation = oKey.GetValue("InstallLocation") as string;
                    m_bvcVersion = oKey.GetValue("DisplayVersion") as string;
                }
                catch (Exception)
                {
                    // On a read failure only the location is cleared, and the method still reports
                    // installed, so BVCExe returns null while BVCInstalled is true.
                    Logger.Log("Settings->GetBVCInstalled", "Error reading installation path");
                    m_bvcInstallLocation = null;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces any earlier entry for the same path. The handler is only stored here and runs
        /// later from SendMessage.
        /// </summary>
        public static void Add(String dbPath, Object defaultValue, Action<String, Object> onChange = null)
        {
            Items[dbPath] =
                new SettingsItemDescription(dbPath,
                    defaultValue,
                    onChange);
        }
        /// <summary>
        /// Same as Add, but stores a three-argument handler that SendMessage calls with the
        /// previous value as well.
        /// </summary>
        public static void AddAdv(String dbPath, Object defaultValue, Action<String, Object, string> onChange = null)
        {
            Items[dbPath] =
                new SettingsItemDescription(dbPath,
                    defaultValue,
                    onChange);
        }
        /// <summary>
        /// Rebuilds the string on every read for the configured Config.DatabaseType; in parameter
        /// mode this also refreshes the cached connection-string entry.
        /// </summary>
        public static string DatabaseConnectString
        {
            get
            {
                return BuildConnectionString(Config.DatabaseType);
            }
        }
        /// <summary>
        /// Builds the connection string from the stored fields when dbConfigType is 0, or returns
        /// the stored string when it is 1. For server sql01, an empty catalog, auth 0 and
        /// encryption 2, the result sets that data source, catalog obvaria-cm, integrated security,
        /// Encrypt true and TrustServerCertificate false.
        /// </summary>
        internal static string BuildConnectionString(Database mode)
        {
            var connType = (DbConfigType)Settings.GetInt(DBConfigType);
            switch (connType)
            {
                case DbConfigType.Parmaeters:
                    // Parameter mode supports only MsSql; any other Database value throws
                    // InvalidOperationException.
                    if (mode == Database.MsSql)
                    {
                        SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder();
                        scsb.DataSource = Settings.GetString(DbServerName, false, true);
                        // The catalog uses getDefaultOnEmpty, so once the app config is loaded an
                        // empty dbDatabase becomes the registered obvaria-cm.
                        scsb.InitialCatalog = Settings.GetString(DbDatabase, true);
                        var authMode = (DbAuthMode)Settings.GetInt(DbAuth);
                        // An auth value outside the enum matches no case, leaving
                        // IntegratedSecurity at the builder default with no credentials set.
                        switch (authMode)
                        {
                            case DbAuthMode.WindowsAuth:
                                scsb.IntegratedSecurity = true;
                                break;
                            case DbAuthMode.SqlPass:
                                scsb.IntegratedSecurity = false;
                                scsb.UserID = Settings.GetString(DbLogin, false, true);
                                scsb.Password = Settings.GetString(DbPass, false, true);
                                break;
                        }

                        var encrytionMode = (DbEncryptionMode)Settings.GetInt(DbEncryption);
                        // An unknown encryption value matches no case and leaves Encrypt and
                        // TrustServerCertificate at the builder defaults.
                        switch (encrytionMode)
                        {
                            case DbEncryptionMode.None:
                                scsb.Encrypt = false;
                                break;
                            case DbEncryptionMode.WithoutCertCheck:
                                scsb.Encrypt = true;
                                scsb.TrustServerCertificate = true;
                                break;
                            case DbEncryptionMode.WithCertCheck:
                                scsb.Encrypt = true;
                                scsb.TrustServerCertificate = false;
                                break;
                        }
                        string conString =  scsb.ToString();
                        // The built string is stored only in the cache under dbConnectionString,
                        // not in the app config. A later switch to connection-string mode in the
                        // same process therefore returns this cached text.
                        Settings.SetString(DBConnctString, conString);
                        return conString;
                    }
                    else
                        throw new InvalidOperationException("Database " + mode.ToString() + " not supported!");

                case DbConfigType.ConenctString:
                    return Settings.GetString(DBConnctString, false, true);

            }
            // Reached only for a dbConfigType outside the enum, for example 2, and the caller then
            // gets an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Turns the old and new secrets into SecureStrings, leaving empty ones for null, and
        /// re-encrypts the database when the root configuration is SQL Server.
        /// </summary>
        private static void OnDBSecretChange(String path, Object newVal, String oldVal)
        {
            // warn u
            SecureString oldSecret = new SecureString();
            SecureString newSecret = new SecureString();
            if (oldVal != null)
            {
                oldSecret = SecureStringTools.SecureString(oldVal, false);
            }
            if (newVal != null)
            {
                newSecret = SecureStringTools.SecureString(newVal.ToString(), false);
            }
            // Only an SQL Server root is re-encrypted, and for any other root the change ends
            // here. The modal warning blocks until dismissed, after which Reencrypt runs on the
            // calling thread.
            if (SystemConfigCollection.RootSystemConfig is SystemConfigSQLServer sqlServer)
            {
                TopMostMessageBox.Show("Database will be encrypted with new password.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                sqlServer.Reencrypt(oldSecret, newSecret);
                
            }
        }

        /// <summary>
        /// Values that are not whole numbers are ignored. "15" sets a 15 second interval on an SQL
        /// Server root, while "15s" does nothing.
        /// </summary>
        private static void OnDbDetectChanges(String path, Object val)
        {
            if (int.TryParse(val.ToString(), out int seconds))
            {                
                if (SystemConfigCollection.RootSystemConfig is SystemConfigSQLServer sqlServer)
                {
                    sqlServer.SetDetectChangesInterval(seconds);
                }
            }
        }
        /// <summary>
        /// Cancelled and replaced by OnDBModeChange, which thereby cancels any property-change
        /// delay started with the old token.
        /// </summary>
        private static CancellationTokenSource s_cts = new CancellationTokenSource();
        /// <summary>
        /// Non-null while a debounce window is open; guarded by the DbMode lock.
        /// </summary>
        private static Task s_sbPropertyChanged = null;
        /// <summary>
        /// Debounces connection-field changes. The first change starts a 200 ms delay, and further
        /// changes inside that window return at once. When the window closes, one reconnect reads
        /// all current values, so editing server, login and password together triggers a single
        /// reconnect.
        /// </summary>
        private static void OnDBPropertyChange(String path, Object val)
        {
            lock (DbMode)
            {
                if (s_sbPropertyChanged is not null)
                {
                    return;
                }
                s_sbPropertyChanged = Task.Delay(200, s_cts.Token);

            }
            // Runs once the delay ends, whether it completed or was cancelled. The field is
            // cleared first, so a change that arrives during the reconnect opens a new window
            // instead of being dropped.
            s_sbPropertyChanged.ContinueWith((t) =>
            {
                lock (DbMode)
                {
                    s_sbPropertyChanged = null;
                }
                if (t.IsCanceled || t.IsFaulted)
                {
                    return;
                }

                // With a file database no reconnect is made; every other database type replaces
                // the root server and reconnects.
                if (Config.DatabaseType != Database.File)
                { 
                    SystemConfigCollection.ReplaceRootServerAndConnect();
                }
            });
        }
        private static void OnDBModeChange(String path, Object val)
        {
            // Cancelling first discards any pending field-change reconnect, so only the mode
            // change's own replacement runs.
            s_cts.Cancel();
            s_cts = new CancellationTokenSource();

            // The 500 ms delay uses no token, so two mode changes in quick succession each run
            // their own replacement. A value that does not parse as an integer does nothing.
            Task.Delay(500).ContinueWith((t) =>
            {
                if (int.TryParse(val.ToString(), out var intVal))
                {
                    var type = (Database)intVal;
                    ISystemConfig config = SystemConfigCollection.CreateInstanceOfDefaultDatabase();

                    // Only a switch from a file root to an SQL Server target carries data over:
                    // the file's decrypted content is handed to the new database as ImportFrom
                    // before that database becomes the root.
                    if (config is SystemConfigSQLServer newDb && SystemConfigCollection.RootSystemConfig is SystemConfigFile)
                    {
                        // changing from file to SQL, copy VIDOSLite database to new db
                        newDb.ImportFrom = ((SystemConfigFile)SystemConfigCollection.RootSystemConfig).UnencryptedContent;
                    }

                    SystemConfigCollection.ReplaceRootServerAndConnect(config);
                }
            });
        }

    }
}
