/*
 * One entry of the audit trail,
 * the devices it concerns (Targets) and what was done (Events). The audit log and telemetry write
 * it. An Event whose ID starts with '/' is a settings value (page group, page, group, label, UI
 * value, device value); other IDs are commands.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.StoreManagerUI
{
    public partial class AuditTrailEventArgs : System.EventArgs
    {
        public class Event
        {
            public string ID { get; }
            public string PageGroup { get; }
            public string Page { get; }
            public string Group { get; }
            public string ControlType { get; }
            public string Label { get; }
            public string Value { get; }
            public string UserInterfaceValue { get; }

            public Event(string id, string pageGroup, string page, string group, string controlType, string label, string value, string userInterfaceValue)
            {
                ID = id;
                PageGroup = pageGroup;
                Page = page;
                Group = group;
                ControlType = controlType;
                Label = label;
                Value = value;
                UserInterfaceValue = userInterfaceValue;
            }

            /// <summary>Copy of source with other values (e.g. blanked when redacted).</summary>
            public Event(Event source, string value, string userInterfaceValue)
                : this(source.ID, source.PageGroup, source.Page, source.Group, source.ControlType, source.Label, value, userInterfaceValue)
            {
            }
        }

        public IEnumerable<IAuditTrailTarget> Targets { get; }
        public IEnumerable<Event> Events { get; }

        public AuditTrailEventArgs(IEnumerable<IAuditTrailTarget> targets, IEnumerable<Event> events)
        {
            Targets = (targets ?? Enumerable.Empty<IAuditTrailTarget>()).ToList();
            Events = (events ?? Enumerable.Empty<Event>()).ToList();
        }

        public AuditTrailEventArgs(IEnumerable<IAuditTrailTarget> targets, params Event[] events)
            : this(targets, (IEnumerable<Event>)events)
        {
        }
    }
}
