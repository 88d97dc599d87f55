/*
 * Replacement for Ical.Net's Period and Occurrence (see Ical.Net.csproj): one occurrence of an
 * event, its start and its length.
 */
namespace Ical.Net.DataTypes
{
    public class Period
    {
        public Period(CalDateTime start, Duration? duration)
        {
            StartTime = start;
            EffectiveDuration = duration;
        }

        public CalDateTime StartTime { get; }

        public Duration? EffectiveDuration { get; }
    }

    public class Occurrence
    {
        public Occurrence(Period period)
        {
            Period = period;
        }

        public Period Period { get; }
    }
}
