/*
 * One day row of the schedule
 * editor (WeekTimeEdit): a profile value per quarter hour (96), where the selected cameras differ
 * (multiple), the row's check state and, for holiday rows, the holiday period.
 */
using System;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class DayTimeEdit
    {
        public const int UnitCount = 96;

        private readonly int[] m_units = new int[UnitCount];
        private readonly bool[] m_multiple = new bool[UnitCount];
        private bool m_set;

        internal DayTimeEdit(int key, string label, HolidaysPeriod period)
        {
            Key = key;
            Label = label;
            HolidaysPeriod = period;
        }

        public int Key { get; }

        public string Label { get; }

        public HolidaysPeriod HolidaysPeriod { get; }

        /// <summary>The row was added or edited and is not yet saved.</summary>
        public bool Changed { get; set; }

        public CheckState State { get; set; } = CheckState.Checked;

        /// <summary>How many value sets (cameras) this row was read from.</summary>
        internal int Entries { get; private set; }

        /// <summary>Fills the whole row with one profile value.</summary>
        public int CurrentUnitValue
        {
            set
            {
                for (int i = 0; i < UnitCount; i++)
                {
                    m_units[i] = value;
                    m_multiple[i] = false;
                }
            }
        }

        internal int this[int unit]
        {
            get { return m_units[unit]; }
        }

        internal bool IsMultiple(int unit)
        {
            return m_multiple[unit];
        }

        /// <summary>
        /// Takes one camera's values (one per quarter hour). With merge, a unit that already holds
        /// another camera's different value becomes multiple; without, the values replace the row.
        /// </summary>
        public void SetIntervals(byte[] values, bool merge)
        {
            if (values == null)
            {
                return;
            }
            int[] v = new int[Math.Min(values.Length, UnitCount)];
            for (int i = 0; i < v.Length; i++)
            {
                v[i] = values[i];
            }
            SetIntervals(v, 0, merge);
        }

        internal void SetIntervals(int[] values, int offset, bool merge)
        {
            bool first = !merge || !m_set;
            for (int i = 0; i < UnitCount && offset + i < values.Length; i++)
            {
                if (first)
                {
                    m_units[i] = values[offset + i];
                    m_multiple[i] = false;
                }
                else if (m_units[i] != values[offset + i])
                {
                    m_multiple[i] = true;
                }
            }
            m_set = true;
            Entries = first ? 1 : Entries + 1;
        }

        internal void SetUnit(int unit, int value)
        {
            m_units[unit] = value;
            m_multiple[unit] = false;
            Changed = true;
        }

        /// <summary>Forgets the read values: the next SetIntervals starts the row anew.</summary>
        internal void ResetMerge()
        {
            m_set = false;
            Entries = 0;
            Array.Clear(m_multiple, 0, UnitCount);
        }

        internal DayTimeUnits GetDayTimeUnits()
        {
            return new DayTimeUnits((int[])m_units.Clone(), (bool[])m_multiple.Clone(), State, HolidaysPeriod);
        }
    }
}
