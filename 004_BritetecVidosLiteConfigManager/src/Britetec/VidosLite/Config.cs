/*
 * Locates the program's folders, seeds per-user configuration files from the installed defaults,
 * and reads and writes typed values by XPath in two XML stores. Init runs first: it creates
 * folders and copies or generates any missing files. OpenConfigFile then attaches one client per
 * store, with one lock shared by both clients, and hooks each client's change events. Until a
 * store is open, getters return defaults and setters do nothing. Paths come from the binaries
 * folder, a registry flag that picks per-user or machine-wide folders, and an optional redirect
 * set by RedirectConfPath. Store changes are filtered by XPath prefix or marshalled to the UI
 * thread, then raised again as static events.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using Britetec.SystemData;
using Britetec.VidosLite;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite
{
    /// <summary>
    ///    Classe des paramètres de configuration
    /// </summary>
    public class Config
    {
        /// <summary>
        /// XPath prefixes, per store, whose internal changes are forwarded through dbChanged.
        /// SendDBChanged drops any change whose XPath starts with none of them, and drops every
        /// change for a store that has no entry. As initialized, only the AppConfig password path
        /// passes, so System changes are never forwarded. The dictionary is public and mutable, so
        /// adding a prefix widens what subscribers receive.
        /// </summary>
        public static Dictionary<ConfigFile, List<string>> AllowedPaths = new Dictionary<ConfigFile, List<string>>{
                                                            { ConfigFile.AppConfig, new List<string>{Config.Password}}
                                                    };
        /// <summary>
        /// Live client for the per-user AppConfig.xml. Null means the store is closed: GetValue
        /// then returns defaults, and SetValue and RemoveNode return without doing anything. Only
        /// OpenConfigFile sets it and only CloseConfigFile clears it.
        /// </summary>
        private static SystemDataFileClient m_sdAppConfig = null;

        /// <summary>
        /// Live client for vdb.xml in the per-user conf folder, with the same null-means-closed
        /// rule as the AppConfig client.
        /// </summary>
        private static SystemDataFileClient m_sdSystemLocal = null;

        /// <summary>
        /// Install folder that ReadRegistry takes from the ConfigManager value of the InstalledApps
        /// key. It stays empty when the key or value is missing, which makes
        /// IsInstalledConfigManager false and keeps Init off the registered-path branch.
        /// </summary>
        private static string m_instPathConfigManager = "";

        private static string m_instPathMonitorWall = "";

        /// <summary>
        /// True only when Init found the application root equal to the registered install folder.
        /// It decides where Init looks for a source vdb.xml and whether Init seeds FileDB.xml.
        /// </summary>
        private static bool m_runningFromRegisteredPath = false;

        /// <summary>
        /// When true, Init shows a message box if AppConfig.xml cannot be copied and then returns
        /// false. When false, Init carries on without the file. Set it before Init runs.
        /// </summary>
        private static bool m_abortIfSdAppConfigNotFound = true;

        /// <summary>
        /// Same rule for vdb.xml, except that Init first tries to write the built-in skeleton, so
        /// it fails only when the skeleton cannot be written either. The message box for the failed
        /// copy still appears before the skeleton is tried.
        /// </summary>
        private static bool m_abortIfSdSystemNotFound = true;

        /// <summary>
        /// Skeleton that CreateDefaultVdbXml writes when no vdb.xml can be copied: an XML
        /// declaration and a root element holding an empty devices element.
        /// </summary>
        private static string m_vdbXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?><system><devices></devices></system>";

        /// <summary>
        /// Folder segment appended to every special-folder path. GetTmpPath trims its leading
        /// separators before combining, while the other helpers concatenate it directly. It must be
        /// initialized before m_defaults, because field initializers run in textual order.
        /// </summary>
        private static string m_homeDir = Britetec.VidosLite.ConfigManager.Design.ToolStrip.IxdalinToolStripColorTable.OemHomeDir;

        /// <summary>
        /// The folder segments from here on carry a leading backslash so they can be concatenated
        /// onto a path without adding a separator.
        /// </summary>
        private static string m_certificates = Path.DirectorySeparatorChar + "certificates";

        private static string m_firmwareFiles = Path.DirectorySeparatorChar + "firmwares";

        private static string m_bitmaps = Path.DirectorySeparatorChar + "images";

        private static string m_vcasamples = Path.DirectorySeparatorChar + "vca";

        private static string m_confDir = Path.DirectorySeparatorChar + "conf";

        private static string m_trDir = Path.DirectorySeparatorChar + "tr";

        private static string m_deviceConfigDir = Path.DirectorySeparatorChar + "DeviceConfig";

        private static string m_systemConfigDir = Path.DirectorySeparatorChar + "SystemConfig";

        private static string m_storageConfigDir = Path.DirectorySeparatorChar + "StorageConfig";

        private static string m_logDir = Path.DirectorySeparatorChar + "Log";

        private static string m_archivePlayerDir = Path.DirectorySeparatorChar + "ArchivePlayer";

        private static string m_configManagerDir = Path.DirectorySeparatorChar + "ConfigManager";

        private static string m_viewerDir = Path.DirectorySeparatorChar + "Viewer";

        private static string m_rcppDir = Path.DirectorySeparatorChar + "rcpp";

        private static string m_dumpDir = Path.DirectorySeparatorChar + "Dump";

        private static string m_configurationRepositoryDir = Path.DirectorySeparatorChar + "ConfigurationRepository";

        private static string m_snapshotsDir = Path.DirectorySeparatorChar + "Snapshots";

        private static string m_recordingsDir = Path.DirectorySeparatorChar + "Recordings";

        private static string m_webAppsDir = Path.DirectorySeparatorChar + "WebApps";

        private static string m_exportDir = Path.DirectorySeparatorChar + "Export";

        private static string m_tmpDir = Path.DirectorySeparatorChar + "tmp";

        private static string m_customViewsDir = Path.DirectorySeparatorChar + "Custom views";

        private static string m_telemetryDir = Path.DirectorySeparatorChar + "Telemetry";

        private static string m_firmwareFilesDir = Path.DirectorySeparatorChar + "FirmwareFiles";

        /// <summary>
        /// Redirect set by RedirectConfPath; empty means not redirected. When it is non-empty,
        /// GetConfPathAppData returns it as it stands and OpenConfigFile skips the legacy path
        /// migration.
        /// </summary>
        private static string m_rConfPath = "";

        /// <summary>
        /// Repository redirect set by RedirectConfPath. When non-empty, it takes precedence over
        /// the stored ConfigurationRepositoryPath value.
        /// </summary>
        private static string m_rConfigurationRepositoryPath = "";

        private static string m_cryptoConfigFile = "crypto.xml";

        private static string m_appConfigFile = "AppConfig.xml";

        private static string m_exportLimitFile = "ExportLimit.xml";

        private static string m_knownHosts = "known_hosts";

        private static string m_systemConfigFile = "vdb.xml";

        private static string m_exportFileDB = "FileDB.xml";

        /// <summary>
        /// Cached version string. It is null until the first successful lookup; after that it is
        /// returned without touching the file again. Failed lookups are not cached, so they retry
        /// on every call.
        /// </summary>
        private static string m_photonFlowVersion = null;

        /// <summary>
        /// One lock shared by both store clients, created with recursion support so a thread that
        /// holds it can take it again. Because both clients get the same instance, their locked
        /// sections exclude each other.
        /// </summary>
        private static ReaderWriterLockSlim m_sync = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Computed once at the end of Init. It is false if Init has not run or if the folder check
        /// threw.
        /// </summary>
        private static bool m_xmlBuilderDirExist = false;

        /// <summary>
        /// Cached result of UseCommonAppData. This field must stay declared above m_defaults:
        /// m_defaults' initializer already calls UseCommonAppData, and a field with an initializer
        /// placed after it would overwrite the cached value. s_useCommonAppDataReadDone has no
        /// initializer for the same reason.
        /// </summary>
        private static bool s_useCommonAppData = false;

        /// <summary>
        /// Defaults that GetValue uses in place of the caller's default whenever the XPath is one
        /// of these keys. They are computed once, when the type is initialized, from the folders
        /// chosen at that moment. A later RedirectConfPath does not change them, so the DBDir
        /// default keeps naming the conf folder that was current at type initialization. Example:
        /// with nothing stored, GetRecordingsPath returns the personal folder plus \Recordings.
        /// </summary>
        private static Dictionary<string, string> m_defaults = new Dictionary<string, string>
                                    {
                                        { Config.ConfRepositoryPath, Config.GetPersonalPath() + Config.m_configurationRepositoryDir },
                                        { Config.Snapshots, Config.GetPersonalPath() + Config.m_snapshotsDir },
                                        { Config.Recording, Config.GetPersonalPath() + Config.m_recordingsDir },
                                        { Config.WebApps, Config.GetLocalApplicationDataDir() + Config.m_webAppsDir },
                                        { Config.ExportDB, Config.GetPersonalPath() + Config.m_exportDir },
                                        { Config.DefExport, Config.GetPersonalPath() + Config.m_exportDir },
                                        { Config.DBDir, Config.GetConfPathAppData() + "\\" + Config.m_systemConfigFile },
                                        { Config.ConfVcaSamplesPath, Config.GetApplicationDataDir() + Config.m_vcasamples },
                                    };

        /// <summary>
        /// Holds the same XPath string as DBDir, which is a key in m_defaults. Any lookup through
        /// this constant therefore gets the m_defaults path, not the caller's default.
        /// </summary>
        public const String CustomSystemConfig = "/config/ConfigManager/SystemConfig";
        private const String c_repositoryConfigDirectoryName = "config";
        private const String c_repositorySolutionFileName = "ConfigurationManager.slnx";
        /// <summary>
        /// Set by UseCommonAppData after its first registry read, even when that read fails, so the
        /// registry is read at most once per process.
        /// </summary>
        private static bool s_useCommonAppDataReadDone;

        private const String ConfRepositoryPath = "/config/ConfigManager/General/ConfigurationRepositoryPath";
        private const String ConfVcaSamplesPath = "/config/ConfigManager/General/VcaSamplesPath";
        private const String Snapshots = "/config/directories/snapshots";
        private const String Recording = "/config/directories/recordings";
        private const String WebApps = "/config/directories/webapps";
        private const String ExportDB = "/config/directories/exportdb";
        private const String DefExport = "/config/ArchivePlayer/defaultExportPath";
        private const String DBDir = "/config/ConfigManager/SystemConfig";
        public const String DBEncryption = "/config/ConfigManager/Security/Database";
        /// <summary>
        /// The one AppConfig prefix that dbChanged forwards by default; see AllowedPaths.
        /// </summary>
        public const String Password = "/config/ConfigManager/Access/Password";
        public const String AuditPath = "/config/ConfigManager/Logging/Audit/Enabled";
        public const String AuditFolderPath = "/config/ConfigManager/Logging/Audit/Folder";

        /// <summary>
        /// When non-null, this replaces the executing assembly's location in GetBinPath, and with
        /// it the starting point of every root, conf and exe lookup. Set it before Init so the
        /// folders Init picks use it.
        /// </summary>
        public static String BinPath = null;

        private static string tr(string text)
        {
            // Looks up translated text under the "Config" context. This class uses it only for
            // message box captions and texts.
            return Britetec.Translator.Translate("Config", text);
        }

        #region Config Files
        /// <summary>
        /// Store identifiers. OpenConfigFile, CloseConfigFile, GetValue and SetValue act only on
        /// AppConfig and System. ExportLimit and Crypto are known only to GetConfigFileFullName,
        /// which returns their paths in the per-user conf folder.
        /// </summary>
        public enum ConfigFile
        {
            AppConfig,
            System,
            ExportLimit,
            Crypto
        }
        #endregion

        #region Apps
        public enum App
        {
            ArchivePlayer,
            ConfigManager,
            Viewer,
            MonitorWall,
            VIDOS
        }
        #endregion

        #region Dababase
        public enum DbStatus
        {
            NoPrivilege, //there is no read privilege - yes, really no privilare :)
            VServer,     //The database is managed by the vserver - DB will be closed on this error
            OpenError,   //When a database open error, informative text is stored in the message parameter
            UnknownError,
            ConnectionLost,
            NoAccess,
            Closed,
            Opened
        }
        #endregion

        #region Event
        public delegate void DBOpenedEvent(Config.ConfigFile cf, String ip);
        public delegate void DBClosedEvent(Config.ConfigFile cf, String ip);
        public delegate void DBErrorOpenEvent( Config.ConfigFile cf, Config.DbStatus type, String message, String ip);
        public delegate void DBConnectionLostEvent(Config.ConfigFile cf, String message, String ip);
        public delegate void DBChangedEvent( Config.ConfigFile cf, String xpath );
        public delegate void DBChangedByExternalEvent(Config.ConfigFile cf);
        public delegate void DBChangeReplyEvent(Config.ConfigFile cf, String xpath, bool success);
        public delegate void DBChangeReplyOEvent(Config.ConfigFile cf, String xpath, bool success, Object oTag);
        /// <summary>
        /// Raised with a null address after OpenConfigFile attaches a new client; not raised when
        /// the store was already open.
        /// </summary>
        public static event DBOpenedEvent dbOpened;
        public static event DBClosedEvent dbClosed;
        public static event DBErrorOpenEvent dbErrorOpen;
        public static event DBConnectionLostEvent dbConnectionLost
        {
            add{}
            remove{}
        }
        public static event DBChangedEvent dbChanged;
        /// <summary>
        /// Raised after an outside change to either file. For AppConfig it is raised on the thread
        /// of DeviceManager.SynchronizingObject; for System, on whatever thread the client reports
        /// the change from.
        /// </summary>
        public static event DBChangedByExternalEvent dbChangedByExternal;
        public static event DBChangeReplyEvent dbChangeReply
        {
            add{}
            remove{}
        }
        public static event DBChangeReplyOEvent dbChangeReplyO
        {
            add{}
            remove{}
        }
        #endregion Event

        #region Notch

        /// <summary>
        ///    The file system types.
        /// </summary>
        public enum FileSystemTypeEnum
        {
            /// <summary>
            ///    Type unknow
            /// </summary>

            UNKNOWN,

            /// <summary>
            ///    Type NTFS
            /// </summary>

            NTFS,

            /// <summary>
            ///    Type FAT32
            /// </summary>

            FAT32,

            /// <summary>
            ///    Type FAT
            /// </summary>

            FAT
        }
        #endregion

        /// <summary>
        ///    Abstraction class to structure the access to the application configuration file
        /// </summary>
        public class AppConfig
        {
            //A 'const' in a nested call always defines the scope to the nested call. So the referenced Config class is considered as a global Config class in the project - which is wrong!
            #region Private Attributes

            /// <summary>
            ///    Path: The configuration file that the access applies to
            /// </summary>
            private const ConfigFile cf = ConfigFile.AppConfig;
            #endregion

            #region Methodes

            /// <summary>
            ///   Path: Method to the get the value of an attribute as string
            /// </summary>
            /// <param name="path"> Xpath </param>
            /// <param name="defVal"> Value to be defined if the value cannot be resolved.</param>
            /// <returns> The value corresponding to the xpath: path </returns>
            /// 

            public static string Get(String path, String defVal)
            {
                // Forwards to the outer getter for the AppConfig store. If the XPath is a key of
                // m_defaults, the passed default is ignored, and an empty stored value also yields
                // that default.
                return Config.GetValue(Config.ConfigFile.AppConfig, path, defVal);
            }

            /// <summary>
            ///    Method to the get the value of an attribute as boolean 
            /// </summary>
            /// <param name="path"> Xpath </param>
            /// <param name="defVal"> Value to be defined if the value cannot be resolved.</param>
            /// <returns> The value corresponding to the xpath: path </returns>

            public static bool GetBool(String path, bool defVal)
            {
                // Parsing goes through Convert.ToBoolean, so only "True" or "False", in any letter
                // case, are read. Stored text such as "1" or "yes" returns defVal.
                return Config.GetBoolValue(Config.ConfigFile.AppConfig, path, defVal);
            }

            /// <summary>
            ///    Method to the get the value of an attribute as int 
            /// </summary>
            /// <param name="path"> Xpath </param>
            /// <param name="defVal"> Value to be defined if the value cannot be resolved.</param>
            /// <returns> The value corresponding to the xpath: path </returns>

            public static int GetInt32(String path, int defVal)
            {
                return Config.GetInt32Value(Config.ConfigFile.AppConfig, path, defVal);
            }

            /// <summary>
            ///    Method to the get the value of an attribute as int 
            /// </summary>
            /// <param name="path"> Xpath </param>
            /// <param name="defVal"> Value to be defined if the value cannot be resolved.</param>
            /// <returns> The value corresponding to the xpath: path </returns>

            public static uint GetUInt32(String path, uint defVal)
            {
                return Config.GetUInt32Value(Config.ConfigFile.AppConfig, path, defVal);
            }

            #endregion
        }

        /// <summary>
        ///    Initializes the application directories and copies the default configuration files.
        /// </summary>

        public static bool Init()
        {
            // initialize the static read members
            ReadRegistry();

            // Check of the app is running from the installation  path
            if (GetAppRootDirectory().CompareTo(m_instPathConfigManager) == 0)
            {
                // The root is compared with the registered folder using String.CompareTo, which is
                // culture-sensitive and case-sensitive. A difference in case or a trailing
                // backslash keeps this flag false.
                m_runningFromRegisteredPath = true;
            }

            // Folders are created before any file is copied, because the copies below write into
            // the conf and export folders. CheckCreateDir logs and swallows failures, so a folder
            // that cannot be created does not stop Init; the later copy into it fails instead.
            // Only ArchivePlayer, ConfigManager and Viewer get log folders, matching the cases
            // GetLogPath handles.
            CheckCreateDir(GetApplicationDataDir(), true);
            CheckCreateDir(GetPersonalPath(), true);
            CheckCreateDir(GetConfPathAppData(), true);
            CheckCreateDir(GetLogPath(App.ArchivePlayer), true);
            CheckCreateDir(GetLogPath(App.ConfigManager), true);
            CheckCreateDir(GetLogPath(App.Viewer), true);
            CheckCreateDir(GetLogRcppPath(App.ArchivePlayer), true);
            CheckCreateDir(GetLogRcppPath(App.ConfigManager), true);
            CheckCreateDir(GetLogRcppPath(App.Viewer), true);
            CheckCreateDir(GetPersonalPath() + m_configurationRepositoryDir, true);
            CheckCreateDir(GetPersonalPath() + m_snapshotsDir, true);
            CheckCreateDir(GetPersonalPath() + m_recordingsDir, true);
            CheckCreateDir(GetPersonalPath() + m_exportDir, true);
            CheckCreateDir(GetTmpPath(), true);
            CheckCreateDir(GetPersonalPath() + m_telemetryDir, true);
            CheckCreateDir(GetPersonalPath() + m_firmwareFilesDir, true);
            CheckCreateDir(GetPersonalPath() + m_customViewsDir, true);

            // One-time move of camera-trainer samples from the old sod folder to the CT folder. It
            // runs only when the old folder exists and the new one does not, so an existing CT
            // folder is never merged or overwritten. Directory.Move is not wrapped in a try block,
            // so an exception here leaves Init by throwing.
            if (Directory.Exists(GetOldSODPath()) && !Directory.Exists(GetNewCameraTrainerPath()))
            {
                Directory.Move(GetOldSODPath(), GetNewCameraTrainerPath());
            }

            // AppConfig.xml is copied from the conf folder beside the installed binaries only when
            // the per-user copy is missing, so user changes survive restarts. The abort flag also
            // decides whether a failure shows a message box.
            bool blExists = false;
            // AppConfig.xml
            blExists = CheckCreateFile(Path.Combine(GetConfPathAppRoot(), m_appConfigFile), Path.Combine(GetConfPathAppData(), m_appConfigFile), m_abortIfSdAppConfigNotFound);
            if (!blExists)
            {
                if (m_abortIfSdAppConfigNotFound)
                {
                    return false;
                }
            }
            // crypto.xml
            CheckCreateFile(Path.Combine(GetConfPathAppRoot(), m_cryptoConfigFile), Path.Combine(GetConfPathAppData(), m_cryptoConfigFile), false);
            // crypto.xml is seeded without a message and its result is ignored. The certificates
            // folder is created whatever that result is.
            CheckCreateDir(GetCertificatesPath(), false);
            // vdb.xml
            blExists = false;
            // Outside the registered install, the source vdb.xml comes from the conf folder that
            // GetConfPathAppRoot finds, and the skeleton is the fallback. Example: when the
            // per-user vdb.xml already exists, CheckCreateFile returns true at once, so neither
            // the copy nor the skeleton runs.
            if (!m_runningFromRegisteredPath)
            {
                blExists = CheckCreateFile(Path.Combine(GetConfPathAppRoot(), m_systemConfigFile), Path.Combine(GetConfPathAppData(), m_systemConfigFile), m_abortIfSdSystemNotFound);
                if (!blExists)
                {
                    //create a dummy xml if vdb.xml doesnt exist
                    blExists = CreateDefaultVdbXml();
                }
                if (!blExists)
                {
                    if (m_abortIfSdSystemNotFound)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // On the registered-install branch, blExists is still false, so the sources are
                // tried in order: the MonitorWall install conf folder, then the ConfigManager
                // install conf folder, then the skeleton. Each install step runs only when its
                // install path is non-empty.
                if(!blExists && IsInstalledMonitorWall)
                {
                    blExists = CheckCreateFile(Path.Combine(m_instPathMonitorWall + m_confDir, m_systemConfigFile), Path.Combine(GetConfPathAppData(), m_systemConfigFile), m_abortIfSdSystemNotFound);
                }
                if (!blExists && IsInstalledConfigManager)
                {
                    blExists = CheckCreateFile( Path.Combine(m_instPathConfigManager + m_confDir, m_systemConfigFile), Path.Combine(GetConfPathAppData(), m_systemConfigFile), m_abortIfSdSystemNotFound);
                }
                if (!blExists)
                {
                    blExists = CreateDefaultVdbXml();
                }
                if (!blExists)
                {
                    if (m_abortIfSdSystemNotFound)
                    {
                        return false;
                    }
                }
            }

            // The export file database is seeded into the personal Export folder only outside the
            // registered install; an existing copy is kept.
            if (!m_runningFromRegisteredPath)
            {
                CheckCreateFile(Path.Combine(GetConfPathAppRoot(), m_exportFileDB), Path.Combine(GetPersonalPath() + m_exportDir, m_exportFileDB), false);
            }

            // Clears file attributes on every XML file in the per-user conf folder, so copies
            // taken from a read-only source can be written by the store clients.
            CheckPermissions(GetConfPathAppData(), "*.xml");

            // XMLBuilder
            String fConfigPath = GetDeviceConfigPath();
            // The flag is computed inside a try block, so a failing folder check leaves it false
            // instead of failing Init.
            try
            {
                m_xmlBuilderDirExist = Directory.Exists(fConfigPath + @"\xmlbuilder");
            }
            catch
            {
                ;
            }

            // Reaching here means the required files exist, or the abort flags allowed going on
            // without them. The stores are still closed and must be opened with OpenConfigFile.
            return true;
        }
        
        public static void Shutdown()
        {
            // Closes both stores. Each close is skipped when its store is already closed, so a
            // second call does nothing.
            CloseConfigFile(ConfigFile.AppConfig);
            CloseConfigFile(ConfigFile.System);
        }

        #region DB Handling
        /// <summary>
        /// Disconnects the client, detaches the handlers that OpenConfigFile attached, and clears
        /// the field before raising dbClosed, so handlers see the store as closed. Removing with a
        /// new delegate works because delegates compare equal when their target and method match.
        /// ExportLimit and Crypto fall through with no effect.
        /// </summary>
        public static void CloseConfigFile( ConfigFile cf)
        {
            switch (cf)
            {
                case ConfigFile.AppConfig:
                    if (m_sdAppConfig != null)
                    {
                        m_sdAppConfig.Disconnect();
                        m_sdAppConfig.ExternalDatabaseChanged -= new Britetec.SystemData.DBChangedByExternalEvent(OnAppConfigChangedByExternal);
                        m_sdAppConfig.DatabaseChanged -= new DatabaseChangedEvent(OnAppConfigChanged);
                        m_sdAppConfig = null;
                        if (dbClosed != null)
                        {
                            dbClosed(cf, null);
                        }
                    }
                    break;
                case ConfigFile.System:
                    if (m_sdSystemLocal != null)
                    {
                        m_sdSystemLocal.Disconnect();
                        m_sdSystemLocal.DatabaseChanged -= new DatabaseChangedEvent(OnDBChanged);
                        m_sdSystemLocal.ExternalDatabaseChanged -= new Britetec.SystemData.DBChangedByExternalEvent(OnSystemChangedByExternal);
                        m_sdSystemLocal = null;
                        if (dbClosed != null)
                        {
                            dbClosed(cf, null);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Attaches a client to the store's per-user file and hooks its change events. A store that
        /// is already open is left as it is and the call returns true; ExportLimit and Crypto also
        /// return true without opening anything. Any exception is reported through dbErrorOpen with
        /// DbStatus.OpenError and the exception message, and the method returns false. Call Init
        /// first, since the client is pointed at the file Init copies.
        /// </summary>
        public static bool OpenConfigFile( ConfigFile cf)
        {
            try
            {
                switch (cf)
                {
                    case ConfigFile.AppConfig:
                        if (m_sdAppConfig == null)
                        {
                            m_sdAppConfig = new SystemDataFileClient(Path.Combine(GetConfPathAppData(), m_appConfigFile), m_sync, true, null);
                            // Stored paths are rebased only when the conf folder has not been
                            // redirected, so a redirected configuration keeps its paths as stored.
                            if (m_rConfPath.Length == 0)
                            {
                                LegacyDataMigration.RebaseSavedPaths(
                                    path =>
                                    {
                                        // Adapts the client's GetElement, which reports presence
                                        // through a ref flag, to the lookup shape the migration
                                        // expects: null for a missing element, otherwise the text.
                                        bool valueExists = true;
                                        string value = m_sdAppConfig.GetElement(path, ref valueExists);
                                        return valueExists ? value : null;
                                    },
                                    (path, value) => m_sdAppConfig.SetElement(path, value),
                                    m_sdAppConfig.TryWriteSync);
                            }
                            // Handlers are attached after the migration has run, so writes made by
                            // the migration are not passed through these handlers.
                            m_sdAppConfig.ExternalDatabaseChanged += new Britetec.SystemData.DBChangedByExternalEvent(Config.OnAppConfigChangedByExternal);
                            m_sdAppConfig.DatabaseChanged += new DatabaseChangedEvent(Config.OnAppConfigChanged);
                            if (dbOpened != null)
                            {
                                dbOpened(cf, null);
                            }
                        }
                        break;
                    case ConfigFile.System:
                        if (m_sdSystemLocal == null)
                        {
                            // vdb.xml is always opened from the per-user conf folder here, not
                            // from the custom location GetConfigFileFullName may report.
                            m_sdSystemLocal = new SystemDataFileClient(Path.Combine(GetConfPathAppData(), m_systemConfigFile), m_sync, false, null);
                            m_sdSystemLocal.DatabaseChanged += new DatabaseChangedEvent(Config.OnDBChanged);
                            m_sdSystemLocal.ExternalDatabaseChanged += new Britetec.SystemData.DBChangedByExternalEvent(Config.OnSystemChangedByExternal);
                            if (dbOpened != null)
                            {
                                dbOpened(cf, null);
                            }
                        }
                        break;
                }
                return true;
            }
            catch (Exception e)
            {
                if (dbErrorOpen != null)
                {
                    dbErrorOpen(cf, DbStatus.OpenError, e.Message, null);
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the live client for direct access, or null when the store is closed or is
        /// ExportLimit or Crypto. The reference is stale after CloseConfigFile.
        /// </summary>
        public static ISystemData GetConfigFileRef(ConfigFile cf)
        {
            switch (cf)
            {
                case ConfigFile.AppConfig:
                    return (ISystemData)m_sdAppConfig;

                case ConfigFile.System:
                    return (ISystemData)m_sdSystemLocal;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Every typed getter works the same way. The default is turned into text, GetValue returns
        /// either the stored text or that default text, and Convert parses the result in the
        /// current culture. Any parse failure or overflow returns defVal. Example: a stored "300"
        /// overflows a Byte and yields defVal, while a stored "42" yields 42.
        /// </summary>
        public static Byte GetByteValue(ConfigFile cf, String path, Byte defVal)
        {
            try
            {
                return System.Convert.ToByte(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        public static Int16 GetInt16Value(ConfigFile cf, String path, Int16 defVal)
        {
            try
            {
                return System.Convert.ToInt16(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        /// <summary>
        /// Convert.ToInt32 accepts an optional sign and surrounding white space but no decimal
        /// point. Example: a stored " -7 " gives -7, while "12.5" gives defVal.
        /// </summary>
        public static Int32 GetInt32Value(ConfigFile cf, String path, Int32 defVal)
        {
            try
            {
                return System.Convert.ToInt32(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        #region Dialog
        /// <summary>
        ///    Wird beim Start eines Fensters oder Dialoges verwendet um die 
        ///    Größe, Position und Status (normal, minimiert oder maximiert) aus 
        ///    der appconfig zu holen.
        /// </summary>
        /// <param name="path">der Pfad in der appconfig mit dem die Werte abgelegt wurden</param>
        /// <param name="c">Form - Höhe und Breite werden beim Start gesetzt</param>

        public static void RestoreDialogRect(String path, Form c, Britetec.VidosLite.ConfigManager.Utility.Rect defaults, Form owner = null)
        {
            // Loads the saved bounds and keeps them if their title strip is reachable on some
            // screen; otherwise the window is recentred. The size is always kept as saved.
            int top, left, width, height;
            bool m_bMax;
            Rectangle[] workingAreas;

            // Without an explicit owner, the form's Owner is used, which may be null.
            owner = owner ?? c.Owner;

            // Each missing or unparsable coordinate falls back to its own field of defaults, so a
            // half-written record mixes saved and default values.
            top    = GetInt32Value(ConfigFile.AppConfig, path + @"/Top",    defaults.Top   );
            left   = GetInt32Value(ConfigFile.AppConfig, path + @"/Left",   defaults.Left  );
            width  = GetInt32Value(ConfigFile.AppConfig, path + @"/Width",  defaults.Width );
            height = GetInt32Value(ConfigFile.AppConfig, path + @"/Height", defaults.Height);

            m_bMax = GetBoolValue(ConfigFile.AppConfig, path + @"/Max", false);

            // A minimized owner is ignored, since its bounds do not describe where it is shown.
            // Recentring then uses the primary screen's working area.
            Rectangle? ownerBounds = ((owner != null) && (owner.WindowState != FormWindowState.Minimized) ) ? owner.Bounds : new Rectangle?();
            // Area used to clamp a recentred window: the working area of the screen that holds
            // most of the owner, or else the primary screen's.
            Rectangle fallbackArea = ownerBounds.HasValue ? Screen.FromRectangle(ownerBounds.Value).WorkingArea : Screen.PrimaryScreen.WorkingArea;
            Rectangle savedBounds = new Rectangle(left, top, width, height);
            // Working areas exclude the taskbar, so a title bar hidden under it counts as
            // unreachable.
            workingAreas = Screen.AllScreens.Select(screen => screen.WorkingArea).ToArray();
            Rectangle dialogBounds = GetReachableDialogBounds(
                savedBounds,
                workingAreas,
                fallbackArea,
                ownerBounds);

            // StartPosition is switched to Manual only when the bounds were moved, so the moved
            // location is kept when the form is shown. When nothing moved, the form's own
            // StartPosition still decides.
            if (dialogBounds.Location != savedBounds.Location)
            {
                c.StartPosition = FormStartPosition.Manual;
            }

            c.SetBounds(dialogBounds.X, dialogBounds.Y, dialogBounds.Width, dialogBounds.Height);

            // Maximizing after SetBounds leaves the saved bounds as the size the window returns to
            // when restored.
            if (m_bMax)
            {
                c.WindowState = FormWindowState.Maximized;
            }
        }

        /// <summary>
        /// Keeps the saved bounds when a strip along their top, min(32, height) pixels tall, lies
        /// fully inside one working area over at least min(120, width) pixels. Otherwise it centres
        /// the rectangle on the owner or fallback area and clamps it into the fallback area.
        /// Example: saved bounds (3000, 100, 800, 600) on a single 1920x1040 area miss the screen,
        /// so the window is centred at (560, 220), and min(560, 1920 - 800) keeps it inside the
        /// area.
        /// </summary>
        internal static Rectangle GetReachableDialogBounds(
            Rectangle savedBounds,
            IEnumerable<Rectangle> workingAreas,
            Rectangle fallbackArea,
            Rectangle? ownerBounds)
        {
            // Both minimums shrink for small windows, so a window narrower than 120 pixels only
            // needs its full width on screen. With both width and height zero, the empty
            // intersection meets both tests and the saved bounds are kept.
            int minimumVisibleWidth = Math.Min(120, savedBounds.Width);
            int minimumVisibleHeight = Math.Min(32, savedBounds.Height);
            Rectangle titleArea = new Rectangle(
                savedBounds.X,
                savedBounds.Y,
                savedBounds.Width,
                minimumVisibleHeight);

            foreach (Rectangle workingArea in workingAreas)
            {
                Rectangle visibleTitleArea = Rectangle.Intersect(titleArea, workingArea);
                // The height test requires the whole strip to sit vertically inside one area, so a
                // strip split across two stacked monitors fails for each of them. Example: x =
                // 1850 on a 1920-wide area leaves 70 visible pixels, below 120, so the window is
                // moved.
                if (visibleTitleArea.Width >= minimumVisibleWidth &&
                    visibleTitleArea.Height == minimumVisibleHeight)
                {
                    return savedBounds;
                }
            }

            Rectangle ownerArea = ownerBounds ?? fallbackArea;
            // Integer centring. When the rectangle is larger than the owner, the offset is
            // negative and the window starts left of or above the owner.
            int centeredLeft = ownerArea.Left + (ownerArea.Width - savedBounds.Width) / 2;
            int centeredTop = ownerArea.Top + (ownerArea.Height - savedBounds.Height) / 2;
            // Min keeps the right or bottom edge inside the area, and the Max applied afterwards
            // wins. A window larger than the area is therefore pinned to the area's left or top
            // edge. Example: width 2000 in a 1920-wide area gives min(c, -80), then max(0, -80) =
            // 0.
            int reachableLeft = Math.Max(
                fallbackArea.Left,
                Math.Min(centeredLeft, fallbackArea.Right - savedBounds.Width));
            int reachableTop = Math.Max(
                fallbackArea.Top,
                Math.Min(centeredTop, fallbackArea.Bottom - savedBounds.Height));

            return new Rectangle(
                reachableLeft,
                reachableTop,
                savedBounds.Width,
                savedBounds.Height);
        }
        /// <summary>
        ///    Wird beim Start eines Fensters oder Dialoges verwendet um die 
        ///    Position aus der appconfig zu holen.
        /// </summary>
        /// <param name="path">der Pfad in der appconfig mit dem die Werte abgelegt wurden</param>
        /// <param name="c">Form - Höhe und Breite werden beim Start gesetzt</param>
        /// <param name="defX">der X-Wert, mit dem die Form angelegt werden soll, wenn der X-Wert aus der appconfig negativ ist</param>
        /// <param name="defY">der Y-Wert, mit dem die Form angelegt werden soll, wenn der Y-Wert aus der appconfig negativ ist</param>

        public static void RestoreDialogLocation(String path, Form c, int defX = 200, int defY = 200)
        {
            // Restores only the location, not the size; each coordinate is read independently.
            int top;
            int left;

            top = GetInt32Value(ConfigFile.AppConfig, path + @"/Top", defY);
            // Any negative value is replaced by the default, including a position on a monitor
            // left of or above the primary one. Positive coordinates beyond every screen are not
            // checked.
            if (top < 0)
            {
                top = defY;
            }
            left = GetInt32Value(ConfigFile.AppConfig, path + @"/Left", defX);
            if (left < 0)
            {
                left = defX;
            }
            c.Location = new Point(left, top);

        }
        #endregion

        public static Int64 GetInt64Value(ConfigFile cf, String path, Int64 defVal)
        {
            try
            {
                return System.Convert.ToInt64(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        public static SByte GetSByteValue(ConfigFile cf, String path, SByte defVal)
        {
            try
            {
                return System.Convert.ToSByte(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        public static UInt16 GetUInt16Value(ConfigFile cf, String path, UInt16 defVal)
        {
            try
            {
                return System.Convert.ToUInt16(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        public static UInt32 GetUInt32Value(ConfigFile cf, String path, UInt32 defVal)
        {
            try
            {
                return System.Convert.ToUInt32(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }
        
        public static UInt64 GetUInt64Value(ConfigFile cf, String path, UInt64 defVal)
        {
            try
            {
                return System.Convert.ToUInt64(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        public static decimal GetDecimalValue(ConfigFile cf, String path, Decimal defVal)
        {
            try
            {
                // Parses with the invariant culture's number format and NumberStyles.Any, which
                // accepts currency symbols, thousands separators, exponents and surrounding white
                // space. The other getters parse in the current culture instead.
                return GuardedConvert.ToDecimal(
                    GetValue(cf, path, defVal.ToString()),
                    NumberStyles.Any,
                    CultureInfo.InvariantCulture.NumberFormat);
            }
            catch
            {
                return defVal;
            }
        }

        public static bool GetBoolValue(ConfigFile cf, String path, bool defVal)
        {
            try
            {
                // The setters store bool.ToString(), which is "True" or "False"; Convert.ToBoolean
                // reads these back in any letter case. "1", "0" or "yes" are rejected and return
                // defVal.
                return System.Convert.ToBoolean(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        public static Char GetCharValue(ConfigFile cf, String path, Char defVal)
        {
            try
            {
                // Convert.ToChar needs text of exactly one character; an empty or longer value
                // returns defVal.
                return System.Convert.ToChar(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        public static Single GetSingleValue(ConfigFile cf, String path, Single defVal)
        {
            try
            {
                // Values are written with ToString and parsed with Convert, both in the current
                // culture, so they round-trip when read under the culture they were written in.
                return System.Convert.ToSingle(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        public static double GetDoubleValue(ConfigFile cf, String path, double defVal)
        {
            try
            {
                return System.Convert.ToDouble(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        public static String GetValue( ConfigFile cf, String path, String defVal)
        {
            Boolean m = true;
            Boolean isDefSettingsElement = false;

            // A key in m_defaults overrides the caller's default, so for those XPaths the passed
            // defVal is never returned. The flag also makes an empty stored value fall back to the
            // default.
            if (m_defaults.ContainsKey(path))
            {
                defVal = m_defaults[path];
                isDefSettingsElement = true;
            }
            try
            {
                switch (cf)
                {
                    case ConfigFile.AppConfig:
                    {
                        // A closed store yields the default instead of an error, so callers can
                        // read settings before OpenConfigFile or after Shutdown.
                        if(m_sdAppConfig == null)
                        {
                            return defVal;
                        }

                        String rVal = m_sdAppConfig.GetElement(path, ref m);
                        // GetElement sets the presence flag. A missing element always yields the
                        // default; an empty one does so only for m_defaults keys. Example: an
                        // empty snapshots element returns the personal folder plus \Snapshots,
                        // while an empty element under another XPath returns "".
                        if (!m || (String.IsNullOrEmpty(rVal) && isDefSettingsElement)) //if value from config is empty lets return default value
                        {
                            rVal = defVal;
                        }
                        return rVal;
                    }

                    case ConfigFile.System:
                    {
                        if (m_sdSystemLocal == null)
                        {
                            return defVal;
                        }

                        String rVal = m_sdSystemLocal.GetElement(path, ref m);
                        // For vdb.xml, only a missing element falls back; an empty element is
                        // returned as "".
                        if (!m)
                        {
                            rVal = defVal;
                        }
                        return rVal;
                    }
                }
            }
            catch
            { ; }

            // Reached after any exception in the client; returns the default, possibly already
            // replaced from m_defaults.
            return defVal;
        }

        public static void SetByteValue(ConfigFile cf, String path, Byte val)
        {
            SetValue(cf, path, val.ToString());
        }

        public static void SetInt16Value(ConfigFile cf, String path, Int16 val)
        {
            SetValue(cf, path, val.ToString());
        }

        public static void SetInt32Value(ConfigFile cf, String path, Int32 val)
        {
            SetValue(cf, path, val.ToString());
        }

        #region Dialog
        /// <summary>
        ///    Wird bei Programmende verwendet um die aktuelle Größe, Position und 
        ///    Status (normal, minimiert oder maximiert) in der appconfig 
        ///    abzulegen.
        /// </summary>
        /// <param name="path">der Pfad in der appconfig mit dem die Werte abgelegt werden</param>
        /// <param name="c">Form - mit Höhe und Breite</param>

        public static void SetDialogRect(String path, Form c)
        {
            
            bool state;
            Rectangle savedBounds;

            // When the window is maximized, RestoreBounds gives the normal-state rectangle, so a
            // later restore reopens at a usable size and the Max flag maximizes it again. Any
            // other state is stored with its current Bounds and Max set to false.
            state = (c.WindowState == FormWindowState.Maximized);
            savedBounds = state ? c.RestoreBounds : c.Bounds;

            SetInt32Value(ConfigFile.AppConfig, path + @"/Top", savedBounds.Top);
            SetInt32Value(ConfigFile.AppConfig, path + @"/Left", savedBounds.Left);
            SetInt32Value(ConfigFile.AppConfig, path + @"/Width", savedBounds.Width);
            SetInt32Value(ConfigFile.AppConfig, path + @"/Height", savedBounds.Height);
            SetBoolValue(ConfigFile.AppConfig, path + @"/Max", state);

        }

         /// <summary>
        ///    Wird bei Programmende verwendet um die aktuelle Position in der appconfig 
        ///    abzulegen.
        /// </summary>
        /// <param name="path">der Pfad in der appconfig mit dem die Werte abgelegt werden</param>
        /// <param name="c">Form - mit Höhe und Breite</param>

        public static void SetDialogPos(String path, Control c)
        {
            // Stores only Top and Left, the pair that RestoreDialogLocation reads back.
            SetInt32Value(ConfigFile.AppConfig, path + @"/Top", c.Top);
            SetInt32Value(ConfigFile.AppConfig, path + @"/Left", c.Left);
        }
        #endregion

        public static void SetInt64Value(ConfigFile cf, String path, Int64 val)
        {
            SetValue(cf, path, val.ToString());
        }

        public static void SetSByteValue(ConfigFile cf, String path, SByte val)
        {
            SetValue(cf, path, val.ToString());
        }

        public static void SetUInt16Value(ConfigFile cf, String path, UInt16 val)
        {
            SetValue(cf, path, val.ToString());
        }

        public static void SetUInt32Value(ConfigFile cf, String path, UInt32 val)
        {
            SetValue(cf, path, val.ToString());
        }

        public static void SetUInt64Value(ConfigFile cf, String path, UInt64 val)
        {
            SetValue(cf, path, val.ToString());
        }

        public static void SetDecimalValue(ConfigFile cf, String path, Decimal val)
        {
            SetValue(cf, path, val.ToString());
        }

        public static void SetBoolValue(ConfigFile cf, String path, bool val)
        {
            SetValue(cf, path, val.ToString());
        }

        public static void SetCharValue(ConfigFile cf, String path, Char val)
        {
            SetValue(cf, path, val.ToString());
        }

        public static void SetSingleValue(ConfigFile cf, String path, Single val)
        {
            SetValue(cf, path, val.ToString());
        }

        public static void SetDoubleValue(ConfigFile cf, String path, double val)
        {
            SetValue(cf, path, val.ToString());
        }

        public static void SetValue(ConfigFile cf, String path, String val)
        {
            SetValue( cf, path, val, null );
        }

        /// <summary>
        /// SecureString overload: unwraps the secret only for the duration of the write.
        /// </summary>
        public static void SetValue(ConfigFile cf, String path, System.Security.SecureString val)
        {
            Britetec.VidosLite.ConfigManager.Utility.SecureStringTools.Use(val, value => SetValue(cf, path, value, null));
        }

        /// <summary>
        /// Writes are dropped without notice while the store is closed. Exceptions from the client
        /// are logged to the console instead of thrown, so callers get no sign of failure.
        /// </summary>
        public static void SetValue( ConfigFile cf, String path, String val, Object oTag)
        {
            try
            {
                switch (cf)
                {
                    case ConfigFile.AppConfig:
                        {
                            if (m_sdAppConfig == null)
                            {
                                return;
                            }

                            m_sdAppConfig.SetElement(path, val);
                            break;
                        }

                    case ConfigFile.System:
                        {
                            if (m_sdSystemLocal == null)
                            {
                                return;
                            }

                            m_sdSystemLocal.SetElement(path, val);
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                Britetec.Util.Logger.Console(e.Message);
            }
        }

        /// <summary>
        /// Same contract as SetValue: no effect while the store is closed or for ExportLimit and
        /// Crypto, and client errors are only logged.
        /// </summary>
        public static void RemoveNode(ConfigFile cf, String path)
        {
            SystemDataFileClient DatabaseRef = null;

            switch (cf)
            {
                case ConfigFile.AppConfig:
                    {
                        DatabaseRef = m_sdAppConfig;
                        break;
                    }

                case ConfigFile.System:
                {
                        DatabaseRef = m_sdSystemLocal;
                        break;
                    }
            }

            try
            {
                if (DatabaseRef != null)
                {
                    DatabaseRef.RemoveElement(path);
                }
            }
            catch (Exception e)
            {
                Britetec.Util.Logger.Console(e.Message);
            }
        }

        /// <summary>
        /// True when ReadRegistry found a non-empty ConfigManager install path.
        /// </summary>
        public static bool IsInstalledConfigManager
        {
            get
            {
                return m_instPathConfigManager.Length > 0;
            }
        }
        public static bool IsInstalledMonitorWall
        {
            get
            {
                return m_instPathMonitorWall.Length > 0;
            }
        }

        public static bool IsRunningFromRegisteredPath
        {
            get
            {
                return m_runningFromRegisteredPath;
            }
        }

        public static bool AbortIfSdAppConfigNotFound
        {
            get
            {
                return m_abortIfSdAppConfigNotFound;
            }
            set
            {
                m_abortIfSdAppConfigNotFound = value;
            }
        }

        public static bool AbortIfSdSystemNotFound
        {
            get
            {
                return m_abortIfSdSystemNotFound;
            }
            set
            {
                m_abortIfSdSystemNotFound = value;
            }
        }

        /// <summary>
        /// DBDir is a key of m_defaults, so the default passed here is the one GetValue would use
        /// anyway. Returns the stored value, or else the per-user vdb.xml path computed at type
        /// initialization.
        /// </summary>
        public static String SCPathDefault
        {
            get
            {
                return GetValue(ConfigFile.AppConfig, DBDir, m_defaults[DBDir]);
            }
        }

        /// <summary>
        /// Path of the system store as configured, which may differ from the per-user file that
        /// OpenConfigFile actually attaches to.
        /// </summary>
        public static String SCPath
        {
            get
            {
                return GetConfigFileFullName(ConfigFile.System);
            }
        }

        public static String AppConfigPath
        {
            get
            {
                return GetConfigFileFullName(ConfigFile.AppConfig);
            }
        }

        /// <summary>
        /// AppConfig.xml in the conf folder found from the binaries, which is the source Init
        /// copies from.
        /// </summary>
        public static String AppConfigPathInAppRoot
        {
            get
            {
                return Path.Combine(GetConfPathAppRoot(), m_appConfigFile);
            }
        }

        /// <summary>
        /// Convert.ToBoolean rules apply, so only "True" turns auditing on; any other or missing
        /// value leaves it off.
        /// </summary>
        public static bool Audit
        {
            get
            {
                return GetBoolValue(ConfigFile.AppConfig, AuditPath, false);
            }
        }

        public static String AuditFolder
        {
            get
            {
                return GetValue(ConfigFile.AppConfig, AuditFolderPath, "");
            }
        }

        public static String ConfigurationRepositoryDir
        {
            get
            {
                return m_configurationRepositoryDir;
            }
        }

        /// <summary>
        /// A redirect set by RedirectConfPath takes precedence over the stored value. The setter
        /// still writes to AppConfig, but the getter ignores that value while a redirect is active.
        /// </summary>
        public static String ConfigurationRepositoryPath
        {
            get
            {
                if (m_rConfigurationRepositoryPath.Length > 0)
                {
                    return m_rConfigurationRepositoryPath;
                }
                return GetValue(ConfigFile.AppConfig, ConfRepositoryPath, m_defaults[ConfRepositoryPath]);
            }
            set
            {
                SetValue(ConfigFile.AppConfig, ConfRepositoryPath, value);
            }
        }

        public static String VcaSamplePath
        {
            get
            {
                return GetValue(ConfigFile.AppConfig, ConfVcaSamplesPath, m_defaults[ConfVcaSamplesPath]);
            }
            set
            {
                SetValue(ConfigFile.AppConfig, ConfVcaSamplesPath, value);
            }
        }

        /// <summary>
        /// With nothing stored, this equals GetNewCameraTrainerPath, the folder Init moves old
        /// samples into.
        /// </summary>
        public static String CameraTrainerPath
        {
            get
            {
                return VcaSamplePath + "\\CT";
            }
        }

        public static bool XmlBuilderDirExist
        {
            get
            {
                return m_xmlBuilderDirExist;
            }
        }

        /// <summary>
        /// True while the AppConfig client is attached; the same test IsOpenConfigFile makes.
        /// </summary>
        public static bool IsAppConfigLoaded
        {
            get
            {
                return m_sdAppConfig != null;
            }
        }

        /// <summary>
        /// Returns false when the key is missing or cannot be opened. Init ignores the result, and
        /// the install path then stays empty.
        /// </summary>
        private static bool ReadRegistry()
        {
            RegistryKey hKey = null;
            try
            {
                hKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\MIVOTRA\ConfigurationManager\InstalledApps");
                if (hKey == null)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            // get all values from key and compare names
            String[] valueNames = hKey.GetValueNames();
            foreach (String names in valueNames)
            {
                // Only the value named exactly ConfigManager is used; CompareTo is case-sensitive,
                // and other value names are ignored.
                if (names.CompareTo("ConfigManager") == 0)
                {
                    m_instPathConfigManager = hKey.GetValue(names).ToString();
                }
            }
            hKey.Close();
            return true;
        }

        /// <summary>
        /// Walks up from the folder of the binaries, testing that folder first, and returns the
        /// first folder that has a subfolder named conf. Example: binaries in C:\App\bin with a
        /// sibling C:\App\conf give C:\App. Directory.GetDirectories is not guarded, so an
        /// unreadable folder on the way throws.
        /// </summary>
        public static String GetAppRootDirectory()
        {
            // The variants strip a leading separator. Since DirectoryInfo.Name never contains one,
            // only the plain "conf" can match, and the match is case-sensitive.
            String[] sConfDirVariants = { m_confDir, m_confDir.TrimStart("/".ToCharArray()), m_confDir.TrimStart("\\".ToCharArray()) };
            DirectoryInfo dir = new DirectoryInfo(GetBinDirectory());
            do
            {
                foreach (String d in Directory.GetDirectories(dir.FullName))
                {
                    DirectoryInfo cdir = new DirectoryInfo(d);
                    if (sConfDirVariants.Contains(cdir.Name))
                    {
                        return dir.FullName;
                    }
                }
                // Parent becomes null above the drive root, which ends the loop.
                dir = dir.Parent;
            }
            while (dir != null);

            //This is required when config manager is not started from conf folder.
            return Application.StartupPath;
        }

        /// <summary>
        ///	   Liefert das Anwendungsverzeichnis nach dem Muster 'C:\Program Files\Ixdalin\ConfigManager\bin'
        /// </summary>
        public static String GetBinDirectory()
        {
            // Folder of the path from GetBinPath, so setting BinPath moves every lookup derived
            // from it.
            return Path.GetDirectoryName(GetBinPath());
        }

        /// <summary>
        ///	   Liefert den Anwendungspfad nach dem Muster 'C:\Program Files\Ixdalin\ConfigManager\bin\AssemblyName.dll'
        /// </summary>
        public static String GetBinPath()
        {
            //if BinPath was set externaly - return it
            if (BinPath != null)
            {
                return BinPath;
            }
            // Location of the assembly that contains this class, which may differ from the startup
            // executable's path.
            String path = Assembly.GetExecutingAssembly().Location;
            return path;
        }

        /// <summary>
        /// Builds a readable report and returns "" for null, empty or nonexistent paths. For a
        /// directory it reports only the directory; for a file it reports the containing folder and
        /// the file.
        /// </summary>
        public static String WritableCheck(String path)
        {
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(path))
            {
                if (Directory.Exists(path) || File.Exists(path))
                {
                    // Either Exists test above may have passed, so the attribute check tells a
                    // directory apart from a file.
                    if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        sb.Append("Directory is " + (IsWritable(path) ? "writable" : "unwritable"));
                    }
                    else
                    {
                        sb.Append("Directory is " + (IsWritable(Path.GetDirectoryName(path)) ? "writable" : "unwritable"));
                        sb.Append(" File is " + (IsFileWritable(path) ? "writable" : "unwritable"));
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Estimates write access from the file's access rules instead of opening the file. It
        /// scans the rules, inherited ones included, that apply to the current user's SID or to one
        /// of the user's group SIDs. Returns false for a missing file.
        /// </summary>
        public static bool IsFileWritable(string path)
        {
            //check whether this file or directory exists
            if (!File.Exists(path))
            {
                return false;
            }

            // Both flags start false, so a file with no matching rule counts as unwritable.
            bool writeAllow = false;
            bool writeDeny = false;

            //accessControlList is object which has information about file or directory
            FileSecurity accessControlList = File.GetAccessControl(path);
            if (accessControlList != null)
            {
                System.Security.Principal.SecurityIdentifier accessControlUser = WindowsIdentity.GetCurrent().User;
                IdentityReferenceCollection accessControlGroups = WindowsIdentity.GetCurrent().Groups;

                //containsAccessRules containts AccessRule(user, howToAccess(read, writeetc), permition(Allow or Deny))
                AuthorizationRuleCollection accessRules = accessControlList.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
                if (accessRules != null)
                {
                    foreach (FileSystemAccessRule rule in accessRules)
                    {
                        // The rules were requested as SIDs, so this translation only recasts the
                        // reference for the comparisons below.
                        System.Security.Principal.SecurityIdentifier sid = rule.IdentityReference.Translate(typeof(System.Security.Principal.SecurityIdentifier)) as System.Security.Principal.SecurityIdentifier;
                        //check whether the user is in the rule or in the rules
                        bool flag = false;
                        if (sid == accessControlUser)
                        {
                            flag = true;
                        }
                        if (!flag && accessControlGroups != null)
                        {
                            foreach (IdentityReference groupIdentity in accessControlGroups)
                            {
                                if ((System.Security.Principal.SecurityIdentifier)groupIdentity == sid)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                        }


                        if (flag)
                        {
                            //checks whether the user able to write or not through this file.
                            FileSystemAccessRule ruleToCheck = rule as FileSystemAccessRule;
                            // The rule must contain every bit of FileSystemRights.Write, which
                            // combines WriteData, AppendData, WriteExtendedAttributes and
                            // WriteAttributes. A rule granting only WriteData is ignored;
                            // FullControl and Modify count, since they contain all four.
                            if ((ruleToCheck.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                            {
                                if (ruleToCheck.AccessControlType == AccessControlType.Allow)
                                {
                                    writeAllow = true;
                                }
                                else
                                {
                                    writeDeny = true;
                                }

                            }
                        }

                    }
                }

            }

            //get final result , Note that deny override allow
            return writeAllow && !writeDeny;
        }

        /// <summary>
        /// Directory counterpart of IsFileWritable, with the same rule matching and evaluation;
        /// returns false when the directory does not exist.
        /// </summary>
        public static bool IsWritable(string path)
        {
            //check whether this file or directory exists
            if (!Directory.Exists(path))
            {
                return false;
            }

            bool writeAllow = false;
            bool writeDeny = false;

            //accessControlList is object which has information about file or directory
            DirectorySecurity accessControlList = Directory.GetAccessControl(path);
            if (accessControlList != null)
            {
                System.Security.Principal.SecurityIdentifier accessControlUser = WindowsIdentity.GetCurrent().User;
                IdentityReferenceCollection accessControlGroups = WindowsIdentity.GetCurrent().Groups;

                //containsAccessRules containts AccessRule(user, howToAccess(read, writeetc), permition(Allow or Deny))
                AuthorizationRuleCollection accessRules = accessControlList.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
                if (accessRules != null)
                {
                    foreach (FileSystemAccessRule rule in accessRules)
                    {
                        System.Security.Principal.SecurityIdentifier sid = rule.IdentityReference.Translate(typeof(System.Security.Principal.SecurityIdentifier)) as System.Security.Principal.SecurityIdentifier;
                        //check whether the user is in the rule or in the rules
                        bool flag = false;
                        if (sid == accessControlUser)
                        {
                            flag = true;
                        }
                        if (!flag && accessControlGroups != null)
                        {
                            foreach (IdentityReference groupIdentity in accessControlGroups)
                            {
                                if ((System.Security.Principal.SecurityIdentifier)groupIdentity == sid)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                        }


                        if (flag)
                        {
                            //checks whether the user able to write or not through this file.
                            FileSystemAccessRule ruleToCheck = rule as FileSystemAccessRule;
                            if ((ruleToCheck.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                            {
                                if (ruleToCheck.AccessControlType == AccessControlType.Allow)
                                {
                                    writeAllow = true;
                                }
                                else
                                {
                                    writeDeny = true;
                                }

                            }
                        }

                    }
                }
            }

            //get final result , Note that deny override allow
            return writeAllow && !writeDeny;
        }

        /// <summary>
        ///	   Liefert das Anwendungspfad nach dem Muster 'C:\Documents and Settings\<StaffID>\Application Data\Ixdalin\IP Control Center\' 
        ///	   oder 'C:\Users\<StaffID>\AppData\Roaming\Ixdalin\IP Control Center\'.
        /// </summary>
        public static String GetApplicationDataDir()
        {
           // The registry flag from UseCommonAppData switches between the machine-wide and the
           // roaming per-user application data folder, and every path built on this one moves with
           // it.
           return Environment.GetFolderPath(UseCommonAppData ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.ApplicationData) + m_homeDir;
        }

        /// <summary>
        /// Always the per-user local folder, independent of the common-data flag; it is the default
        /// base for web apps.
        /// </summary>
        public static String GetLocalApplicationDataDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + m_homeDir;
        }

        /// <summary>
        ///	   Liefert das Anwendungspfad nach dem Muster 'C:\Documents and Settings\<StaffID>\Application Data\Ixdalin\IP Control Center\certificates' 
        ///	   oder 'C:\Users\<StaffID>\AppData\Roaming\Ixdalin\IP Control Center\certificates'.
        /// </summary>
        public static String GetCertificatesPath()
        {
            return GetApplicationDataDir() + m_certificates;
        }

        /// <summary>
        ///	   Liefert das Anwendungspfad nach dem Muster 'C:\Documents and Settings\<StaffID>\Application Data\Ixdalin\IP Control Center\firmwares' 
        ///	   oder 'C:\Users\<StaffID>\AppData\Roaming\Ixdalin\IP Control Center\firmwares'.
        /// </summary>
        public static String GetFirmwareDownloadPath()
        {
            return GetApplicationDataDir() + m_firmwareFiles;
        }

        /// <summary>
        ///	   Liefert das Anwendungspfad nach dem Muster 'C:\Documents and Settings\<StaffID>\Application Data\Ixdalin\IP Control Center\images' 
        ///	   oder 'C:\Users\<StaffID>\AppData\Roaming\Ixdalin\IP Control Center\images'.
        /// </summary>
        public static String GetBitmapCachePath() // BITMAPCACHE
        {
            return GetApplicationDataDir() + m_bitmaps;
        }

        /// <summary>
        /// Liefert den Pfad in den sich die Custom Views befinden
        /// </summary>
        /// <returns></returns>
        public static string GetCustomViewsPath()
        {
            return GetPersonalPath() + m_customViewsDir;
        }

        /// <summary>
        ///	   Liefert das Anwendungspfad nach dem Muster 'C:\Documents and Settings\<StaffID>\Application Data\Ixdalin\IP Control Center\vca\sod' 
        ///	   oder 'C:\Users\<StaffID>\AppData\Roaming\Ixdalin\IP Control Center\vca\sod'.
        /// </summary>
        public static String GetOldSODPath()
        {
            // Old location of camera-trainer samples; Init moves it to GetNewCameraTrainerPath.
            return GetApplicationDataDir() + m_vcasamples + "\\sod";
        }

        /// <summary>
        ///	   Liefert das Anwendungspfad nach dem Muster 'C:\Documents and Settings\<StaffID>\Application Data\Ixdalin\IP Control Center\vca\CT' 
        ///	   oder 'C:\Users\<StaffID>\AppData\Roaming\Ixdalin\IP Control Center\vca\CT'.
        /// </summary>
        public static String GetNewCameraTrainerPath()
        {
            return GetApplicationDataDir() + m_vcasamples + "\\CT";
        }
        
        /// <summary>
        ///	   Liefert das Anwendungspfad nach dem Muster 'C:\Documents and Settings\<StaffID>\My Documents\IxdalinSecurity\' 
        ///	   oder 'C:\Users\<StaffID>\Documents\IxdalinSecurity\'.
        /// </summary>
        ///
        public static String GetPersonalPath()
        {
            // The flag switches between the public documents folder and the user's documents
            // folder. Logs, exports, snapshots and recordings live below this path.
            return Environment.GetFolderPath(UseCommonAppData ? Environment.SpecialFolder.CommonDocuments : Environment.SpecialFolder.MyDocuments) + m_homeDir;
        }

        /// <summary>
        ///	   Liefert das Anwendungspfad nach dem Muster 'C:\Documents and Settings\<StaffID>\Application Data\Ixdalin\IP Control Center\Conf' 
        ///	   oder 'C:\Users\<StaffID>\AppData\Roaming\Ixdalin\IP Control Center\Conf'.
        /// </summary>
        public static String GetConfPathAppData()
        {
            // A redirect takes precedence over the derived path. Init, OpenConfigFile, the backups
            // and GetConfigFileFullName all follow it.
            if (m_rConfPath.Length > 0)
            {
                return m_rConfPath;
            }
            return GetApplicationDataDir() + m_confDir;
        }

        /// <summary>
        ///	   Liefert das Anwendungspfad nach dem Muster 'C:\Documents and Settings\<StaffID>\Application Data\Ixdalin\IP Control Center\Tr' 
        ///	   oder 'C:\Users\<StaffID>\AppData\Roaming\Ixdalin\IP Control Center\Tr'.
        /// </summary>
        public static String GetTrPathAppData()
        {
            return GetApplicationDataDir() + m_trDir;
        }

        /// <summary>
        /// Reads the CommonAppData value once: first from the first registry key, then from the
        /// second if the first has no value. Text that parses as a non-zero integer turns the flag
        /// on. Example: a DWORD 1 reads back as "1" and gives true, while "yes" or a missing value
        /// leave it false. Exceptions are swallowed. Because m_defaults calls it, it runs when the
        /// type is first initialized.
        /// </summary>
        private static bool UseCommonAppData
        {
            get
            {
                if (!s_useCommonAppDataReadDone)
                {
                    try
                    {
                        using (RegistryKey hKeyConfigManager = Registry.LocalMachine.OpenSubKey(@"Software\MIVOTRA\ConfigurationManager"))
                        using (RegistryKey hKeyVidos = Registry.LocalMachine.OpenSubKey(@"Software\Ixdalin\VIDOS"))
                        {
                            Object oVal = (hKeyConfigManager != null) ? hKeyConfigManager.GetValue(@"CommonAppData") : null;
                            if (oVal == null)
                            {
                                oVal = (hKeyVidos != null) ? hKeyVidos.GetValue(@"CommonAppData") : null;
                            }

                            int iVal = 0;
                            // ToString makes DWORD and string values parse the same way.
                            if (oVal != null && Int32.TryParse(oVal.ToString(), out iVal))
                            {
                                s_useCommonAppData = (iVal != 0);
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Set in finally, so even a failed read is never retried and the default
                        // false then holds for the whole process.
                        s_useCommonAppDataReadDone = true;
                    }
                }
                return s_useCommonAppData;
            }
        }

        /// <summary>
		///	   Liefert das Anwendungspfad zu den Konfigurationsfiles nach dem Muster 'C:\Programme\Ixdalin\IP Control Center\conf' 
		///	   oder 'C:\Program Files\Ixdalin\IP Control Center\conf'.
        /// </summary>
        public static String GetConfPathAppRoot()
        {
			// Unlike GetAppRootDirectory, this walk starts at the parent of the binaries folder
			// and tests for conf with Directory.Exists, which is case-insensitive on Windows.
			DirectoryInfo dir = new DirectoryInfo(GetBinDirectory());
            dir = dir.Parent;

            do
            {
                // Leading separators are trimmed because Path.Combine discards the earlier parts
                // when a later one is rooted.
                String confPath = Path.Combine(dir.FullName, m_confDir.TrimStart('\\', '/'));
                if (Directory.Exists(confPath))
                {
                    return confPath;
                }

                // A source checkout is recognised by the solution file together with a config
                // folder beside it, and that config folder then serves as the conf folder.
                // Example: binaries several levels below such a folder resolve to its config
                // subfolder if no conf folder is found on the way up.
                if (IsRepositoryRoot(dir.FullName))
                {
                    return Path.Combine(dir.FullName, c_repositoryConfigDirectoryName);
                }

                dir = dir.Parent;
            }
            while ( dir != null );
				
		    // Fallback when neither marker is found up to the drive root; the folder it names may
		    // not exist.
		    return GetAppRootDirectory() + m_confDir;
        }

        /// <summary>
        /// Both conditions are required, so a folder that has only the solution file or only config
        /// is skipped.
        /// </summary>
        private static bool IsRepositoryRoot(string path)
        {
            return File.Exists(Path.Combine(path, c_repositorySolutionFileName)) &&
                Directory.Exists(Path.Combine(path, c_repositoryConfigDirectoryName));
        }

        /// <summary>
        /// Liefert den Pfad zum Device-Config-Verzeichnis nach dem Muster 
        /// 'C:\Programme\Ixdalin\IP Control Center\conf\DeviceConfig\' oder
        /// 'C:\Program Files\Ixdalin\IP Control Center\conf\DeviceConfig\'
        /// </summary>
        /// <returns></returns>
        public static String GetDeviceConfigPath()
        {
            // DeviceConfig, StorageConfig and SystemConfig all live below the conf folder found
            // from the binaries, not in the per-user copy.
            return GetConfPathAppRoot() + m_deviceConfigDir;
        }

        /// <summary>
        /// Liefert den Pfad zum Storage-Config-Verzeichnis nach dem Muster 
        /// 'C:\Programme\Ixdalin\IP Control Center\conf\StorageConfig\' oder
        /// 'C:\Program Files\Ixdalin\IP Control Center\conf\StorageConfig\'
        /// </summary>
        /// <returns></returns>
        public static String GetStorageConfigPath()
        {
            return GetConfPathAppRoot() + m_storageConfigDir;
        }


        /// <summary>
        /// Liefert den Pfad zum System-Config-Verzeichnis nach dem Muster 
        /// 'C:\Programme\Ixdalin\IP Control Center\conf\SystemConfig\' oder
        /// 'C:\Program Files\Ixdalin\IP Control Center\conf\SystemConfig\'
        /// </summary>
        /// <returns></returns>
        public static String GetSystemConfigPath()
        {
            return GetConfPathAppRoot() + m_systemConfigDir;
        }

        public static String LogPath
        {
            get
            {
                return GetPersonalPath() + m_logDir;
            }
        }

        /// <summary>
        /// Only ArchivePlayer, ConfigManager and Viewer have log folders. The other App values get
        /// "", and the dump and rcpp helpers below inherit that.
        /// </summary>
        public static String GetLogPath(App application)
        {
            switch (application)
            {
                case App.ArchivePlayer:
                    return GetPersonalPath() + m_logDir + m_archivePlayerDir;
                case App.ConfigManager:
                    return GetPersonalPath() + m_logDir + m_configManagerDir;
                case App.Viewer:
                    return GetPersonalPath() + m_logDir + m_viewerDir;
            }
            return "";
        }

        /// <summary>
        /// The three handled apps share one layout: the app's log folder plus \Dump.
        /// </summary>
        public static String GetDumpfilePath(App application)
        {
            switch (application)
            {
                case App.ArchivePlayer:
                    return GetLogPath(application) + m_dumpDir;
                case App.ConfigManager:
                    return GetLogPath(application) + m_dumpDir;
                case App.Viewer:
                    return GetLogPath(application) + m_dumpDir;
            }
            return "";
        }

        public static String GetLogRcppPath(App application)
        {
            switch (application)
            {
                case App.ArchivePlayer:
                    return GetLogPath(application) + m_rcppDir;
                case App.ConfigManager:
                    return GetLogPath(application) + m_rcppDir;
                case App.Viewer:
                    return GetLogPath(application) + m_rcppDir;
            }
            return "";
        }

        /// <summary>
        /// Subfolder name below the ConfigManager log folder for each file logger; a logger missing
        /// from this map makes GetLogPath throw.
        /// </summary>
        private static readonly Dictionary<Britetec.VidosLite.ConfigManager.Logging.FileLogger, string> s_loggerFolders =
            new Dictionary<Britetec.VidosLite.ConfigManager.Logging.FileLogger, string>
            {
                { Britetec.VidosLite.ConfigManager.Logging.FileLogger.DiscoveryWriteToFile, "discovery" },
                { Britetec.VidosLite.ConfigManager.Logging.FileLogger.ONVIFWriteToFile, "onvif" },
                { Britetec.VidosLite.ConfigManager.Logging.FileLogger.HTTPWriteToFile, "http" },
            };

        /// <summary>
        ///	   Liefert den Logpfad nach dem Muster 'C:\Documents and Settings\<StaffID>\My Documents\IxdalinSecurity\Log' 
        ///	   oder 'C:\Users\<StaffID>\Documents\IxdalinSecurity\Log'.
        ///    Aus dem Log-Pfad wird der passende ConfigManager-File-Logger-Pfad
        ///    (<see cref="ConfigManager.Logging.FileLogger"/>) abgeleitet.
        /// </summary>
        public static String GetLogPath(Britetec.VidosLite.ConfigManager.Logging.FileLogger logger)
        {
            // Init does not create these subfolders; only the ConfigManager log folder itself is
            // created there.
            var logPath = GetLogPath(App.ConfigManager);
            if (s_loggerFolders.TryGetValue(logger, out var folderName))
                return Path.Combine(logPath, folderName);

            // An unmapped logger is raised as an ArgumentException instead of falling back to a
            // default folder.
            throw new ArgumentException($"Unknown file logger: {logger}");
        }

        /// <summary>
        /// Creates wwwroot beside the binaries on first use. CreateDirectory throws if that folder
        /// cannot be written, and the exception reaches the caller.
        /// </summary>
        public static String GetWebRootPath()
        {
            string wwwRootPath = Path.Combine(Config.GetBinDirectory(), "wwwroot");

            if (!Directory.Exists(wwwRootPath))
                Directory.CreateDirectory(wwwRootPath);

            return wwwRootPath;
        }

        public static String GetWebAppsPath()
        {
            // Uses the stored folder or the local application data default, and creates it if
            // missing, so callers can write to it at once.
            String sPath = GetValue(Config.ConfigFile.AppConfig, Config.WebApps, m_defaults[Config.WebApps]);
            if (!Directory.Exists(sPath))
                Directory.CreateDirectory(sPath);

            return sPath;
        }

        /// <summary>
		///	   Liefert das Anwendungspfad nach dem Muster 'C:\Documents and Settings\<StaffID>\My Documents\IxdalinSecurity\Recordings' 
		///	   oder 'C:\Users\<StaffID>\Documents\IxdalinSecurity\Recordings'.
        /// </summary>
        public static String GetRecordingsPath()
        {
            // Not created here. Init creates only the default Recordings folder, so a stored
            // custom path may name a missing folder.
            return  GetValue(Config.ConfigFile.AppConfig, Config.Recording, m_defaults[Config.Recording]);
        }

        public static String GetExportDatabasePath()
        {
            return GetValue( Config.ConfigFile.AppConfig, Config.ExportDB, m_defaults[Config.ExportDB] );
        }

        public static String GetExportPath()
        {
            return GetValue(Config.ConfigFile.AppConfig, Config.DefExport, m_defaults[Config.DefExport]);
        }

        /// <summary>
		///	   Liefert den Telemeriepfad nach dem Muster 'C:\Documents and Settings\<StaffID>\My Documents\IxdalinSecurity\Telemetry' 
		///	   oder 'C:\Users\<StaffID>\Documents\IxdalinSecurity\Telemetry'.
        /// </summary>
        public static String GetTelemetryPath()
        {
            return GetPersonalPath() + m_telemetryDir;
        }

        public static String GetFirmwareFilesPath()
        {
            return GetPersonalPath() + m_firmwareFilesDir;
        }

        /// <summary>
        ///	   Liefert das temporäre Anwendungsverzeichnis unterhalb des temporären Verzeichnisses des Benutzers.
        /// </summary>
        public static String GetTmpPath()
        {
            // Leading separators are trimmed from both segments because Path.Combine would
            // otherwise drop the temp folder when a segment is rooted. Example:
            // Combine(@"C:\Temp\", @"\x") gives @"\x", while Combine(@"C:\Temp\", "x") gives
            // @"C:\Temp\x".
            return Path.Combine( Path.GetTempPath(), m_homeDir.TrimStart('\\', '/'), m_tmpDir.TrimStart('\\', '/'));
        }

        /// <summary>
        ///	   Liefert das Anwendungspfad nach dem Muster 'C:\Documents and Settings\<StaffID>\Application Data\IP Control Center\known_hosts' 
	    ///	   oder 'C:\Users\<StaffID>\AppData\Roaming\Ixdalin\IP Control Center\known_hosts'.
        /// </summary>
        public static String GetKnwonHostsPath()
        {
            // Lives in the conf folder, so it follows RedirectConfPath.
            return Path.Combine(GetConfPathAppData(), m_knownHosts);
        }

        public static String GetConfigFileFullName(ConfigFile cf)
        {
            switch ( cf)
            {
                case ConfigFile.AppConfig:
                    return Path.Combine(GetConfPathAppData(), m_appConfigFile);
                case ConfigFile.System:
                    {
                        // CustomSystemConfig holds the same XPath as DBDir, a key in m_defaults.
                        // GetValue therefore replaces the empty default with the vdb.xml path
                        // computed at type initialization, and returns that path when nothing is
                        // stored.
                        String retval = GetValue(ConfigFile.AppConfig, CustomSystemConfig, "");
                        if (!String.IsNullOrEmpty(retval))
                        {
                            // A value that already ends in vdb.xml is taken as a file path,
                            // anything else as a folder. Example: "D:\Data" gives
                            // "D:\Data\vdb.xml". The test is case-sensitive.
                            if( retval.EndsWith( m_systemConfigFile ))
                                return retval;
                            else
                                return Path.Combine(retval, m_systemConfigFile);
                        }
                        else
                        {
                            return Path.Combine(GetConfPathAppData(), m_systemConfigFile);
                        }
                    }
                case ConfigFile.ExportLimit:
                    return Path.Combine(GetConfPathAppData(), m_exportLimitFile);
                case ConfigFile.Crypto:
                    return Path.Combine(GetConfPathAppData(), m_cryptoConfigFile);
            }
            return "";
        }

        /// <summary>
        /// Sets both redirects; pass "" to drop either one. Call it before OpenConfigFile: the
        /// AppConfig client binds to the conf folder current at open time, and the legacy migration
        /// runs only when no conf redirect is set. m_defaults is not updated.
        /// </summary>
        public static void RedirectConfPath(String configPath, String repositoryPath)
        {
            m_rConfPath = configPath;
            m_rConfigurationRepositoryPath = repositoryPath;
        }

		#region Neues Backup-Verfahren für appconfig.xml und vdb.xml
        /// <summary>
        ///		Legt ein Backup für einen der Konfigurationsfile-Typen <see cref="ConfigFile"/> im
        ///		Anwendungsverzeichnis ab.
        /// </summary>
        /// <param name="cf">
        ///		Das Datei-Objekt, für dass ein Backup erstellt werden soll.
        /// </param>
        /// <returns>
        ///		Das Backup wurde erfolgreich abgelegt.
        /// </returns>
        public static bool MakeBackup(ConfigFile cf)
        {
            // Keeps two generations: .backup1 is the newest copy and .backup2 the one before it.
            // Backups are always taken from the per-user conf folder, never from a custom vdb.xml
            // location.
            String sConfigFile = "";
            String sBackupFile = "";
            String sOldBackupFile = "";
            switch (cf)
            {
                case ConfigFile.AppConfig:
                    sConfigFile = Path.Combine(GetConfPathAppData(), m_appConfigFile);
                    break;

                case ConfigFile.System:
                    sConfigFile = Path.Combine(GetConfPathAppData(), m_systemConfigFile);
                    break;

                default:
                    return false;
            }
            sBackupFile = sConfigFile + ".backup1";
            sOldBackupFile = sConfigFile + ".backup2";

            // check existance of aktual file
            FileInfo fiConfig = new FileInfo(sConfigFile);
            if (!fiConfig.Exists)
            {
                return false;
            }

            // get difference between backups
            FileInfo fiBackup1 = new FileInfo(sBackupFile);
            FileInfo fiBackup2 = new FileInfo(sOldBackupFile);
            Boolean bFilesCreate = false;
            if (!fiBackup1.Exists)
            {
                bFilesCreate = true;
            }
            else
            {
                // File.Copy keeps the source's last-write time, so equal times mean backup1
                // already matches the current file and no copy is needed. Example: the first call
                // creates backup1; a second call with the file unchanged does nothing; after an
                // edit, the next call copies backup1 to backup2 and the file to backup1.
                if (fiConfig.LastWriteTime != fiBackup1.LastWriteTime)
                {
                    bFilesCreate = true;
                }
            }

            // create backup
            if (bFilesCreate)
            {
                try
                {
                    // copy old backup to old1
                    if (fiBackup1.Exists)
                    {
                        // Rotation happens before the new copy, so the old backup1 survives as
                        // backup2. If the second copy then fails, backup2 has already been
                        // replaced.
                        File.Copy(sBackupFile, sOldBackupFile, true);
                    }

                    // create new backup fiels
                    File.Copy(sConfigFile, sBackupFile, true);
                }
                catch (Exception e)
                {
                    // Errors are shown to the user in a message box and reported as false.
                    MessageBox.Show(e.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
		///		Stellt aus einem Backup-File die Datei <paramref name="cf"/> wieder her.
        /// </summary>
        /// <param name="cf">
        ///		Die wiederherzustellende Konfigurationsdatei.
        /// </param>
        /// <param name="file">
        ///		Die Datei, die die Backup-Informationen enthält <paramref name="cf"/> wird in dem 
        ///		Verzeichis überschrieben indemn die Datei gerade benutzt wird.
        /// </param>
        /// <returns>
        ///		true, wenn der Vorgang erfolgreich beendet wurde.
        /// </returns>
        public static bool RestoreBackup(ConfigFile cf, String file)
        {
            // Overwrites the per-user file with any existing file the caller names; the content is
            // not checked, and an open client is not reopened here.
            String sConfigFile = "";
            switch (cf)
            {
                case ConfigFile.AppConfig:
                    sConfigFile = Path.Combine(GetConfPathAppData(), m_appConfigFile);
                    break;

                case ConfigFile.System:
                    sConfigFile = Path.Combine(GetConfPathAppData(), m_systemConfigFile);
                    break;

                default:
                    return false;
            }

            // A missing source returns false without a message, unlike a failing copy.
            if (!File.Exists(file))
            {
                return false;
            }

            // creade backup
            try
            {
                // create new backup files
                File.Copy(file, sConfigFile, true);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }


		#endregion

		#region Konfigurationsabfragen
        // IsOpenXXX is used for a short time only, so no lock protection is used

        public static bool IsOpenConfigFile( ConfigFile cf )
        {
            // Reports whether a client is attached, not whether the file exists; ExistsConfigFile
            // checks the file.
            switch (cf)
            {
                case ConfigFile.AppConfig:
                    if (m_sdAppConfig != null)
                    {
                        return true;
                    }
                    break;

                case ConfigFile.System:
                    if (m_sdSystemLocal != null)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Checks only the per-user files in the conf folder; ExportLimit and Crypto always give
        /// false.
        /// </summary>
        public static bool ExistsConfigFile(ConfigFile cf)
        {
            switch (cf)
            {
                case ConfigFile.AppConfig:
                    if (File.Exists(Path.Combine(Config.GetConfPathAppData(), m_appConfigFile)))
                    {
                        return true;
                    }
                    break;

                case ConfigFile.System:
                    if (File.Exists(Path.Combine(Config.GetConfPathAppData(), m_systemConfigFile)))
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }
        
		#endregion

        /// <summary>
        /// create default vdb.xml
        /// </summary>
        /// <returns></returns>
        public static bool CreateDefaultVdbXml()
        {
            // Never overwrites: if vdb.xml already exists, this returns true and leaves the file
            // untouched.
            return CreateFile(Path.Combine(GetConfPathAppData(), m_systemConfigFile), m_vdbXML);
        }

        #region private Methoden
        /// <summary>
        /// Returns true both when the file already exists and when it was written. Any failure,
        /// such as a missing folder, returns false.
        /// </summary>
        private static bool CreateFile(String file, String fileContent)
        {
            if (File.Exists(file))
            {
                return true;
            }

            StreamWriter sw = null;
            try
            {
                // File.CreateText writes UTF-8 without a byte order mark, matching the encoding
                // declared in the skeleton.
                using (sw = File.CreateText(file))
                {
                    sw.Write(fileContent);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true for an existing or newly created folder. Failures are logged and return
        /// false, and Init ignores the result.
        /// </summary>
        private static bool CheckCreateDir( String path, bool showMessage)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    return true;
                }
                Britetec.Util.Logger.Console("Create path " + path + "...");
                Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                Britetec.Util.Logger.Console("Creating path failed: " + e.Message);
                return false;
            }
            Britetec.Util.Logger.Console("Path succesfully created.");
            return true;
        }
        
        /// <summary>
        /// Copies the source only when the destination is missing, so an existing user file is
        /// never replaced. A missing source or a failed copy returns false, and showMessage decides
        /// whether the user sees a message box.
        /// </summary>
        private static bool CheckCreateFile( String srcFile, String destFile, bool showMessage)
        {
            if (File.Exists(destFile))
            {
                return true;
            }

            if (File.Exists(srcFile))
            {
                try
                {
                    File.Copy(srcFile, destFile);
                    return true;
                }
                catch (Exception e)
                {
                    if( showMessage )
                    {
                        MessageBox.Show(e.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            else if (showMessage)
            {
                MessageBox.Show( tr("The following file was not found:")+"\n"+srcFile, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }
        
        private static bool CheckCreateFiles( String ext, String srcPath, String destPath, bool overwrite)
        {
            try
            {
                DirectoryInfo diSources = new DirectoryInfo(srcPath);
                foreach (FileInfo fi1 in diSources.GetFiles(ext))
                {
                    FileInfo fi2 = new FileInfo(Path.Combine(destPath, fi1.Name));
                    if (!fi2.Exists)
                    {
                        File.Copy(fi1.FullName, fi2.FullName);
                    }
                    else if( overwrite)
                    {
                        if (fi2.LastWriteTime.CompareTo(fi1.LastWriteTime) < 0)
                        {
                            if (fi2.Attributes != FileAttributes.Normal)
                            {
                                fi2.Attributes = FileAttributes.Normal;
                            }
                            File.Copy(fi1.FullName, fi2.FullName, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Britetec.Util.Logger.Console("The process failed: " + e.Message);
                return false;
            }
            return true;

        }

        /// <summary>
        /// Resets attributes to Normal on matching files, which clears ReadOnly as well as Hidden,
        /// System and Archive. The first failure is logged and ends the loop, leaving later files
        /// untouched.
        /// </summary>
        private static void CheckPermissions(String path, String pattern)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            try
            {
                DirectoryInfo di1 = new DirectoryInfo(path);
                foreach (FileInfo fi1 in di1.GetFiles(pattern))
                {
                    // The inequality test skips files that are already Normal. Normal cannot be
                    // combined with other flags, so any other value is reset.
                    if (fi1.Attributes != FileAttributes.Normal)
                    {
                        fi1.Attributes = FileAttributes.Normal;
                    }
                }
            }
            catch (Exception e)
            {
                Britetec.Util.Logger.Console("CheckPermissions process failed: " + e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns the folder part of the exe path, everything before the last backslash. Example:
        /// "C:\A\B\x.exe" gives "C:\A\B"; a path without a backslash gives "".
        /// </summary>
        public static String GetAppWorkingDir(App application)
        {
            String sPath = GetAppExePath(application);
            String sWorkDir = "";

            int iPos = sPath.LastIndexOf("\\");
            if (iPos >= 0)
            {
                sWorkDir = sPath.Substring( 0, iPos);
            }

            return sWorkDir;
        }

        /// <summary>
        /// For each app, the per-user InstalledApps value is tried first, then the machine-wide
        /// one, then a default. The registry value is used as stored, without checking that the
        /// file exists.
        /// </summary>
        public static String GetAppExePath(App application)
        {
            String sPath = ""; 
           
            switch (application)
            {
                case App.ArchivePlayer:
                    RegistryKey hKeyArchivePlayer = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                    Object oVal = null;
                    if (hKeyArchivePlayer != null)
                    {
                        oVal = hKeyArchivePlayer.GetValue("ArchivePlayerExe");
                    }

                    if (oVal == null)
                    {
                        hKeyArchivePlayer?.Close();
                        hKeyArchivePlayer = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                        if (hKeyArchivePlayer != null)
                        {
                            oVal = hKeyArchivePlayer.GetValue("ArchivePlayerExe");
                        }
                    }
                    hKeyArchivePlayer?.Close();
                    if (oVal != null)
                    {
                        sPath = oVal.ToString();
                    }
                    else
                    {
                        // Default: the app's executable name in the startup folder.
                        sPath = Application.StartupPath + "\\VL_ArchivePlayer.exe";
                    }

                    break;
                case App.ConfigManager:
                    RegistryKey hKeyConfigManager = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\MIVOTRA\ConfigurationManager\InstalledApps");
                    Object oValX = null;
                    if (hKeyConfigManager != null)
                    {
                        oValX = hKeyConfigManager.GetValue("ConfigManagerExe");
                    }

                    if (oValX == null)
                    {
                        hKeyConfigManager?.Close();
                        hKeyConfigManager = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\MIVOTRA\ConfigurationManager\InstalledApps");
                        if (hKeyConfigManager != null)
                        {
                            oValX = hKeyConfigManager.GetValue("ConfigManagerExe");
                        }
                    }
                    hKeyConfigManager?.Close();
                    if (oValX != null)
                    {
                        sPath = oValX.ToString();
                    }
                    else
                    {
                        // ConfigManager falls back to the location of this assembly, not to the
                        // startup folder.
                        sPath = GetBinPath();
                    }

                    break;
                case App.Viewer:
                    RegistryKey hKeyViewer = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                    Object oVal2 = null;
                    if (hKeyViewer != null)
                    {
                        oVal2 = hKeyViewer.GetValue("ViewerExe");
                    }

                    if (oVal2 == null)
                    {
                        hKeyViewer?.Close();
                        hKeyViewer = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                        if (hKeyViewer != null)
                        {
                            oVal2 = hKeyViewer.GetValue("ViewerExe");
                        }
                    }
                    hKeyViewer?.Close();
                    if (oVal2 != null)
                    {
                        sPath = oVal2.ToString();
                    }
                    else
                    {
                        sPath = Application.StartupPath + "\\VL_Viewer.exe";
                    }

                    break;
                case App.MonitorWall:
                    RegistryKey hKeyMonitorWall = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                    Object oVal3 = null;
                    if (hKeyMonitorWall != null)
                    {
                        oVal3 = hKeyMonitorWall.GetValue("MonitorWallExe");
                    }

                    if (oVal3 == null)
                    {
                        hKeyMonitorWall?.Close();
                        hKeyMonitorWall = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                        if (hKeyMonitorWall != null)
                        {
                            oVal3 = hKeyMonitorWall.GetValue("MonitorWallExe");
                        }
                    }
                    hKeyMonitorWall?.Close();
                    if (oVal3 != null)
                    {
                        sPath = oVal3.ToString();
                    }
                    else
                    {
                        sPath = Application.StartupPath + "\\VL_MonitorWall.exe";
                    }

                    break;
                case App.VIDOS:
                    RegistryKey hKeyVIDOS = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                    Object oVal4 = null;
                    if (hKeyVIDOS != null)
                    {
                        oVal4 = hKeyVIDOS.GetValue("VIDOSExe");
                    }

                    if (oVal4 == null)
                    {
                        hKeyVIDOS?.Close();
                        hKeyVIDOS = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                        if (hKeyVIDOS != null)
                        {
                            oVal4 = hKeyVIDOS.GetValue("VIDOSExe");
                        }
                    }
                    hKeyVIDOS?.Close();
                    if (oVal4 != null)
                    {
                        sPath = oVal4.ToString();
                    }
                    else
                    {
                        // Fallback for the last case: the parent of the application root plus a
                        // fixed relative path into a sibling installation. Example: root C:\P\A
                        // gives a path under C:\P. If the root has no backslash, "" is returned.
                        String sBDir = GetAppRootDirectory();
                        //just cut the last dir
                        int iPos = sBDir.LastIndexOf("\\");
                        if (iPos >= 0)
                        {
                            sPath = sBDir.Substring(0, iPos) + @"\VIDOS\bin\VIDOS.exe";
                        }
                    }
                    break;
            }

            return sPath;
        }

        public static String GetAppExeName(App application)
        {
            String sPath = GetAppExePath(application);

            if (sPath.Length > 0)
            {
                return GetExeName(sPath);
            }
            else
            {
                // Reached only when GetAppExePath returned "", which only its last case can do.
                // MonitorWall has no entry here and stays "".
                switch (application)
                {
                    case App.ArchivePlayer:
                        sPath = "VL_ArchivePlayer.exe";
                        break;
                    case App.ConfigManager:
                        sPath = "VL_ConfigManager.exe";
                        break;
                    case App.Viewer:
                        sPath = "VL_Viewer.exe";
                        break;
                    case App.VIDOS:
                        sPath = "VIDOS.exe";
                        break;
                }
                return sPath;
            }
        }

        public static String GetPhotonFlowVersion()
        {
            // This is just a cache - recursion behaviour is fine w an immediate return
            if (m_photonFlowVersion != null) return m_photonFlowVersion;
            String filename = Settings.GetPhotonFlowPath(PhotonFlowComponent.Core) + @"\" + @"PhotonFlow.dll";

            try
            {
                FileInfo fi = new FileInfo(filename);
                if (!fi.Exists)
                {
                    return "0.00.00.00";
                }
            }
            catch
            {
                return "0.00.00.00";
            }

            FileVersionInfo fvi = null;

            try
            {
                fvi = FileVersionInfo.GetVersionInfo(filename);
            }
            catch
            {
                return "0.00.00.00";
            }
            // Leading zeros are stripped before caching. Example: "07.80.0123" becomes
            // "7.80.0123".
            m_photonFlowVersion = fvi.FileVersion.TrimStart(new char[] { '0' });
            return m_photonFlowVersion;
        }

        /// <summary>
        /// Both aliases return the same cached version.
        /// </summary>
        public static String GetBVIPVDPVersion()
        {
            return GetPhotonFlowVersion();
        }
        public static String GetMpegActiveXVersion()
        {
            return GetPhotonFlowVersion();
        }

        /// <summary>
        /// Returns the text after the last backslash. With no backslash, or a trailing one, the
        /// whole input is returned. Example: "C:\a\b.exe" gives "b.exe", and "C:\a\" gives "C:\a\".
        /// </summary>
        private static String GetExeName(String path)
        {
            //just cut the last dir
            int iPos = path.LastIndexOf("\\");
            if (iPos >= 0 && iPos + 1 < path.Length)
            {
                return path.Substring(iPos + 1);
            }
            else
            {
                return path;
            }
        }

        /// <summary>
        /// Matches the path's first character against each drive's letter, ignoring case, and maps
        /// the drive's format name to the enum. Example: "d:\data" on an NTFS drive D gives NTFS. A
        /// UNC path starting with "\\" matches no drive and gives UNKNOWN, as do formats such as
        /// exFAT.
        /// </summary>
        public static FileSystemTypeEnum GetFileSystemType(String path)
        {
            DriveInfo[] drives = DriveInfo.GetDrives();

            foreach (DriveInfo drive in drives)
            {
                String volume = drive.Name;
                if (path[0].ToString().ToLower() == volume[0].ToString().ToLower())
                {
                    if (drive.DriveFormat.ToUpper() == FileSystemTypeEnum.NTFS.ToString())
                    {
                        return FileSystemTypeEnum.NTFS;
                    }
                    else if (drive.DriveFormat.ToUpper() == FileSystemTypeEnum.FAT32.ToString())
                    {
                        return FileSystemTypeEnum.FAT32;
                    }
                    else if (drive.DriveFormat.ToUpper() == FileSystemTypeEnum.FAT.ToString())
                    {
                        return FileSystemTypeEnum.FAT;
                    }
                    else
                    {
                        return FileSystemTypeEnum.UNKNOWN;
                    }
                }
            }
            return FileSystemTypeEnum.UNKNOWN;
        }

        /// <summary>
        /// Asks the open client to write its state, passing force through unchanged; a closed store
        /// is skipped.
        /// </summary>
        public static void Flush(ConfigFile cf, bool force = false)
        {
            switch (cf)
            {
                case ConfigFile.AppConfig:
                    if (m_sdAppConfig != null)
                    {
                        m_sdAppConfig.WriteSync(force);
                    }
                    break;
                case ConfigFile.System:
                    if (m_sdSystemLocal != null)
                    {
                        m_sdSystemLocal.WriteSync(force);
                    }
                    break;
            }
        }


        /// <summary>
        /// Forwards an internal store change to dbChanged only when the XPath starts with one of
        /// the AllowedPaths prefixes for that store. Example:
        /// "/config/ConfigManager/Access/Password" passes, while any System change is dropped
        /// because System has no entry.
        /// </summary>
        private static void SendDBChanged( ConfigFile file, String xpath )
        {
            // The delegate is copied once, so a handler removed on another thread between the
            // check and the call cannot lead to a call through null.
            DBChangedEvent DBChanged = dbChanged;

            if (DBChanged == null)
            {
                return;
            }

            if (!AllowedPaths.ContainsKey(file) || (AllowedPaths[file] == null) || (AllowedPaths[file].Count == 0))
            {
                return;
            }

            bool pathApproved = false;
            foreach (String path in AllowedPaths[file])
            {
                if (xpath.StartsWith(path))
                {
                    pathApproved = true;
                    break;
                }
            }

            if (!pathApproved)
            {
                return;
            }

            DBChanged(file, xpath);
        }

        #region Events
        private static void OnAppConfigChanged(String xpath, Object val)
        {
            Config.SendDBChanged( Config.ConfigFile.AppConfig, xpath);
        }

        private static void OnDBChanged(String xpath, Object val)
        {
            Config.SendDBChanged( Config.ConfigFile.System, xpath);
        }
        #endregion

        /// <summary>
        /// Marshals the notification to the thread that owns DeviceManager.SynchronizingObject, and
        /// drops it if there is no such object. When the object is a Control whose handle does not
        /// exist yet, the call is retried once the handle is created, because BeginInvoke needs a
        /// handle.
        /// </summary>
        private static void OnAppConfigChangedByExternal(String filename)
        {
            ISynchronizeInvoke sync = DeviceManager.SynchronizingObject;
            if (sync == null)
            {
                return;
            }
            if (sync is Control && !(sync as Control).IsHandleCreated)
            {
                EventHandler eh = null; //predeclaration of eh
                // The handler detaches itself before retrying, so it runs once. eh is declared
                // first so the lambda can refer to itself.
                eh = (object s, EventArgs a) =>
                    {
                        (sync as Control).HandleCreated -= eh;
                        OnAppConfigChangedByExternal(filename);
                    };
                (sync as Control).HandleCreated += eh; //did not exist at this point - wait for control to be created and then try again        
            }
            else
            {
                // BeginInvoke queues the work and returns at once, so the notifying thread never
                // waits for the UI.
                DeviceManager.SynchronizingObject.BeginInvoke(new Action<String>(OnAppConfigChangedByExternalSync), new object[] { filename });
            }
        }

        /// <summary>
        /// Runs on the synchronizing thread. It raises dbChangedByExternal, then sends out every
        /// known setting's current value again so listeners pick up values changed outside the
        /// program.
        /// </summary>
        private static void OnAppConfigChangedByExternalSync(String filename)
        {
            dbChangedByExternal?.Invoke(ConfigFile.AppConfig);

            foreach (KeyValuePair<String, SettingsItemDescription> kvp in Settings.Items)
            {
                // Expert-mode keys and the database encryption key are skipped, so an outside edit
                // does not push new values for them.
                if (kvp.Key.EndsWith("ExpertMode"))
                {
                    continue;
                }
                if (kvp.Key == DBEncryption)
                {
                    continue;
                }

                // The item's default is passed to GetValue as text, but m_defaults keys still use
                // their own default.
                String defaultValue = String.Empty;
                if (kvp.Value.DefaultValue != null)
                {
                    defaultValue = kvp.Value.DefaultValue.ToString();
                }
                Settings.SendMessage(kvp.Value.DatabasePath, GetValue(Config.ConfigFile.AppConfig, kvp.Value.DatabasePath, defaultValue), null);
            }
            return;
        }

        /// <summary>
        /// Unlike the AppConfig handler, this raises the event on the thread the client reports
        /// from, without marshalling.
        /// </summary>
        private static void OnSystemChangedByExternal(String filename)
        {
            dbChangedByExternal?.Invoke(ConfigFile.System);
        }

        /// <summary>
        /// The stored number is cast to the enum without a range check, so any integer is accepted;
        /// a missing or unparsable value gives 0.
        /// </summary>
        internal static SystemData.Database DatabaseType
        {
            get
            {
                return (SystemData.Database)Config.GetInt32Value(Config.ConfigFile.AppConfig, Settings.DbMode, 0);
            }
        }
    }
}
