/*
 * Shows a device's daylight saving table (20 entries of a time and an offset) and can fill it
 * from the PC's time zone (GenerateTable; also run without showing the dialog by
 * TimeServerBase.SynchronizeToPc). Values chosen here, as the code gives none: a time is the UTC
 * second of the change counted from 2000-01-01, the offset the seconds added to standard time
 * from then on (an unused entry is 0/0). A time container's Tag is true when the entry is unused,
 * which TimeServerBase writes as 0.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Button = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class DaylightSaveTimeTableDialog : Form
    {
        private const int Entries = 20;
        private static readonly DateTime s_epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly ListView m_list = new ListView { View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill };
        /// <summary>
        /// Empty arrays let FillList and GetTime run before SetTime or GenerateTable: the list loop
        /// then runs zero times.
        /// </summary>
        private Int32ValueContainer[] m_time = new Int32ValueContainer[0];
        private Int32ValueContainer[] m_offset = new Int32ValueContainer[0];

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("DaylightSaveTimeTableDialog", text);
        }

        public DaylightSaveTimeTableDialog()
        {
            Text = tr("Daylight saving time table");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(420, 460);
            m_list.Columns.Add(tr("Change (local time)"), 250);
            m_list.Columns.Add(tr("Offset"), 140);
            Button generate = new Button { Text = tr("Generate"), Size = new System.Drawing.Size(120, 33) };
            generate.Click += (s, e) => GenerateTable();
            Button ok = new Button { Text = tr("OK"), DialogResult = DialogResult.OK, Size = new System.Drawing.Size(120, 33) };
            Button cancel = new Button { Text = tr("Cancel"), DialogResult = DialogResult.Cancel, Size = new System.Drawing.Size(120, 33) };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 42, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok, generate });
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(m_list);
            Controls.Add(buttons);
            IxdalinDialog.SetStartPosition(this);
        }

        /// <summary>
        /// The caller's arrays are kept as they are, not copied, so Tag is set on the caller's
        /// containers. A container with MultipleValue is never marked unused.
        /// </summary>
        public void SetTime(Int32ValueContainer[] time, Int32ValueContainer[] offset)
        {
            m_time = time;
            m_offset = offset;
            foreach (Int32ValueContainer t in m_time)
                t.Tag = !t.MultipleValue && t.Value == 0;
            FillList();
        }

        public Int32ValueContainer[] GetTime()
        {
            return m_time;
        }

        public Int32ValueContainer[] GetOffset()
        {
            return m_offset;
        }

        /// <summary>The next changes of the PC's time zone, from the start of this year on.</summary>
        public void GenerateTable()
        {
            TimeZoneInfo zone = TimeZoneInfo.Local;
            List<KeyValuePair<int, int>> changes = new List<KeyValuePair<int, int>>();
            // At most 20 years are scanned from this year on, and scanning stops once 20 changes
            // are gathered. The count is checked only once per year, so the list can exceed 20;
            // the extras are dropped after sorting.
            for (int year = DateTime.Now.Year; year < DateTime.Now.Year + Entries && changes.Count < Entries; year++)
            {
                foreach (TimeZoneInfo.AdjustmentRule rule in zone.GetAdjustmentRules())
                {
                    // Rules without a daylight shift, or rules that do not cover this year, add
                    // nothing.
                    if (rule.DaylightDelta == TimeSpan.Zero || rule.DateStart.Year > year || rule.DateEnd.Year < year)
                        continue;
                    // the start is given in standard time, the end in daylight time
                    DateTime start = TransitionDate(rule.DaylightTransitionStart, year) - zone.BaseUtcOffset;
                    // Example for an end at 03:00 daylight time, with a base offset of +1 h and a
                    // delta of 1 h: 03:00 − 1 h − 1 h = 01:00 UTC. A start at 02:00 standard time
                    // gives 01:00 UTC.
                    DateTime end = TransitionDate(rule.DaylightTransitionEnd, year) - zone.BaseUtcOffset - rule.DaylightDelta;
                    // The start carries the shift in seconds (3600 for one hour); the end carries
                    // 0, the return to standard time.
                    changes.Add(new KeyValuePair<int, int>((int)(start - s_epoch).TotalSeconds, (int)rule.DaylightDelta.TotalSeconds));
                    changes.Add(new KeyValuePair<int, int>((int)(end - s_epoch).TotalSeconds, 0));
                }
            }
            // Each rule adds its start before its end. Sorting puts all the changes in time order,
            // whatever their order within the year.
            changes.Sort((a, b) => a.Key.CompareTo(b.Key));
            // These arrays replace the ones from SetTime, so GetTime afterwards returns the new
            // containers.
            m_time = new Int32ValueContainer[Entries];
            m_offset = new Int32ValueContainer[Entries];
            for (int i = 0; i < Entries; i++)
            {
                m_time[i] = new Int32ValueContainer { Tag = i >= changes.Count };
                m_offset[i] = new Int32ValueContainer();
                m_time[i].Value = i < changes.Count ? changes[i].Key : 0;
                m_offset[i].Value = i < changes.Count ? changes[i].Value : 0;
            }
            FillList();
        }

        /// <summary>
        /// A fixed date is clipped to the month's length, so day 31 in April becomes April 30. For
        /// a floating date, take the first matching weekday in the month, then add Week − 1 weeks.
        /// Example: the 5th Sunday of April 2024 is April 7 + 28 days = May 5, which steps back to
        /// April 28.
        /// </summary>
        private static DateTime TransitionDate(TimeZoneInfo.TransitionTime t, int year)
        {
            DateTime day;
            if (t.IsFixedDateRule)
                day = new DateTime(year, t.Month, Math.Min(t.Day, DateTime.DaysInMonth(year, t.Month)));
            else
            {
                day = new DateTime(year, t.Month, 1);
                day = day.AddDays(((int)t.DayOfWeek - (int)day.DayOfWeek + 7) % 7 + 7 * (t.Week - 1));
                while (day.Month != t.Month)
                    day = day.AddDays(-7);
            }
            // The result is marked UTC because the callers turn it into UTC by subtracting the
            // zone's offsets.
            return DateTime.SpecifyKind(day + t.TimeOfDay.TimeOfDay, DateTimeKind.Utc);
        }

        private void FillList()
        {
            m_list.Items.Clear();
            // The loop stops at the shorter of the two arrays.
            for (int i = 0; i < m_time.Length && i < m_offset.Length; i++)
            {
                // A multiple value shows empty, an unused entry "-", and any other time the change
                // in local time. The offset is shown in minutes, so 3600 shows "60 min".
                string time = m_time[i].MultipleValue ? "" : (bool)m_time[i].Tag ? "-" : s_epoch.AddSeconds(m_time[i].Value).ToLocalTime().ToString("g");
                m_list.Items.Add(new ListViewItem(new[] { time, m_offset[i].MultipleValue ? "" : (m_offset[i].Value / 60).ToString() + " min" }));
            }
        }
    }
}
