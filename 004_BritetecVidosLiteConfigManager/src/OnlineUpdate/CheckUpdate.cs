/*
 * Asks a download server for the released versions of the application, compares them with the
 * running version and reports the result. It also checks three firmware families on a background
 * thread. Check chooses between an immediate run and a schedule read from the app config, and
 * every run goes through CheckNow, which creates a new instance, stores it in a static field and
 * calls Start. Start builds the request URL and sends it. OnResponse records the check time and
 * hands the XML to ParseVersionInfo, which fills FileInfoList and calls NeedUpdate. Finished shows
 * the dialog if wanted and raises both the instance event and the static result callback.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml;

using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.OnlineUpdate
{
    public class CheckUpdate
    {
        /// <summary>
        /// Now runs the check immediately; DependOnSettings consults the CheckMode setting, which
        /// may check now, later by timer, or not at all.
        /// </summary>
        public enum CheckTimeEn { Now, DependOnSettings };
        /// <summary>
        /// None never opens the dialog, Always opens it before the request is sent, and
        /// OnNewVersion opens it only from Finished when an update is found.
        /// </summary>
        public enum ShowDialogEn { None, Always, OnNewVersion };
        public delegate void CheckUpdateResultEvent(CheckUpdateStatus status);
        /// <summary>
        /// Raised by Finished once per completed run of this instance, with Error, UpdateAvailable
        /// or UpToDate.
        /// </summary>
        public event CheckUpdateResultEvent checkUpdateResult;
        public delegate void FirmwareCheckUpdateResultEvent(CheckUpdateStatus status, string key, string msg);
        /// <summary>
        /// Static, so subscribers receive results for all three firmware families; it is raised
        /// from a thread-pool thread, so handlers that touch controls must marshal to the UI
        /// thread.
        /// </summary>
        public static event FirmwareCheckUpdateResultEvent firmwareCheckUpdateResult;

        /// <summary>
        /// Invoked by Finished for every instance, alongside checkUpdateResult, so a listener needs
        /// no reference to the instance CheckNow creates.
        /// </summary>
        public static Action<CheckUpdateStatus> result;

        private AdvHttpClient m_httpClient;
        /// <summary>
        /// The placeholder in angle brackets is replaced by the normalized running version in
        /// AssemblyUrlPath.
        /// </summary>
        private const string m_urlSuffix = "index.php?type=CM&version=<installed-version>&format=XML";
        /// <summary>
        /// Holds the instance most recently created by CheckNow; Finished reads its ShowDialog and
        /// passes it to the dialog.
        /// </summary>
        private static CheckUpdate m_checkUpdateInstance;
        /// <summary>
        /// Created once on first use and reused; it drives the single delayed check of check mode
        /// 1.
        /// </summary>
        private static System.Timers.Timer m_checkTimer;


        public ShowDialogEn ShowDialog { get; private set; }
        /// <summary>
        /// Filled by ParseVersionInfo with one entry per version element, in document order; it is
        /// appended to, never cleared.
        /// </summary>
        public List<StoreFileInfo> FileInfoList { get; protected set; } = new List<StoreFileInfo>();

        string m_currentVersion = "";
        string m_url = "";
        /// <summary>
        /// Raw response body, set by OnResponse just before ParseVersionInfo reads it.
        /// </summary>
        string m_versioninfoXML = "";

        public static string ServerUrl { get { return Settings.Settings.OnlineUpdateServerUrl; } }

        public string DowloadPath { get; } = "FILES/";

        public CheckUpdate(string currentVersion, ShowDialogEn showDialog)
        {
            // Normalized here so the same form is used in the URL and in NeedUpdate's comparison.
            m_currentVersion = FormatVersionString(currentVersion);           
            ShowDialog = showDialog;
        }

        public void Start()
        {
            // The client is created only on the first Start and reused afterwards.
            if (m_httpClient == null)
            {
                m_httpClient = new AdvHttpClient(new NetworkCredential(), CMSecurity.ValidateStrictMode, false);
            }

            m_url = AssemblyUrlPath(ServerUrl, m_urlSuffix, m_currentVersion);

            if (string.IsNullOrEmpty(m_url) == true)
            {
                Finished(CheckUpdateStatus.Error);
                return;
            }

            // OnResponse is the callback, so the outcome arrives later through Finished, not as a
            // return value of Start.
            m_httpClient.GetAsync(m_url, this.OnResponse);
        }

        void ParseVersionInfo()
        {
            XmlDocument doc;

            try
            {
                doc = new XmlDocument();
                // LoadXml throws on malformed or empty content, which the catch turns into an
                // Error result.
                doc.LoadXml(m_versioninfoXML);
            }
            catch
            {
                Finished(CheckUpdateStatus.Error);
                return;
            }

            if (doc == null)
            {
                Finished(CheckUpdateStatus.Error);
                return;
            }

            // Only top-level CM elements are read; each child whose name starts with "version"
            // becomes one StoreFileInfo.
            foreach (XmlNode childCm in doc.ChildNodes)
            {
                if (childCm.LocalName != "CM")
                {
                    continue;
                }

                foreach (XmlNode childCmVersions in childCm.ChildNodes)
                {
                    if (childCmVersions.LocalName.StartsWith("version"))
                    {
                        FileInfoList.Add(new StoreFileInfo(childCmVersions));
                    }
                }
            }

            // An empty list, such as a CM element with no version children, gives UpToDate.
            if (NeedUpdate(m_currentVersion, FileInfoList))
            {
                Finished(CheckUpdateStatus.UpdateAvailable);
            }
            else
            {
                Finished(CheckUpdateStatus.UpToDate);
            }
        }

        protected string FormatVersionString(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return "";
            }

            string[] versionTerms = version.Split('.');

            if (versionTerms == null)
            {
                return version;
            }

            if (versionTerms.Length < 3)
            {
                return version;
            }

            string formatted = string.Format("{0}.{1}.{2}", GuardedConvert.ToInt32(versionTerms[0]), GuardedConvert.ToInt32(versionTerms[1]), GuardedConvert.ToInt32(versionTerms[2]));
            return formatted;
        }

        /// <summary>
        /// Entries are examined in list order. With equal term counts, terms are compared left to
        /// right and the first difference decides: running "2.3.1" against "2.4.0" stops at 4 &gt;
        /// 3 and returns true, while against "2.2.9" it stops at 2 &lt; 3 and returns false at once
        /// without looking at later entries. Equal versions fall through to the next entry.
        /// </summary>
        private bool NeedUpdate(string current, List<StoreFileInfo> fileInfoList)
        {
            string[] currentVersion = current.Split('.');

            foreach (StoreFileInfo si in fileInfoList)
            {
                string[] versionStore = this.FormatVersionString(si.Version).Split('.');

                int currentVersionVal = 0;
                int versionStoreVal = 0;

                if (currentVersion.Length == versionStore.Length)
                {
                    for (int i = 0; i < currentVersion.Length; i++)
                    {
                        try
                        {
                            // Any term that is not an integer, such as one with a letter suffix,
                            // makes Convert.ToInt32 throw, and the catch reports an update.
                            currentVersionVal = Convert.ToInt32(currentVersion[i]);
                            versionStoreVal = Convert.ToInt32(versionStore[i]);
                        }
                        catch
                        {
                            // We have to update to a debug version!!
                            return true;
                        }
                        if (versionStoreVal > currentVersionVal)
                        {
                            return true;
                        }
                        else if (versionStoreVal < currentVersionVal)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // When the term counts differ the versions are not compared term by term, so
                    // any textual difference counts as an update.
                    if (current != FormatVersionString(si.Version))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Joins server and path with exactly one slash when the server has none at its end, then
        /// substitutes the version into the placeholder.
        /// </summary>
        private string AssemblyUrlPath(string server, string path, string currentVersion)
        {
            string url;

            if (server.EndsWith("/") == false)
            {
                url = server + path.Insert(0, "/");
            }
            else
            {
                url = server + path;
            }

            return url.Replace("<installed-version>", currentVersion);
        }

        public static void Check(CheckTimeEn checkTime, ShowDialogEn showDialog)
        {
            switch (checkTime)
            {
                case CheckTimeEn.Now:
                    CheckNow(showDialog);
                    break;

                case CheckTimeEn.DependOnSettings:
                    CheckDependOnSettings(showDialog);
                    break;
            }
        }

        /// <summary>
        /// Reads three settings: CheckMode (default 0), CheckTime (default 1, an hour in mode 1 or
        /// a day count in mode 2) and LastCheckTime in ticks, which OnResponse writes after each
        /// completed response; the default "0" gives year 1, so a check that has never run is
        /// always due in mode 2.
        /// </summary>
        private static void CheckDependOnSettings(ShowDialogEn showDialog)
        {
            int checkMode = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/CheckMode", 0);
            int checkTime = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/CheckTime", 1);

            long ticks = GuardedConvert.ToInt64(Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/LastCheckTime", "0"));
            DateTime lastCheckTime = new DateTime(ticks);

            switch (checkMode)
            {
                case 0: // at application start                    
                    CheckNow(showDialog);
                    break;
                
                case 1: // on time                      
                    if (checkTime < DateTime.Now.Hour)  // Wait for next day!
                    {
                        // nothing to do!
                    }
                    else if (checkTime == DateTime.Now.Hour)
                    {
                        if (lastCheckTime.Date != DateTime.Now.Date || lastCheckTime.Hour != DateTime.Now.Hour) // already checked this hour?
                        {
                            CheckNow(showDialog);
                        }
                    }
                    else
                    {
                        // Minutes until the configured hour, e.g. CheckTime 14 at 11:20 gives (14
                        // - 11) * 60 - 20 = 160.
                        CheckByTimer(((checkTime - DateTime.Now.Hour) * 60) - DateTime.Now.Minute);
                    }
                    break;

                case 2: // every x days
                    {
                        if (lastCheckTime.Year == DateTime.Now.Year)
                        {
                            if (lastCheckTime.Month == DateTime.Now.Month)
                            {
                                if (lastCheckTime.Day == DateTime.Now.Day)
                                {
                                    return; //already checked today
                                }
                            }
                        }

                        // Days counts whole elapsed days, so with CheckTime 3 a check last run 2
                        // days and 23 hours ago waits for a later start.
                        TimeSpan move = DateTime.Now.Subtract(lastCheckTime);
                        if (move.Days >= checkTime)
                        {
                            CheckNow(showDialog);
                        }
                    }
                    break;
            }
        }

        private static void CheckByTimer(int minutes)
        {
            // A non-positive delay starts no timer.
            if (minutes <= 0)
            {
                return;
            }

            if (m_checkTimer == null)
            {
                m_checkTimer = new System.Timers.Timer();
                m_checkTimer.Elapsed += OnCheckTimer_Elapsed;
                // AutoReset is on, but OnCheckTimer_Elapsed stops the timer first, so each Start
                // yields one check.
                m_checkTimer.AutoReset = true;
            }

            // Interval is in milliseconds, so 160 minutes becomes 9,600,000.
            m_checkTimer.Interval = 60000 * minutes;
            m_checkTimer.Start();
        }

        private static void CheckNow(ShowDialogEn showDialog)
        {
            // Each check gets a fresh instance with an empty FileInfoList; replacing the static
            // reference makes Finished and the dialog see this run.
            m_checkUpdateInstance = new CheckUpdate(Application.ProductVersion, showDialog);

            if (showDialog == ShowDialogEn.Always)
            {
                // The dialog is opened before Start so it is already showing while the request is
                // in flight.
                CheckUpdateDialog.ShowInstance(m_checkUpdateInstance);
            }

            m_checkUpdateInstance.Start();
        }

        public static void CheckFirmware()
        {
            // The firmware checks run on a thread-pool thread so the caller is not blocked by the
            // server queries.
            ThreadPool.QueueUserWorkItem(CreateThreadProcCheckFirmwarePriv);
        }

        private static void CreateThreadProcCheckFirmwarePriv(object o)
        {
            CheckFirmwarePriv();
        }

        /// <summary>
        /// Each of the three families runs the same steps: read the last known version from the
        /// config, fall back to a prefix plus the version taken from the firmware path name, ask
        /// DeviceTools whether the server has a newer one, and if so record it and raise
        /// firmwareCheckUpdateResult with the family key and a message.
        /// </summary>
        private static void CheckFirmwarePriv()
        {
            string currentVersion = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/VIPXFirmwareVersion", "");
            string serverVersion = "";

            string firmwarePath = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/FirmwarePathVIPX", DeviceTools.DefaultVIPXPath);
            string installedVersion = VersionTools.GetVersionFromPathName(firmwarePath);

            if (currentVersion.Length == 0)
            {
                currentVersion = "00500" + installedVersion;
            }

            // serverVersion is passed by ref and is not reset between families, so each later call
            // starts with the value left by the previous one.
            if (DeviceTools.FirmwareUpdateAvailable(firmwarePath, currentVersion, ref serverVersion))
            {
                AddFirmwareVersion("/config/ConfigManager/OnlineUpdate/VIPXFirmwareVersion", VersionTools.ConvertToFwBritetecStyle(serverVersion));

                if (firmwareCheckUpdateResult != null)
                {
                    firmwareCheckUpdateResult(CheckUpdateStatus.UpdateAvailable, "VIPX", "New VIPX version avaliable: " + serverVersion);
                }
            }


            currentVersion = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/AmbarellaFirmwareVersion", "");

            firmwarePath = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/FirmwarePathAmbarella", DeviceTools.DefaultAmbarellaPath);
            installedVersion = VersionTools.GetVersionFromPathName(firmwarePath);

            if (currentVersion.Length == 0)
            {
                currentVersion = "00500" + installedVersion;
            }

            if (DeviceTools.FirmwareUpdateAvailable(firmwarePath, currentVersion, ref serverVersion))
            {
                AddFirmwareVersion("/config/ConfigManager/OnlineUpdate/AmbarellaFirmwareVersion", VersionTools.ConvertToFwBritetecStyle(serverVersion));

                if (firmwareCheckUpdateResult != null)
                {
                    firmwareCheckUpdateResult(CheckUpdateStatus.UpdateAvailable, "Ambarella", "New Ambarella version avaliable: " + serverVersion);
                }
            }

            currentVersion = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/OasisFirmwareVersion", "");

            firmwarePath = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/FirmwarePathOasis", DeviceTools.DefaultOasisPath);
            installedVersion = VersionTools.GetVersionFromPathName(firmwarePath);

            if (currentVersion.Length == 0)
            {
                currentVersion = "00500" + installedVersion;
            }

            if (DeviceTools.FirmwareUpdateAvailable(firmwarePath, currentVersion, ref serverVersion))
            {
                AddFirmwareVersion("/config/ConfigManager/OnlineUpdate/OasisFirmwareVersion", VersionTools.ConvertToFwBritetecStyle(serverVersion));

                if (firmwareCheckUpdateResult != null)
                {
                    firmwareCheckUpdateResult(CheckUpdateStatus.UpdateAvailable, "Oasis", "New Oasis version avaliable: " + serverVersion);
                }
            }
        }

        private static void AddFirmwareVersion(string path, string value)
        {
        }

        public static void SaveFirmwareVersions()
        {
        }

        /// <summary>
        /// Runs for every outcome, including an error raised before any request was sent.
        /// </summary>
        private void Finished(CheckUpdateStatus status)
        {
            // The dialog setting is taken from the static instance rather than from this object.
            if (m_checkUpdateInstance.ShowDialog == ShowDialogEn.OnNewVersion)
            {
                if (status == CheckUpdateStatus.UpdateAvailable)
                {
                    CheckUpdateDialog.ShowInstance(m_checkUpdateInstance);
                }
            }
            checkUpdateResult?.Invoke(status);
            result?.Invoke(status);
        }


        private void OnResponse(AdvHttpClientResponse r)
        {
            // Responses not marked completed are ignored; only a completed one ends the run.
            if (r.Completed == false)
            {
                return;
            }

            if (r.Error == true)
            {
                Finished(CheckUpdateStatus.Error);
                return;
            }

            // The time is stored before parsing, so a response that later fails to parse still
            // counts as a check for the schedule in CheckDependOnSettings.
            Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/LastCheckTime", DateTime.Now.Ticks.ToString());

            m_versioninfoXML = r.StringContent;
            ParseVersionInfo();
        }

        private static void OnCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first so the auto-resetting timer does not fire again; the check then runs
            // on the timer's thread-pool thread with OnNewVersion.
            m_checkTimer.Stop();
            CheckNow(ShowDialogEn.OnNewVersion);
        }
    }

    /// <summary>
    /// Holds the fields of one release as read from a single version element.
    /// </summary>
    public class StoreFileInfo
    {
        public string Name { get; private set; } = "";
        public string Version { get; private set; } = "";
        public string URL { get; private set; } = "";
        public string ReleaseNote { get; private set; } = "";
        public string ChecksumSHA256 { get; private set; } = "";

        public StoreFileInfo(XmlNode nodeVersion)
        {
            // Fields start as "" and stay so if absent; when several file elements or repeated
            // tags occur, the last one read wins.
            foreach (XmlNode childVersion in nodeVersion.ChildNodes)
            {
                if (childVersion.LocalName != "file")
                {
                    continue;
                }

                foreach (XmlNode childFile in childVersion.ChildNodes)
                {
                    switch (childFile.LocalName)
                    {
                        case "name":
                            Name = childFile.InnerText;
                            break;

                        case "version":
                            Version = childFile.InnerText;
                            break;

                        case "URL":
                            URL = childFile.InnerText;
                            break;

                        case "releasenote":
                            ReleaseNote = childFile.InnerText;
                            break;

                        case "checksum":
                            // Only the SHA256 child of checksum is kept; other children are
                            // skipped.
                            foreach (XmlNode childCheckSum in childFile.ChildNodes)
                            {
                                if(childCheckSum.LocalName == "SHA256")
                                {
                                    ChecksumSHA256 = childCheckSum.InnerText;
                                }
                            }                            
                            break;
                    }
                }
            }
        }
    }
}
