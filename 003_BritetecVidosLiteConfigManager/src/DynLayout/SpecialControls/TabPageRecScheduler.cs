/*
 * Drives a schedule editor page in one of two modes: a weekly grid of seven rows, or a holiday
 * list of up to 25 dated rows. SetValues stores the shared settings, fills the profile list and
 * the grid from each device or camera, and then builds the colour legend. The import, add-day and
 * weekday-default paths read that stored settings object, so SetValues must run before them. Bulk
 * grid and list changes run inside DoLayoutAction so that layout is suspended while many rows
 * change. Holiday rows come from a calendar picker or from an iCalendar import, which snaps events
 * to 15-minute slots, groups them per day and merges each group into one row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;

using DevComponents.DotNetBar;

using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Rozsireni tabulky Weekly grid a Profili o pridane prvky
    /// </summary>
    public class TabPageRecScheduler : ScheduleControlBase<MultiProfile>
    {
        /// <summary>
        /// Pro kazdy rezim povolene barvy
        /// </summary>
        private static Dictionary<int, Color> s_colors = new Dictionary<int, Color>
        { 
            { 0, Color.White },                     
            { 1, Color.FromArgb(0xFF,0xF9,0xCB,0x6D) },
            { 2, Color.FromArgb(0xFF,0x24,0x47,0x7F) },
            { 3, Color.FromArgb(0xFF,0x3D,0xAF,0x3D) },
            { 4, Color.FromArgb(0xFF,0xDE,0x71,0xDA) },
            { 5, Color.FromArgb(0xFF,0x68,0xE0,0xDE) },
            { 6, Color.FromArgb(0xFF,0xD3,0x6C,0x5B) },
            { 7, Color.FromArgb(0xFF,0x7F,0x67,0xBB) },
            { 8, Color.FromArgb(0xFF,0xC2,0xF1,0x0F) },
            { 9, Color.FromArgb(0xFF,0x2E,0x89,0xE6) },
            {10, Color.FromArgb(0xFF,0xBC,0xCF,0xBC) }
        };            

        #region Page properties

        /// <summary>
        /// Sdilene nastaveni pro scheduler a zarizeni
        /// </summary>
        private SharedSettingsRS m_sharedSettigns;

        /// <summary>
        /// Funkce kam se vrati aktualni nastaveni pro VCA.
        /// </summary>        
        internal Func<Britetec.VidosLite.ConfigManager.Resources.Devices.Camera, List<byte>> GetVCAProfilesWeekday = null;

        /// <summary>
        /// Funkce kam se vrati aktualni nastaveni svatku pro VCA.
        /// </summary>        
        internal Func<Britetec.VidosLite.ConfigManager.Resources.Devices.Camera, List<byte>> GetVCAProfilesHolidays = null;

        /// <summary>
        /// Backing field for ReadOnly, which has no getter; CheckButtons reads it to decide whether
        /// the reset and import buttons are enabled.
        /// </summary>
        private bool m_readOnly;

        /// <summary>
        /// Write-only switch. Turning it on refreshes the grid first. In either direction, the
        /// profile list and the grid are both set to the inverse of the flag, and the buttons are
        /// then re-evaluated.
        /// </summary>
        internal bool ReadOnly
        {     
            set 
            { 
                m_readOnly = value;
                if (value)
                {
                    m_weekTimeEdit.Refresh();
                }
                // Both controls share one value: read-only disables them and writable enables
                // them.
                m_profilesList.Enabled = 
                m_weekTimeEdit.Enabled = !value;
                CheckButtons(); 
            }
        }

        /// <summary>
        /// Konstruktor dynamickeho planovace
        /// </summary>
        /// <param name="mode">typ planovace tyden/svatky</param>
        public TabPageRecScheduler(SheetModeEnum mode)
            : base(mode == SheetModeEnum.Weekdays ? 7 : 25, mode, 769, 10, true, false, 
                mode == SheetModeEnum.Holidays,
                mode == SheetModeEnum.Holidays)
        {
            // Only the holiday sheet uses button 4, relabelled for calendar import. Button 3
            // becomes Reset in both modes, and button 1 is hidden.
            if (mode == SheetModeEnum.Holidays)
                m_button4.Text = tr("Import from iCalendar");
            m_button3.Text = tr("Reset");
            m_button1.Visible = false;
            // Handler for the grid's add request. It refuses once 25 rows exist; otherwise it lets
            // AddDay open the picker. The return value tells the grid whether another row may
            // still be added: with 24 rows before and 25 after it returns false, and if the picker
            // is cancelled at 24 rows it returns true.
            m_weekTimeEdit.addRequested += () =>
            {
                bool reachday = m_weekTimeEdit.DaysCount >= 25;
                if (reachday)
                    return false;
                AddDay();
                return m_weekTimeEdit.DaysCount < 25;
            };
        }

        #endregion Page properties

        #region Private methods

        /// <summary>
        /// Nastaveni popisku a barev pro obrazky z GCASpecial (nahravky/VCA) ze settings
        /// </summary>
        protected void InitTimePeriodsControl()
        {
            // Rebuilds the legend from scratch. The first supported mode wins, so when recording
            // is supported the VCA and scene names are ignored.
            m_timePeriodsControl.Clear();

            // With none of the three modes supported, the loop still runs once for key 0 with an
            // empty label.
            int start = 0; int end = 0; int itemindex = 1;
            Dictionary<int, string> profiles = null;
            if (m_sharedSettigns.IsRecordingSupported)
            {
                // Recording always spans keys 0 to 10, one key per colour in s_colors, whatever
                // the names dictionary holds; keys without a name get a blank label.
                profiles = m_sharedSettigns.RecordingProfiles.ToDictionary<KeyValuePair<int,string>,int,string>(k => k.Key, v => v.Value);
                start = 0; end = 10; itemindex = 1;
            }
            else if (m_sharedSettigns.IsVCASupported)
            {
                profiles = m_sharedSettigns.VcaProfiles;
                // VCA keys run from 0 to Count-1. For example, four names give entries 0 to 3, and
                // labels are looked up by key, so a name whose key lies outside that range is not
                // shown.
                start = 0; end = profiles.Count - 1; itemindex = 1;
            }
            else if (m_sharedSettigns.IsSceneModeSupported)
            {
                profiles = m_sharedSettigns.SceneModesList;
                // Scene modes are keyed from 1, so the range shifts to 1..Count and the item at
                // position 0 is preselected instead of the one at position 1.
                start = 1; end = profiles.Count; itemindex = 0;
            }
            for (int i = start; i <= end; i++)
            {
                string text;
                if (profiles != null && profiles.TryGetValue(i, out text))
                {
                    Color color;
                    // Keys above 10 have no colour and fall back to white.
                    m_timePeriodsControl.Add(i.ToString(), text, s_colors.TryGetValue(i, out color) ? color : Color.White);
                }
                else
                {
                    Color color;
                    m_timePeriodsControl.Add(i.ToString(), "", s_colors.TryGetValue(i, out color) ? color : Color.White);
                }
            }

            // Preselects the legend item by its position in the control, not by its key.
            m_timePeriodsControl.SetItemByIndex(itemindex);
        }

        /// <summary>
        /// Nastaveni ruznych obrazku, ze zarizeni do GUI
        /// Top row nastavi na to co si zarizeni ulozi.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public bool SetValues( SharedSettingsRS settings)
        {
            // Names are pushed into the profile list before the settings are stored. Scene mode
            // names are only given to the weekday sheet.
            m_profilesList.RecordingProfileNames = settings.RecordingProfiles;
            if (settings.IsVCASupported)
                m_profilesList.VCAProfileNames = settings.VcaProfiles;
            if (SheetMode == SheetModeEnum.Weekdays && settings.IsSceneModeSupported)
                m_profilesList.SceneModeNames = settings.SceneModesList;
            // Must be stored before the mode-specific loader runs, because both loaders read it
            // through this field.
            m_sharedSettigns = settings;

            // The result is false when any camera or device could not be loaded; the buttons are
            // refreshed either way.
            bool ret = SheetMode == SheetModeEnum.Weekdays ? SetValuesWeekDays() : SetValuesHolidays();
            CheckButtons();
            
            return ret;
        }

        /// <summary>
        /// Get holiday profiles 
        /// </summary>
        /// <returns></returns>
        private bool SetValuesHolidays()
        {
            bool ok = true;
            var problemList = new StringCollection();
            
            // Counts the cameras that are not virtual lines. The grid receives this total together
            // with each camera's period list.
            int numberOfEntries = m_sharedSettigns.Target.Cameras.Where(camera =>
                camera.Device.ConfVirtualLines == null || !camera.Device.ConfVirtualLines.IsVirtualLine(camera.ID)).Count();
            
            m_profilesList.UseRecording = m_sharedSettigns.IsRecordingSupported;
            m_profilesList.UseVCA = m_sharedSettigns.IsVCASupported;
            m_profilesList.UseSceneMode = m_sharedSettigns.IsSceneModeSupported;
            // VCA editing is disabled when VCA is unsupported or when the settings report a dome.
            m_profilesList.VcaDisabled = !m_sharedSettigns.IsVCASupported || m_sharedSettigns.IsDome;
            // Scene mode editing is disabled when the scene mode count is flagged as a multiple
            // value.
            m_profilesList.SceneModeDisabled = m_sharedSettigns.SceneModesCount.MultipleValue;

            DoLayoutAction(() =>
            {

                foreach (Camera camera in m_sharedSettigns.Target.Cameras)
                {
                    if (camera.VirtualLine)
                        continue;
                    // Passed to GetHolidaysPeriods. Without VCA, or on a dome, it returns true
                    // without asking; otherwise it shows a yes/no warning naming the device's URL
                    // ID and returns whether the user chose Yes.
                    Func<bool> callback = () =>
                        {
                            if (!m_sharedSettigns.IsVCASupported || m_sharedSettigns.IsDome)
                                return true;


                            DialogResult dres = TopMostMessageBox.Show(
                                string.Format(tr("Incontinent schedulers for device {0}. \r\nFix by using Recording Scheduler?"), camera.Device.URL.ID),
                                tr("Warning"),
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Warning,
                                null);
                            return dres == DialogResult.Yes;
                        };
                    // Errors reported per profile byte are ignored here.
                    Action<byte> errorcallback = (rec) => { /* Nothing */ };
                    List<HolidaysPeriod> v = new List<HolidaysPeriod>();
                    // Each source is read only when supported and is null otherwise. Day index 6
                    // makes RecByDay prefer the profile named Weekend as its default.
                    byte[] mRecHoliday = m_sharedSettigns.IsRecordingSupported ? RecByDay(camera, 6): null;
                    byte[] mVcaHoliday = m_sharedSettigns.IsVCASupported ? VCAByDay(camera, 6): null;

                    // A failing camera marks the whole load as failed, but the remaining cameras
                    // are still processed.
                    if (!m_sharedSettigns.GetHolidaysPeriods(camera, mRecHoliday, mVcaHoliday, callback, errorcallback, out v, problemList))
                    {
                        ok = false;
                        continue;
                    }
                    // Each successful camera adds its periods to the grid along with the
                    // non-virtual camera count.
                    m_weekTimeEdit.Set(v, numberOfEntries);
                }
                m_profilesList.UpdateGUI();

            } );

            // Problems resolved during loading mark the page as changed, so the resolved values
            // count as edits. They are then listed in a dialog opened with Show rather than
            // ShowDialog.
            if (problemList.Count > 0)
            {
                OnValueChanged();
                MsgListDialog md = new MsgListDialog(tr("Following problems have been resolved during creation of recording scheduler:\r\n"),
                                                                string.Empty,
                                                                problemList,
                                                                tr("Information"),
                                                                MessageBoxButtons.OK);
                md.Show();
            }
            // The legend is built only after the grid has been filled.
            InitTimePeriodsControl();
            return ok;

        }

        /// <summary>
        /// Vraceni vychoziho nastaveni svatku
        /// </summary>
        protected void DefaultHolidays()
        {
            // Clears the list's cache, unchecks all grid rows and empties the profile list. It
            // reads no shared settings.
            m_profilesList.ClearCache();
            m_weekTimeEdit.UncheckAll();
            m_profilesList.Clear();
        }

        /// <summary>
        /// Import svatku z iCalendar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ImportHolidays(object sender, EventArgs e)
        {
            // The import dialog is given the current row count.
            CalImportForm form = new CalImportForm(m_weekTimeEdit.DaysCount);

            DialogResult result = form.ShowDialog();

            // Cancelling leaves the grid untouched.
            if (result != DialogResult.OK)
                return;

            //When there is several holiday periods in a day, they must be combined. The result of HolidayPeriods set 
            //by iCal import is combined and each recorded. 
            Dictionary<int, iCalImportHolidayPeriods> periods = new Dictionary<int, iCalImportHolidayPeriods>();
            // Each event is normalised to quarter hours and then grouped under a key taken from
            // GetHashCode. Events that normalise to the same key share one entry and are merged
            // later.
            foreach (HolidaysPeriod p in form.Holidays)
            {
                // Snaps the start down to a 15-minute boundary. For example, 10:07 has 607
                // minutes, 607 % 15 = 7, so the start becomes 10:00.
                p.StartDate -= TimeSpan.FromMinutes(p.StartDate.TimeOfDay.TotalMinutes % 15);
                // Rounds the duration up to whole quarter hours. For example, 50 minutes leaves 5
                // as remainder, so 10 minutes are added to reach 60.
                double mod = p.Duration.TotalMinutes % 15;
                if (mod != 0)
                    p.Duration += TimeSpan.FromMinutes(15 - mod);
                int hash = p.GetHashCode();
                // One-day events that start at midnight keep their span. Those starting later are
                // widened to the two calendar days they touch; for example, 18:00 lasting 24 h
                // becomes midnight of that day lasting 48 h.
                if (p.Duration.TotalDays == 1) //Event has duration exactly 1 day
                {
                    if (p.StartDate.TimeOfDay == TimeSpan.Zero)
                    {
                        if (!periods.ContainsKey(hash))
                            periods.Add(hash, new iCalImportHolidayPeriods(p));
                        else
                            periods[hash].Periods.Add(p);
                    }
                    else
                    {
                        p.StartDate -= p.StartDate.TimeOfDay;
                        p.Duration = TimeSpan.FromDays(2);
                        hash = p.GetHashCode();
                        if (!periods.ContainsKey(hash))
                            periods.Add(hash, new iCalImportHolidayPeriods(p));
                        else
                            periods[hash].Periods.Add(p);
                    }
                }
                else if (p.Duration.TotalDays < 1) //Event is shorter than 1 day, in one day
                {
                    // After rounding up, only zero or negative lengths stay under 15 minutes, and
                    // those events are dropped.
                    if (p.Duration.TotalMinutes >= 15)
                    {
                        // Sub-day events are keyed by their calendar date alone. Several short
                        // events on one date therefore share an entry while keeping their own
                        // times inside it.
                        var simpleDay = p.StartDate - p.StartDate.TimeOfDay;
                        hash = HolidaysPeriod.GetHashCode(simpleDay);
                        if (!periods.ContainsKey(hash))
                            periods.Add(hash, new iCalImportHolidayPeriods(simpleDay, p));
                        else
                            periods[hash].Periods.Add(p);
                    }
                }
                else if (p.Duration.TotalDays > 1) //Event is longer than 1 day, but over midninght
                {
                    // Multi-day events are stretched to whole days, with the start moved back to
                    // midnight and the end moved forward to the next midnight. For example, 20:00
                    // lasting 30 h ends at 02:00, so 22 h plus the 20 h moved back are added,
                    // giving 72 h over three dates.
                    var timeofday = p.StartDate.TimeOfDay;
                    p.StartDate -= timeofday;
                    var when = TimeSpan.FromDays(1);
                    var endtimeofday = (p.StartDate + p.Duration + timeofday).TimeOfDay;
                    var addtime = endtimeofday == TimeSpan.Zero ? TimeSpan.Zero : when - endtimeofday;
                    p.Duration += addtime + timeofday;
                    hash = p.GetHashCode();
                    if (!periods.ContainsKey(hash))
                        periods.Add(hash, new iCalImportHolidayPeriods(p));
                    else
                        periods[hash].Periods.Add(p);
                }
            }

            // Groups are turned into rows until the grid holds 25; any remaining groups are not
            // added.
            DoLayoutAction(() =>
            {
                //Third part is to load it. For each day do it
                foreach (KeyValuePair<int, iCalImportHolidayPeriods> o in periods)
                {
                    if (m_weekTimeEdit.DaysCount >= 25)
                        break;

                    iCalImportHolidayPeriods period = o.Value;
                    // Merges the group into one period covering whole days, labelled from the
                    // events' summaries.
                    HolidaysPeriod p = period.Combine();
                    string simpleday = DateTimeTools.ToStringDMY(p.StartDate, p.StartDate + p.Duration, true);

                    // When the grid returns no row, nothing is set for this group.
                    DayTimeEdit day = m_weekTimeEdit.AddDay(p.GetHashCode(), simpleday, p, -1);
                    if (day != null)
                    {
                        day.Changed = true;
                        // New rows take the currently selected profile as their paint value.
                        day.CurrentUnitValue = m_profilesList.SelectedItem;
                        foreach (Camera camera in m_sharedSettigns.Target.Cameras)
                        {
                            // Cameras that support neither recording nor VCA are skipped. The base
                            // values come from day index 6, as in the holiday loader.
                            byte[] defrec;
                            if (m_sharedSettigns.IsRecordingSupported)
                            {
                                defrec = RecByDay(camera, 6);
                            }
                            else if (m_sharedSettigns.IsVCASupported)
                            {
                                defrec = VCAByDay(camera, 6);
                            }
                            else continue;

                            // A one-day row built from partial-day events, or from several events,
                            // starts from that weekday's own schedule. Only the event slots are
                            // overwritten with the day-6 values, so the hours outside the events
                            // keep the normal plan for that weekday.
                            if (p.Duration.TotalDays == 1 && (period.Periods.Count != 1 || period.Periods[0].Duration != TimeSpan.FromDays(1)))
                            {
                                //Finat schedule for the enire day
                                byte[] bytes;
                                if (m_sharedSettigns.IsRecordingSupported)
                                    bytes = RecByDay(camera, DayOfWeekToInt(p.StartDate.DayOfWeek));
                                else if (m_sharedSettigns.IsVCASupported)
                                    bytes = VCAByDay(camera, DayOfWeekToInt(p.StartDate.DayOfWeek));
                                else continue;

                                //Fill this schedule with already created periods - event might override original for that particular day
                                foreach (HolidaysPeriod ip in period.Periods)
                                {
                                    // Slot indexes count quarter hours from midnight. For example,
                                    // an event at 09:30 lasting 45 minutes copies 3 bytes starting
                                    // at slot 38.
                                    int startpos = Convert.ToInt32(ip.StartDate.TimeOfDay.TotalMinutes / 15);
                                    int size = Convert.ToInt32(ip.Duration.TotalMinutes / 15);
                                    Buffer.BlockCopy(defrec, startpos, bytes, startpos, size);
                                }
                                defrec = bytes;
                            }

                            //fill intervals
                            HolidaysPeriod hp = new HolidaysPeriod(p, defrec);
                            // The merged period is combined with this camera's per-slot values and
                            // applied to the row, once per camera on the same row.
                            day.SetIntervals(hp.Values, false);
                        }
                    }
                }
                m_profilesList.UpdateGUI();
                CheckButtons();
            });
            // The page is marked as changed even if no row was added.
            OnValueChanged();
            form.Dispose();
        }

        /// <summary>
        /// Promapovani na indexy podle zobrazeni v gui
        /// </summary>
        /// <param name="day">Puvodni den v tydnu</param>
        /// <returns></returns>
        private int DayOfWeekToInt(DayOfWeek day)
        {
            // Maps days to Monday-first indexes: Monday gives 1 - 1 = 0, Saturday gives 5, and
            // Sunday gives 0 + 6 = 6.
            if (day == DayOfWeek.Sunday)
                return (int)DayOfWeek.Sunday + 6;
            else
                return (int)day - 1;
        }

        /// <summary>
        /// Prelozeni zpravy do aktualniho jazyka
        /// </summary>
        /// <param name="text">ps text</param>
        /// <returns></returns>
        private string tr(string text)
        {
            // Looks the text up in the ScheduleControl translation group.
            return Translator.Translate("ScheduleControl",text);
        }
        #endregion Private methods

        #region Public methods

        /// <summary>
        /// Vrati barvu pro dany profil
        /// </summary>
        /// <param name="profile">Index profilu</param>
        /// <returns></returns>
        public static Color GetColorForProfile(int profile)
        {
            Color color;
            // Unknown profiles, including any above 10, fall back to white, as the legend does.
            if (!s_colors.TryGetValue(profile, out color))
                return Color.White;
            return color;
        }

        /// <summary>
        /// Reset planovace s vypnutym layoutem
        /// </summary>
        public override void Reset()
        {
            DoLayoutAction(() =>
            {
                base.Reset();
            });
        }

        /// <summary>
        /// Prevede profil na jednotlive bity
        /// </summary>
        /// <param name="profile">Profil ktery se ma rozepsat na bity</param>
        /// <param name="recording">Priznak snimani</param>
        /// <param name="vca">Priznak VCA</param>
        /// <param name="scene">Priznak Scene modu</param>
        internal static void DecomposeProfile(int profile, out byte recording, out byte vca, out byte scene)
        {
            // Inverse of GetIndex. Bits 8 to 15 hold VCA, bits 4 to 7 recording and bits 0 to 3
            // the scene mode; for example, 0x235 gives VCA 2, recording 3 and scene 5. Bits above
            // 15 are dropped.
            vca = (byte)((profile >> 8) & 0xFF);
            recording = (byte)((profile >> 4) & 0x0F);
            scene = (byte)(profile & 0x0F);
        }

        /// <summary>
        /// Z bitu udela composit byte
        /// </summary>
        /// <param name="recordingProfile">Record profile</param>
        /// <param name="vca">VCA profile</param>
        /// <param name="sceneMode">Scene mode</param>
        /// <returns></returns>
        internal static int GetIndex(byte recordingProfile, byte vca, byte sceneMode)
        {
            // Recording and scene mode are masked to four bits, so larger values wrap; for
            // example, recording 17 is stored as 1. GetIndex(3, 2, 5) gives 0x235, which is 565.
            return (vca & 0xFF) << 8 | (recordingProfile & 0x0F) << 4 | (sceneMode & 0x0F);
        }

        /// <summary>
        /// Nepouziva se - jen interface
        /// </summary>
        public bool SetValues(ArrayList devices, int videoInputCount)
        {
            // Always throws; callers use the overload that takes SharedSettingsRS.
            throw new Exception("Obsolete");
        }

        /// <summary>
        ///  Zkontoluje jestli je nastaveni platne
        /// </summary>
        /// <param name="settings">Nastavene delici planovace (sheudlery)</param>
        /// <param name="parent">dynamicky control</param>
        /// <returns>Pokud jsou nastaveni platna za vraci true</returns>
        public bool IsValidData(SharedSettingsRS settings, IDynControl parent)
        {
            // Only the weekday sheet with scene mode support is checked. The grid is serialised
            // into a fresh scene schedule for each device, and one error per device is added when
            // the event script is longer than 6054.
            bool ok = true;
            //tadu delat kontroly 
            if (SheetMode == SheetModeEnum.Weekdays && settings.IsSceneModeSupported)
            {
                var units = m_weekTimeEdit.GetDayTimeUnits();
                foreach (IDevice dev in settings.Target.Devices)
                {
                    SceneModeSchedule sceneSchedule = new SceneModeSchedule("", 0);
                    SchedulerSaveValues.SetScheduleWeekDays(sceneSchedule, units, SchedulerSaveValues.GetProfile);
                    if (sceneSchedule.EventScript.Length > 6054)
                    {
                        ok = false;
                        parent.AddErrorMessage(string.Format(tr("The scheduler is not configured properly for device {0} - too many Scene modes defined.\n"), dev.URL.ID));
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// Ulozi data a nastaveni ze sheeduleru(planovace) a plneni podle toho RCP+ registry
        /// </summary>
        /// <param name="ctrl">Dynamicky control</param>
        /// <param name="settings">Sloupcove nastaveni pro planovace</param>
        public void Save(IDynControl ctrl, SharedSettingsRS settings)
        {
            // Both modes save the grid units. VCA is treated as disabled when the list disables it
            // or when the settings report a dome. Holiday saves also receive VCAByDay and RecByDay
            // for per-day values.
            var timeEditUnits = m_weekTimeEdit.GetDayTimeUnits();
            if (SheetMode == SheetModeEnum.Weekdays)
            {
                SchedulerSaveValues.SaveWorkDays(ctrl, settings, timeEditUnits, m_profilesList.VcaDisabled || m_sharedSettigns.IsDome,
                        VcaProfiles);
            }
            if (SheetMode == SheetModeEnum.Holidays)
            {
                SchedulerSaveValues.SaveHolidays(ctrl, settings, timeEditUnits, m_profilesList.VcaDisabled || m_sharedSettigns.IsDome,
                    VcaProfiles, VCAByDay, RecByDay);
            }
        }

        /// <summary>
        /// Concatenates the holiday profiles and then the weekday profiles from the optional
        /// callbacks. Either callback may be null, and duplicates are kept.
        /// </summary>
        List<byte> VcaProfiles(Camera camera)
        {
            List<byte> ret = new List<byte>();

            if (GetVCAProfilesHolidays != null)
            {
                ret.AddRange(GetVCAProfilesHolidays(camera));
            }
            if (GetVCAProfilesWeekday != null)
            {
                ret.AddRange(GetVCAProfilesWeekday(camera));
            }

            return ret;
        }

        /// <summary>
        /// Returns the distinct profile bytes this sheet would produce for one camera. It starts
        /// from the device's stored schedule for that camera's column and applies the grid's
        /// current units to it. Returns an empty list when VCA is disabled.
        /// </summary>
        internal List<byte> VcaProfilesUsed(Camera camera)
        {
            var ret = new List<byte>();
            if (m_profilesList.VcaDisabled) return ret;

            // The column is the camera ID minus one, so IDs start at 1 here; an ID of 0 makes
            // Convert.ToUInt16(-1) throw an OverflowException.
            ushort columnindex = Convert.ToUInt16(camera.ID - 1);

            RcpPlusValue val = null;
            if (SheetMode == SheetModeEnum.Holidays)
            {
                //wanted value
                val = camera.Device.GetDeviceValue((ushort)2663);
                // The stored holiday value for this column, if present, is parsed and then updated
                // from the grid through UpdateHolidays.
                var holidays = new HDRecordHolidays(val?.GetByteArray(columnindex));

                //current value
                var timeEditUnits = m_weekTimeEdit.GetDayTimeUnits();
                SchedulerSaveValues.UpdateHolidays(holidays, timeEditUnits, camera, VCAByDay, SchedulerSaveValues.GetProfile);

                // Each holiday's one-byte-per-slot values are de-duplicated first within that
                // holiday and then across all holidays.
                var scheduleitems = holidays.HolidaySchedule.Select<HDRecordHoliday, byte[]>(h => h.HDRecordScheduleItem.GetOneByteRepresentation());
                var distinct = scheduleitems.Select<byte[], IEnumerable<byte>>(array => array.Distinct());
                List<byte> distincts = new List<byte>();
                foreach (IEnumerable<byte> distinctprofiles in distinct)
                {
                    distincts.AddRange(distinctprofiles);
                }
                ret = distincts.Distinct().ToList();
            }

            if (SheetMode == SheetModeEnum.Weekdays)
            {
                // The weekday path does the same with the device's weekly schedule value, updated
                // through SetScheduleWeekDays.
                val = camera.Device.GetDeviceValue((ushort)2662);
                HDRecordSchedule schedules = new HDRecordSchedule(val?.GetByteArray(columnindex));

                var timeEditUnits = m_weekTimeEdit.GetDayTimeUnits();
                SchedulerSaveValues.SetScheduleWeekDays(schedules, timeEditUnits, SchedulerSaveValues.GetProfile);

                ret = schedules.GetOneBytePerValueRepresentation().Distinct().ToList();
            }
            return ret;
        }

        /// <summary>
        /// Aktualizace stavu tlacitek pokud je vypnute nebo zapnute
        /// </summary>
        protected override void CheckButtons()
        {
            // Import is enabled only on the holiday sheet, below 25 rows and when not read-only.
            // Reset is always visible and enabled unless the page is read-only.
            bool reachday = m_weekTimeEdit.DaysCount >= 25;
            m_button4.Enabled = !reachday && SheetMode == SheetModeEnum.Holidays && !m_readOnly;
            m_button4.Visible = SheetMode == SheetModeEnum.Holidays;
            m_button3.Visible = true;
            m_button3.Enabled = !m_readOnly;
        }

        /// <summary>
        /// Reakce na stisk tlacitka 3 - default 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnButton3Click(object sender, EventArgs e)
        {
            // Before SetValues there are no settings, so Reset does nothing.
            if (m_sharedSettigns == null)
                return;
            if (SheetMode == SheetModeEnum.Weekdays)
                DefaultWeekdays();
            if (SheetMode == SheetModeEnum.Holidays)
                DefaultHolidays();
        }

        /// <summary>
        /// Reakce na stisk tlacitka 4 - importz iCal
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnButton4Click(object sender, EventArgs e)
        {
            if (SheetMode == SheetModeEnum.Holidays)
                ImportHolidays(sender, e);
        }

        /// <summary>
        /// Reakce na pridani dne - tyden
        /// </summary>
        protected override void AddDay()
        {
            // The initial values are replaced by the picker; cancelling leaves everything
            // unchanged.
            DateTime from = DateTime.Now; DateTime to = DateTime.Now;
            if (!ShowMonthCalendar(out from, out to))
                return;

            // The row spans from the first picked date to the last, and its hash identifies the
            // row in the grid.
            HolidaysPeriod period = new HolidaysPeriod(from, to - from);
            var simpleday = DateTimeTools.ToStringDMY(from, to, true);
            DayTimeEdit day = m_weekTimeEdit.AddDay(period.GetHashCode(), simpleday, period, -1);
            if (day != null)
            {
                day.Changed = true;
                day.CurrentUnitValue = m_profilesList.SelectedItem;
                // Each camera's day-6 values are applied to the new row, through RecByDay when
                // recording is supported, otherwise through VCAByDay. Cameras supporting neither
                // are skipped.
                foreach (Camera camera in m_sharedSettigns.Target.Cameras)
                {
                    byte[] defrec;
                    if (m_sharedSettigns.IsRecordingSupported)
                    {
                        defrec = RecByDay(camera, 6);
                    }
                    else if (m_sharedSettigns.IsVCASupported)
                    {
                        defrec = VCAByDay(camera, 6);
                    }
                    else continue;

                    period = new HolidaysPeriod(period, defrec);
                    day.SetIntervals(period.Values, true);
                }
            }
            // Unlike the import, this runs without DoLayoutAction. The page is marked as changed
            // even when the grid returned no row.
            m_profilesList.UpdateGUI();
            CheckButtons();
            OnValueChanged();
        }

        /// <summary>
        /// akce na odstraneni dne
        /// </summary>
        protected override void RemoveDays()
        {
            // The selection is made before layout is suspended. An empty selection changes nothing
            // and does not mark the page as changed, but the buttons are still refreshed.
            List<int> days = SelectDaysToRemove();
            DoLayoutAction(() =>
            {
                //Mazat jen kdyz se modifikujete hodnoty
                if (days.Count > 0)
                {
                    m_weekTimeEdit.RemoveDays(days);
                    OnValueChanged();
                }
                CheckButtons();
            });
        }

        /// <summary>
        /// Operace ktera se spusti s vypnutyme layoutem
        /// </summary>
        /// <param name="action">operace, ktera se spusti</param>
        protected void DoLayoutAction(Action action)
        {
            // Suspends the page and both child controls, runs the action, then resumes the
            // children before the page and invalidates it for a repaint.
            this.SuspendLayout();
            m_weekTimeEdit.SuspendLayout();
            m_profilesList.SuspendLayout();

            //Grafika
            action();

            m_weekTimeEdit.ResumeLayout();
            m_profilesList.ResumeLayout();
            this.ResumeLayout();
            this.Invalidate();
        }

        /// <summary>
        /// Nastaveni hodnot pro ty dny pracovnich z shared settings do rozhrani.
        /// </summary>
        /// <returns></returns>
        private bool SetValuesWeekDays()
        {
            bool ok = true;

            // Mode flags and the VCA and scene-disabled states are set before the grid is filled,
            // as in the holiday loader.
            m_profilesList.UseRecording = m_sharedSettigns.IsRecordingSupported;
            m_profilesList.UseVCA = m_sharedSettigns.IsVCASupported;
            m_profilesList.UseSceneMode = m_sharedSettigns.IsSceneModeSupported;
            m_profilesList.VcaDisabled = !m_sharedSettigns.IsVCASupported || m_sharedSettigns.IsDome;
            m_profilesList.SceneModeDisabled = m_sharedSettigns.SceneModesCount.MultipleValue;

            DoLayoutAction(() =>
            {
                //VCA
                foreach (IDevice device in m_sharedSettigns.Target.Devices.Where(d=>d.Type == DeviceType.VCA6400))
                {
                    if (device.HDRecordSchedule == null) continue;
                    foreach (ushort col in device.HDRecordSchedule.Keys.Cast<ushort>())
                    {
                        byte[] decomp = m_sharedSettigns.WeekRec(col, device);
                        m_weekTimeEdit.Set(decomp, false);
                    }
                }
                //Kamery
                foreach (Camera camera in m_sharedSettigns.Target.Cameras.Where(c => c.Device.Type != DeviceType.VCA6400))
                {
                    if (camera.VirtualLine) continue;
                    bool isdome = false;

                    byte[] decomp = null;
                    if (m_sharedSettigns.IsRecordingSupported)
                    {
                        decomp = m_sharedSettigns.WeekRec(camera);// Recording
                    }
                    if (m_sharedSettigns.IsVCASupported)
                    {
                        decomp = m_sharedSettigns.WeekVCA(camera, out isdome);// VCA
                    }
                    if (m_sharedSettigns.IsSceneModeSupported)
                    {
                        decomp = m_sharedSettigns.WeekScene(camera);// Scene
                    }

                    // A dome reported by WeekVCA disables VCA for the whole list.
                    if (isdome)
                    {
                        m_profilesList.VcaDisabled = true;
                    }
                    // A camera with no data, or with no supported mode, fails the load, but the
                    // other cameras still load.
                    if (decomp == null)
                    {
                        ok = false;
                        continue;
                    }

                    m_weekTimeEdit.Set(decomp, false);
                }
            });
            // The legend is built after the grid has been filled.
            InitTimePeriodsControl();
            return ok;
        }
       
        /// <summary>
        /// Nahrava default hodnoty pro vikend a pracovni dny.
        /// </summary>
        protected void DefaultWeekdays()
        {
            // The list flags are refreshed from the settings and the cached groups are cleared
            // before the defaults are written.
            m_profilesList.UseRecording = m_sharedSettigns.IsRecordingSupported;
            m_profilesList.UseVCA = m_sharedSettigns.IsVCASupported;
            m_profilesList.UseSceneMode = m_sharedSettigns.IsSceneModeSupported;
            m_profilesList.VcaDisabled = !m_sharedSettigns.IsVCASupported;

            m_profilesList.ClearCache();            

            // Recording mode uses profile 3 for weekends; VCA and scene mode use 2; any other mode
            // keeps 3.
            byte defaultProfileModeIndex = 3;

            switch (m_sharedSettigns.ControlMode)
            {
                case SchedulerControlMode.Recording:
                    defaultProfileModeIndex = 3;
                    break;
                case SchedulerControlMode.VCA:
                case SchedulerControlMode.SceneMode:
                    defaultProfileModeIndex = 2;
                    break;
            }

            // Weekend days are filled entirely with the default profile, using twice the item byte
            // count per day.
            byte[] weekend = Enumerable.Repeat(defaultProfileModeIndex, RcppTools.HDRecordScheduleItem.BytesCount * 2).ToArray();
            //Kolikate byty jsou aktivni a kolika nejsou
            byte[] weekDay = Enumerable.Repeat((byte)2, 32).Concat(Enumerable.Repeat((byte)1, 40)).Concat(Enumerable.Repeat((byte)2, 24)).ToArray();
           
            // Holds seven days of slots back to back. Each day is written at the position that
            // DayMapRcpp gives for it.
            int[] config = new int[RcppTools.HDRecordScheduleItem.BytesCount * 2 * 7];//delame tydenni planovac na jeden den dve polovyny - 15 minut nastaveni
            List<int> usedIndexes = new List<int>();

            // Snapshot of the list's indexes before the reset, used afterwards to drop groups the
            // defaults no longer use.
            List<int> oldItems = new List<int>(m_profilesList.CurrentIndexes);

            //Ted si nahrajeme vikend tady - podle indexu, ne podle toho co je selektled   
            DoLayoutAction(() =>
            {
                //Zpracujeme jednotlive dny                
                for (int stepindex = 0; stepindex < 7; stepindex++)
                {
                    // Steps 0 to 4 use the weekday pattern, whose 96 quarter hours are 32 slots of
                    // 2 (until 08:00), 40 slots of 1 (until 18:00) and 24 slots of 2. Steps 5 and
                    // 6 use the weekend pattern.
                    byte[] data = weekDay;
                    if (stepindex >= 5) data = weekend;
                    // The offset uses the current pattern's length; for example, with 96 slots a
                    // day, a day mapped to 2 starts at index 192.
                    int dayindex = RcppTools.HDRecordSchedule.DayMapRcpp[stepindex];
                    //Kopirujeme po 15 minutach, list se doda i do mape profilu
                    for (int i = 0; i < data.Length; i++)
                    {
                        int val = data[i];
                        config[dayindex * data.Length + i] = data[i];

                        // Collects every profile value written, so that unused old groups can be
                        // found afterwards.
                        if (!usedIndexes.Contains(val))
                            usedIndexes.Add(val);
                    }
                }

                // All intervals are cleared before the new configuration is written.
                m_weekTimeEdit.SetAllIntervals(false, true);
                m_weekTimeEdit.Set<int>(config, false);

                //Vyndame profily, ktere jsou v listboxu, ale nejsou ani vybrane - lze je pod timto vyndat
                foreach (int index in oldItems)
                {
                    // Groups from before the reset whose index does not appear in the defaults are
                    // removed from the list.
                    if (!usedIndexes.Contains(index))
                        m_profilesList.RemoveGroup(index);
                }

                OnValueChanged();
            });
        }

        /// <summary>
        /// Vrati hodnoty pro "den" pro snimani
        /// </summary>
        /// <param name="weekDay">Pokud pro den, nema povoleno snimani da se vikendovy zaznam</param>
        /// <returns></returns>
        private byte[] RecByDay(Camera camera, int weekDay)
        {
            // The default is the first recording profile key, or 0 when there are none.
            // Convert.ToByte throws for keys above 255.
            byte defaultrec = Convert.ToByte(m_profilesList.RecordingProfileNames.Keys.DefaultIfEmpty(0).First());

            if (weekDay == 6)
            {
                // For day 6, a profile whose name equals the translated word Weekend becomes the
                // default instead.
                var db = m_profilesList.RecordingProfileNames.Where<KeyValuePair<int, string>>(x => x.Value == tr("Weekend"));
                if (db.Count() > 0)
                    defaultrec = Convert.ToByte(db.First().Key);
            }
            return m_sharedSettigns.RecByDay(camera, weekDay, defaultrec);
        }

        /// <summary>
        /// Vrati hodnoty pro "den" pro VCA
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="weekDay"></param>
        /// <returns></returns>
        private byte[] VCAByDay(Camera camera, int weekDay)
        {
            bool isdome = false;
            // A dome reported while reading VCA values disables VCA in the list as a side effect.
            var val = m_sharedSettigns.VCAByDay(camera, weekDay, out isdome);
            if (isdome)
            {
                m_profilesList.VcaDisabled = true;
            }
            return val;
        }

        /// <summary>
        /// Class pro blizsi info o ical
        /// </summary>
        private class iCalImportHolidayPeriods
        {
            /// <summary>
            /// Anchor of the merged period: the date's midnight for sub-day groups, otherwise the
            /// normalised start of the first period.
            /// </summary>
            public DateTime StartDay;
            public List<HolidaysPeriod> Periods = new List<HolidaysPeriod>();
            public iCalImportHolidayPeriods(HolidaysPeriod period)
            {
                StartDay = period.StartDate;
                Periods.Add(period);
            }

            public iCalImportHolidayPeriods(DateTime startDate, HolidaysPeriod period)
            {
                StartDay = startDate;
                Periods.Add(period);
            }

            /// <summary>
            /// Vraci jendu kombinaci vsechny tech na holidays
            /// </summary>
            /// <returns></returns>
            public HolidaysPeriod Combine()
            {
                // Builds a space-separated label from each event's summary, or from its date range
                // when it has none, and appends an hh:mm range for sub-day events. It also tracks
                // the latest end of all the periods.
                StringBuilder from = new StringBuilder();
                DateTime when = new DateTime(StartDay.Ticks);
                foreach (HolidaysPeriod p in Periods)
                {
                    var thiswhen = p.StartDate + p.Duration;
                    if (thiswhen > when) when = thiswhen;
                    if (from.Length > 0) from.Append(' ');

                    if (string.IsNullOrEmpty(p.iCallSummary))
                    {
                        from.Append(p.StartDate.ToShortDateString());
                        from.Append('-');
                        from.Append(thiswhen.ToShortDateString());
                    }
                    else
                    {
                        from.Append(p.iCallSummary);
                    }
                    if (p.Duration.TotalDays < 1)
                    {
                        from.Append(string.Format(" ({0:D2}:{1:D2}-{2:D2}:{3:D2})",
                            p.StartDate.TimeOfDay.Hours, p.StartDate.TimeOfDay.Minutes,
                            thiswhen.TimeOfDay.Hours, thiswhen.TimeOfDay.Minutes
                        ));
                    }
                }

                //Upravime o neuvedene
                var dur = when - StartDay;
                // Rounds the span up to whole days. For example, events ending at 14:30 give 14.5
                // h, so 9.5 h are added to reach 24 h.
                double modu = dur.TotalHours % 24;
                if (modu != 0) dur += TimeSpan.FromHours(24 - modu);
                // The merged period starts at StartDay, lasts whole days and carries the built
                // label.
                HolidaysPeriod ret = new HolidaysPeriod(from.ToString(), "", StartDay, dur);
                return ret;
            }
        }
        #endregion
    }
}
