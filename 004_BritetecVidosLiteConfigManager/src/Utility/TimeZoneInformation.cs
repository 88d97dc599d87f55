/*
 * The system's time zones in
 * the POSIX TZ notation devices use ("CET-1CEST,M3.5.0/02:00:00,M10.5.0/03:00:00").
 * TimeZoneInformation describes one system zone: Bias is its standard offset from UTC in minutes
 * (east positive, so UTC+1 is 60), PosixIdentifier its POSIX text without zone names and
 * PosixIdentifierInclName the same text with them. PosixTimeZone parses a POSIX text; its Bias has
 * the POSIX sign (the opposite one: "CET-1" is -60) and Normalized writes it in the same form as
 * the identifiers, so the two can be compared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Converts .NET time zones to POSIX TZ text and parses POSIX text back into its parts, so a
    /// device's zone and a system zone can be set side by side. TimeZoneInformation takes the
    /// standard offset and, when daylight saving applies now, the adjustment rule in force today.
    /// It writes offsets through PosixTimeZone.FormatOffset and transitions as M or J dates with
    /// hh:mm:ss times. PosixTimeZone splits a text with one regular expression, fills in POSIX
    /// defaults for a missing daylight offset or change time, and rebuilds it in that same layout.
    /// SameCharacters scores how alike two texts are.
    /// </summary>
    public class TimeZoneInformation
    {
        public TimeZoneInfo Zone { get; }
        public int Bias { get; }
        public string PosixIdentifier { get; }
        public string PosixIdentifierInclName { get; }

        private TimeZoneInformation(TimeZoneInfo zone)
        {
            Zone = zone;
            Bias = (int)zone.BaseUtcOffset.TotalMinutes;
            string std = Abbreviation(zone.StandardName, "STD");
            string dst = Abbreviation(zone.DaylightName, "DST");
            // The sign is flipped for POSIX: UTC+1 gives Bias 60 and offset "-01:00".
            string offset = PosixTimeZone.FormatOffset(-Bias);
            string rules = "";
            TimeZoneInfo.AdjustmentRule rule = CurrentRule(zone);
            if (rule != null)
            {
                // The daylight offset also has the POSIX sign: Bias 60 with a DaylightDelta of 60
                // gives -120, written "-02:00".
                int dstBias = -(Bias + (int)rule.DaylightDelta.TotalMinutes);
                rules = PosixTimeZone.FormatOffset(dstBias) + "," + FormatTransition(rule.DaylightTransitionStart) + "," + FormatTransition(rule.DaylightTransitionEnd);
            }
            PosixIdentifier = offset + rules;
            // Without a current rule both identifiers end after the standard offset. Otherwise the
            // named form puts the daylight name between the standard offset and the rules, as in
            // "CEST-01:00CEST-02:00,M3.5.0/02:00:00,...".
            PosixIdentifierInclName = std + offset + (rule != null ? dst + rules : "");
        }

        public static TimeZoneInformation CurrentTimeZone
        {
            get
            {
                try
                {
                    // Any exception while building the local zone gives null, so callers must
                    // check the result.
                    return new TimeZoneInformation(TimeZoneInfo.Local);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static IEnumerable<TimeZoneInformation> EnumZones()
        {
            // Zones are built lazily while the caller enumerates, so an exception from one zone
            // surfaces at that point in the loop.
            foreach (TimeZoneInfo z in TimeZoneInfo.GetSystemTimeZones())
                yield return new TimeZoneInformation(z);
        }

        private static TimeZoneInfo.AdjustmentRule CurrentRule(TimeZoneInfo zone)
        {
            // Only the rule covering the current UTC moment with a non-zero daylight shift counts,
            // and the first such rule wins. A zone without one gets no daylight part.
            if (!zone.SupportsDaylightSavingTime)
                return null;
            DateTime now = DateTime.UtcNow;
            foreach (TimeZoneInfo.AdjustmentRule r in zone.GetAdjustmentRules())
                if (r.DateStart <= now && now <= r.DateEnd && r.DaylightDelta != TimeSpan.Zero)
                    return r;
            return null;
        }

        private static string FormatTransition(TimeZoneInfo.TransitionTime t)
        {
            // A fixed date is counted in 2001, a year without 29 February, which matches Jn: 1
            // March gives J60. A floating date gives month, week (5 is the last) and weekday with
            // Sunday as 0, so the last Sunday of March gives M3.5.0.
            string date = t.IsFixedDateRule
                ? "J" + new DateTime(2001, t.Month, t.Day).DayOfYear.ToString(CultureInfo.InvariantCulture)
                : "M" + t.Month + "." + t.Week + "." + (int)t.DayOfWeek;
            return date + "/" + t.TimeOfDay.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static string Abbreviation(string name, string fallback)
        {
            if (string.IsNullOrEmpty(name))
                return fallback;
            // A name made of one word of at least three letters is used upper-cased. Otherwise the
            // initials of its words are used: "Central European Standard Time" gives "CEST", and
            // fewer than three initials give the fallback.
            if (Regex.IsMatch(name, "^[A-Za-z]{3,}$"))
                return name.ToUpperInvariant();
            StringBuilder sb = new StringBuilder();
            foreach (string w in name.Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries))
                if (char.IsLetter(w[0])) sb.Append(char.ToUpperInvariant(w[0]));
            return sb.Length >= 3 ? sb.ToString() : fallback;
        }
    }

    public class PosixTimeZone
    {
        /// <summary>
        /// Names may be plain letters (possibly none) or in angle brackets. Offsets are h[:m[:s]],
        /// and the ",start,end" pair is optional.
        /// </summary>
        private static readonly Regex s_posix = new Regex(
            @"^\s*(?<std><[^>]*>|[A-Za-z]*)(?<off>[+-]?\d{1,2}(:\d{1,2}(:\d{1,2})?)?)(?<dst><[^>]*>|[A-Za-z]*)(?<dstoff>[+-]?\d{1,2}(:\d{1,2}(:\d{1,2})?)?)?(,(?<start>[^,]+),(?<end>[^,]+))?\s*$");

        public string StandardName { get; } = "";
        public string DaylightName { get; } = "";
        /// <summary>Standard offset in minutes with the POSIX sign ("CET-1" gives -60).</summary>
        public int Bias { get; }
        public int DaylightBias { get; }
        public string Start { get; } = "";
        public string End { get; } = "";
        public string Normalized { get; }

        public PosixTimeZone(string posix)
        {
            Match m = s_posix.Match(posix ?? "");
            if (!m.Success)
            {
                // Text that does not match is kept trimmed so it can still be compared; every
                // other property stays empty or 0.
                Normalized = (posix ?? "").Trim();
                return;
            }
            StandardName = m.Groups["std"].Value.Trim('<', '>');
            DaylightName = m.Groups["dst"].Value.Trim('<', '>');
            Bias = ParseOffset(m.Groups["off"].Value);
            // A missing daylight offset means one hour ahead: a Bias of -60 gives -120.
            DaylightBias = m.Groups["dstoff"].Success && m.Groups["dstoff"].Value.Length > 0 ? ParseOffset(m.Groups["dstoff"].Value) : Bias - 60;
            // A daylight name alone marks daylight saving. "CET-1CEST" gives "CET-01:00CEST-02:00"
            // with no change dates.
            bool hasDst = DaylightName.Length > 0 || m.Groups["start"].Success;
            if (m.Groups["start"].Success)
            {
                Start = NormalizeChangeDate(m.Groups["start"].Value);
                End = NormalizeChangeDate(m.Groups["end"].Value);
            }
            // "CET-1CEST,M3.5.0,M10.5.0/3" gives
            // "CET-01:00CEST-02:00,M3.5.0/02:00:00,M10.5.0/03:00:00".
            Normalized = StandardName + FormatOffset(Bias)
                + (hasDst ? DaylightName + FormatOffset(DaylightBias) + (Start.Length > 0 ? "," + Start + "," + End : "") : "");
        }

        /// <summary>"+01:00" style text of minutes with their sign.</summary>
        public static string FormatOffset(int minutes)
        {
            int a = Math.Abs(minutes);
            // -90 gives "-01:30", and 0 gives "+00:00".
            return (minutes < 0 ? "-" : "+") + (a / 60).ToString("00", CultureInfo.InvariantCulture) + ":" + (a % 60).ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>A change rule ("M3.5.0", "M10.5.0/3", "J60/1:30") with its time written hh:mm:ss (default 02:00:00).</summary>
        public static string NormalizeChangeDate(string rule)
        {
            if (string.IsNullOrEmpty(rule))
                return "";
            string[] parts = rule.Trim().Split('/');
            // A rule without a time gets POSIX's default hour 2. "J60/1:30" gives "J60/01:30:00".
            string time = parts.Length > 1 ? parts[1] : "2";
            string[] t = time.Split(':');
            int h = t.Length > 0 ? Ut.ParseInt(t[0], 0) : 0;
            int mi = t.Length > 1 ? Ut.ParseInt(t[1], 0) : 0;
            int s = t.Length > 2 ? Ut.ParseInt(t[2], 0) : 0;
            return parts[0] + "/" + h.ToString("00", CultureInfo.InvariantCulture) + ":" + mi.ToString("00", CultureInfo.InvariantCulture) + ":" + s.ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>Length of the longest piece of text that a and b have in common.</summary>
        public static int SameCharacters(string a, string b)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
                return 0;
            int best = 0;
            // Longest common substring by dynamic programming over one previous row. cur[j] is the
            // length of the matching run ending at a[i-1] and b[j-1], so "CET-1" and "MET-1" give
            // 4.
            int[] prev = new int[b.Length + 1];
            for (int i = 1; i <= a.Length; i++)
            {
                int[] cur = new int[b.Length + 1];
                for (int j = 1; j <= b.Length; j++)
                {
                    if (a[i - 1] == b[j - 1])
                    {
                        cur[j] = prev[j - 1] + 1;
                        if (cur[j] > best) best = cur[j];
                    }
                }
                prev = cur;
            }
            return best;
        }

        private static int ParseOffset(string s)
        {
            int sign = s.StartsWith("-") ? -1 : 1;
            string[] p = s.TrimStart('+', '-').Split(':');
            // Seconds are ignored: "-1" gives -60 and "+5:30" gives 330.
            int h = Ut.ParseInt(p[0], 0);
            int m = p.Length > 1 ? Ut.ParseInt(p[1], 0) : 0;
            return sign * (h * 60 + m);
        }
    }
}
