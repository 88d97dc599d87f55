/*
 * A device's date and time as the
 * devices report it (RcppDevice reads it from the RCP+ date/time value, OnvifDevice from
 * GetSystemDateAndTime). The code names it in DynLayout.SpecialControls.DateTime2.
 */
using System;
using System.Globalization;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DateTime2
{
    public class DateTimeContainer
    {
        private static readonly string[] s_formats =
        {
            "yyyy-MM-ddTHH:mm:ssK", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss", "dd.MM.yyyy HH:mm:ss", "yyyyMMddHHmmss",
        };

        public DateTimeContainer(DateTime dateTime)
        {
            DateTime = dateTime;
        }

        public DateTime DateTime { get; }

        /// <summary>the date and time in the text, null when it holds none</summary>
        public static DateTimeContainer ParseDateTime(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            text = text.Trim().TrimEnd('\0');
            if (DateTime.TryParseExact(text, s_formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime dt)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt))
            {
                return new DateTimeContainer(dt);
            }
            return null;
        }
    }
}
