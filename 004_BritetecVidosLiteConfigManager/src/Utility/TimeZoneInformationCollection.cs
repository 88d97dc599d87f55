/*
 * Builds three static lookup tables from TimeZoneInformation.EnumZones and uses them to map a
 * POSIX time-zone string to a system zone. Init must run before GetTimeZone, or every lookup
 * misses and null comes back. GetTimeZone tries an exact match on the normalized string including
 * the name, then a match on the identifier alone when only one zone has it. After that it searches
 * the zones sharing the same bias and picks the one whose change rules share the most characters
 * with the input.
 */
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class TimeZoneInformationCollection
    {
        /// <summary>
        /// The first zone seen for a key wins, and later duplicates are left out of all three
        /// tables.
        /// </summary>
        public static Dictionary<string, TimeZoneInformation> TimeZoneInformationByIdentifierInclName = new Dictionary<string, TimeZoneInformation>();
        /// <summary>
        /// Several zones can share a PosixIdentifier, so each value is a list in enumeration order.
        /// </summary>
        public static Dictionary<string, List<TimeZoneInformation>> TimeZoneInformationByIdentifier = new Dictionary<string, List<TimeZoneInformation>>();
        /// <summary>
        /// Keyed by TimeZoneInformation.Bias; GetTimeZone looks it up with the negated
        /// PosixTimeZone bias, so the two values use opposite signs.
        /// </summary>
        public static Dictionary<int, List<TimeZoneInformation>> TimeZoneInformationByBias = new Dictionary<int, List<TimeZoneInformation>>();

        public static void Init()
        {
            foreach (TimeZoneInformation tz in TimeZoneInformation.EnumZones())
            {
                // Running Init again adds nothing for zones already present, since this check
                // filters them first.
                if (!TimeZoneInformationByIdentifierInclName.ContainsKey(tz.PosixIdentifierInclName))
                {
                    TimeZoneInformationByIdentifierInclName.Add(tz.PosixIdentifierInclName, tz);

                    List<TimeZoneInformation> el = null;
                    if (!TimeZoneInformationByIdentifier.TryGetValue(tz.PosixIdentifier, out el)) {
                        el = new List<TimeZoneInformation>();
                        TimeZoneInformationByIdentifier.Add(tz.PosixIdentifier, el);   

                    }
                    if (el != null)
                    {
                        el.Add(tz);
                    }

                    int bias = tz.Bias;

                    if (!TimeZoneInformationByBias.ContainsKey(bias))
                    {
                        TimeZoneInformationByBias[bias] = new List<TimeZoneInformation>();
                    }
                    TimeZoneInformationByBias[bias].Add(tz);
                }
            }
        }

        /// <summary>
        /// Get the next available time zone by given
        ///<time_zone>attributes of timezone.xml file
        /// </summary>
        /// <param name="posixTimeZone"></param>
        public static TimeZoneInformation GetTimeZone(string posixTimeZone)
        {
            // An empty string returns null without parsing.
            if (posixTimeZone.Length == 0)
            {
                return null;
            }

            TimeZoneInformation tzi = null;
            PosixTimeZone ptz = new PosixTimeZone(posixTimeZone);
            // The first two lookups compare this normalized text with the keys Init built.
            string posixIdentifier = ptz.Normalized;

            /// <time_zone>=<identifier>"[+-]hh:mm[hh'.'mm[':'ss]][-|/][hh'.'mm[':'ss]]"</identifier>
            if (TimeZoneInformationByIdentifierInclName.TryGetValue(posixIdentifier, out tzi))
            {
                return tzi;
            }

            /// <time_zone>=<identifier>"[+-]hh:mm[hh'.'mm[':'ss]]"</identifier>
            List<TimeZoneInformation> tzis = null;
            if (TimeZoneInformationByIdentifier.TryGetValue(posixIdentifier, out tzis))
            {
                if(tzis != null)
                {
                    // An identifier shared by several zones is ambiguous, so the search falls
                    // through to the bias table.
                    if (tzis.Count == 1)
                    {
                        return tzis[0];
                    }
                }
            }

            /// <time_zone>=<identifier>"[+-]hh:mm[hh'.'mm[':'ss]][-|/][hh'.'mm[':'ss]]"</identifier>
            if (TimeZoneInformationByBias.TryGetValue(-ptz.Bias, out tzis))
            {
                /// Best match time zone
                /// identifier = GMT+1, posix-string = GST-1BST-2,M3.5.0/1:00:00,M10.5.0/1:00:00
                /// identifier = GMT-10, posix-string = HST10,M3.5.0/02:00:00,M10.4.0/02:00:00
                /// identifier = GMT-11, posix-string = NDT3:30
                int max = 0;
                // Returned when no candidate scores above 0: the first zone enumerated with this
                // bias.
                TimeZoneInformation tzimax = tzis[0];

                foreach (TimeZoneInformation tzm in tzis)
                {
                    string[] posixIdentifierExt = tzm.PosixIdentifier.Split(',');
                    // Only identifiers of the form base,start,end are scored, summing
                    // SameCharacters of ptz.Start against the normalized start rule and of
                    // ptz.End against the normalized end rule.
                    if (posixIdentifierExt.Length == 3)
                    {
                        int score = 0;
                        score += PosixTimeZone.SameCharacters(ptz.Start, PosixTimeZone.NormalizeChangeDate(posixIdentifierExt[1]));
                        score += PosixTimeZone.SameCharacters(ptz.End, PosixTimeZone.NormalizeChangeDate(posixIdentifierExt[2]));
                        // Strictly greater, so on a tie the earlier zone stays.
                        if (score > max)
                        {
                            tzimax = tzm;
                            max = score;
                        }
                    }
                }
                return tzimax;
            }
            // Reached when no zone has this bias, including when Init was not called.
            return null;
        }

    }
}
