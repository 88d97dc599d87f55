/*
 * Runs once at startup and again at shutdown and checks whether RCP+ or file logging is switched
 * on, or whether log files exist. If so, it asks the user whether to turn logging off and delete
 * the files. Telemetry data is deleted whenever the stored check stamp does not end with the
 * current short version. The stamp is written only by the shutdown check, so startup checks repeat
 * until a shutdown check has run on that day. The m_shutdown flag keeps the check from running
 * twice in one session after that.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;
using Britetec.VidosLite.ConfigManager.Logging;
using System.Linq;
using System.IO;
using Britetec.RcpPlus;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class LogCheck
    {
        public enum CheckType
        {
            Startup,
            Shutdown
        }

        private static String tr(String text)
        {
            return Britetec.Translator.Translate("LogCheck", text);
        }

        /// <summary>
        /// Set once a shutdown check has recorded the stamp; every later Check in this process then
        /// returns early.
        /// </summary>
        private static bool m_shutdown;

        /// <summary>
        /// An advanced setting can turn the whole check off, including the telemetry cleanup.
        /// </summary>
        public static void Check(CheckType check = CheckType.Startup)
        {
            if (Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Advanced/DisableLogCheck", false))
                return;

            string lastCheckDate = Config.GetValue(Config.ConfigFile.AppConfig, "/config/logging/LastCheckDate", "");
            // The stamp is the date as yyyy.MM.dd, a dash and the short version, so a new day or a
            // new version both trigger a fresh check.
            string dateFromAppConfig = DateTime.Now.ToString("yyyy.MM.dd") + "-" + VersionInfo.ShortVersion;

            // version info changed => remove telemetry log
            if (!lastCheckDate.EndsWith(VersionInfo.ShortVersion))
                RemoveTelemetryData();

            // skip checks if check was already done today
            if (lastCheckDate == dateFromAppConfig || m_shutdown)
                return;

            // do checks only for shutdown of the application
            if (check == CheckType.Shutdown)
            {
                // The stamp is saved before the dialog, so later checks that day return early
                // whether or not the user agrees.
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/logging/LastCheckDate", dateFromAppConfig);
                m_shutdown = true;
            }

            // get all file logger
            FileLogger[] fileLogger =
            {
                FileLogger.HTTPWriteToFile,
                FileLogger.ONVIFWriteToFile,
                FileLogger.DiscoveryWriteToFile
            };

            // check if logging is enabled
            bool logging = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/logging/rcppLogging", false) || fileLogger.Any(i => Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Logging/" + Enum.GetName(typeof(FileLogger), i), false));
            // check if log files already exist
            bool hasLogfiles = fileLogger.Any(i => ContainsFiles(Config.GetLogPath(i)));

            // RCP+ log files sit in their own directory, which is checked apart from the file
            // loggers.
            bool log = ContainsFiles(Config.GetLogRcppPath(Config.App.ConfigManager)) || hasLogfiles;

            // The prompt appears if logging is on in the settings or if any log files are left
            // over.
            if (logging || log)
            {
                // dialog which asks user, if logging should be disabled
                DialogResult result = TopMostMessageBox.Show(tr("Logging with potentially security sensitive information is active.\nDo you want to disable logging, delete existing log files?"), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                {
                    // disable logging and change install app.config
                    Config.SetBoolValue(Config.ConfigFile.AppConfig, "/config/logging/rcppLogging", false);
                    // An empty directory turns RCP+ file logging off in the running process as
                    // well as in the config.
                    RcpSystem.setLoggingDirectory(string.Empty);

                    // clear rcpplus directory
                    PathFileTools.ClearDirectory(Config.GetLogRcppPath(Config.App.ConfigManager), false);
                    // clear file loggers
                    foreach (FileLogger item in fileLogger)
                    {
                        // stop writer
                        MultiLogWriter writer;
                        // Each running writer is stopped before its directory is cleared.
                        if (CmLog.LogWriters.TryGetValue(item, out writer) && writer != null)
                            writer?.Stop();
                        Config.SetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Logging/" + Enum.GetName(typeof(FileLogger), item), false);
                        // clear directory
                        PathFileTools.ClearDirectory(Config.GetLogPath(item), false);
                    }
                    // disable all rcpplus logging categories
                    List<LoggingCategory> categories = Enum.GetValues(typeof(LoggingCategory)).Cast<LoggingCategory>().Where(v => (ulong)v >= 0x1000000000000 && (ulong)v <= 0x8000000000000).ToList();
                    // The list holds the categories with flag values from 0x1000000000000 to
                    // 0x8000000000000 inclusive. Oauth2 and CBSLicensing are taken out, so their
                    // settings stay as they were.
                    categories.Remove(LoggingCategory.Oauth2);
                    categories.Remove(LoggingCategory.CBSLicensing);
                    categories.Add(LoggingCategory.DeviceIO);
                    categories.Add(LoggingCategory.Debug);
                    categories.Add(LoggingCategory.DeviceIO);
                    categories.Add(LoggingCategory.Sensitive);
                    // disable cmv2 rcpplus categories
                    categories.Add(LoggingCategory.HTTPClient);
                    categories.Add(LoggingCategory.ContentHTTP);
                    categories.Add(LoggingCategory.ONVIF);
                    // Each category is disabled through a config key named after the enum member.
                    foreach (LoggingCategory category in categories)
                        Config.SetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Logging/" + Enum.GetName(typeof(LoggingCategory), category), false);

                    // remove telemetry data
                    RemoveTelemetryData();
                }
            }
        }

        /// <summary>
        /// Closes the telemetry logger before clearing its directory.
        /// </summary>
        private static void RemoveTelemetryData()
        {
            TelemetryLogger.Instance.Close();
            PathFileTools.ClearDirectory(Config.GetTelemetryPath(), false);
        }

        /// <summary>
        /// Null or empty paths count as having no files. Only the directory itself is searched, not
        /// subfolders, and GetFiles throws if the directory does not exist.
        /// </summary>
        private static bool ContainsFiles(string path)
        {
            // check path
            if (string.IsNullOrEmpty(path))
                return false;
            // check if directory contains files
            DirectoryInfo dir = new DirectoryInfo(path);
            return dir.GetFiles("*.*").Length > 0;
        }
    }

}
