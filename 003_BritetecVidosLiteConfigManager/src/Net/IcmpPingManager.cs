/*
 * Keeps one shared Ping per address string, counted by how many callers registered it, and pings
 * every registered address every 30 seconds once started. Init must run before Start or Stop,
 * because it creates the timer. Add and Remove attach and detach PingCompleted handlers, and a
 * Ping is disposed when its count reaches zero. Shutdown disposes everything and turns Add, Remove
 * and Ping into no-ops for good. Every access to the map locks it, because the timer fires on a
 * pool thread.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Timers;

namespace Britetec.VidosLite.ConfigManager.Net
{
  public class IcmpPingManager
  {
    public class PingItem
    {
      public Ping Ping;
      /// <summary>
      /// Starts at 1 for the Add call that created the item.
      /// </summary>
      public int UrlCount = 1;

      public PingItem(Ping ping)
      {
        Ping = ping;
      }
    }
    private static Dictionary<string, PingItem> m_pingItemByUrl = new Dictionary<string, PingItem>();
    private static bool m_shutdown = false;
    private static System.Timers.Timer m_timer = null;

    public static void Init()
    {
      m_timer = new System.Timers.Timer(30000);
      m_timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
    }

    public static void Start()
    {
      Ping();
      m_timer.Start();
    }

    public static void Stop()
    {
      m_timer.Stop();
    }

    public static void Shutdown()
    {
      m_shutdown = true;
      Clear();
    }

    /// <summary>
    /// Unlike Shutdown, Clear leaves Add usable afterwards.
    /// </summary>
    public static void Clear()
    {
      lock (m_pingItemByUrl)
      {
        foreach (KeyValuePair<string, PingItem> entry in m_pingItemByUrl)
        {
          entry.Value.Ping.Dispose();
        }
        m_pingItemByUrl.Clear();
      }
    }

    public static void Add(string url, PingCompletedEventHandler handler)
    {
      if (m_shutdown || url.Length == 0)
        return;

      lock (m_pingItemByUrl)
      {
        PingItem pingItem = null;
        if (m_pingItemByUrl.TryGetValue(url, out pingItem))
        {
          if(handler != null)
            pingItem.Ping.PingCompleted += handler;
          pingItem.UrlCount++;
        }
        else
        {
          Ping p = new Ping();
          if (handler != null)
            p.PingCompleted += handler;
          m_pingItemByUrl.Add(url, new PingItem(p));
        }
      }
    }

    public static void Remove(string url, PingCompletedEventHandler handler)
    {
      if (m_shutdown || url.Length == 0)
        return;

      lock (m_pingItemByUrl)
      {
        PingItem pingItem = null;
        if (!m_pingItemByUrl.TryGetValue(url, out pingItem))
          return;

        if(handler != null)
          pingItem.Ping.PingCompleted -= handler;
        pingItem.UrlCount--;
        if (pingItem.UrlCount <= 0)
        {
          pingItem.Ping.Dispose();
          m_pingItemByUrl.Remove(url);
        }
      }

    }

    public static void Ping()
    {
      if (m_shutdown)
        return;

      lock (m_pingItemByUrl)
      {
        foreach (var pingItem in m_pingItemByUrl)
        {
          try
          {
            // Any pending request is cancelled first, and the address doubles as the user token.
            // Errors are swallowed so one address cannot stop the pings to the others.
            pingItem.Value.Ping.SendAsyncCancel();
            pingItem.Value.Ping.SendAsync(pingItem.Key, pingItem.Key);
          }
          catch
          { }
        }
      }
    }

    private static void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
      if (m_shutdown)
        return;
      Ping();
    }
  }
}
