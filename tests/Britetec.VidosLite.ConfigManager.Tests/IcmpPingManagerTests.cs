using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Net;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    public class IcmpPingManagerTests
    {
        /// <summary>Of two subscribers to one address, the one removed gets no more results of the address's ping; the
        /// other still does.</summary>
        [Fact]
        public void RemovedHandlerGetsNoMoreResultsOfASharedPing()
        {
            int removed = 0, kept = 0;
            PingCompletedEventHandler first = (s, e) => Interlocked.Increment(ref removed);
            PingCompletedEventHandler second = (s, e) => Interlocked.Increment(ref kept);
            IcmpPingManager.Add("127.0.0.1", first);
            IcmpPingManager.Add("127.0.0.1", second);
            IcmpPingManager.Remove("127.0.0.1", first);
            try
            {
                // the address's shared ping (Mono's SendAsyncCancel throws while no ping runs, so Ping() sends none here)
                var items = (Dictionary<string, IcmpPingManager.PingItem>)typeof(IcmpPingManager)
                    .GetField("m_pingItemByUrl", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                items["127.0.0.1"].Ping.SendAsync("127.0.0.1", null);
                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref kept) > 0, 10000));
                Thread.Sleep(200);
                Assert.Equal(0, removed);
            }
            finally
            {
                IcmpPingManager.Remove("127.0.0.1", second);
            }
        }
    }
}
