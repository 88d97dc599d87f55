/*
 * Replacement for Ical.Net's CalDateTime (see Ical.Net.csproj): a DATE or DATE-TIME value. Times
 * written with "Z" or a known TZID are held in UTC; others float and compare as written.
 */
using System;
using System.Globalization;

namespace Ical.Net.DataTypes
{
    /// <summary>
    /// Unlike Ical.Net, which keeps the time as written together with its zone, a DATE-TIME with a
    /// known TZID is turned into UTC here and the zone is dropped. Zone names are looked up only
    /// among the system's time zones.
    /// </summary>
    public class CalDateTime : IComparable<CalDateTime>
    {
        public CalDateTime(DateTime value, bool hasTime)
        {
            Value = hasTime ? value : value.Date;
            HasTime = hasTime;
        }

        public DateTime Value { get; }

        public bool HasTime { get; }

        internal static CalDateTime Parse(string text, string tzid)
        {
            text = text.Trim();
            if (text.Length == 8)
            {
                return new CalDateTime(DateTime.ParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture), false);
            }
            bool utc = text.EndsWith("Z", StringComparison.OrdinalIgnoreCase);
            DateTime dt = DateTime.ParseExact(text.TrimEnd('Z', 'z'), "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
            if (utc)
            {
                return new CalDateTime(DateTime.SpecifyKind(dt, DateTimeKind.Utc), true);
            }
            if (tzid != null)
            {
                try
                {
                    TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById(tzid);
                    return new CalDateTime(TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), tz), true);
                }
                catch (Exception)
                {
                    // an unknown zone: the time floats
                }
            }
            return new CalDateTime(dt, true);
        }

        public int CompareTo(CalDateTime other)
        {
            return Value.Ticks.CompareTo(other.Value.Ticks);
        }

        public static bool operator <(CalDateTime a, CalDateTime b) => a.CompareTo(b) < 0;

        public static bool operator >(CalDateTime a, CalDateTime b) => a.CompareTo(b) > 0;

        public static bool operator <=(CalDateTime a, CalDateTime b) => a.CompareTo(b) <= 0;

        public static bool operator >=(CalDateTime a, CalDateTime b) => a.CompareTo(b) >= 0;

        public override string ToString()
        {
            return HasTime ? Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
