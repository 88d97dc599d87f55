/*
 * A holiday in the recording scheduler: a start and a duration, the day's schedule (one profile
 * number per quarter hour, as HDRecordScheduleItem gives it) and, for imported iCalendar events,
 * the event's summary and description. Two periods are equal when they cover the same time; the
 * hash code is that of the start (so the periods of one day can be grouped by it).
 */
using System;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class HolidaysPeriod
    {
        public HolidaysPeriod(DateTime startDate, TimeSpan duration)
        {
            StartDate = startDate;
            Duration = duration;
        }

        public HolidaysPeriod(string summary, string description, DateTime startDate, TimeSpan duration)
            : this(startDate, duration)
        {
            iCallSummary = summary;
            iCallDescription = description;
        }

        public HolidaysPeriod(HolidaysPeriod period)
            : this(period, period.Values)
        {
        }

        public HolidaysPeriod(HolidaysPeriod period, byte[] values)
            : this(period.iCallSummary, period.iCallDescription, period.StartDate, period.Duration)
        {
            Values = values == null ? null : (byte[])values.Clone();
        }

        public HolidaysPeriod(HDRecordHoliday holiday)
            : this(new DateTime(holiday.Year, holiday.Month, holiday.Day), TimeSpan.FromDays(holiday.NumberOfDays))
        {
            Values = holiday.HDRecordScheduleItem?.GetOneByteRepresentation();
        }

        public DateTime StartDate { get; set; }
        public TimeSpan Duration { get; set; }
        public byte[] Values { get; set; }
        public string iCallSummary { get; }
        public string iCallDescription { get; }

        /// <summary>The device's holiday entry: start day, whole days (at least one) and the day's schedule.</summary>
        public HDRecordHoliday GetHDRecordHoliday()
        {
            HDRecordHoliday holiday = new HDRecordHoliday
            {
                Day = StartDate.Day,
                Month = StartDate.Month,
                Year = StartDate.Year,
                NumberOfDays = Math.Max(1, (int)Duration.TotalDays)
            };
            for (int i = 0; Values != null && i < Values.Length && i < holiday.HDRecordScheduleItem.Count; i++)
            {
                holiday.HDRecordScheduleItem.SetEntry(i, Values[i]);
            }
            return holiday;
        }

        public static int GetHashCode(DateTime startDate)
        {
            return startDate.GetHashCode();
        }

        public override int GetHashCode()
        {
            return GetHashCode(StartDate);
        }

        public override bool Equals(object obj)
        {
            return obj is HolidaysPeriod other && other.StartDate == StartDate && other.Duration == Duration;
        }
    }
}
