/*
 * Replacement for Ical.Net's CalendarCollection (see Ical.Net.csproj): the calendars (VCALENDAR
 * blocks) read from one iCalendar text.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ical.Net
{
    public class CalendarCollection : List<Calendar>
    {
        public static CalendarCollection Load(TextReader reader)
        {
            CalendarCollection calendars = new CalendarCollection();
            Calendar calendar = null;
            List<ContentLine> component = null;
            // Only VEVENT blocks are kept here, and other components such as VTODO or VTIMEZONE
            // are skipped, whereas Ical.Net also parses them into their own calendar collections.
            foreach (ContentLine line in ContentLine.Read(reader))
            {
                if (line.Is("BEGIN", "VCALENDAR"))
                {
                    calendar = new Calendar();
                    calendars.Add(calendar);
                }
                else if (line.Is("BEGIN", "VEVENT") && calendar != null)
                {
                    component = new List<ContentLine>();
                }
                else if (line.Is("END", "VEVENT") && component != null)
                {
                    calendar.Events.Add(new CalendarComponents.CalendarEvent(component));
                    component = null;
                }
                else if (line.Is("END", "VCALENDAR"))
                {
                    calendar = null;
                }
                else if (component != null)
                {
                    component.Add(line);
                }
            }
            if (calendars.Count == 0)
            {
                throw new FormatException("No VCALENDAR found");
            }
            return calendars;
        }
    }
}
