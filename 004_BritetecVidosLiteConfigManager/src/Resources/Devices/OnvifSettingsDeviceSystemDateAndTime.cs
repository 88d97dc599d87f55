/*
 * Reads the date and time out of
 * an ONVIF GetSystemDateAndTime answer (OnvifDevice.GetDateTime). The device's LocalDateTime is
 * taken, else its UTCDateTime (as UTC); each holds Date {Year, Month, Day} and Time {Hour, Minute,
 * Second}. Null when the answer holds neither.
 */
using System;
using System.Xml;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DateTime2;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public partial class OnvifSettingsDeviceSystemDateAndTime
    {
        public static DateTimeContainer GetDateTime(XmlNode node)
        {
            DateTime? dt = Read(Find(node, "LocalDateTime"), DateTimeKind.Local) ?? Read(Find(node, "UTCDateTime"), DateTimeKind.Utc);
            return dt.HasValue ? new DateTimeContainer(dt.Value) : null;
        }

        private static XmlNode Find(XmlNode node, string localName)
        {
            if (node == null)
                return null;
            if (node.LocalName == localName)
                return node;
            foreach (XmlNode child in node.ChildNodes)
            {
                XmlNode found = Find(child, localName);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static DateTime? Read(XmlNode node, DateTimeKind kind)
        {
            XmlNode date = Find(node, "Date");
            XmlNode time = Find(node, "Time");
            if (date == null || time == null)
                return null;
            try
            {
                return new DateTime(Number(date, "Year"), Number(date, "Month"), Number(date, "Day"),
                    Number(time, "Hour"), Number(time, "Minute"), Number(time, "Second"), kind);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                return null;
            }
        }

        private static int Number(XmlNode node, string localName)
        {
            return int.Parse(Find(node, localName)?.InnerText.Trim() ?? string.Empty, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
