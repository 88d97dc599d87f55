/*
 * Initializes the time zone collection, then expects a POSIX zone string to resolve to a zone with
 * a bias of 60 and an empty string to resolve to none.
 */
using Britetec.VidosLite.ConfigManager.Utility;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    public class TimeZoneTests
    {
        [Fact]
        public void PosixStringMapsToSystemZoneOfSameOffset()
        {
            TimeZoneInformationCollection.Init();
            TimeZoneInformation tz = TimeZoneInformationCollection.GetTimeZone("CET-1CEST,M3.5.0,M10.5.0/3");
            Assert.NotNull(tz);
            Assert.Equal(60, tz.Bias);
            Assert.Null(TimeZoneInformationCollection.GetTimeZone(""));
        }
    }
}
