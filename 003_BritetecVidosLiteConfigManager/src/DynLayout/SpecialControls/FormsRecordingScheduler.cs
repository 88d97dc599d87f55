/*
 * The Windows Forms view of the
 * recording scheduler page (RecordingScheduler3, layout control "recordingscheduler"): a weekday
 * sheet and a holiday sheet (TabPageRecScheduler) on two tabs, a line for errors and the button
 * that starts or stops recording (toggleRecording).
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Both sheets report edits through this control's one valueChanged event. Once
    /// RemoveTabPageHolidays has run, loading and saving skip the holiday sheet, but validation,
    /// Reset and UpdateGUI still reach it.
    /// </summary>
    public class FormsRecordingScheduler : UserControl, ISchedulerControl
    {
        private readonly IDynControl m_parent;
        private readonly TabControl m_tabs = new TabControl();
        private readonly TabPage m_pageWeekdays = new TabPage();
        private readonly TabPage m_pageHolidays = new TabPage();
        private readonly TabPageRecScheduler m_weekdays = new TabPageRecScheduler(SheetModeEnum.Weekdays);
        private readonly TabPageRecScheduler m_holidays = new TabPageRecScheduler(SheetModeEnum.Holidays);
        private readonly System.Windows.Forms.Label m_error = new System.Windows.Forms.Label();
        private readonly System.Windows.Forms.Button m_startRecording = new System.Windows.Forms.Button();
        private SharedSettingsRS m_settings;

        public event Action valueChanged;
        public event Action toggleRecording;

        private static string tr(string text)
        {
            return Translator.Translate("RecordingScheduler", text);
        }

        public FormsRecordingScheduler(IDynControl parent)
        {
            m_parent = parent;
            m_pageWeekdays.Text = tr("Weekdays");
            m_pageHolidays.Text = tr("Holidays");
            m_pageWeekdays.AutoScroll = m_pageHolidays.AutoScroll = true;
            m_pageWeekdays.Controls.Add(m_weekdays);
            m_pageHolidays.Controls.Add(m_holidays);
            m_tabs.TabPages.Add(m_pageWeekdays);
            m_tabs.TabPages.Add(m_pageHolidays);
            m_tabs.Dock = DockStyle.Fill;

            m_error.Dock = DockStyle.Top;
            m_error.ForeColor = System.Drawing.Color.Red;
            m_error.AutoSize = false;
            m_error.Visible = false;

            m_startRecording.Dock = DockStyle.Bottom;
            m_startRecording.Text = tr("Start/Stop recording");
            // The button only raises toggleRecording; with no subscriber a click does nothing.
            m_startRecording.Click += (s, e) => toggleRecording?.Invoke();

            // Docking works from the last-added control back to the first, so the Top label and
            // the Bottom button take their space before the Fill tab control gets what remains.
            Controls.Add(m_tabs);
            Controls.Add(m_error);
            Controls.Add(m_startRecording);
            Width = m_weekdays.MinWidth + 40;
            // The control is as tall as the taller sheet plus the button plus a 60 pixel margin;
            // for example, sheets of 300 and 280 with a 23 pixel button give 383.
            Height = Math.Max(m_weekdays.Height, m_holidays.Height) + m_startRecording.Height + 60;

            // Edits from either sheet are passed on as the same valueChanged event.
            m_weekdays.valueChanged += OnValueChanged;
            m_holidays.valueChanged += OnValueChanged;
        }

        private void OnValueChanged()
        {
            valueChanged?.Invoke();
        }

        public void RemoveTabPageHolidays()
        {
            m_tabs.TabPages.Remove(m_pageHolidays);
        }

        public void Initialize(SharedSettingsRS settings)
        {
            m_settings = settings;
            m_error.Visible = false;
        }

        public bool SetSchedulerValues(SharedSettingsRS settings)
        {
            m_settings = settings;
            // Because &= does not short-circuit, the holiday sheet still loads when the weekday
            // sheet fails. The result is true only if every loaded sheet succeeded.
            bool ok = m_weekdays.SetValues(settings);
            if (m_tabs.TabPages.Contains(m_pageHolidays))
            {
                ok &= m_holidays.SetValues(settings);
            }
            // Both sheets are redrawn, even when the holiday tab has been removed.
            m_weekdays.UpdateGUI();
            m_holidays.UpdateGUI();
            return ok;
        }

        /// <summary>Hands the edited sheets to the value forwarder of the settings (SchedulerSaveValues).</summary>
        public void GetForwarderValues(SharedSettingsRS settings)
        {
            // A sheet is written back only when its values or its profiles changed, so an
            // untouched sheet leaves the settings as they were.
            if (m_weekdays.Changed || m_weekdays.ProfilesChanged)
            {
                m_weekdays.Save(m_parent, settings);
            }
            if (m_tabs.TabPages.Contains(m_pageHolidays) && (m_holidays.Changed || m_holidays.ProfilesChanged))
            {
                m_holidays.Save(m_parent, settings);
            }
        }

        public void Freeze(bool on)
        {
            m_tabs.Enabled = !on;
            // Unfreezing never turns the button back on: enabled, Freeze(true) gives false, then
            // Freeze(false) gives !false && false, which is false. Only Enable or
            // EnableStartRecording enable it again.
            m_startRecording.Enabled = !on && m_startRecording.Enabled;
        }

        /// <summary>While saving or when disabled the sheets are read-only.</summary>
        public void Enable(SharedSettingsRS settings, bool enabled = true, bool isSave = false)
        {
            m_weekdays.ReadOnly = !enabled;
            m_holidays.ReadOnly = !enabled;
            // The button stays off while saving, when settings is null, or when the settings do
            // not support recording.
            m_startRecording.Enabled = enabled && !isSave && settings != null && settings.IsRecordingSupported;
        }

        public void Reset()
        {
            m_weekdays.Reset();
            m_holidays.Reset();
        }

        /// <summary>Stopping recordings of a dual recording setup needs the user's yes.</summary>
        public bool CanToggleRecordingDualVRM()
        {
            // Only a Yes answer returns true; No returns false.
            return TopMostMessageBox.Show(tr("Recording is running on both recording managers. Stop the recordings?"),
                tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        public bool IsValidData(SharedSettingsRS settings)
        {
            // The && short-circuits, so the holiday sheet is not checked once the weekday sheet
            // fails. It is checked even when its tab is removed.
            return m_weekdays.IsValidData(settings, m_parent) && m_holidays.IsValidData(settings, m_parent);
        }

        public void ErrorMessage(string error)
        {
            m_error.Text = error;
            // A null or empty message hides the error line instead of showing an empty red bar.
            m_error.Visible = !string.IsNullOrEmpty(error);
        }

        public void EnableStartRecording(bool enabled)
        {
            m_startRecording.Enabled = enabled;
        }
    }
}
