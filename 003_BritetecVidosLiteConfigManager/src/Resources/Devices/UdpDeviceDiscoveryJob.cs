/*
 * Performs one UDP request/response round against a unicast or multicast destination. The
 * constructor resolves a destination hostname to an address, preferring the source's address
 * family, and stores the endpoints. Discover clears earlier results, creates or reuses a client
 * bound to the source address (falling back to any port), starts a receive loop, sends
 * m_requestBytes, and after Timeout ms closes the socket and raises done with the distinct
 * non-empty datagrams received. Failures while creating the client or starting the receive or send
 * close it and raise error instead of done. The instance itself is the lock shared by the client,
 * the endpoint and the result list across the callbacks and the timer continuation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices;

public class UdpDeviceDiscoveryJob : IUdpDeviceDiscoveryJob, IDisposable
{
    public delegate void DoneEvent(IUdpDeviceDiscoveryJob instance, List<byte[]> data);
    public delegate void ErrorEvent();

    /// <summary>
    /// Scan sets this to 10000 before starting jobs when it has more than 16 of them.
    /// </summary>
    public int Timeout { get; set; } = 5000;
    public event DoneEvent done;
    public event ErrorEvent error;

    protected int m_portDst;
    protected int m_portSrc;
    /// <summary>
    /// m_requestBytes is not assigned in this class; Discover reads its Length once a client
    /// exists, so it must be set before Discover is called.
    /// </summary>
    protected byte[] m_requestBytes;
    protected bool m_joinMulticastGroup;

    protected string m_id = "";
    protected string m_ipAddressSrc = "";
    protected string m_ipAddressDst = "";

    private IPEndPoint m_ipEndpointDst;
    private UdpClient m_udpClient;
    private volatile bool m_isRunning;

    private DateTime sendAt;

    List<byte[]> m_receivedData = new List<byte[]>();

    public string ID => m_id;
    public bool Running => m_isRunning;
    /// <summary>
    /// Multicast jobs report a null target; unicast jobs report the destination address.
    /// </summary>
    public string Target => m_joinMulticastGroup ? null : m_ipAddressDst;

    public UdpDeviceDiscoveryJob(string ipAddressSrc, ushort sourcePort, string ipAddressDest, ushort destPort, bool joinMulticastGroup)
    {
        m_ipAddressSrc = ipAddressSrc;
        m_portSrc = sourcePort;
        // Only non-literal destinations are resolved. If resolution throws or finds no usable
        // address, the hostname is kept, and IPAddress.Parse in CreateUdpClient later throws,
        // which Discover turns into the error event.
        if (!IPAddress.TryParse(ipAddressDest, out var _))
        {
            try
            {
                var addresses = Dns.GetHostAddresses(ipAddressDest);

                if (addresses != null && addresses.Length != 0)
                {
                    var srcAddress = IPAddress.Parse(m_ipAddressSrc);
                    // For example, an IPv4 source with results [IPv6, IPv4] picks the IPv4
                    // address.
                    var matchingAddress = addresses.FirstOrDefault(addr => addr.AddressFamily == srcAddress.AddressFamily);

                    if (matchingAddress != null)
                    {
                        ipAddressDest = matchingAddress.ToString();
                    }
                    else
                    {
                        // Fallback to IPv4 if no matching address was found
                        var fallbackAddress = addresses?.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                        // This branch is taken only when no result shares the source's family,
                        // such as an IPv6 source whose host resolves only to IPv4.
                        if (fallbackAddress != null)
                        {
                            ipAddressDest = fallbackAddress.ToString();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                CmLog.Log(LoggingCategory.DiscoveryUdp, $"UdpDeviceDiscoveryJob: Failed to resolve hostname '{ipAddressDest}': {exc.Message}");
            }
        }
        m_ipAddressDst = ipAddressDest;
        m_portDst = destPort;
        m_joinMulticastGroup = joinMulticastGroup;
    }

    private void CreateUdpClient()
    {

        // This uses the same lock as CloseClient, Discover and ReceiveCallback, so the client is
        // never created while another thread closes it or reads from it.
        lock (this)
        {
            // An existing client is reused. CloseClient sets the field to null, so each Discover
            // that follows a finished round binds a new socket.
            if (m_udpClient == null)
            {
                try
                {
                    m_udpClient = new UdpClient(new IPEndPoint(IPAddress.Parse(m_ipAddressSrc), m_portSrc));
                }
                catch (Exception e)
                {
                    CmLog.Log(LoggingCategory.DiscoveryUdp, $"UdpDeviceDiscoveryJob.CreateUdpClient, IP-Addr src:{m_ipAddressSrc}, port src:{m_portSrc}, IP-Addr dst:{m_ipAddressDst}, port dst:{m_portDst}, UdpClient creation failed {e.Message}");
                }
                if (m_udpClient == null)
                {
                    // If source port is already in use, bind to any port instead
                    try
                    {
                        // Port 0 lets the operating system choose a free port; replies then return
                        // to that port.
                        m_udpClient = new UdpClient(new IPEndPoint(IPAddress.Parse(m_ipAddressSrc), 0));
                    }
                    catch (Exception e)
                    {
                        CmLog.Log(LoggingCategory.DiscoveryUdp, $"UdpDeviceDiscoveryJob.CreateUdpClient, IP-Addr src:{m_ipAddressSrc}, port src:{m_portSrc}, IP-Addr dst:{m_ipAddressDst}, port dst:{m_portDst}, UdpClient creation failed {e.Message}");
                        // The exception is rethrown so that Discover can log it, close the client
                        // and raise error.
                        throw;
                    }
                }

                if (m_udpClient != null)
                {
                    // MulticastLoopback also delivers multicast datagrams sent from this host to
                    // local sockets.
                    m_udpClient.MulticastLoopback = true;
                    if (m_joinMulticastGroup)
                    {
                        // Joining the destination group lets this socket receive traffic sent to
                        // that group address.
                        m_udpClient.JoinMulticastGroup(IPAddress.Parse(m_ipAddressDst));
                    }
                }
            }

            // The endpoint is created only while it is null. Dispose resets it to null, and
            // EndReceive overwrites it with each sender's endpoint.
            if (m_ipEndpointDst == null)
            {
                m_ipEndpointDst = new IPEndPoint(IPAddress.Parse(m_ipAddressDst), m_portDst);
            }

        }
    }

    private void CloseClient(bool withError)
    {
        // Running turns false before the lock is taken, so JobsRunning sees the change even while
        // another thread holds the lock.
        m_isRunning = false;
        lock (this)
        {
            try
            {
                m_udpClient?.Close();
                m_udpClient = null;
            }
            catch (Exception e)
            {
                CmLog.Log(LoggingCategory.DiscoveryUdp, "UdpDeviceDiscoveryJob.Close: " + e.Message);
            }

            // The error event is raised while the instance lock is still held.
            if (withError)
            {
                error?.Invoke();
            }
        }
    }

    public void Discover()
    {
        UdpDeviceDiscoveryJob sync = this;
        lock (sync)
        {
            m_receivedData.Clear();
        }
        try
        {
            CreateUdpClient();
        }
        catch (Exception e)
        {
            CmLog.Log(LoggingCategory.DiscoveryUdp, $"UdpDeviceDiscoveryJob.Discover, IP-Addr src:{m_ipAddressSrc}, port src:{m_portSrc}, IP-Addr dst:{m_ipAddressDst}, port dst:{m_portDst}, UdpClient creation failed {e.Message}");
            CloseClient(true);
            return;
        }
        try
        {
            lock (sync)
            {
                // Running is set under the lock before any callback can be posted.
                m_isRunning = true;
                sendAt = DateTime.Now;
                if (CmLog.Active.HasFlag(LoggingCategory.DiscoveryUdp))
                {
                    CmLog.Log(LoggingCategory.DiscoveryUdp, $"UdpDeviceDiscoveryJob.Discover, IP-Addr src:{m_ipAddressSrc}, port src:{m_portSrc}, IP-Addr dst:{m_ipAddressDst}, port dst:{m_portDst}");
                }

                // The receive loop is started before the request is sent; every ReceiveCallback
                // reposts BeginReceive until the client is closed.
                m_udpClient?.BeginReceive(ReceiveCallback, m_udpClient);

                m_udpClient?.BeginSend(m_requestBytes, m_requestBytes.Length, m_ipEndpointDst, SendCallback, m_udpClient);
            }
        }
        catch (Exception e)
        {
            CmLog.Log(LoggingCategory.DiscoveryUdp, "UdpDeviceDiscoveryJob.Discover: " + e.Message);
            CloseClient(true);
            return;
        }
        // The timer runs whether or not any replies arrive, so done is always raised after Timeout
        // ms on this path, possibly with an empty list.
        Task.Delay(Timeout).ContinueWith(delegate
        {
            // Closing the socket completes the pending receive, and ReceiveCallback then returns
            // early because m_udpClient is null.
            CloseClient(false);
            var data = new List<byte[]>();
            lock (sync)
            {
                // The list is copied and cleared under the lock, and done is raised outside it
                // with the copy.
                data.AddRange(m_receivedData);
                m_receivedData.Clear();
            }
            done?.Invoke(this, data);
        });
    }

    public void Dispose()
    {
        // Dispose closes without raising error and does not cancel the pending timer, so done can
        // still fire afterwards.
        CloseClient(false);
        m_ipEndpointDst = null;
    }

    /// <summary>
    /// A failed send is only logged; the round still ends normally through the timer, with whatever
    /// replies arrived.
    /// </summary>
    private void SendCallback(IAsyncResult result)
    {
        try
        {
            (result.AsyncState as UdpClient)?.EndSend(result);
        }
        catch (Exception e)
        {
            CmLog.Log(LoggingCategory.DiscoveryUdp, $"UdpDeviceDiscoveryJob.SendCallback, src: {m_ipAddressSrc}, dst:{m_ipAddressDst},  UdpClient.EndSend: {e.Message}");
        }
    }

    public void ReceiveCallback(IAsyncResult result)
    {
        // AsyncState is the client that was passed to BeginReceive; any other state is ignored.
        if (result.AsyncState is not UdpClient udpClient)
            return;

        lock (this)
        {
            // Udp client was closed externally, isn't correct anymore after result.AsyncState,
            // or was replaced with a new instance
            if (udpClient == null || udpClient.Client == null || m_udpClient == null || m_udpClient != udpClient)
                return;

            byte[] receivedData = null;
            try
            {
                // EndReceive writes the sender's address into m_ipEndpointDst through the ref
                // parameter.
                receivedData = udpClient.EndReceive(result, ref m_ipEndpointDst);
            }
            catch (Exception e)
            {
                // Ignore "System.ObjectDisposedException", which happens when an active
                // UDP-client job is closed by a subsequent scan job
                if (e is not ObjectDisposedException)
                {
                    CmLog.Log(LoggingCategory.DiscoveryUdp, "UdpDeviceDiscoveryJob.ReceiveCallback, UdpClient.EndReceive: " + e.Message);
                }
                return;
            }

            // Empty datagrams are dropped, and identical ones are stored once. For example, two
            // replies with the same bytes produce one entry.
            if (receivedData != null && receivedData.Length != 0 && !m_receivedData.Any(d => d.SequenceEqual(receivedData)))
            {
                m_receivedData.Add(receivedData);
            }

            try
            {
                // The receive is re-armed after each datagram so that later replies within the
                // timeout are still collected.
                udpClient.BeginReceive(ReceiveCallback, udpClient);
            }
            catch (Exception e)
            {
                CmLog.Log(LoggingCategory.DiscoveryUdp, "UdpDeviceDiscoveryJob.ReceiveCallback, UdpClient.BeginReceive: " + e.Message);
            }
        }
    }
}
