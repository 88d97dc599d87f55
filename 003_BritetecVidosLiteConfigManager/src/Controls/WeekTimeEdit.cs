/*
 * The schedule editor of the
 * recording scheduler. One row (DayTimeEdit) per weekday (Monday first) or per holiday, 96 quarter
 * hours per row, each holding a profile value. Dragging the mouse over a row paints the current
 * profile (SetCurrentUnitColorId); quarter hours where the selected cameras differ are hatched.
 * With enabling, a click on a row's label cycles its check state; with inline adding, a last row
 * "+" asks the owner to add a day (addRequested). Weekday values arrive in device order (Sunday
 * first, HDRecordSchedule.DayMapRcpp) and are read out in editor order (GetDayTimeUnits).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class WeekTimeEdit : UserControl
    {
        /// <summary>Width of the row labels left of the quarter hours.</summary>
        public static int m_datesWidth = 110;

        private const int HeaderHeight = 18;
        private const int RowHeight = 20;

        private static readonly Color[] s_palette =
        {
            Color.White, Color.FromArgb(0xF9, 0xCB, 0x6D), Color.FromArgb(0x24, 0x47, 0x7F), Color.FromArgb(0x3D, 0xAF, 0x3D),
            Color.FromArgb(0xDE, 0x71, 0xDA), Color.FromArgb(0x68, 0xE0, 0xDE), Color.FromArgb(0xD3, 0x6C, 0x5B),
            Color.FromArgb(0x7F, 0x67, 0xBB), Color.FromArgb(0xC2, 0xF1, 0x0F), Color.FromArgb(0x2E, 0x89, 0xE6), Color.FromArgb(0xBC, 0xCF, 0xBC)
        };

        private readonly List<DayTimeEdit> m_days = new List<DayTimeEdit>();
        private readonly bool m_weekdays;
        private readonly bool m_showHours;
        private readonly Func<int, Color> m_getColor;
        private readonly bool m_enablingSupported;
        private readonly bool m_addInline;
        private readonly int m_maxRowsWithoutScroll;
        private readonly int m_unitsWidth;
        private int m_currentUnitColorId;
        private bool m_painting;

        public event Action valueChanged;

        /// <summary>The inline "+" row was clicked; the owner adds a day and says whether more may follow.</summary>
        public event Func<bool> addRequested;

        public WeekTimeEdit(int maxRowsWithoutScroll, int size, bool weekdays, bool showHours, Func<int, Color> getColor,
                            bool moveAllowed, bool removeAllowed, bool enablingSupported, bool addInline, int fontSize)
        {
            m_maxRowsWithoutScroll = Math.Max(1, maxRowsWithoutScroll);
            m_unitsWidth = Math.Max(DayTimeEdit.UnitCount, size);
            m_weekdays = weekdays;
            m_showHours = showHours;
            m_getColor = getColor;
            m_enablingSupported = enablingSupported;
            m_addInline = addInline;
            Font = new Font(FontFamily.GenericSansSerif, fontSize, GraphicsUnit.Point);
            DoubleBuffered = true;
            if (weekdays)
            {
                // Monday first, as the editor orders the days
                string[] names = CultureInfo.CurrentUICulture.DateTimeFormat.DayNames;
                for (int i = 0; i < 7; i++)
                {
                    m_days.Add(new DayTimeEdit(i, names[(i + 1) % 7], null));
                }
            }
            AlignDayControls();
        }

        public int DaysCount
        {
            get { return m_days.Count; }
        }

        /// <summary>Key and label of each row.</summary>
        public Dictionary<int, string> DaysLabels
        {
            get { return m_days.ToDictionary(d => d.Key, d => d.Label); }
        }

        private float UnitWidth
        {
            get { return m_unitsWidth / (float)DayTimeEdit.UnitCount; }
        }

        private int Top0
        {
            get { return m_showHours ? HeaderHeight : 0; }
        }

        /// <summary>Adds a row (index -1: at the end); a row with the key already there is returned as it is.</summary>
        public DayTimeEdit AddDay(int key, string label, HolidaysPeriod period, int index)
        {
            DayTimeEdit day = m_days.FirstOrDefault(d => d.Key == key);
            if (day != null)
            {
                return day;
            }
            day = new DayTimeEdit(key, label, period);
            if (index < 0 || index > m_days.Count)
            {
                m_days.Add(day);
            }
            else
            {
                m_days.Insert(index, day);
            }
            AlignDayControls();
            return day;
        }

        public void RemoveDays(List<int> keys)
        {
            m_days.RemoveAll(d => keys.Contains(d.Key));
            AlignDayControls();
        }

        public void RemoveAllDays()
        {
            m_days.Clear();
            AlignDayControls();
        }

        /// <summary>Sizes the editor to its rows (scrolling beyond maxRowsWithoutScroll).</summary>
        public void AlignDayControls()
        {
            int rows = m_days.Count + (m_addInline ? 1 : 0);
            AutoScrollMinSize = new Size(m_datesWidth + m_unitsWidth, Top0 + rows * RowHeight);
            AutoScroll = rows > m_maxRowsWithoutScroll;
            Size = new Size(m_datesWidth + m_unitsWidth + (AutoScroll ? SystemInformation.VerticalScrollBarWidth : 0) + 1,
                            Top0 + Math.Min(rows, m_maxRowsWithoutScroll) * RowHeight + 1);
            Invalidate();
        }

        public void SetCurrentUnitColorId(int id)
        {
            m_currentUnitColorId = id;
        }

        /// <summary>Clears the values of all rows and forgets what was read.</summary>
        public void Clear()
        {
            foreach (DayTimeEdit day in m_days)
            {
                day.CurrentUnitValue = 0;
                day.ResetMerge();
                day.Changed = false;
            }
            Invalidate();
        }

        /// <summary>
        /// Sets every quarter hour of every row to the current profile (on) or to 0; with
        /// resetRead the next Set starts anew instead of comparing with what was read.
        /// </summary>
        public void SetAllIntervals(bool on, bool resetRead = false)
        {
            foreach (DayTimeEdit day in m_days)
            {
                day.CurrentUnitValue = on ? m_currentUnitColorId : 0;
                day.Changed = true;
                if (resetRead)
                {
                    day.ResetMerge();
                }
            }
            Invalidate();
        }

        /// <summary>One camera's week (7 x 96 values, device order: Sunday first); differing cameras give multiple units.</summary>
        public void Set(byte[] week, bool overwrite)
        {
            if (week != null)
            {
                Set(week.Select(b => (int)b).ToArray(), overwrite);
            }
        }

        public void Set<T>(T[] week, bool overwrite) where T : IConvertible
        {
            if (week == null || !m_weekdays)
            {
                return;
            }
            int[] values = week.Select(v => v.ToInt32(CultureInfo.InvariantCulture)).ToArray();
            for (int row = 0; row < m_days.Count && row < HDRecordSchedule.DayMapRcpp.Length; row++)
            {
                m_days[row].SetIntervals(values, HDRecordSchedule.DayMapRcpp[row] * DayTimeEdit.UnitCount, !overwrite);
            }
            Invalidate();
        }

        /// <summary>
        /// One camera's holidays: each period goes to the row of its key (added when missing);
        /// numberOfEntries is how many cameras are read, for CheckMultiple.
        /// </summary>
        public void Set(List<HolidaysPeriod> periods, int numberOfEntries)
        {
            m_entriesExpected = numberOfEntries;
            foreach (HolidaysPeriod period in periods)
            {
                string label = DateTimeTools.ToStringDMY(period.StartDate, period.StartDate + period.Duration, true);
                DayTimeEdit day = AddDay(period.GetHashCode(), label, period, -1);
                day.SetIntervals(period.Values, true);
            }
            Invalidate();
        }

        private int m_entriesExpected;

        /// <summary>Holiday rows that not every camera has become indeterminate.</summary>
        public void CheckMultiple()
        {
            foreach (DayTimeEdit day in m_days)
            {
                if (day.Entries > 0 && day.Entries < m_entriesExpected)
                {
                    day.State = CheckState.Indeterminate;
                }
            }
            Invalidate();
        }

        public void UncheckAll()
        {
            foreach (DayTimeEdit day in m_days)
            {
                day.State = CheckState.Unchecked;
            }
            Invalidate();
        }

        public void RefreshControl()
        {
            Invalidate();
        }

        /// <summary>The rows in editor order.</summary>
        public DayTimeUnits[] GetDayTimeUnits()
        {
            return m_days.Select(d => d.GetDayTimeUnits()).ToArray();
        }

        private Color ColorOf(int value)
        {
            return m_getColor != null ? m_getColor(value) : s_palette[((value >> 4) & 0x0F) != 0 ? ((value >> 4) & 0x0F) % s_palette.Length : Math.Abs(value) % s_palette.Length];
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            float uw = UnitWidth;
            if (m_showHours)
            {
                for (int h = 0; h < 24; h += 2)
                {
                    g.DrawString(h.ToString(CultureInfo.InvariantCulture), Font, Brushes.Black, m_datesWidth + h * 4 * uw, 2);
                }
            }
            using (HatchBrush hatch = new HatchBrush(HatchStyle.ForwardDiagonal, Color.Gray, Color.White))
            {
                for (int r = 0; r < m_days.Count; r++)
                {
                    DayTimeEdit day = m_days[r];
                    int y = Top0 + r * RowHeight;
                    string label = m_enablingSupported ? (day.State == CheckState.Checked ? "[x] " : day.State == CheckState.Indeterminate ? "[-] " : "[ ] ") + day.Label : day.Label;
                    g.DrawString(label, Font, Enabled ? Brushes.Black : Brushes.Gray, 2, y + 3);
                    for (int u = 0; u < DayTimeEdit.UnitCount; u++)
                    {
                        RectangleF rect = new RectangleF(m_datesWidth + u * uw, y + 1, uw, RowHeight - 2);
                        if (day.IsMultiple(u))
                        {
                            g.FillRectangle(hatch, rect);
                        }
                        else
                        {
                            using (SolidBrush b = new SolidBrush(ColorOf(day[u])))
                            {
                                g.FillRectangle(b, rect);
                            }
                        }
                    }
                    g.DrawRectangle(Pens.DarkGray, m_datesWidth, y + 1, m_unitsWidth, RowHeight - 2);
                }
            }
            if (m_addInline)
            {
                g.DrawString("+", Font, Brushes.Black, 2, Top0 + m_days.Count * RowHeight + 3);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!Enabled || e.Button != MouseButtons.Left)
            {
                return;
            }
            int row = (e.Y - AutoScrollPosition.Y - Top0) / RowHeight;
            int x = e.X - AutoScrollPosition.X;
            if (row == m_days.Count && m_addInline && x < m_datesWidth)
            {
                addRequested?.Invoke();
                return;
            }
            if (row < 0 || row >= m_days.Count)
            {
                return;
            }
            if (x < m_datesWidth)
            {
                if (m_enablingSupported)
                {
                    DayTimeEdit day = m_days[row];
                    day.State = day.State == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
                    day.Changed = true;
                    Invalidate();
                    valueChanged?.Invoke();
                }
                return;
            }
            m_painting = true;
            PaintAt(e.X, e.Y);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_painting)
            {
                PaintAt(e.X, e.Y);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (m_painting)
            {
                m_painting = false;
                valueChanged?.Invoke();
            }
        }

        private void PaintAt(int mouseX, int mouseY)
        {
            int row = (mouseY - AutoScrollPosition.Y - Top0) / RowHeight;
            int unit = (int)((mouseX - AutoScrollPosition.X - m_datesWidth) / UnitWidth);
            if (row < 0 || row >= m_days.Count || unit < 0 || unit >= DayTimeEdit.UnitCount)
            {
                return;
            }
            m_days[row].SetUnit(unit, m_currentUnitColorId);
            Invalidate();
        }
    }
}
