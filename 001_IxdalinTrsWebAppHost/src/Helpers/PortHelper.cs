/*
 * Hands out TCP ports round-robin from a fixed list of nine, recording allocations in process-wide
 * static state. A port is returned only if it was not handed out before and a trial bind on
 * loopback succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

public static class PortHelper
{
    private static readonly int[] AllowedPorts = [5001, 5002, 5003, 5004, 5005, 5006, 5007, 5008, 5009];
    private static readonly HashSet<int> AllocatedPorts = [];
    private static int currentPortIndex = 0;

    public static int GetFreePortInRange()
    {
        return GetFreePortInRange(IsPortAvailable);
    }

    public static void ClearAllocatedPorts()
    {
        AllocatedPorts.Clear();
    }

    internal static int GetFreePortInRange(Func<int, bool> isPortAvailable)
    {
        for (var i = 0; i < AllowedPorts.Length; i++)
        {
            // The scan starts just after the last port returned and wraps around; after 5003
            // (index 2) is returned, the next call checks 5004 first and 5003 last.
            var index = (currentPortIndex + i) % AllowedPorts.Length;
            var port = AllowedPorts[index];
            if (!AllocatedPorts.Contains(port) && isPortAvailable(port))
            {
                AllocatedPorts.Add(port);
                currentPortIndex = (index + 1) % AllowedPorts.Length;
                return port;
            }
        }
        throw new InvalidOperationException($"No free ports available in range {AllowedPorts.Min()}-{AllowedPorts.Max()}");
    }

    private static bool IsPortAvailable(int port)
    {
        TcpListener? listener = null;
        try
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, true);
            listener.Start();
            return true;
        }
        catch (SocketException)
        {
            // A SocketException, such as the port already being bound, counts as unavailable;
            // finally releases the trial listener either way.
            return false;
        }
        finally
        {
            listener?.Stop();
        }
    }
}
