/*
 * What one day row of the schedule editor holds when it is read out (WeekTimeEdit.GetDayTimeUnits):
 * the profile chosen for each quarter hour, where the selected cameras differ (multiple), the row's
 * check state and, for holiday rows, the holiday period.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class DayTimeUnits
    {
        private readonly bool[] m_multiple;

        public DayTimeUnits(int[] unitColorId, bool[] multiple, CheckState state, HolidaysPeriod holidaysPeriod)
        {
            UnitColorId = unitColorId;
            m_multiple = multiple;
            State = state;
            HolidaysPeriod = holidaysPeriod;
        }

        public int[] UnitColorId { get; }
        public CheckState State { get; }
        public HolidaysPeriod HolidaysPeriod { get; }

        public int Count
        {
            get { return UnitColorId.Length; }
        }

        public bool IsMultiple(int index)
        {
            return m_multiple != null && index < m_multiple.Length && m_multiple[index];
        }
    }
}
