using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System;
using System.IO;
using Britetec.VidosLite.ConfigManager.Dialogs;
using System.Text;
using Britetec.VidosLite.ConfigManager.Settings;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Britetec.Util;
using System.Text.RegularExpressions;

namespace Britetec.VidosLite.ConfigManager.Logging
{
    /// <summary>
    /// This is a logging class that works like a singleton class and is only instanciated once and only
    /// 1 object for access to its internal.
    /// 
    /// At start of execution, call Init() to ready the logging system.
    /// 
    /// Supported logging destinations are :
    ///  - .NET log file :  A .NET log file for device I/O log messages.
    ///  - Output window and application log file.
    /// 
    /// </summary>
    public class CmLog
    {
        #region Variables

        private static TextWriter m_netLogFile = null;

        // The Class instance
        public static CmLog Instance { get; private set; } = null;

        public static event System.Action<LogDestinationType, string> ExternalLogging;

        private static readonly object m_netLogFileLock = new object();

        private static bool m_writeToNetLogFile = false;
        private static bool m_netLogFileOpenError = false;
        private static System.Windows.Forms.Timer m_flushTimer = null;
        private static bool m_shutdown = false;
        private static Regex m_regex = null;
        private static bool m_applyFilter = false;

        // Setting path for regex expression.
        private static readonly string RegExPatternFilePath = "/config/ConfigManager/LogViewer/RegExPattern";

        private static readonly string RcppLoggingFilePath = "/config/logging/rcppLogging";

        private static readonly string LogsPath = "/config/ConfigManager/Logging/";
        private static readonly string WriteToNetLogFilePath = LogsPath + "WriteToNetLogFile";
        private static readonly string ApplyFilterLogFilePath = LogsPath + "ApplyFilter";
        private static readonly string KeywordsLogFilePath = LogsPath + "LogKeywords";
        private static readonly string AspNetLogCategories = LogsPath + "AspNetLogCategories";
        private static readonly string LogKeywordsDiscoveryDetailsPath = LogsPath + "LogKeywordsDiscoveryDetails";

        public static IEnumerable<string> AspNetLogCategoriesList { get; set; } = null;

        public class LockFlag { public Boolean Use; };
        public static LockFlag ProcessID = new LockFlag() { Use = false };
        private static readonly string OverwriteNetLogFilePath = LogsPath + "OverwriteNetLogFile";

        private static readonly string LogName = GlobalState.ServiceName + " Log";

        private static readonly Dictionary<LoggingType, string> LoggingTypeNames = new Dictionary<LoggingType, string> {
            { LoggingType.ERROR_MESSAGE, "Error" },
            { LoggingType.ERROR, "Error" },
            { LoggingType.INFO, "Info" },
            { LoggingType.READ, "Read" },
            { LoggingType.RECEIVED, "Received" },
            { LoggingType.READ_ERROR, "Read error" },
            { LoggingType.WRITE, "Write" },
            { LoggingType.WRITTEN, "Written" },
            { LoggingType.WRITE_ERROR, "Write error" },
            { LoggingType.DEBUG, "Debug" },
            { LoggingType.DEBUG_MESSAGE, "Debug" },
            { LoggingType.REQUEST, "Request" },
            { LoggingType.MESSAGE, "Message" }
        };

        private static readonly List<LoggingType> NetLogList = new List<LoggingType>()
            {
                LoggingType.READ,
                LoggingType.RECEIVED,
                LoggingType.WRITE,
                LoggingType.WRITTEN,
                LoggingType.REQUEST,
                LoggingType.MESSAGE,
                LoggingType.READ_ERROR,
                LoggingType.WRITE_ERROR
            };

        // Naming convention for log files related to Discovery
        private static readonly Dictionary<LoggingCategory, string> s_fileNamesByDiscovery = new Dictionary<LoggingCategory, string>
        {
            { LoggingCategory.DiscoveryRCPP, "discovery_rcpp" },
            { LoggingCategory.DiscoveryONVIF, "discovery_onvif" },
            { LoggingCategory.DiscoveryVSDK, "discovery_vsdk" },
            { LoggingCategory.DiscoveryESeries, "discovery_eseries" },
            { LoggingCategory.DiscoveryDivar, "discovery_divar" },
            { LoggingCategory.DiscoveryUdp, "discovery_udp" },
        };

        private static bool m_runtimeDeviceIO = false;

        private static LoggingCategory DefaultActive = LoggingCategory.Error;

        public static LoggingCategory Active = LoggingCategory.Error;

        public static DeviceIO ActiveDeviceIO = DeviceIO.None;

        private static DiscoveryDetails DiscoveryDefaults = DiscoveryDetails.All;

        private static DiscoveryDetails DiscoveryActive = DiscoveryDefaults;

        private static readonly LoggingCategory DiscoveryMask =
            LoggingCategory.DiscoveryRCPP |
            LoggingCategory.DiscoveryONVIF |
            LoggingCategory.DiscoveryVSDK |
            LoggingCategory.DiscoveryESeries |
            LoggingCategory.DiscoveryDivar |
            LoggingCategory.DiscoveryUdp;

        private static FileLogger FileLoggerActive = FileLogger.None;

        public static Dictionary<FileLogger, MultiLogWriter> LogWriters = new Dictionary<FileLogger, MultiLogWriter>
        {
            { FileLogger.ONVIFWriteToFile, new MultiLogWriter(Config.GetLogPath(FileLogger.ONVIFWriteToFile), writeToLogFile: true) },
            { FileLogger.HTTPWriteToFile, new MultiLogWriter(Config.GetLogPath(FileLogger.HTTPWriteToFile), writeToLogFile: true) },
            { FileLogger.DiscoveryWriteToFile, new MultiLogWriter(Config.GetLogPath(FileLogger.DiscoveryWriteToFile), writeToLogFile: true) },
        };

        #endregion

        /// <summary>
        /// Is Debug logging enabled.
        /// </summary>
        public static bool DebugLog
        {
            get { return ((Active) & LoggingCategory.Debug) == LoggingCategory.Debug; }
        }

        /// <summary>
        /// Is Device I/O logging enabled.
        /// </summary>
        public static bool DeviceIoLoggingEnabled
        {
            get { return m_runtimeDeviceIO || (Active & LoggingCategory.DeviceIO) == LoggingCategory.DeviceIO; }
            set { m_runtimeDeviceIO = value; }
        }

        /// <summary>
        /// Is CmLog used in an external/integration environment.
        /// </summary>
        /// <returns></returns>
        public static bool UsingExternalLogging
        {
            get { return ExternalLogging != null; }
        }

        /// <summary>
        /// Write all log messages to a .NET log file?
        /// </summary>
        public static bool WriteToNetLogFile
        {
            get
            {
                m_writeToNetLogFile = Config.GetBoolValue(Config.ConfigFile.AppConfig, CmLog.WriteToNetLogFilePath, false);
                return m_writeToNetLogFile;
            }
            set
            {
                m_writeToNetLogFile = value;
                Config.SetBoolValue(Config.ConfigFile.AppConfig, CmLog.WriteToNetLogFilePath, m_writeToNetLogFile);

                if (m_writeToNetLogFile)
                {
                    CloseNetLogFile();
                    OpenNetLogFile();
                }
                else
                {
                    CloseNetLogFile();
                }
            }
        }

        /// <summary>
        /// Apply filter in net log?
        /// </summary>
        public static bool ApplyFilter
        {
            get
            {
                m_applyFilter = Config.GetBoolValue(Config.ConfigFile.AppConfig, CmLog.ApplyFilterLogFilePath, false);
                return m_applyFilter;
            }
            set
            {
                m_applyFilter = value;
                Config.SetBoolValue(Config.ConfigFile.AppConfig, CmLog.ApplyFilterLogFilePath, m_applyFilter);
            }
        }

        /// <summary>
        /// Set Regex expression for net log lile.
        /// </summary>
        public static string MatchPattern { 
            set
            {
                lock (m_netLogFileLock)
                {
                    try
                    {
                        m_regex = new Regex(value);
                    }
                    catch(Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// 
        /// WARNING:  Do not call any Assert or LogOutput in this class as recursion will occur and probably
        ///           cause a stack overflow and crash.
        CmLog()
        {
            // To avoid the crash, make sure the event log is initialized.
            EventLog eventLog = new EventLog(LogName);

            InitSettings();

            IEnumerable<string> unknownKeywordsAppLog = SetLogKeywords(Britetec.VidosLite.ConfigManager.Settings.Settings.GetString(KeywordsLogFilePath, readDirect: false, replaceOscKeywords: true));
            IEnumerable<string> unknownKeywordsDiscovery = SetLogKeywordsDiscoveryDetails(Britetec.VidosLite.ConfigManager.Settings.Settings.GetString(LogKeywordsDiscoveryDetailsPath, readDirect: false, replaceOscKeywords: true));
            m_writeToNetLogFile = Config.GetBoolValue(Config.ConfigFile.AppConfig, CmLog.WriteToNetLogFilePath, false);

            m_applyFilter = Config.GetBoolValue(Config.ConfigFile.AppConfig, CmLog.ApplyFilterLogFilePath, false);

            string regexPattern = Config.GetValue(Config.ConfigFile.AppConfig, RegExPatternFilePath, string.Empty);
            if (regexPattern.Length > 0)
            {
                MatchPattern = regexPattern;
            }

            // Set single instance.
            Instance = this;

            if (m_writeToNetLogFile)
            {
                OpenNetLogFile();
            }

            // Anything left will be display in the log itself.
            foreach (string word in unknownKeywordsAppLog)
            {
                CmLog.Log(LoggingType.ERROR, "SettingsCollection.SetLogKeywords(): Field not found " + word);
            }

            foreach (string word in unknownKeywordsDiscovery)
            {
                CmLog.Log(LoggingType.ERROR, "SettingsCollection.SetLogKeywordsDiscoveryDetails(): Field not found " + word);
            }
        }

        /// <summary>
        /// Init CmLog()
        /// </summary>
        /// 
        /// Call before using CmLog.Logger. Must be done as early as possible by all to
        /// ensure they are guaranteed to exist when logging occurs. Should be started right at the Program.Main().
        /// Do not attempt to check for debug logging before this.
        static public void Init()
        {
            if (MainStartup.m_concurrentAppRunning)
            {
                return;
            }

            if (Instance == null)
            {
                new CmLog();
            }
        }

        /// <summary>
        /// Used to OscLogKeywords setting
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static IEnumerable<string> SetAspNetLogCategories(string expression)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return Enumerable.Empty<string>();
            }

            expression = expression.Replace(',', ' ');
            IEnumerable<string> words = expression.Split(' ').Where(x => x.Length > 1);

            AspNetLogCategoriesList = words;

            return words;
        }

        /// <summary>
        /// Used to set LogKeywords from an OSC file.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns>Keyword which couldnt be matched to logging types - returned for user notification</returns>
        public static IEnumerable<string> SetLogKeywords(string expression)
        {
            Active = DefaultActive;

            IEnumerable<string> words = expression.Split(' ').Where(x => x.Length > 1);
            List<string> ret = new List<string>();
            foreach (string item in words)
            {
                LoggingCategory loggingCategoryType;
                if (Enum.TryParse(item, true, out loggingCategoryType))
                {
                    Active |= loggingCategoryType;
                }
                else
                {
                    ret.Add(item);
                }
            }
            return ret;
        }

        /// <summary>
        /// Used to set DiscoveryDetails from an OSC file.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns>Keyword which couldnt be matched to logging types - returned for user notification</returns>
        public static IEnumerable<string> SetLogKeywordsDiscoveryDetails(string expression)
        {
            DiscoveryActive = DiscoveryDefaults;
            bool firstDetail = true;

            IEnumerable<string> words = expression.Split(' ').Where(x => x.Length > 1);
            List<string> ret = new List<string>();
            foreach (string item in words)
            {
                DiscoveryDetails details;
                if (Enum.TryParse(item, true, out details))
                {
                    if (firstDetail)
                    {
                        DiscoveryActive = default(DiscoveryDetails);
                        firstDetail = false;
                    }
                    DiscoveryActive |= details;
                }
                else
                {
                    ret.Add(item);
                }
            }
            return ret;
        }

        /// <summary>
        /// At start of CmLog() triggers this function to setup the OscSettings.
        /// </summary>
        static void InitSettings()
        {
            Settings.Settings.Add(CreatePath(LoggingEventSettingsEn.RcppLoggingFilter),
                string.Empty, (p, v) => { Britetec.RcpPlus.RcpSystem.setLoggingFilter(v.ToString()); });

            Britetec.VidosLite.ConfigManager.Settings.Settings.Add(KeywordsLogFilePath,
                string.Empty, (p, v) => { SetLogKeywords(v.ToString()); });

            Britetec.VidosLite.ConfigManager.Settings.Settings.Add(LogKeywordsDiscoveryDetailsPath,
                string.Empty, (p, v) => { SetLogKeywordsDiscoveryDetails(v.ToString()); });

            Britetec.VidosLite.ConfigManager.Settings.Settings.Add(AspNetLogCategories, string.Empty, (p, v) =>
            {
                SetAspNetLogCategories(v.ToString());
            });

            Britetec.VidosLite.ConfigManager.Settings.Settings.Add(RcppLoggingFilePath, false, (p, v) =>
            {
                Britetec.RcpPlus.RcpSystem.setLoggingDirectory(Britetec.VidosLite.ConfigManager.Settings.Settings.GetBool(v) ? Config.GetLogRcppPath(Config.App.ConfigManager) : string.Empty);
            });

            // Iterate logging categories found in the config file. Anything other than Error selected here
            // show also be selected in the OSC editing window.
            foreach (LoggingCategory category in Enum.GetValues(typeof(LoggingCategory)).Cast<LoggingCategory>())
            {
                if (category == LoggingCategory.Error)
                    continue;

                string path = LogsPath + category.ToString();
                Britetec.VidosLite.ConfigManager.Settings.Settings.Add(path, false, CmLog.LoggingConfigChanged);

                // Load current values of logging parameters
                CmLog.LoggingConfigChanged(path, Config.GetBoolValue(Config.ConfigFile.AppConfig, path, false));
            }

            foreach (DeviceIO category in Enum.GetValues(typeof(DeviceIO)).Cast<DeviceIO>())
            {
                string path = LogsPath + category.ToString();
                Britetec.VidosLite.ConfigManager.Settings.Settings.Add(path, false, CmLog.LoggingDeviceIOConfigChanged);

                // Load current values of logging parameters
                CmLog.LoggingDeviceIOConfigChanged(path, Config.GetBoolValue(Config.ConfigFile.AppConfig, path, false));
            }

            foreach (FileLogger category in Enum.GetValues(typeof(FileLogger)).Cast<FileLogger>())
            {
                string path = LogsPath + category.ToString();
                Britetec.VidosLite.ConfigManager.Settings.Settings.Add(path, false, CmLog.FileLoggingConfigChanged);

                // Load current values of logging parameters
                CmLog.FileLoggingConfigChanged(path, Config.GetBoolValue(Config.ConfigFile.AppConfig, path, false));
            }

            SetAspNetLogCategories(Britetec.VidosLite.ConfigManager.Settings.Settings.GetString(CmLog.AspNetLogCategories, readDirect: false, replaceOscKeywords: true));
        }

        public static void LoggingConfigChanged(string path, object value)
        {
            bool enable = Britetec.VidosLite.ConfigManager.Settings.Settings.GetBool(value);

            LoggingCategory category = GetEnumType<LoggingCategory>(CmLog.LogsPath, path);

            if (enable)
            {
                Active |= category;
                DefaultActive |= category;
            }
            else
            {
                Active = Active & ~category;
                DefaultActive = DefaultActive & ~category;
            }
        }

        public static void LoggingDeviceIOConfigChanged(string path, object value)
        {
            bool enable = Britetec.VidosLite.ConfigManager.Settings.Settings.GetBool(value);
            DeviceIO category = GetEnumType<DeviceIO>(CmLog.LogsPath, path);

            // Update logging state.
            if (enable)
            {
                ActiveDeviceIO |= category;
            }
            else
            {
                ActiveDeviceIO = ActiveDeviceIO & ~category;
            }

            if (ActiveDeviceIO != DeviceIO.None)
            {
                DeviceIoLoggingEnabled = true;
            }
            else
            {
                DeviceIoLoggingEnabled = false;
            }
        }

        public static void FileLoggingConfigChanged(string path, object value)
        {
            bool enable = Britetec.VidosLite.ConfigManager.Settings.Settings.GetBool(value);
            FileLogger category = GetEnumType<FileLogger>(CmLog.LogsPath, path);

            if (enable)
            {
                FileLoggerActive |= category;
            }
            else
            {
                FileLoggerActive = FileLoggerActive & ~category;
            }

            if (CmLog.LogWriters.TryGetValue(category, out var log) && log != null)
            {
                if (enable)
                    log.Start();
                else
                    log.Stop();
            }
        }

        /// <summary>
        /// Setup the .NET log file.
        /// </summary>
        static void OpenNetLogFile()
        {
            if (CmLog.UsingExternalLogging)
            {
                return;
            }

            bool overwriteNetLogFile = Config.GetBoolValue(Config.ConfigFile.AppConfig, CmLog.OverwriteNetLogFilePath, false);

            lock (ProcessID)
            {
                try
                {
                    StreamWriter writer;
                    if (overwriteNetLogFile)
                    {
                        writer = File.CreateText(GetNetLogFilePath());
                    }
                    else
                    {
                        writer = File.AppendText(GetNetLogFilePath());
                    }

                    lock (m_netLogFileLock)
                    {
                        m_netLogFile = TextWriter.Synchronized(writer);
                    }
                }
                catch (Exception e)
                {
                    // If file is already open by another instance of CM.
                    if (ProcessID.Use == false)
                    {
                        ProcessID.Use = true;
                        OpenNetLogFile();
                        return;
                    }
                    else
                    {
                        Britetec.VidosLite.ConfigManager.Dialogs.TopMostMessageBox.Show("Could not open net log file: " + e.Message, "Error",
                                      MessageBoxButtons.OK, MessageBoxIcon.Error);
                        m_netLogFileOpenError = true;
                    }
                }
            }

            InitFlushTimer();
        }

        /// <summary>
        /// Close the net log file.
        /// </summary>
        static void CloseNetLogFile()
        {
            try
            {
                lock (m_netLogFileLock)
                {
                    if (m_netLogFile == null)
                        return;

                    m_netLogFile.Flush();
                    m_netLogFile.Close();
                    m_netLogFile = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// This function will clear the net log file. If the logging is enable the current log file will be
        /// close and reopened as an empty file. Otherwise the existing log file eill be deleted.
        /// </summary>
        public static void ClearNetLogFile()
        {
            CloseNetLogFile();
            if (m_writeToNetLogFile)
            {
                try
                {
                    File.WriteAllText(GetNetLogFilePath(), string.Empty);
                }
                catch (Exception)
                {
                }
                OpenNetLogFile();
                return;
            }

            string filename = GetNetLogFilePath();
            try
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Initialize the GUI flush timer.
        /// </summary>
        static void InitFlushTimer()
        {
            if (m_flushTimer == null)
            {
                m_flushTimer = new System.Windows.Forms.Timer();
                m_flushTimer.Tick += new EventHandler(TimerEventProcessor);
                m_flushTimer.Interval = 5000;
            }

            // Start if not already started.
            if (!m_flushTimer.Enabled)
                m_flushTimer.Start();
        }

        /// <summary>
        /// Clean close of .NET log file when the app exit.
        /// </summary>
        public static void Shutdown()
        {
            m_shutdown = true;

            LogWriters.Values.ForEach(lw => lw.Stop());

            m_flushTimer?.Stop();

            try
            {
                lock (m_netLogFileLock)
                {
                    if (m_netLogFile == null)
                        return;

                    m_netLogFile.Flush();
                    m_netLogFile.Close();
                    m_netLogFile = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// This function will get the destination(s) based on the logging category.
        /// 
        /// The following rules are used:
        /// - If there is an error, all destinations will be used and it will be red in the application log.
        /// - If there is debug logging, all debug logging messages will be write to the application log.
        /// - If there is sensitive logging, all sensitive messages will be write to the application log.
        /// - If none above it will only write the messages to the output (Dos Window).
        ///
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        static LogDestinationType GetDestination(LoggingCategory category)
        {
            LogDestinationType destination = LogDestinationType.OutputDialog;

            bool isError = category.HasFlag(LoggingCategory.Error);

            category &= ~LoggingCategory.Error;

            if (isError)
            {
                destination |= LogDestinationType.AppLogFile;
            }

            if ((Active & LoggingCategory.Debug) != 0 && (category & LoggingCategory.Debug) != 0)
            {
                destination |= LogDestinationType.AppLogFile;
            }


            if ((Active & LoggingCategory.Sensitive) != 0 && (category & LoggingCategory.Sensitive) != 0)
            {
                destination |= LogDestinationType.AppLogFile;
            }

            return destination;
        }

        /// <summary>
        /// This function will get the prefix based on the logging category(s).
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        static string GetPrefix(LoggingCategory categoryType)
        {
            // Highest priority
            if (categoryType == LoggingCategory.Error)
                return categoryType.ToString();

            // Remove Error from category
            categoryType &= ~LoggingCategory.Error;

            // Nothing left in the flag?  Return an empty string.
            if (categoryType == LoggingCategory.None)
                return string.Empty;

            return categoryType.ToString();
        }

        /// <summary>
        /// This function will log an message line based on the logging category. 
        /// Use LoggingCategory.Error for all error messages and LoggingCategory.Debug for debugging messages.
        /// These message types will be shown in different destinations.
        /// 
        /// Other categories could be used for some specific logging areas.
        /// </summary>
        /// 
        /// WARNING:  Do NOT call any asserts in here to avoid recusing
        /// <param name="category"></param>
        /// <param name="msg"></param>
        public static void Log(LoggingCategory category, string msg)
        {
            Log(category, msg, null);
        }

        /// <summary>
        /// This function will log an message line based on the logging category. 
        /// Use LoggingCategory.Error for all error messages and LoggingCategory.Debug for debugging messages.
        /// These message types will be shown in different destinations.
        /// 
        /// Other categories could be used for some specific logging areas.
        /// </summary>
        /// 
        /// WARNING:  Do NOT call any asserts in here to avoid recusing
        /// <param name="category"></param>
        /// <param name="msg"></param>
        /// <param name="fileName"></param>
        public static void Log(LoggingCategory category, string msg, string fileName)
        {
            if (fileName == null)
                fileName = string.Empty;


            // Apply categorising prefixes and write to files.
            if (s_fileNamesByDiscovery.TryGetValue(category & DiscoveryMask, out string discoveryLabel))
            {
                if (FileLoggerActive.HasFlag(FileLogger.DiscoveryWriteToFile) && LogWriters.TryGetValue(FileLogger.DiscoveryWriteToFile, out MultiLogWriter discoveryLog))
                    discoveryLog.Log(discoveryLabel, msg);

                msg = $"[{discoveryLabel}] {msg}";
            }
            else if ((category & LoggingCategory.ONVIF) != 0)
            {
                if (FileLoggerActive.HasFlag(FileLogger.ONVIFWriteToFile) && LogWriters.TryGetValue(FileLogger.ONVIFWriteToFile, out MultiLogWriter onvifLog))
                    onvifLog?.Log(fileName, msg);

                msg = $"[{fileName}] {msg}";
            }
            else if ((category & LoggingCategory.HTTPClient) != 0)
            {
                if (FileLoggerActive.HasFlag(FileLogger.HTTPWriteToFile) && LogWriters.TryGetValue(FileLogger.HTTPWriteToFile, out MultiLogWriter httpLog))
                    httpLog?.Log(fileName, msg);

                msg = $"[{fileName}] {msg}";
            }

            Log(GetDestination(category), GetPrefix(category), msg, category);
        }

        /// <summary>
        /// This function will log an message line for LoggingTypes. These messages are handled differently than
        /// a general logging message. It will be logged to the Netlog file.
        /// 
        /// </summary>
        /// 
        /// WARNING:  Do NOT call any asserts in here to avoid recusing
        /// <param name="category"></param>
        /// <param name="msg"></param>
        public static void Log(LoggingType type, string msg)
        {
            string prefix;
            LoggingTypeNames.TryGetValue(type, out prefix);

            // If device I/O logging is enabled, use temporary framework for device I/O.
            if (CmLog.NetLogList.Contains(type))
            {
                if (ActiveDeviceIO != DeviceIO.None)
                {
                    switch (type)
                    {
                        case LoggingType.READ:
                            if (!ActiveDeviceIO.HasFlag(DeviceIO.NetRead)) { return; }
                            break;
                        case LoggingType.RECEIVED:
                            if (!ActiveDeviceIO.HasFlag(DeviceIO.NetReceived)) { return; }
                            break;
                        case LoggingType.WRITE:
                            if (!ActiveDeviceIO.HasFlag(DeviceIO.NetWrite)) { return; }
                            break;
                        case LoggingType.WRITTEN:
                            if (!ActiveDeviceIO.HasFlag(DeviceIO.NetWritten)) { return; }
                            break;
                        case LoggingType.MESSAGE:
                            if (!ActiveDeviceIO.HasFlag(DeviceIO.NetMessage)) { return; }
                            break;

                    }

                    LogDeviceIO(prefix, msg);
                    return;
                }

                // Determine log destination
                LogDestinationType destination = LogDestinationType.OutputDialog;

                if (CmLog.DebugLog || (type & (LoggingType.ERROR | LoggingType.INFO)) != 0)
                {
                    destination |= LogDestinationType.AppLogFile;
                }

                Log(destination, prefix, msg);
            }
            else if (type == LoggingType.DEBUG)
            {
                Log(LogDestinationType.OutputDialog,prefix, msg);
            }
            else if (type == LoggingType.ERROR || type == LoggingType.INFO)
            {
                Log(LogDestinationType.OutputDialog | LogDestinationType.AppLogFile, prefix, msg);
            }
        }

        /// <summary>
        /// Log web server message.
        /// </summary>
        /// 
        /// <param name="subCategory"></param>
        /// <param name="type"></param>
        /// <param name="msg"></param>
        /// 
        /// WARNING:  Do NOT call any asserts in here to avoid recusing
        public static void LogWebServer(string subCategory, LoggingType type, string msg)
        {
            string[] assemblyFilters = new string[] { "Ixdalin.Trs.WebApp", "Mivotra." };
            string[] assemblyIgnore =  new string[] { "Ixdalin.Trs.WebApp.Host.Authentication.ApiKeyAuthenticationHandler" };
            LogDestinationType destination = (LogDestinationType)((Active & LoggingCategory.WebServer) != 0 ? LogDestinationType.AppLogFile : LogDestinationType.None);

            // Use 'contains' instead of 'equals' when checking for 'subCategory'
            if (subCategory != null)
            {
                bool logAssemblyInfo = assemblyFilters.Any(a => subCategory.StartsWith(a)) && !assemblyIgnore.Any(a => subCategory == a);

                // Log messages from the filtered assemblies - other than ignore list.
                if (logAssemblyInfo)
                {
                    destination |= LogDestinationType.AppLogFile;
                }
                
                // Overrides all above conditions.
                if ((AspNetLogCategoriesList != null) && (AspNetLogCategoriesList.Count() > 0) && AspNetLogCategoriesList.Any(c => subCategory.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    destination |= LogDestinationType.OutputDialog|LogDestinationType.AppLogFile;
                }
            }

            // No rules to log this message
            if (destination == (LogDestinationType)0)
                return;
            // If message is already prefixed, do not add again.
            if (!msg.StartsWith("[" + subCategory + "]"))
                msg = "[" + subCategory + "] " + msg;

            Log(destination, "ASP.NET", msg);
        }
        /// <summary>
        /// This function will log device I/O message line.
        /// 
        /// </summary>
        /// <param name="subCategory"></param>
        /// <param name="prefix"></param>
        /// <param name="msg"></param>
        /// 
        /// WARNING:  Do NOT call any asserts in here to avoid recusing
        private static void LogDeviceIO(string prefix, string msg)
        {
            if (m_shutdown || !CmLog.DeviceIoLoggingEnabled)
            {
                return;
            }

            string line = GetLogLine(prefix, msg);

            if (LogViewer.Enabled)
            {
                LogViewer.Instance.AppendMsg(line);
            }

            if (m_writeToNetLogFile && !m_netLogFileOpenError)
            {
                lock (m_netLogFileLock)
                {
                    if (m_netLogFile != null)
                    {
                        if (m_applyFilter && m_regex != null)
                        {
                            if (m_regex.Match(line).Success)
                            {
                                m_netLogFile.WriteLine(line);
                            }
                        }
                        else {
                            m_netLogFile.WriteLine(line);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function will create the full log line including prefix and timestamp.
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private static string GetLogLine(string prefix, string msg)
        {
            StringBuilder sb = new StringBuilder();

            // Add prefix if any.  Make the prefix a total of 14 characters long.
            if (null != prefix)
                sb.Append(String.Format("[{0,-14}]", prefix.PadLeft((14 + prefix.Length) / 2)));

            if (sb.Length > 0)                      // If prefix is present, add a separator spaces
                sb.Append("  ");

            sb.Append(String.Format("[{0:HH:mm:ss.fff}]", DateTime.Now));

            if (sb.Length > 0)                      // If there was anything to be appended, add a separator spaces
                sb.Append("  ");

            sb.Append(msg);
            return sb.ToString();
        }

        static void Log(LogDestinationType destination, string prefix, string msg, LoggingCategory category = LoggingCategory.None)
        {
            if (m_shutdown)
            {
                return;
            }

            if (category != LoggingCategory.None && ((Active & category) == LoggingCategory.None))
            {
                return;
            }

            string line = GetLogLine(prefix, msg);


            if (Instance == null) Init();

            // OUtput window
            if (destination.HasFlag(LogDestinationType.OutputDialog))
            {
                OutputDialog.AppendTextLine(line, OutputDialog.DestinationEn.Output);
            }

            // Application Log File.
            if (destination.HasFlag(LogDestinationType.AppLogFile))
            {
                Logger.Log(default(LoggingType), prefix, msg);
            }
        }

        public static string GetLogPostfix()
        {
            if (CmLog.ProcessID.Use)
            {
                return string.Format("-PID-{0}", Process.GetCurrentProcess().Id);
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns:  The full path and name of the app log file.
        /// </summary>
        public static string GetNetLogFilePath()
        {
            string directory = Config.GetLogPath(Config.App.ConfigManager);
            return directory + "\\net.log";
        }

        public static bool IsDiscoveryLogActive(DiscoveryDetails details)
        {
            return (DebugLog ||
                (Active.HasFlag(LoggingCategory.DiscoveryRCPP) && DiscoveryActive.HasFlag(details)));
        }

        #region Config tools

        private static string CreatePath(LoggingEventSettingsEn e)
        {
            return CmLog.LogsPath + Enum.GetName(e.GetType(), e);
        }

        private static T GetEnumType<T>(string basePath, string path) where T : struct
        {
            if (!path.StartsWith(basePath)) return default;

            string categoryString = path.Substring(basePath.Length);
            if (Enum.TryParse(categoryString, out T category))
                return category;

            return default;
        }

        #endregion

        /// <summary>
        /// This function will be call by the timer event to flush the .NET log file.
        /// </summary>
        static void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            if(m_shutdown)
            {
                return;
            }

            lock (m_netLogFileLock)
            {
                try
                {
                    // Do not make it too frequently as it affectiong performance.
                    m_netLogFile?.Flush();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
