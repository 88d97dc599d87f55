/*
 * Replacement for Ical.Net's CalendarEvent (see Ical.Net.csproj): one VEVENT with its start, its
 * length (DTEND or DURATION; a whole-day event without either lasts one day) and its recurrence
 * (RRULE, RDATE, EXDATE), expanded in start order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ical.Net.DataTypes;
using Ical.Net.Evaluation;

namespace Ical.Net.CalendarComponents
{
    public class CalendarEvent
    {
        private readonly List<RecurrenceRule> m_rules = new List<RecurrenceRule>();
        private readonly List<CalDateTime> m_rdates = new List<CalDateTime>();
        private readonly HashSet<DateTime> m_exdates = new HashSet<DateTime>();

        internal CalendarEvent(IEnumerable<ContentLine> lines)
        {
            CalDateTime end = null;
            foreach (ContentLine l in lines)
            {
                // Only these properties are read. Others, such as LOCATION, UID or EXRULE, are
                // ignored, whereas Ical.Net's CalendarEvent exposes them.
                switch (l.Name)
                {
                    case "SUMMARY": Summary = ContentLine.UnescapeText(l.Value); break;
                    case "DESCRIPTION": Description = ContentLine.UnescapeText(l.Value); break;
                    case "DTSTART": DtStart = CalDateTime.Parse(l.Value, l.Param("TZID")); break;
                    case "DTEND": end = CalDateTime.Parse(l.Value, l.Param("TZID")); break;
                    case "DURATION": Duration = DataTypes.Duration.Parse(l.Value); break;
                    case "RRULE": m_rules.Add(new RecurrenceRule(l.Value)); break;
                    case "RDATE":
                        // RDATE entries in period form (with a slash) are skipped here, while
                        // Ical.Net reads them as periods too.
                        foreach (string v in l.Value.Split(',').Where(v => v.IndexOf('/') < 0))
                        {
                            m_rdates.Add(CalDateTime.Parse(v, l.Param("TZID")));
                        }
                        break;
                    case "EXDATE":
                        foreach (string v in l.Value.Split(','))
                        {
                            m_exdates.Add(CalDateTime.Parse(v, l.Param("TZID")).Value);
                        }
                        break;
                }
            }
            if (DtStart == null)
            {
                throw new FormatException("VEVENT without DTSTART");
            }
            if (Duration == null)
            {
                if (end != null)
                {
                    TimeSpan span = end.Value - DtStart.Value;
                    Duration = DtStart.HasTime ? new Duration(0, span) : new Duration((int)span.TotalDays, TimeSpan.Zero);
                }
                else
                {
                    Duration = new Duration(DtStart.HasTime ? 0 : 1, TimeSpan.Zero);
                }
            }
        }

        public string Summary { get; }

        public string Description { get; }

        public CalDateTime DtStart { get; }

        public Duration? Duration { get; }

        /// <summary>
        /// Occurrences in start order that have not ended at startTime (one of no length counts when
        /// it starts at or after startTime). Endless rules give an endless sequence.
        /// </summary>
        public IEnumerable<Occurrence> GetOccurrences(CalDateTime startTime, EvaluationOptions options)
        {
            DateTime last = DateTime.MinValue;
            foreach (DateTime start in Starts())
            {
                if (start == last || m_exdates.Contains(start))
                {
                    continue;
                }
                last = start;
                CalDateTime s = new CalDateTime(start, DtStart.HasTime);
                DateTime end = start + Duration.Value.ToTimeSpan(s);
                if (startTime == null || end > startTime.Value || (end == start && start >= startTime.Value))
                {
                    yield return new Occurrence(new Period(s, Duration));
                }
            }
        }

        // DTSTART, the rule dates and the RDATEs merged in order
        private IEnumerable<DateTime> Starts()
        {
            List<IEnumerator<DateTime>> sources = m_rules.Select(r => r.Expand(DtStart.Value).GetEnumerator()).ToList();
            sources.Add(m_rdates.Select(d => d.Value).Concat(new[] { DtStart.Value }).OrderBy(d => d).GetEnumerator());
            List<IEnumerator<DateTime>> live = sources.Where(e => e.MoveNext()).ToList();
            while (live.Count > 0)
            {
                IEnumerator<DateTime> next = live.OrderBy(e => e.Current).First();
                yield return next.Current;
                if (!next.MoveNext())
                {
                    live.Remove(next);
                }
            }
        }
    }
}
