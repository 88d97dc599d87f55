/*
 * Part of the Ical.Net replacement (see Ical.Net.csproj): an RRULE (RFC 5545 3.3.10) with FREQ
 * DAILY/WEEKLY/MONTHLY/YEARLY, INTERVAL, COUNT, UNTIL, BYMONTH, BYMONTHDAY, BYDAY (with ordinals)
 * and WKST, expanded from the event's start in order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ical.Net
{
    /// <summary>
    /// Parses an RRULE string and lazily yields its dates: it steps through FREQ periods beginning
    /// at the start's own day, week (begun on WKST), month or year, picks each period's days
    /// through the BY parts, and gives every date the start's time of day.
    /// </summary>
    internal class RecurrenceRule
    {
        private readonly string m_freq;
        private readonly int m_interval = 1;
        private readonly int m_count = -1;
        private readonly DateTime? m_until;
        private readonly List<int> m_byMonth = new List<int>();
        private readonly List<int> m_byMonthDay = new List<int>();
        private readonly List<KeyValuePair<int, DayOfWeek>> m_byDay = new List<KeyValuePair<int, DayOfWeek>>();
        private readonly DayOfWeek m_weekStart = DayOfWeek.Monday;

        private static readonly string[] s_days = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

        public RecurrenceRule(string text)
        {
            foreach (string part in text.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq <= 0) continue;
                string key = part.Substring(0, eq).Trim().ToUpperInvariant();
                string val = part.Substring(eq + 1).Trim().ToUpperInvariant();
                // Parts other than those listed, such as BYSETPOS, BYHOUR, BYWEEKNO and BYYEARDAY,
                // are dropped without error, so a rule that uses them can yield other dates than
                // RFC 5545 gives for it.
                switch (key)
                {
                    case "FREQ": m_freq = val; break;
                    case "INTERVAL": m_interval = Math.Max(1, int.Parse(val, CultureInfo.InvariantCulture)); break;
                    case "COUNT": m_count = int.Parse(val, CultureInfo.InvariantCulture); break;
                    case "UNTIL": m_until = DataTypes.CalDateTime.Parse(val, null).Value; break;
                    case "BYMONTH": m_byMonth.AddRange(val.Split(',').Select(int.Parse)); break;
                    case "BYMONTHDAY": m_byMonthDay.AddRange(val.Split(',').Select(int.Parse)); break;
                    case "WKST": m_weekStart = Day(val); break;
                    case "BYDAY":
                        foreach (string d in val.Split(','))
                        {
                            string n = d.Substring(0, d.Length - 2);
                            m_byDay.Add(new KeyValuePair<int, DayOfWeek>(n.Length == 0 ? 0 : int.Parse(n, CultureInfo.InvariantCulture), Day(d.Substring(d.Length - 2))));
                        }
                        break;
                }
            }
            // Only these four frequencies are taken, while RFC 5545 also defines SECONDLY,
            // MINUTELY and HOURLY; those throw here, as does a rule with no FREQ.
            if (m_freq != "DAILY" && m_freq != "WEEKLY" && m_freq != "MONTHLY" && m_freq != "YEARLY")
            {
                throw new FormatException("Unsupported FREQ: " + m_freq);
            }
        }

        private static DayOfWeek Day(string code)
        {
            int i = Array.IndexOf(s_days, code);
            if (i < 0) throw new FormatException("Invalid day: " + code);
            return (DayOfWeek)i;
        }

        public IEnumerable<DateTime> Expand(DateTime start)
        {
            int produced = 0;
            for (int k = 0; ; k++)
            {
                DateTime period;
                try
                {
                    period = PeriodStart(start, k * m_interval);
                }
                catch (ArgumentOutOfRangeException)
                {
                    yield break;
                }
                if (m_until.HasValue && period > m_until.Value && period.Date > m_until.Value.Date)
                {
                    yield break;
                }
                foreach (DateTime day in Days(start, period).Distinct().OrderBy(d => d))
                {
                    DateTime t = day.Date + start.TimeOfDay;
                    if (t < start) continue;
                    if (m_until.HasValue && t > m_until.Value) yield break;
                    if (m_count >= 0 && produced >= m_count) yield break;
                    produced++;
                    yield return t;
                }
                if (m_count >= 0 && produced >= m_count) yield break;
            }
        }

        private DateTime PeriodStart(DateTime start, int n)
        {
            switch (m_freq)
            {
                case "DAILY": return start.Date.AddDays(n);
                case "WEEKLY": return start.Date.AddDays(-(((int)start.DayOfWeek - (int)m_weekStart + 7) % 7)).AddDays(7 * n);
                case "MONTHLY": return new DateTime(start.Year, start.Month, 1).AddMonths(n);
                default: return new DateTime(start.Year, 1, 1).AddYears(n);
            }
        }

        private IEnumerable<DateTime> Days(DateTime start, DateTime period)
        {
            switch (m_freq)
            {
                case "DAILY":
                    return Filter(new[] { period }, true, true);
                case "WEEKLY":
                    IEnumerable<DateTime> week = Enumerable.Range(0, 7).Select(i => period.AddDays(i));
                    week = m_byDay.Count > 0 ? week.Where(d => m_byDay.Any(b => b.Value == d.DayOfWeek)) : week.Where(d => d.DayOfWeek == start.DayOfWeek);
                    return Filter(week, false, false);
                case "MONTHLY":
                    return Filter(InMonth(start, period), false, false);
                default:
                    if (m_byMonth.Count > 0 || m_byMonthDay.Count > 0)
                    {
                        IEnumerable<int> months = m_byMonth.Count > 0 ? m_byMonth : (m_byMonthDay.Count > 0 ? Enumerable.Range(1, 12) : new[] { start.Month });
                        return months.SelectMany(m => InMonth(start, new DateTime(period.Year, m, 1)));
                    }
                    if (m_byDay.Count > 0)
                    {
                        DateTime first = period, last = period.AddYears(1).AddDays(-1);
                        return ByDay(first, last);
                    }
                    return DaysInMonth(period.Year, start.Month) >= start.Day ? new[] { new DateTime(period.Year, start.Month, start.Day) } : new DateTime[0];
            }
        }

        // the days of one month the rule picks: BYMONTHDAY (BYDAY then only filters), else BYDAY, else the start's day
        private IEnumerable<DateTime> InMonth(DateTime start, DateTime month)
        {
            int len = DaysInMonth(month.Year, month.Month);
            if (m_byMonth.Count > 0 && !m_byMonth.Contains(month.Month))
            {
                return new DateTime[0];
            }
            if (m_byMonthDay.Count > 0)
            {
                IEnumerable<DateTime> days = m_byMonthDay.Select(d => d < 0 ? len + d + 1 : d).Where(d => d >= 1 && d <= len).Select(d => new DateTime(month.Year, month.Month, d));
                return m_byDay.Count > 0 ? days.Where(d => m_byDay.Any(b => b.Value == d.DayOfWeek)) : days;
            }
            if (m_byDay.Count > 0)
            {
                return ByDay(month, month.AddDays(len - 1));
            }
            return start.Day <= len ? new[] { new DateTime(month.Year, month.Month, start.Day) } : new DateTime[0];
        }

        // BYDAY within [first, last]: "MO" every Monday, "2MO" the second, "-1MO" the last
        private IEnumerable<DateTime> ByDay(DateTime first, DateTime last)
        {
            foreach (KeyValuePair<int, DayOfWeek> b in m_byDay)
            {
                List<DateTime> all = new List<DateTime>();
                for (DateTime d = first; d <= last; d = d.AddDays(1))
                {
                    if (d.DayOfWeek == b.Value) all.Add(d);
                }
                if (b.Key == 0)
                {
                    foreach (DateTime d in all) yield return d;
                }
                else
                {
                    int i = b.Key > 0 ? b.Key - 1 : all.Count + b.Key;
                    if (i >= 0 && i < all.Count) yield return all[i];
                }
            }
        }

        private IEnumerable<DateTime> Filter(IEnumerable<DateTime> days, bool monthDay, bool weekDay)
        {
            return days.Where(d => (m_byMonth.Count == 0 || m_byMonth.Contains(d.Month))
                && (!monthDay || m_byMonthDay.Count == 0 || m_byMonthDay.Any(md => md == d.Day || md == d.Day - DaysInMonth(d.Year, d.Month) - 1))
                && (!weekDay || m_byDay.Count == 0 || m_byDay.Any(b => b.Value == d.DayOfWeek)));
        }

        private static int DaysInMonth(int year, int month)
        {
            return DateTime.DaysInMonth(year, month);
        }
    }
}
