/*
 * A top-down panel that stacks a WeekTimeEdit grid, a panel holding a TimePeriodsControl, and a
 * right-to-left row of Add, Delete, Select All and Clear All buttons. A profile editor of type T
 * is created with new(). Selecting a profile or a time period sets the grid's current unit colour
 * id. Value changes from the profile editor, the grid and the buttons all pass through
 * OnValueChanged, which sets Changed, raises valueChanged and marks the active profile as used. In
 * Holidays mode the Add and Delete buttons add day rows through a calendar dialog and remove them
 * through a list dialog, and CheckButtons updates button visibility and enabling after each
 * change. The control's size is recomputed from its children whenever the grid resizes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Basisklasse für Wochentags-, Tages- und Ferien-Schaltelement
    /// </summary>
    [SuppressMessage("SonarLint", "S4055", Justification = "SonarLint issue")]
    public class ScheduleControlBase<T> : FlowLayoutPanel where T : Control, IProfileEditor, new()
    {
        /// <summary>
        /// Created in the constructor; its selectionChanged and valueChanged subscriptions are
        /// removed again in Dispose.
        /// </summary>
        protected T m_profilesList;
        /// <summary>
        /// Read once in the constructor to build the grid and again in UpdateGUI, CheckButtons and
        /// Reset; changing it later does not rebuild the grid.
        /// </summary>
        public SheetModeEnum SheetMode;
        protected WeekTimeEdit m_weekTimeEdit;
        protected TimePeriodsControl m_timePeriodsControl;
        /// <summary>
        /// Plain container that gives the periods control a fixed slot and spacing in the flow
        /// layout.
        /// </summary>
        private Control m_timePeriodControlPanel;
        /// <summary>
        /// Clear All button, hidden until CheckButtons or ShowSelectClearAll shows it.
        /// </summary>
        protected Design.GalvoBex.Button m_button4;
        /// <summary>
        /// Select All button.
        /// </summary>
        protected Design.GalvoBex.Button m_button3;
        /// <summary>
        /// Add button, shown and enabled only in Holidays mode.
        /// </summary>
        protected Design.GalvoBex.Button m_button1;
        /// <summary>
        /// Delete button, shown only in Holidays mode.
        /// </summary>
        protected Design.GalvoBex.Button m_button2;
        protected FlowLayoutPanel m_buttonsPanel;
        /// <summary>
        /// Set by OnValueChanged and cleared by Reset or the Changed setter.
        /// </summary>
        private bool m_changed;
        /// <summary>
        /// Remembered so that CheckButtons does not re-show buttons that were switched off.
        /// </summary>
        private bool m_showSelectClearAll = true;
        /// <summary>
        /// Only cleared here, in Reset.
        /// </summary>
        protected bool m_profilesChanged;
        private Container components;

        public event Action valueChanged;

        /// <summary>
        /// Uses "ScheduleControl" as the translation context for every string in this class.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate("ScheduleControl", text);
        }
        /// <summary>
        /// Wurden irgendwelche Profildaten geändert?
        /// </summary>
        public bool ProfilesChanged
        {
            get { return m_profilesChanged; }
        }
        /// <summary>
        /// Gibt den Profil-Editor des Controls zurueck
        /// </summary>
        public T ProfileList
        {
            get { return m_profilesList; }
        }
        /// <summary>
        /// Wurden irgendwelche Daten (Schaltelemente, Übergangselemente) geändert?
        /// </summary>
        public bool Changed
        {
            get { return m_changed; }
            set { m_changed = value; }
        }
        /// <summary>
        /// Gibt den WeekTimeEditor des Controls zurueck
        /// </summary>
        public WeekTimeEdit WeekTimeEditor
        {
            get { return m_weekTimeEdit; }
        }
        /// <summary>
        /// Buttons für Alle Auswählen/Alle löschen einschalten/ausschalten
        /// </summary>
        public bool ShowSelectClearAll
        {
            set
            {
                // Stored first so later CheckButtons calls respect it; assigning true shows the
                // buttons at once, in any sheet mode.
                m_showSelectClearAll = value;
                m_button3.Visible = value;
                m_button4.Visible = value;
            }
        }
        /// <summary>
        /// für MinWidth-Berechnung des Parent-Controls
        /// </summary>
        public int MinWidth
        {
            // Equals the width that OnChildSizeChanged uses for MinimumSize.
            get { return m_weekTimeEdit.Width; }
        }

        protected virtual void InitTimePeriods(int timePeriodsCount)
        {
            /* nothing to do */
        }
        /// <summary>
        /// Defaults: 7 rows, weekday sheet, size 385, 3 time periods, with only removal allowed.
        /// </summary>
        public ScheduleControlBase()
            : this(7, SheetModeEnum.Weekdays, 385, 3, false, true, false, false)
        { }
        public ScheduleControlBase(int maxRowsWithoutScroll, SheetModeEnum sheetMode, int size,
                                   int timePeriodsCount, bool moveAllowed, bool removeAllowed, bool enablingSupported, bool addInline)
        {
            InitializeComponent();
            // Damit der "tr"-Extractor und die Übersetzungstool den Tagesnamen mitextrahieren.
            string unknown;
            unknown = tr("Day");
            unknown = tr("Night");
            unknown = tr("Weekend");
            unknown = tr("Basic");
            // Must be assigned before the grid is built, because the grid's weekday flag is
            // derived from it.
            SheetMode = sheetMode;
            // Profil-Button-Feld links
            m_profilesList = new T();
            // Picking a profile sets the grid's current colour id through ProfileSelectionChanged.
            m_profilesList.selectionChanged += ProfileSelectionChanged;
            m_profilesList.valueChanged += OnValueChanged;
            // WeekTimeEdit-Feld mittig
            m_weekTimeEdit = new WeekTimeEdit(maxRowsWithoutScroll, size,
                                              SheetMode == SheetModeEnum.Weekdays ? true : false, true, null,
                                              moveAllowed, removeAllowed, enablingSupported, addInline, 9);
            m_weekTimeEdit.Margin = new Padding(0, WinUtil.REM_0_5, 0, 0);
            m_weekTimeEdit.Left = 0;
            m_weekTimeEdit.TabIndex = 0;
            m_weekTimeEdit.valueChanged += OnValueChanged;
            // Any grid resize triggers a recalculation of this panel's size.
            m_weekTimeEdit.SizeChanged += OnChildSizeChanged;
            // TimePeriodsControl-Feld unten
            m_timePeriodsControl = new TimePeriodsControl();
            // Choosing a time period has the same effect as choosing a profile: its key becomes
            // the current colour id.
            m_timePeriodsControl.selectedItemChanged += id => m_weekTimeEdit.SetCurrentUnitColorId(GuardedConvert.ToInt32(id));
            // Dem Control die Breite geben
            m_timePeriodControlPanel = new Control();
            m_timePeriodControlPanel.Left = 0;
            m_timePeriodControlPanel.Margin = new Padding(0, WinUtil.REM_0_5, 0, 0);
            // Panel is the child's size plus REM_0_5, which leaves a small margin around it.
            m_timePeriodControlPanel.Width = m_timePeriodsControl.Width + WinUtil.REM_0_5; // + Abstand oben und unten
            m_timePeriodControlPanel.Height = m_timePeriodsControl.Height + WinUtil.REM_0_5; // + Abstand oben und unten
            m_timePeriodControlPanel.Padding = new Padding(WeekTimeEdit.m_datesWidth, 0, 0, 0);
            // Über dem Control muss zumindest noch ein kleiner Rand für eine visuelle Trennung sein, dazu soll das timePeriodsControl immer links im controlPanel sein, egal wie breit das Panel ist.
            m_timePeriodControlPanel.Controls.Add(m_timePeriodsControl);
            m_buttonsPanel.Height = WinUtil.REM_3_0;
            m_buttonsPanel.Left = 0;
            m_buttonsPanel.Margin = new Padding(0, WinUtil.REM_0_5, 0, 0);
            m_buttonsPanel.Padding = new Padding(0, 0, WinUtil.REM_0_5, 0);
            // Provisional width; OnSizeChanged keeps it equal to this control's width afterwards.
            m_buttonsPanel.Width = Width;
            // Ganz unten die Knoepfe
            Controls.Add(m_weekTimeEdit);
            Controls.Add(m_timePeriodControlPanel);
            Controls.Add(m_buttonsPanel);
            // Run once all three children are added and sized, so the initial size already fits
            // them.
            OnChildSizeChanged(this, new EventArgs());
        }

        protected void OnChildSizeChanged(object sender, EventArgs e)
        {
            // Height is the sum of the children's heights and vertical margins; e.g. heights 300,
            // 40, 48 with margins of m each give 388 + 3m.
            Size calcMinimumSize = new Size(m_weekTimeEdit.Width, m_weekTimeEdit.Height + m_weekTimeEdit.Margin.Vertical
                                                                  + m_timePeriodControlPanel.Height + m_timePeriodControlPanel.Margin.Vertical
                                                                  + m_buttonsPanel.Height + m_buttonsPanel.Margin.Vertical);
            this.MinimumSize = calcMinimumSize;
            // Setting Size as well as MinimumSize lets the control shrink when the grid gets
            // smaller, not only grow.
            this.Size = calcMinimumSize;
        }

        /// <summary>
        /// dispose
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (m_weekTimeEdit != null)
            {
                m_weekTimeEdit.valueChanged -= OnValueChanged;
                m_weekTimeEdit.SizeChanged -= OnChildSizeChanged;
                m_profilesList.SizeChanged -= OnChildSizeChanged;
            }
            if (m_profilesList != null)
            {
                m_profilesList.selectionChanged -= ProfileSelectionChanged;
                m_profilesList.valueChanged -= OnValueChanged;
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_button4 = new Design.GalvoBex.Button();
            m_button3 = new Design.GalvoBex.Button();
            m_button1 = new Design.GalvoBex.Button();
            m_button2 = new Design.GalvoBex.Button();
            m_buttonsPanel = new FlowLayoutPanel();
            m_buttonsPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // m_buttonClear
            //
            this.m_button4.Name = "m_buttonClear";
            this.m_button4.AutoSize = true;
            this.m_button4.TabIndex = 5;
            this.m_button4.Text = "Clear All";
            this.m_button4.Visible = false;
            this.m_button4.Click += OnButton4Click;
            //
            // m_buttonSelectAll
            //
            this.m_button3.Name = "m_buttonSelectAll";
            this.m_button3.AutoSize = true;
            this.m_button3.TabIndex = 4;
            this.m_button3.Text = "Select All";
            this.m_button3.Visible = false;
            this.m_button3.Click += OnButton3Click;
            //
            // m_buttonAdd
            //
            this.m_button1.Enabled = false;
            this.m_button1.Name = "m_buttonAdd";
            this.m_button1.AutoSize = true;
            this.m_button1.TabIndex = 2;
            this.m_button1.Text = "Add...";
            this.m_button1.Visible = false;
            this.m_button1.Click += Onbutton1Click;
            //
            // m_buttonDelete
            //
            this.m_button2.Enabled = false;
            this.m_button2.Name = "m_buttonDelete";
            this.m_button2.AutoSize = true;
            this.m_button2.TabIndex = 3;
            this.m_button2.Text = "Delete...";
            this.m_button2.Visible = false;
            this.m_button2.Click += OnButton2Click;
            //
            // m_buttonsPanel
            //
            this.m_buttonsPanel.Margin = new Padding(0);
            this.m_buttonsPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_buttonsPanel.FlowDirection = FlowDirection.RightToLeft;
            this.m_buttonsPanel.Controls.Add(this.m_button4);
            this.m_buttonsPanel.Controls.Add(this.m_button3);
            this.m_buttonsPanel.Controls.Add(this.m_button2);
            this.m_buttonsPanel.Controls.Add(this.m_button1);
            this.m_buttonsPanel.Height = 30;
            this.m_buttonsPanel.Name = "m_buttonsPanel";
            this.m_buttonsPanel.TabIndex = 0;
            //
            // ScheduleControl
            //
            FlowDirection = FlowDirection.TopDown;
            this.Name = "ScheduleControl";
            //
            this.m_buttonsPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        protected override void OnSizeChanged(EventArgs e)
        {
            // Reading Handle forces the window handle to exist, which BeginInvoke requires; the
            // base handler and the button-row width update are then deferred to the message loop.
            IntPtr dummy = Handle;
            BeginInvoke(new MethodInvoker(() =>
            {
                base.OnSizeChanged(e);
                m_buttonsPanel.Width = Width;
            }));
        }

        /// <summary>
        /// aktualisiert die GUI
        /// </summary>
        public void UpdateGUI()
        {
            // Profile index 1 and colour id 1 are set together so the editor and the grid start
            // out in agreement.
            m_profilesList.SetSelected(1, true);
            m_weekTimeEdit.SetCurrentUnitColorId(1);
            if (SheetMode == SheetModeEnum.Holidays)
            {
                // Only holiday sheets run this check.
                m_weekTimeEdit.CheckMultiple();
            }
            m_weekTimeEdit.RefreshControl();
            CheckButtons();
        }

        /// <summary>
        /// Copies each unit's colour id unless the unit is marked multiple, so those entries keep
        /// the new item's initial value; if the item cannot match dtu.Count it is returned as
        /// built.
        /// </summary>
        protected HDRecordScheduleItem GetHDRecordScheduleItem(DayTimeUnits dtu)
        {
            HDRecordScheduleItem rsi = new HDRecordScheduleItem(dtu.Count);
            if (rsi.Count != dtu.Count)
            {
                // hier keine Exception melden, da wir im HyTOS und nicht im TRS sind.
                return rsi;
            }
            for (int i = 0; i < rsi.Count; i++)
            {
                if (!dtu.IsMultiple(i))
                {
                    rsi.SetEntry(i, dtu.UnitColorId[i]);
                }
            }
            return rsi;
        }

        /// <summary>
        /// Merges the two sources: for dtu with 3 units where unit 1 is multiple, the result is
        /// [dtu[0], rsi[1], dtu[2]]. rsi must hold at least dtu.Count entries.
        /// </summary>
        protected HDRecordScheduleItem GetHDRecordScheduleItem(HDRecordScheduleItem rsi, DayTimeUnits dtu)
        {
            HDRecordScheduleItem retval = new HDRecordScheduleItem(dtu.Count);
            if (retval.Count != dtu.Count)
            {
                return retval;
            }
            for (int i = 0; i < retval.Count; i++)
            {
                if (dtu.IsMultiple(i))
                {
                    retval.SetEntry(i, rsi.GetEntry(i));
                }
                else
                {
                    retval.SetEntry(i, dtu.UnitColorId[i]);
                }
            }
            return retval;
        }

        protected HDRecordHoliday GetHDRecordHoliday(HDRecordHoliday rh, DayTimeUnits dtu)
        {
            // A new record is built, so rh's fields are not modified here; only the schedule item
            // is merged.
            HDRecordHoliday recHdHoliday = new HDRecordHoliday();
            recHdHoliday.Day = rh.Day;
            recHdHoliday.Month = rh.Month;
            recHdHoliday.Year = rh.Year;
            recHdHoliday.NumberOfDays = rh.NumberOfDays;
            recHdHoliday.HDRecordScheduleItem = GetHDRecordScheduleItem(rh.HDRecordScheduleItem, dtu);
            return recHdHoliday;
        }

        protected bool ShowMonthCalendar(out DateTime dateFrom, out DateTime dateTo)
        {
            // Assigned up front because out parameters must be set on the early-return paths too.
            dateFrom = DateTime.Now;
            dateTo = DateTime.Now;
            MonthCalendarDialog dlg = new MonthCalendarDialog();
            dlg.Text = tr("Add Holiday");
            // Allows a range of up to 31 days and sets the earliest day the calendar offers.
            dlg.MonthCalendar.MaxSelectionCount = 31;
            dlg.MonthCalendar.MinDate = new DateTime(2000, 1, 1);
            DialogResult result = dlg.ShowDialog();
            if (result != System.Windows.Forms.DialogResult.OK)
            {
                dlg.Dispose();
                return false;
            }
            try
            {
                dateFrom = dlg.MonthCalendar.SelectionStart;
                dateTo = dlg.MonthCalendar.SelectionEnd;
                // Makes the end exclusive: one selected day gives a one-day period; selecting the
                // 3rd through the 5th gives an end of the 5th plus one second.
                dateTo = (dateFrom.CompareTo(dateTo) == 0) ? dateTo.AddDays(1) : dateTo.AddSeconds(1);
            }
            catch
            {
                // Any failure while reading the selection counts as a cancel; the dialog is
                // disposed on every path.
                dlg.Dispose();
                return false;
            }
            dlg.Dispose();
            return true;
        }

        protected virtual void AddDay()
        {
            DateTime dateFrom;
            DateTime dateTo;
            if (!ShowMonthCalendar(out dateFrom, out dateTo))
            {
                return;
            }
            // The period is stored as a start plus a duration, taken from the adjusted end.
            HolidaysPeriod hp = new HolidaysPeriod(dateFrom, dateTo - dateFrom);
            string buttonText = DateTimeTools.ToStringDMY(dateFrom, dateTo, true);
            // Appends the new row after the last existing day.
            DayTimeEdit newDte = m_weekTimeEdit.AddDay(m_weekTimeEdit.DaysCount, buttonText, hp, -1);
            if (newDte != null)
            {
                newDte.Changed = true;
                // Takes the low 4 bits of the selected period key into bits 4 to 7; key 3 gives
                // 0x30 = 48, key 18 gives 2 << 4 = 32, and no selection gives 0.
                int uValue = ((m_timePeriodsControl.SelectedItemKey != null) ? ((GuardedConvert.ToInt32(m_timePeriodsControl.SelectedItemKey) & 0x0f) << 4) : 0);
                newDte.CurrentUnitValue = uValue;
            }
            // These run even when no row was added, so the buttons and listeners are updated
            // anyway.
            CheckButtons();
            OnValueChanged();
        }
        /// <summary>
        /// macht alles was zum löschen von Tageselementen ist zusammen
        /// </summary>
        protected List<int> SelectDaysToRemove()
        {
            // Eine Liste mit Element-Indizes
            List<int> removeIndices = new List<int>();
            // vorhandene Elemente
            Dictionary<int, string> daysLabels = m_weekTimeEdit.DaysLabels;
            // With no days there is nothing to offer, so no dialog is shown.
            if (daysLabels.Count == 0)
            {
                return removeIndices;
            }
            // Liste erzeugen und anzeigen
            ListDialog dlg = new ListDialog();
            dlg.Text = tr("Delete Holiday");
            dlg.LabelText = tr("Select a date");
            dlg.SelectionMode = SelectionMode.MultiExtended;
            foreach (KeyValuePair<int, string> item in daysLabels)
            {
                dlg.Add(item.Key, item.Value);
            }
            DialogResult res = dlg.ShowDialog();
            if (res == System.Windows.Forms.DialogResult.OK)
            {
                // Die Selektierten Elemente in die Entfernen-Indizesliste einfügen
                removeIndices.AddRange(from int key in dlg.SelectedItems.Keys select key);
            }
            dlg.Dispose();
            return removeIndices;
        }

        protected virtual void RemoveDays()
        {
            List<int> removeIndices = SelectDaysToRemove();
            if (removeIndices.Count > 0)
            {
                m_weekTimeEdit.RemoveDays(removeIndices);
                // Rows are realigned after removal so the remaining days close up.
                m_weekTimeEdit.AlignDayControls();
                OnValueChanged();
            }
            CheckButtons();
        }

        protected virtual void CheckButtons()
        {
            // In Holidays mode Add and Delete are shown; nothing here ever hides them.
            if (SheetMode == SheetModeEnum.Holidays)
            {
                if (!m_button1.Visible)
                {
                    m_button1.Visible = true;
                }
                if (!m_button2.Visible)
                {
                    m_button2.Visible = true;
                }
            }
            // Select All and Clear All are only ever shown here, and only while
            // m_showSelectClearAll is true.
            if (!m_button3.Visible && m_showSelectClearAll)
            {
                m_button3.Visible = true;
            }
            if (!m_button4.Visible && m_showSelectClearAll)
            {
                m_button4.Visible = true;
            }
            if (SheetMode == SheetModeEnum.Holidays)
            {
                // With no holiday rows, Select All, Clear All and Delete have nothing to act on.
                if (m_weekTimeEdit.DaysCount == 0)
                {
                    m_button3.Enabled = false;
                    m_button4.Enabled = false;
                    m_button2.Enabled = false;
                }
                else
                {
                    m_button3.Enabled = true;
                    m_button4.Enabled = true;
                    m_button2.Enabled = true;
                }
                // Caps the list at 25 days: with 24 days Add is still enabled, with 25 it is
                // disabled.
                if (m_weekTimeEdit.DaysCount < 25)
                {
                    m_button1.Enabled = true;
                }
                else
                {
                    m_button1.Enabled = false;
                }
            }
        }

        /// <summary>
        /// setzt die Daten im Profile und im WeekTimeEditor zurück, entfernt alle Tage, wenn Urfereinstellungen geändert wurden.
        /// </summary>
        public virtual void Reset()
        {
            m_weekTimeEdit.Clear();
            if (SheetMode == SheetModeEnum.Holidays)
            {
                // Holiday rows themselves are removed too, not only their values.
                m_weekTimeEdit.RemoveAllDays();
            }
            m_profilesList.Clear();
            m_profilesChanged = false;
            m_changed = false;
        }

        /// <summary>
        /// Eigener Eventhandler für die Profilauswahl im Profilbuttonfeld
        /// </summary>
        private void ProfileSelectionChanged(int colorIndex)
        {
            m_weekTimeEdit.SetCurrentUnitColorId(colorIndex);
        }

        /// <summary>
        /// Eigener Eventhandler für die Wertänderungen
        /// </summary>
        protected virtual void OnValueChanged()
        {
            // Changed is set before the event is raised, so handlers already read true.
            m_changed = true;
            if (valueChanged != null)
            {
                valueChanged();
            }
            // Called after listeners run, on every value change, including button-driven ones.
            m_profilesList.ActiveProfileUsed();
        }

        protected virtual void Onbutton1Click(object sender, EventArgs e)
        {
            AddDay();
        }

        protected virtual void OnButton2Click(object sender, EventArgs e)
        {
            RemoveDays();
        }

        protected virtual void OnButton3Click(object sender, EventArgs e)
        {
            // Marks every interval in the grid, then reports the change.
            m_weekTimeEdit.SetAllIntervals(true);
            OnValueChanged();
        }

        protected virtual void OnButton4Click(object sender, EventArgs e)
        {
            // Clears every interval in the grid, then reports the change.
            m_weekTimeEdit.SetAllIntervals(false);
            OnValueChanged();
        }
    }
}
