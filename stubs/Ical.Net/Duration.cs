/*
 * Replacement for Ical.Net's Duration (see Ical.Net.csproj): an iCalendar DURATION. Weeks and days
 * are nominal (they follow the calendar from a start), hours, minutes and seconds exact.
 */
using System;
using System.Text.RegularExpressions;

namespace Ical.Net.DataTypes
{
    public struct Duration
    {
        private static readonly Regex s_format = new Regex(@"^([+-])?P(?:(\d+)W)?(?:(\d+)D)?(?:T(?:(\d+)H)?(?:(\d+)M)?(?:(\d+)S)?)?$", RegexOptions.IgnoreCase);

        public Duration(int days, TimeSpan time)
        {
            Days = days;
            Time = time;
        }

        public int Days { get; }

        public TimeSpan Time { get; }

        internal static Duration Parse(string text)
        {
            Match m = s_format.Match(text.Trim());
            if (!m.Success)
            {
                throw new FormatException("Invalid DURATION: " + text);
            }
            int sign = m.Groups[1].Value == "-" ? -1 : 1;
            Func<int, int> g = i => m.Groups[i].Success ? int.Parse(m.Groups[i].Value) : 0;
            return new Duration(sign * (g(2) * 7 + g(3)), new TimeSpan(sign * g(4), sign * g(5), sign * g(6)));
        }

        public TimeSpan ToTimeSpan(CalDateTime start)
        {
            return start.Value.AddDays(Days).Add(Time) - start.Value;
        }
    }
}
