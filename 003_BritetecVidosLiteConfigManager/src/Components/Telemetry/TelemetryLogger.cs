/*
 * Turns configuration audit events into redacted telemetry records, sends them through an ILogger,
 * and appends each event as a JSON line to a local log file. Open moves the previous log file to a
 * timestamped backup. It then waits for the collector probe, replays backed-up events that were
 * not sent, and opens a fresh writer. Slider changes are held in a shared dictionary and flushed
 * by a 500 ms timer once they have not changed for a second. SubmitTelemetryAsync checks incoming
 * OTLP payloads, forwards them over HTTP and records them in the same file.
 */
using System;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Timers;
using System.Globalization;
using System.Threading.Tasks;
using System.Threading;
using System.Text.RegularExpressions;
using Ixdalin.StoreManagerUI;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Settings;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.Telemetry
{
    /// <summary>
    /// TelemetryLogger is used to process audit events and create Open Telemetry metric logs.
    /// </summary>
    public class TelemetryLogger : ITelemetryClient
    {
        /// <summary>
        /// Availability per endpoint URL, set by each completed POST: false after a 503 and true
        /// otherwise. A false entry makes the next forward skip and flip back to true, so a 503
        /// costs exactly one skipped call before posting resumes.
        /// </summary>
        private ConcurrentDictionary<string, bool> m_endpointsAvialable = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// Logger from OpenTelemetryWrapper that receives one record per setting value; Log returns
        /// early when it is null.
        /// </summary>
        private ILogger telemetry;
        private ActivitySource activitySource;

        /// <summary>
        /// New GUID per instance, stored in every Event and opened as the "runtimeID" scope, so
        /// records from one run can be grouped.
        /// </summary>
        private string s_runtime = Guid.NewGuid().ToString();

        /// <summary>
        /// Since PATCH request are sent in multiple chunks, this is used to send out a
        /// combined telemetry event once stabilized
        /// </summary>
        public class DelayedArgs
        {
            /// <summary>
            /// Refreshed on every new change for the same key; OnTimer flushes the entry once this
            /// is at least one second old.
            /// </summary>
            public DateTime LastUpdate;
            public IEnumerable<IAuditTrailTarget> Target;
            public AuditTrailEventArgs.Event Event;
        }
        /// <summary>
        /// Keyed by the target list plus event ID, so repeated slider moves on one setting
        /// overwrite each other and only the latest value is logged. All access is under a lock on
        /// this dictionary.
        /// </summary>
        private Dictionary<string, DelayedArgs> m_delayedArgsDict = new Dictionary<string, DelayedArgs>();
        /// <summary>
        /// Created lazily by the first slider event and never stopped; it fires OnTimer every 500
        /// ms.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// Compact output keeps each serialized Event on one line, which UploadLog depends on
        /// because it reads one JSON object per line.
        /// </summary>
        private JsonSerializerOptions jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, WriteIndented = false };

        /// <summary>
        /// Null until OpenWriter succeeds and again after Close; Log returns early and
        /// SubmitTelemetryAsync skips its file write while it is null.
        /// </summary>
        private StreamWriter m_writer;


        /// <summary>
        /// Keys are the path suffixes below; the traces and metrics URLs are built from the logs
        /// URL by replacing "/logs". The constants can be used here even though they are declared
        /// later, because they are compile-time values.
        /// </summary>
        private readonly Dictionary<string, string> m_endpoints = new()
{
    { Logs, OpenTelemetryWrapper.EndpointLogs },
    { Traces, OpenTelemetryWrapper.EndpointLogs.Replace("/logs", "/traces") },
    { Metrics, OpenTelemetryWrapper.EndpointLogs.Replace("/logs", "/metrics") }
};

        /// <summary>
        /// Matched case-insensitively against the end of the incoming path, so ".../V1/Logs"
        /// selects the logs endpoint.
        /// </summary>
        private const string Logs = "v1/logs";
        private const string Traces = "v1/traces";
        private const string Metrics = "v1/metrics";

        private IEnumerable<Regex> m_regex;

        /// <summary>
        /// Setting IDs matching any of these are never logged. IsMatch is unanchored and
        /// case-insensitive, so ".*IP.*" excludes any ID that contains the letters "ip", such as
        /// "Description".
        /// </summary>
        private static readonly global::System.Collections.ObjectModel.ReadOnlyCollection<string> m_blackLisRegex = new global::System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]{
            ".*DeviceAccess.*",
            "/Identification/Misc/.*",
            "/Network/Access/Port/.*",
            ".*/Port",
            "/Account/.*",
            "/Network/Management/SNMP/Traps/.*",
            "/Video/Cameras/CAMERALIST",
            "/Location/.*",
            "/Security/.*",
            "/Account/.*",
            "/Service/Logging/.*",
            "/Network/NetworkServices/CM/.*",
            "/Recording/.*/Profile/.*/Status",
            "/Recording/.*/RecordingInfo",
            ".*Inputs.*",
            ".*VideoSources.*",
            ".*User.*",
            ".*Password.*",
            ".*AuthPass.*",
            ".*PrivPass.*",
            ".*DoubleTree.*",
            ".*IP.*",
            ".*Address.*",
            ".*Path.*",
                        });

        /// <summary>
        /// Builds the compiled patterns on first access and reuses the cached list afterwards.
        /// </summary>
        public IEnumerable<Regex> Regex {
            get {
                if (m_regex == null) {
                    List<Regex> regex = new List<Regex>();
                    for (int i = 0; i < m_blackLisRegex.Count; i++) {
                        regex.Add(new global::System.Text.RegularExpressions.Regex(m_blackLisRegex[i],
                       RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
                    }
                    m_regex = regex;
                }
                return m_regex;
            }
        }

        private static TelemetryLogger m_instance = null;

        /// <summary>
        /// returns the singleton
        /// </summary>
        public static TelemetryLogger Instance {
            get {
                if (m_instance == null) {
                    m_instance = new TelemetryLogger();
                }
                return m_instance;
            }
        }


        /// <summary>
        /// Returns logfile name
        /// </summary>
        public static string LogFileName {
            get {
                return "telemetry.log";
            }
        }

        /// <summary>
        /// Returns logfile path
        /// </summary>
        public static string LogfilePathName {
            get {
                // Joins the telemetry directory and file name with a backslash.
                return Config.GetTelemetryPath() + "\\" + LogFileName;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TelemetryLogger()
        {
            // Both come from OpenTelemetryWrapper; the logger may be null, which Log checks.
            var (telemetry, activitySource) = OpenTelemetryWrapper.GetAuditLogger();
            this.telemetry = telemetry;
            this.activitySource = activitySource;
        }

        private void LogOpenTelemetryAggregate(IEnumerable<IAuditTrailTarget> target, AuditTrailEventArgs.Event e)
        {
            if(timer == null) {
                timer = new System.Timers.Timer(500);
                timer.Elapsed += OnTimer;
                timer.Start();  
            }

            if(target.Count() == 0) {
                return;
            }

            var targetName = string.Join(", ", target.Select(t => $"{t.URL}, Line {t.InputNumber}").ToArray()) + " " + e.ID;
            lock(m_delayedArgsDict) {
                m_delayedArgsDict[targetName] = new DelayedArgs {
                    LastUpdate = DateTime.Now,
                    Target = target,
                    Event = e,
                };
            }
        }

        private void OnTimer(object sender, global::System.Timers.ElapsedEventArgs e)
        {
            // Entries last updated at or before this cutoff have been stable for a second. With
            // the 500 ms tick, a slider is logged between 1 and 1.5 seconds after its last change.
            var oldestTime = DateTime.Now.Subtract(new TimeSpan(0,0,0,1));
            // Takes this and then the dictionary, the same order Log uses through Redact, so the
            // two paths cannot lock in opposite orders.
            lock(this)
            lock(m_delayedArgsDict) { // make sure no concurrent modification of m_delayedArgsDict
                // Keys are collected first because removing entries while enumerating Keys would
                // throw.
                var keysToRemove = new List<string>();
                foreach (var key in m_delayedArgsDict.Keys) {
                    var delayedArgs = m_delayedArgsDict[key];
                    if(delayedArgs.LastUpdate <= oldestTime) {
                        keysToRemove.Add(key);
                    }
                }
                foreach(var key in keysToRemove) {
                    if(m_delayedArgsDict.TryGetValue(key, out var delayedArgs)) {
                        // Skips Redact because the event already passed the blacklist check before
                        // it was queued.
                        this.LogInternal(new AuditTrailEventArgs(delayedArgs.Target, new[]{delayedArgs.Event}));
                        m_delayedArgsDict.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// returns true if the event is blacklisted
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Blacklisted(string id)
        {
            // True if any pattern matches anywhere in the ID.
            return Regex.Any(r => {
                var b = r.IsMatch(id);
                return b;
            });
        }

        /// <summary>
        /// Redact blacklisted events
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private AuditTrailEventArgs Redact(AuditTrailEventArgs args)
        {
            // Builds a new argument set with the same targets and only the events that may be
            // logged now.
            var events = new List<AuditTrailEventArgs.Event>();
            foreach (var arg in args.Events) {
                if (!this.Blacklisted(arg.ID)) {
                    switch(arg.ControlType) {
                        // Value containers are never logged.
                        case "valuecontainer":
                            // skip
                            break;
                        case "slider":
                            // Sliders are left out of the returned list and logged later as one
                            // stabilized event. If every event is a slider, the result is empty
                            // and LogInternal returns early.
                            LogOpenTelemetryAggregate(args.Targets, arg);
                            break;
                        case "spinbox":
                        case "combobox":
                        case "checkbox":
                        case "fw-update-progress":
                        case "fw-update-status":
                            // These control types keep the event as received.
                            events.Add(arg);
                            break;
                        default:
                            // Any other control type is added as a new Event built from the
                            // original through the three-argument constructor.
                            events.Add(new AuditTrailEventArgs.Event(arg, "", ""));
                            break;
                    }
                }
            }
            return new AuditTrailEventArgs(args.Targets, events);
        }

        private void LogInternal(Event telemetryEvent)
        {
            // Nests scopes runtime, device ctn, type, id and, when present, camera line, so each
            // value record carries them. Two devices with three values give six records.
            using (telemetry.BeginScope("{runtimeID}", telemetryEvent.runtime))
            {
                foreach (var device in telemetryEvent.devices)
                {
                    using (telemetry.BeginScope("{device.ctn}", device.ctn))
                    {
                        using (telemetry.BeginScope("{device.type}", device.type))
                        {
                            using (telemetry.BeginScope("{device.id}", device.id))
                            {
                                // The camera scope is conditional, so it is disposed by hand
                                // instead of with using.
                                IDisposable lineScope = null;
                                // A line of zero or less opens no camera scope.
                                if (device.line > 0)
                                {
                                    lineScope = telemetry.BeginScope("{device.camera}", device.line);
                                }

                                foreach (var value in telemetryEvent.values)
                                {
                                    telemetry.LogInformation("setting: {setting} value: {value} pageGroup {pageGroup} page: {page} group: {group}  label: {label}", value.id, value.value, value.pageGroup, value.page, value.group, value.label);
                                }

                                if (lineScope != null)
                                {
                                    lineScope.Dispose();
                                }
                            }
                        }
                    }
                }
            }
        }
        private void LogInternal(AuditTrailEventArgs args)
        {

            // Null or empty events produce neither log records nor a file line.
            if (args == null || args.Events == null || args.Events.Count() == 0)
            {
                return;
            }

            var e = new Event(this.s_runtime, args);
            this.LogInternal(e);

            // Records whether the collector was connected when this was logged; UploadLog replays
            // only lines where this is false.
            e.logged = OpenTelemetryWrapper.EndpointConnected;
            try {
                this.m_writer.WriteLine(JsonSerializer.Serialize(e, jsonOptions));
                this.m_writer.Flush();
            }
            catch {
                return;
            }
        }

        /// <summary>
        /// Open telemetry logfile for write.
        /// The backed-up logs are uploaded once the collector's probe has answered.
        /// </summary>
        public void Open()
        {
            // With telemetry disabled the writer stays null, so Log and the file write in
            // SubmitTelemetryAsync do nothing.
            if (!Settings.Settings.TelemetryEnabled) { // save time by not waiting for endpoints to connect
                return;
            }

            // Runs before OpenWriter so that new events start a fresh file, while the old content
            // waits in a backup for upload.
            this.BackupLogfile();

            // Returns at its first incomplete await, so the writer opens without waiting for the
            // probe. The upload then runs on its own once the probe finishes.
            this.WaitForResponse();

            this.OpenWriter();
        }

        private bool OpenWriter()
        {
            // Returns false, leaving the writer null, when the directory is missing or the file
            // cannot be opened.
            if (!Directory.Exists(Config.GetTelemetryPath())) {
                return false;
            }
            try {
                this.m_writer = new StreamWriter(new FileStream(LogfilePathName, FileMode.OpenOrCreate, FileAccess.ReadWrite));
                // Seeking to the end makes OpenOrCreate append to an existing file instead of
                // overwriting it.
                this.m_writer.BaseStream.Seek(0, SeekOrigin.End);
            } catch {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Close telemetry logfile for write.
        /// </summary>
        public void Close()
        {
            // Safe to call repeatedly; after closing, Log returns early until Open runs again.
            if (this.m_writer == null) {
                return;
            }
            this.CloseWriter();
        }

        private void CloseWriter()
        {
            if (this.m_writer != null) {
                this.m_writer.Close();
                this.m_writer = null;
            }
        }

        private void BackupLogfile()
        {

            if (!Directory.Exists(Config.GetTelemetryPath())) {
                return;
            }

            if (!File.Exists(LogfilePathName)) {
                return;
            }

            try {
              var info = new FileInfo(LogfilePathName);
              // An empty file is left in place and not backed up.
              if(info == null || info.Length == 0) {
                  return;
              }
            } catch {
                return;
            }

            try {
                // The name splits on underscores into nine parts: "telemetry", "backup", year,
                // month, day, hour, minute, second and "fff.log". UploadLogs relies on this.
                File.Copy(LogfilePathName, Config.GetTelemetryPath() + $"\\telemetry_backup_{DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff", CultureInfo.InvariantCulture)}.log");
            }
            catch (Exception ex) {
                CmLog.Log(LoggingCategory.Telemetry, $"Error backup logfile: {ex.Message}");
                // If the copy fails the original is kept, and the writer appends to it.
                return;
            }

            try {
                File.Delete(LogfilePathName);
            }
            catch (System.Exception ex) {
                CmLog.Log(LoggingCategory.Telemetry, $"Error remove logfile: {ex.Message}");
            }
        }

        private void UploadLog(string filePath)
        {
            var reader = new StreamReader(filePath, Encoding.UTF8);
            var forwardTarget = false;
            while (true) {
                var line = reader.ReadLine();
                if (line == null) {
                    break;
                }
                try {
                    // Each line is expected to hold one JSON Event; lines that fail to parse are
                    // skipped silently.
                    var telemetryEvent = JsonSerializer.Deserialize<Event>(line, jsonOptions);
                    // A line that deserializes to null ends the read.
                    if (telemetryEvent == null) {
                        break;
                    }
                    if (telemetryEvent.logged == false) {
                        forwardTarget = true;
                        // Replays only to the ILogger, so nothing is appended to the current log
                        // file.
                        this.LogInternal(telemetryEvent);
                    }
                }
                catch (Exception) {
                }
            }
            reader.Close();
            try {
                // Deletes the backup when it had nothing to replay or the collector is now
                // connected; otherwise it is kept and retried on the next Open.
                if (!forwardTarget || OpenTelemetryWrapper.EndpointConnected) {
                    File.Delete(filePath);
                }
            } catch {
            }
        }

        private async void WaitForResponse()
        {
            // With no probe pending, uploads start at once and EndpointConnected is left as it is.
            if (OpenTelemetryWrapper.WaitingForResponse != null) {
                try {
                    await OpenTelemetryWrapper.WaitingForResponse;
                    OpenTelemetryWrapper.WaitingForResponse = null;
                    OpenTelemetryWrapper.EndpointConnected = true;
                } catch(WebException e) {
                    // A 405 response still counts as connected because the collector answered. Any
                    // other WebException returns without uploading, so the backups stay on disk.
                    if (!e.Message.Contains("405")) {
                        return;
                    }
                    OpenTelemetryWrapper.EndpointConnected = true;
                }
                catch (Exception ) {
                }
            }
            this.UploadLogs();
        }

        private void UploadLogs()
        {

            if (!Directory.Exists(Config.GetTelemetryPath())) {
                return;
            }

            DirectoryInfo dir = new DirectoryInfo(Config.GetTelemetryPath());
            FileInfo[] files = dir.GetFiles("*.log");
            foreach (FileInfo file in files) {
                // The active log file is never uploaded; only backups are.
                if (file.Name == LogFileName) {
                    continue;
                }
                var parts = file.Name.Split('_');
                if (parts != null && parts.Length == 9) {
                    try {
                        // The parse acts as a filter, so a nine-part name whose fields do not form
                        // a date is skipped. Substring removes the four characters of ".log" from
                        // the last part.
                        var timestamp = DateTime.Parse($"{parts[2]}-{parts[3]}-{parts[4]}T{parts[5]}:{parts[6]}:{parts[7]}.{parts[8].Substring(0, parts[8].Length - 4)}");
                        // Each backup is uploaded on its own task, which is not awaited.
                        var t = Task.Factory.StartNew((fileName) => {
                            this.UploadLog(fileName.ToString());
                        }, file.FullName);
                    } catch {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Creates an Open Telemetry event from the <see cref="AuditTrailEventArgs"/>
        /// and writes it to file.
        /// </summary>
        /// <param name="args"></param>
        public void Log(AuditTrailEventArgs args)
        {
            // The lock orders this write with OnTimer flushes and SubmitTelemetryAsync file writes
            // on the shared writer.
            lock (this) {
                if (this.m_writer == null) {
                    // no open configuration
                    return;
                }

                if (telemetry == null) {
                    return;
                }

                this.LogInternal(this.Redact(args));
            }
        }

        /// <summary>
        /// Validates and stores telemetry logs data to telemetry log file
        /// </summary>
        /// <param name="path"></param>
        /// <param name="data"></param>
        /// <param name="traceParent"></param>
        /// <param name="traceState"></param>
        /// <returns></returns>
#nullable enable
        public async Task SubmitTelemetryAsync(string path, string data, string? traceParent, string? traceState, CancellationToken cancellationToken = default)
#nullable disable
        {
            try {
                CmLog.Log(LoggingCategory.TelemetryVerbose, "SubmitTelemetryAsync path: " + path + " traceParent: " + traceParent + " traceState: " + traceState + " data: " + data);
                string endpoint = null;
                // The payload must parse as JSON and carry the top-level property expected for its
                // signal; otherwise it is logged and dropped. Invalid JSON throws and is caught
                // below.
                if (path.EndsWith(Traces, StringComparison.OrdinalIgnoreCase)) {
                    endpoint = m_endpoints[Traces];
                    var jsonElement = JsonSerializer.Deserialize<JsonElement>(data, jsonOptions);

                    if (!jsonElement.TryGetProperty("resourceSpans", out _)) {
                        CmLog.Log(LoggingCategory.Telemetry, "Invalid trace payload: missing resourceSpans data: " + data);
                        return;
                    }

                }
                else if (path.EndsWith(Logs, StringComparison.OrdinalIgnoreCase)) {
                    endpoint = m_endpoints[Logs];
                    var jsonElement = JsonSerializer.Deserialize<JsonElement>(data, jsonOptions);

                    if (!jsonElement.TryGetProperty("resourceLogs", out _)) {
                        CmLog.Log(LoggingCategory.Telemetry, "Invalid log payload: missing resourceLogs data: " + data);
                        return;
                    }
                }
                else if (path.EndsWith(Metrics, StringComparison.OrdinalIgnoreCase)) {
                    endpoint = m_endpoints[Metrics];
                    var jsonElement = JsonSerializer.Deserialize<JsonElement>(data, jsonOptions);

                    if (!jsonElement.TryGetProperty("resourceMetrics", out _)) {
                        CmLog.Log(LoggingCategory.Telemetry, "Invalid log payload: missing resourceMetrics data: " + data);
                        return;
                    }
                }

                // A path that matches none of the three suffixes leaves the endpoint null and is
                // only logged.
                if (endpoint != null) {
                    // Forwarding runs before the file write. The recorded "connected" flag
                    // reflects EndpointConnected, not whether this POST succeeded.
                    await ForwardOtlp(data, endpoint, cancellationToken);
                    lock (this) {
                    if (m_writer != null) {
                        var obj = new
                        {
                            timestamp = DateTime.UtcNow.ToString("o"),
                            path,
                            traceParent,
                            traceState,
                            connected = OpenTelemetryWrapper.EndpointConnected
                        };
                        // Writes two lines per payload: a metadata object and then the raw data.
                        m_writer.WriteLine(JsonSerializer.Serialize<object>(obj, jsonOptions));
                        m_writer.WriteLine(data);
                        m_writer.Flush();
                    }
                    }
                }
                else {
                    CmLog.Log(LoggingCategory.Telemetry, "Cloud endpoint not resolved for " + path);
                }

            }
            catch (Exception e) {
                // Errors, including cancellation, are logged and not rethrown to the caller.
                CmLog.Log(LoggingCategory.Telemetry, "Error submitting telemetry payload: " + e.Message);
            }
        }

        private async Task ForwardOtlp(string otlpJson, string endpoint, CancellationToken cancellationToken = default)
        {
            // Skips forwarding when telemetry is disabled, the collector probe has not succeeded,
            // or this endpoint's last POST returned 503.
            if (!Settings.Settings.TelemetryEnabled) {
                CmLog.Log(LoggingCategory.TelemetryVerbose, "Skipping forwarding " + endpoint + " telemetry disabled");
                return;
            }

            if (!OpenTelemetryWrapper.EndpointConnected) {
                CmLog.Log(LoggingCategory.TelemetryVerbose, "Skipping forwarding " + endpoint + " telemetry server not connected");
                return;
            }

            if(m_endpointsAvialable.TryGetValue(endpoint, out var available) && !available) {
                CmLog.Log(LoggingCategory.TelemetryVerbose, "Skipping forwarding " + endpoint + " as endpoint is marked unavailable");
                m_endpointsAvialable.TryUpdate(endpoint, true, false);
                return;
            }

            CmLog.Log(LoggingCategory.TelemetryVerbose, "ForwardOtlp forwarding " + endpoint + " data: " + otlpJson);
            try {
                using var client = CreateHttpClient();
                var content = new StringContent(otlpJson, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(endpoint, content, cancellationToken);
                // Only a 503 marks the endpoint unavailable; other failure codes are logged but
                // leave it available.
                var newAvialableStatus = true;
                if (response != null) {
                    if(response.StatusCode == HttpStatusCode.ServiceUnavailable ) {
                        newAvialableStatus = false;
                    }
                    string responseContent = "";
                    if(response.Content != null) {
                        responseContent = await response.Content.ReadAsStringAsync();
                    }
                    CmLog.Log(LoggingCategory.TelemetryVerbose, $"ForwardOtlp result: {response.StatusCode} - {responseContent}");
                    if (!response.IsSuccessStatusCode) {
                        CmLog.Log(LoggingCategory.Telemetry, $"Failed to forward OTLP to {endpoint}. StatusCode: {response.StatusCode}, Response: {responseContent}");
                    }
                } else {
                    CmLog.Log(LoggingCategory.Telemetry, "ForwardOtlp invalid HTTP response");
                }

                // Not reached when PostAsync throws, so a network error leaves the stored
                // availability unchanged.
                m_endpointsAvialable.AddOrUpdate(endpoint, newAvialableStatus, (key, oldValue) => newAvialableStatus);
            }
            catch (Exception e) {
                CmLog.Log(LoggingCategory.Telemetry, $"Error forwarding OTLP {endpoint}: " + e.Message);
            }
        }

        private HttpClient CreateHttpClient()
        {
            // A new handler for each client: it uses the shared proxy, accepts only TLS 1.2, and
            // sends no credentials.
            var handler = new HttpClientHandler
            {
                Credentials = null,
                ClientCertificateOptions = ClientCertificateOption.Automatic,
                PreAuthenticate = false,
                Proxy = ProxyConfig.Instance.Proxy,
                SslProtocols = System.Security.Authentication.SslProtocols.Tls12
            };
            // Server certificate checks are delegated to OpenTelemetryWrapper's callback.
            handler.ServerCertificateCustomValidationCallback += OpenTelemetryWrapper.CertificateCustomValidationCallback;

            return new HttpClient(handler);
        }
    }
}
