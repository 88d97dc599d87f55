/*
 * Replacement for Ical.Net's Calendar (see Ical.Net.csproj): one VCALENDAR and its events.
 */
using System.Collections.Generic;
using Ical.Net.CalendarComponents;

namespace Ical.Net
{
    public class Calendar
    {
        public IList<CalendarEvent> Events { get; } = new List<CalendarEvent>();
    }
}
