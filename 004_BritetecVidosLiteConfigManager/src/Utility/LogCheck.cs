/*
 * Warns when logging that may hold security-sensitive data is switched on or has left files, and
 * on confirmation switches that logging off and deletes its files and telemetry. Check runs at
 * startup and shutdown. A date-and-version string stored at shutdown limits the prompt to once per
 * day and version, and the static m_shutdown flag stops a second shutdown check in the same
 * process. Telemetry is also cleared whenever the stored string belongs to another version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using MivoTra.VideoSystems.RcppNet.Wrapper;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class LogCheck
    {
        public enum CheckType
        {
            Startup,
            Shutdown
        }

        private const string DisableLogCheckKey = "/config/ConfigManager/Advanced/DisableLogCheck";
        private const string LastCheckDateKey = "/config/logging/LastCheckDate";
        private const string RcppLoggingKey = "/config/logging/rcppLogging";
        private const string LoggingKeyPrefix = "/config/ConfigManager/Logging/";
        private const string CheckDateFormat = "yyyy.MM.dd";

        /// <summary>
        /// Set once the shutdown check has passed its early returns; every later check in this
        /// process returns early.
        /// </summary>
        static bool m_shutdown;

        private static string tr(string text) {
            return Britetec.Translator.Translate("LogCheck", text);
        }

        public static void Check(CheckType check = CheckType.Startup)
        {
            if (Config.GetBoolValue(Config.ConfigFile.AppConfig, DisableLogCheckKey, false)) {
                return;
            }

            // The stored value is the formatted date, a dash, then ShortVersion.
            var lastCheck = Config.GetValue(Config.ConfigFile.AppConfig, LastCheckDateKey, "");
            var now = (DateTime.Now.ToString(CheckDateFormat) + "-" + VersionInfo.ShortVersion);

            // A missing value, or one from another version, clears telemetry before any other
            // test, even when the prompt is then skipped.
            if (!lastCheck.EndsWith(VersionInfo.ShortVersion))
            {
                RemoveTelemetryData();
            }

            // Only the shutdown path writes today's value, so a startup check prompts on every
            // launch until a shutdown check on the same day has stored it.
            if (lastCheck == now || m_shutdown)
            {
                return;
            }

            // The value is stored before the prompt, so the user's answer doesn't change it; the
            // prompt still follows below.
            if (check == CheckType.Shutdown)
            {
                Config.SetValue(Config.ConfigFile.AppConfig, LastCheckDateKey, now);
                m_shutdown = true;
            }

            var fileLogs = new[]
            {
                FileLogger.HTTPWriteToFile,
                FileLogger.ONVIFWriteToFile,
                FileLogger.DiscoveryWriteToFile
            };

            // RCPP logging counts as active on its own; otherwise, any of the three file logs
            // switched on in config counts.
            bool loggingActive;
            if (Config.GetBoolValue(Config.ConfigFile.AppConfig, RcppLoggingKey, false))
            {
                loggingActive = true;
            }
            else
            {
                loggingActive = fileLogs.Any(i => Config.GetBoolValue(Config.ConfigFile.AppConfig,
                    LoggingKeyPrefix + i.ToString(), false));
            }

            var hasLogData = fileLogs.Any(i => ContainsFiles(Config.GetLogPath(i)));
            // True when the RCPP log folder or any file log folder holds files; the
            // non-short-circuit | evaluates both sides.
            var hasRcppData = ContainsFiles(Config.GetLogRcppPath(Config.App.ConfigManager)) | hasLogData;
            if ((loggingActive || hasRcppData) && TopMostMessageBox.Show(tr("Logging with potentially security sensitive information is active.\nDo you want to disable logging, delete existing log files?"), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                Config.SetBoolValue(Config.ConfigFile.AppConfig, RcppLoggingKey, false);
                RcpSystem.setLoggingDirectory(string.Empty);
                
                PathFileTools.ClearDirectory(Config.GetLogRcppPath(Config.App.ConfigManager), false);

                // Each writer is stopped before its setting is turned off and its folder cleared.
                foreach (var fl in fileLogs)
                {
                    if (CmLog.LogWriters.TryGetValue(fl, out var writer) && writer != null)
                    {
                        writer?.Stop();
                    }

                    Config.SetBoolValue(Config.ConfigFile.AppConfig, LoggingKeyPrefix + fl.ToString(), false);
                    PathFileTools.ClearDirectory(Config.GetLogPath(fl), false);
                }

                // Takes the categories whose enum values lie between the two named members, drops
                // two of them, then adds categories outside that range; every category in the list
                // gets its logging setting turned off.
                var datalogs = Enum.GetValues(typeof(LoggingCategory))
                    .Cast<LoggingCategory>()
                    .Where(v => v >= LoggingCategory.ConfigManagerDeviceDiscovery
                        && v <= LoggingCategory.ConfigManagerCloudUpdate).ToList();

                datalogs.Remove(LoggingCategory.Oauth2);
                datalogs.Remove(LoggingCategory.CBSLicensing);
                datalogs.Add(LoggingCategory.DeviceIO);
                datalogs.Add(LoggingCategory.Debug);
                datalogs.Add(LoggingCategory.DeviceIO);
                datalogs.Add(LoggingCategory.Sensitive);
                datalogs.Add(LoggingCategory.HTTPClient);
                datalogs.Add(LoggingCategory.ContentHTTP);
                datalogs.Add(LoggingCategory.ONVIF);

                foreach (var logCategory in datalogs)
                {
                    Config.SetBoolValue(Config.ConfigFile.AppConfig, LoggingKeyPrefix + logCategory.ToString(), false);
                }

                RemoveTelemetryData();
            }
        }

        private static void RemoveTelemetryData()
        {
            TelemetryLogger.Instance.Close();
            PathFileTools.ClearDirectory(Config.GetTelemetryPath(), false);
        }

        /// <summary>
        /// Counts only files directly in the folder, not in subfolders; a null or empty path counts
        /// as no files.
        /// </summary>
        private static bool ContainsFiles(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            var info = new DirectoryInfo(path);
            return info.GetFiles("*.*").Length > 0;
        }
    }
}
