/*
 * Date texts of the scheduler's
 * holiday rows. ToStringDMY gives the day (short date of the current culture) or "first - last"
 * day of a range; with endExclusive the range ends just before 'to' (so one whole day from
 * midnight to midnight gives one date).
 */
using System;
using System.Globalization;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public static class DateTimeTools
    {
        public static string ToStringDMY(DateTime from, DateTime to, bool endExclusive)
        {
            DateTime last = (endExclusive && to > from ? to.AddTicks(-1) : to).Date;
            string first = from.Date.ToString("d", CultureInfo.CurrentCulture);
            return last <= from.Date ? first : first + " - " + last.ToString("d", CultureInfo.CurrentCulture);
        }
    }
}
