/*
 * Sends one UDP request from a given local address and port to a target, collects replies for a
 * fixed time, then reports them. Discover binds a client, posts an asynchronous receive and send,
 * and schedules a timeout continuation. That continuation closes the client and raises done with
 * the distinct datagrams received, while a failure to bind or send raises error instead and done
 * is not raised. ReceiveCallback keeps re-posting receives until the client is closed, and
 * lock(this) guards the client, endpoint and collected data across these threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Net;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class UdpDeviceDiscoveryJob : IUdpDeviceDiscoveryJob, IDisposable
    {
        public delegate void DoneEvent(IUdpDeviceDiscoveryJob instance, List<byte[]> data);
        /// <summary>
        /// Raised from the timeout continuation with a copy of the data, outside the job's lock.
        /// </summary>
        public event DoneEvent? done;

        public delegate void ErrorEvent();
        public event ErrorEvent? error;

        public string ID { get { return m_id; } }
        /// <summary>
        /// The timeout continuation reads this each time Discover runs, so a change made before
        /// Discover applies to that run.
        /// </summary>
        public int Timeout { get; set; } = UdpDeviceDiscovery.DefaultTimeout;
        public bool Running { get { return m_isRunning; } }

        /// <summary>
        /// Multicast jobs have no single target and return null.
        /// </summary>
        public string Target
        {
            get
            {
                if (m_joinMulticastGroup == false)
                {
                    return m_ipAddressDst;
                }
                else
                {
                    return null;
                }
            }
        }

        protected string m_id = "";

        // ip address of the network interface
        protected string m_ipAddressSrc = "";
        protected int m_portSrc;

        protected string m_ipAddressDst = "";
        protected int m_portDst;

        // Request data & result
        private List<byte[]> m_receivedData = [];
        protected byte[] m_requestBytes;

        protected bool m_joinMulticastGroup;

        // helper classes
        private IPEndPoint? m_ipEndpointDst;
        private UdpClient? m_udpClient;
        private volatile bool m_isRunning = false;
        private DateTime sendAt;

        public UdpDeviceDiscoveryJob(string ipAddressSrc, ushort sourcePort, string ipAddressDest, ushort destPort, bool joinMulticastGroup)
        {
            m_ipAddressSrc = ipAddressSrc;
            m_portSrc = sourcePort;
            // A host name is resolved once, here. An address of the same family as the source is
            // preferred, then any IPv4 address. If nothing fits or resolution fails, the name is
            // kept as given; parsing it later in CreateUdpClient then throws, which Discover turns
            // into the error event.
            if (!IPAddress.TryParse(ipAddressDest, out var destAddress))
            {
                try
                {
                    var addresses = System.Net.Dns.GetHostAddresses(ipAddressDest);
                    if (addresses != null && addresses.Length > 0)
                    {
                        // Because the source is parsed inside this try, an invalid source address
                        // is logged the same way as a failed lookup.
                        var srcAddress = IPAddress.Parse(m_ipAddressSrc);
                        var ipV4 = addresses.FirstOrDefault(addr => addr.AddressFamily == srcAddress.AddressFamily);
                        if (ipV4 != null)
                        {
                            ipAddressDest = ipV4.ToString();
                        }
                        else
                        {
                            // if no suitable address found, use first available ipv4 address
                            var firstipv4 = addresses?.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                            if (firstipv4 != null)
                            {
                                ipAddressDest = firstipv4.ToString();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingCategory.DiscoveryUdp, $"UdpDeviceDiscoveryJob: Failed to resolve hostname '{ipAddressDest}': {ex.Message}");
                }
            }
            m_ipAddressDst = ipAddressDest;
            m_portDst = destPort;
            m_joinMulticastGroup = joinMulticastGroup;
        }

        private void CreateUdpClient()
        {
            lock (this)
            {
                if (m_udpClient == null)
                {
                    try
                    {
                        // The requested source port is tried first. If binding fails, the fallback
                        // uses port 0 so the system picks a port, and only a second failure
                        // propagates to Discover.
                        m_udpClient = new UdpClient(new IPEndPoint(IPAddress.Parse(m_ipAddressSrc), m_portSrc));
                    }
                    catch (Exception ex)
                    {
                        CmLog.Log(LoggingCategory.DiscoveryUdp, $"UdpDeviceDiscoveryJob.CreateUdpClient, IP-Addr src:{m_ipAddressSrc}, port src:{m_portSrc}, IP-Addr dst:{m_ipAddressDst}, port dst:{m_portDst}, UdpClient creation failed {ex.Message}");
                    }
                    // fallback on default port
                    if (m_udpClient == null)
                    {
                        try
                        {
                            m_udpClient = new UdpClient(new IPEndPoint(IPAddress.Parse(m_ipAddressSrc), 0));
                        }
                        catch (Exception ex2)
                        {
                            CmLog.Log(LoggingCategory.DiscoveryUdp, $"UdpDeviceDiscoveryJob.CreateUdpClient, IP-Addr src:{m_ipAddressSrc}, port src:{m_portSrc}, IP-Addr dst:{m_ipAddressDst}, port dst:{m_portDst}, UdpClient creation failed {ex2.Message}");
                            throw;
                        }
                    }

                    if (m_udpClient != null)
                    {
                        m_udpClient.MulticastLoopback = true;
                        if (m_joinMulticastGroup == true)
                        {
                            m_udpClient.JoinMulticastGroup(IPAddress.Parse(m_ipAddressDst));
                        }
                    }
                }

                if (m_ipEndpointDst == null)
                {
                    // The destination endpoint is built once and reused across runs until Dispose
                    // clears it.
                    m_ipEndpointDst = new IPEndPoint(IPAddress.Parse(m_ipAddressDst), m_portDst);
                }
            }
        }

        private void CloseClient(bool withError)
        {
            // Running is cleared before the lock is taken, so JobsRunning sees the job as stopped
            // even while another thread holds the lock.
            m_isRunning = false;
            lock (this)
            {
                try
                {
                    m_udpClient?.Close();
                    // Nulling the field makes pending receive callbacks for the old client return
                    // early, and lets the next Discover bind a new client.
                    m_udpClient = null;
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingCategory.DiscoveryUdp, "UdpDeviceDiscoveryJob.Close: " + ex.Message);
                }

                if (withError == true)
                {
                    error?.Invoke();
                }
            }
        }

        public void Discover()
        {
            lock (this)
            {
                // Data left from an earlier run is dropped before the new run starts.
                m_receivedData.Clear();
            }

            try
            {
                CreateUdpClient();
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingCategory.DiscoveryUdp, $"UdpDeviceDiscoveryJob.Discover, IP-Addr src:{m_ipAddressSrc}, port src:{m_portSrc}, IP-Addr dst:{m_ipAddressDst}, port dst:{m_portDst}, UdpClient creation failed {ex.Message}");
                CloseClient(true);
                return;
            }

            try
            {
                lock (this)
                {
                    m_isRunning = true;
                    sendAt = DateTime.Now;

                    if (CmLog.Active.HasFlag(LoggingCategory.DiscoveryUdp) == true)
                    {
                        CmLog.Log(LoggingCategory.DiscoveryUdp, $"UdpDeviceDiscoveryJob.Discover, IP-Addr src:{m_ipAddressSrc}, port src:{m_portSrc}, IP-Addr dst:{m_ipAddressDst}, port dst:{m_portDst}");
                    }

                    // The receive is posted before the request goes out, so it is already pending
                    // when replies come in. Both calls pass the current client as state, so their
                    // callbacks can check that it is still current.
                    m_udpClient?.BeginReceive(ReceiveCallback, m_udpClient);
                    m_udpClient?.BeginSend(m_requestBytes, m_requestBytes.Length, m_ipEndpointDst, SendCallback, m_udpClient);
                }
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingCategory.DiscoveryUdp, "UdpDeviceDiscoveryJob.Discover: " + ex.Message);
                CloseClient(true);
                return;
            }

            // Timeout is in milliseconds. When it ends, the client is closed without error, the
            // collected datagrams are copied and cleared under the lock, and done is raised
            // outside it.
            Task.Delay(this.Timeout).ContinueWith(a =>
            {
                CloseClient(false);

                List<byte[]> receivedData = [];
                lock (this)
                {
                    receivedData.AddRange(m_receivedData);
                    m_receivedData.Clear();
                }

                done?.Invoke(this, receivedData);
            });
        }

        public void Dispose()
        {
            // Closes without raising error and forgets the endpoint; the event handlers stay
            // attached, and UdpDeviceDiscovery removes its own handlers before calling this.
            CloseClient(false);
            m_ipEndpointDst = null;
        }

        private void SendCallback(IAsyncResult result)
        {
            try
            {
                (result.AsyncState as UdpClient)?.EndSend(result);
            }
            catch (Exception ex)
            {
                // A failed send is only logged. The job still waits out its timeout and then
                // raises done as usual.
                CmLog.Log(LoggingCategory.DiscoveryUdp, $"UdpDeviceDiscoveryJob.SendCallback, src: {m_ipAddressSrc}, dst:{m_ipAddressDst},  UdpClient.EndSend: {ex.Message}");
            }
        }

        public void ReceiveCallback(IAsyncResult result)
        {
            var udpClient = result.AsyncState as UdpClient;

            lock (this)
            {
                // Callbacks for a client that has since been closed or replaced are ignored.
                // CloseClient sets m_udpClient to null, so late completions stop here.
                if (udpClient == null || m_udpClient == null || udpClient != m_udpClient || m_udpClient.Client == null)
                {
                    return;
                }

                byte[]? data = null;
                try
                {
                    data = udpClient.EndReceive(result, ref m_ipEndpointDst!);
                }
                catch (Exception ex)
                {
                    // ObjectDisposedException is expected when the timeout closes the client while
                    // a receive is pending, so it is not logged.
                    if (ex is not ObjectDisposedException)
                    {
                        CmLog.Log(LoggingCategory.DiscoveryUdp, "UdpDeviceDiscoveryJob.ReceiveCallback, UdpClient.EndReceive: " + ex.Message);
                    }

                    return;
                }

                // Empty datagrams and exact byte-for-byte repeats are dropped, so a device that
                // answers twice is stored once.
                if (data is not null && data.Length > 0 && m_receivedData.Any(d => d.SequenceEqual(data)) == false)
                {
                    m_receivedData.Add(data);
                }

                try
                {
                    // The next receive is posted on the same client, so replies keep being
                    // collected until CloseClient closes it.
                    udpClient.BeginReceive(ReceiveCallback, udpClient);
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingCategory.DiscoveryUdp, "UdpDeviceDiscoveryJob.ReceiveCallback, UdpClient.BeginReceive: " + ex.Message);
                    return;
                }
            }
        }
    }
}
