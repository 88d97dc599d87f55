/*
 * Recording (and VCA) schedules as the device keeps them. A day is 96 quarter hours; the device
 * packs two quarter hours into one byte (high nibble first), so a day takes BytesCount (48) bytes
 * and a week seven of them in the device's day order (Sunday first). A holiday entry is day,
 * month, year (2 bytes), number of days (2 bytes, big-endian) and the day's 48 schedule bytes; the
 * holiday table holds MaxEntries entries, unused ones all zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>One day: a profile number (0..15) per quarter hour.</summary>
    public class HDRecordScheduleItem
    {
        public const int BytesCount = 48;

        private readonly byte[] m_entries;

        public HDRecordScheduleItem(int count)
        {
            m_entries = new byte[count == BytesCount * 2 ? count : BytesCount * 2];
        }

        public HDRecordScheduleItem(byte[] packed, int offset)
            : this(BytesCount * 2)
        {
            for (int i = 0; i < BytesCount; i++)
            {
                m_entries[2 * i] = (byte)(packed[offset + i] >> 4);
                m_entries[2 * i + 1] = (byte)(packed[offset + i] & 0x0F);
            }
        }

        public int Count
        {
            get { return m_entries.Length; }
        }

        public byte GetEntry(int index)
        {
            return m_entries[index];
        }

        public void SetEntry(int index, int profile)
        {
            m_entries[index] = (byte)(profile & 0x0F);
        }

        /// <summary>The 96 quarter hours, one byte each.</summary>
        public byte[] GetOneByteRepresentation()
        {
            return (byte[])m_entries.Clone();
        }

        /// <summary>Takes the day row's profiles, except where the selected cameras differ.</summary>
        public void SetFromDay(Controls.DayTimeUnits day, Func<int, byte> extractor)
        {
            for (int i = 0; i < Count && i < day.Count; i++)
            {
                if (!day.IsMultiple(i))
                    SetEntry(i, extractor != null ? extractor(day.UnitColorId[i]) : day.UnitColorId[i]);
            }
        }

        public void CopyPackedTo(byte[] packed, int offset)
        {
            for (int i = 0; i < BytesCount; i++)
                packed[offset + i] = (byte)(m_entries[2 * i] << 4 | m_entries[2 * i + 1]);
        }
    }

    /// <summary>A week; Schedule is indexed by device day (0 = Sunday).</summary>
    public class HDRecordSchedule
    {
        /// <summary>Editor day (0 = Monday) to device day (0 = Sunday).</summary>
        public static readonly int[] DayMapRcpp = { 1, 2, 3, 4, 5, 6, 0 };

        public HDRecordSchedule(byte[] arr)
        {
            Set(arr);
        }

        public HDRecordScheduleItem[] Schedule { get; } = new HDRecordScheduleItem[7];

        public void Set(byte[] arr)
        {
            for (int day = 0; day < 7; day++)
            {
                Schedule[day] = arr != null && arr.Length >= (day + 1) * HDRecordScheduleItem.BytesCount
                    ? new HDRecordScheduleItem(arr, day * HDRecordScheduleItem.BytesCount)
                    : new HDRecordScheduleItem(HDRecordScheduleItem.BytesCount * 2);
            }
        }

        /// <summary>The week, one byte per quarter hour, in device day order.</summary>
        public byte[] GetOneBytePerValueRepresentation()
        {
            return Schedule.SelectMany(day => day.GetOneByteRepresentation()).ToArray();
        }

        public byte[] Get()
        {
            byte[] arr = new byte[7 * HDRecordScheduleItem.BytesCount];
            for (int day = 0; day < 7; day++)
                Schedule[day].CopyPackedTo(arr, day * HDRecordScheduleItem.BytesCount);
            return arr;
        }
    }

    public class HDRecordHoliday
    {
        public const int EntrySize = 6 + HDRecordScheduleItem.BytesCount;

        public int Day { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
        public int NumberOfDays { get; set; }
        public HDRecordScheduleItem HDRecordScheduleItem { get; set; } = new HDRecordScheduleItem(HDRecordScheduleItem.BytesCount * 2);

        public bool TimeRangeEquals(Controls.HolidaysPeriod period)
        {
            return period != null && TimeRangeEquals(period.GetHDRecordHoliday());
        }

        public bool TimeRangeEquals(HDRecordHoliday other)
        {
            return other != null && Day == other.Day && Month == other.Month && Year == other.Year && NumberOfDays == other.NumberOfDays;
        }
    }

    public class HDRecordHolidays
    {
        public const int MaxEntries = 25;

        public HDRecordHolidays()
        {
        }

        public HDRecordHolidays(byte[] arr)
        {
            Set(arr);
        }

        public List<HDRecordHoliday> HolidaySchedule { get; } = new List<HDRecordHoliday>();

        public void Set(byte[] arr)
        {
            HolidaySchedule.Clear();
            for (int offset = 0; arr != null && offset + HDRecordHoliday.EntrySize <= arr.Length && HolidaySchedule.Count < MaxEntries; offset += HDRecordHoliday.EntrySize)
            {
                if (arr[offset] == 0)
                    continue;
                HolidaySchedule.Add(new HDRecordHoliday
                {
                    Day = arr[offset],
                    Month = arr[offset + 1],
                    Year = arr[offset + 2] << 8 | arr[offset + 3],
                    NumberOfDays = arr[offset + 4] << 8 | arr[offset + 5],
                    HDRecordScheduleItem = new HDRecordScheduleItem(arr, offset + 6)
                });
            }
        }

        /// <summary>Replaces the holidays (at most MaxEntries are kept).</summary>
        public void Set(List<HDRecordHoliday> holidays)
        {
            List<HDRecordHoliday> copy = holidays.Take(MaxEntries).ToList();
            HolidaySchedule.Clear();
            HolidaySchedule.AddRange(copy);
        }

        /// <summary>The whole table: MaxEntries entries, unused ones zero.</summary>
        public byte[] Get()
        {
            byte[] arr = new byte[MaxEntries * HDRecordHoliday.EntrySize];
            int offset = 0;
            foreach (HDRecordHoliday holiday in HolidaySchedule.Take(MaxEntries))
            {
                arr[offset] = (byte)holiday.Day;
                arr[offset + 1] = (byte)holiday.Month;
                arr[offset + 2] = (byte)(holiday.Year >> 8);
                arr[offset + 3] = (byte)holiday.Year;
                arr[offset + 4] = (byte)(holiday.NumberOfDays >> 8);
                arr[offset + 5] = (byte)holiday.NumberOfDays;
                holiday.HDRecordScheduleItem.CopyPackedTo(arr, offset + 6);
                offset += HDRecordHoliday.EntrySize;
            }
            return arr;
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            List<ValueViewItem> res = new List<ValueViewItem>();
            foreach (HDRecordHoliday holiday in new HDRecordHolidays(value).HolidaySchedule)
            {
                res.Add(new ValueViewItem(string.Format("{0:D4}-{1:D2}-{2:D2}", holiday.Year, holiday.Month, holiday.Day), holiday.NumberOfDays.ToString()));
            }
            return res;
        }
    }
}
