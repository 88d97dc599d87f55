// Replacement for the maker's RCP+ library (stand-in written from the program's callers): the client of one
// device. rcpp://host[:1756] speaks the framing of RcpFrame over TCP; http(s)://host[:port] sends each
// request as the rcp.xml CGI form (command, type, direction, num, payload, sessionid; <rcp> XML reply), and
// the HTTP tunnel request (0xFFFF0020) straight to the device's web server.
// Requests are asynchronous: callbacks run on pool threads, one at a time per client (as from one receiving
// thread: the callers count a device's answers in plain fields), a timeout completes them with status 0x101.
// Messages (value changes, upload progress) and the connection pseudo-messages reach the subscribers.
// With RcpSystem's logging on, the client logs to the file named after its address one line per request, reply and
// message, in the form the program's log converter reads: time, "send"/"recv"/"tout", the header
// OOOOOOOO.AA.SSSSSSSS.NNNNLLLLRRRRRR (opcode, action: 00 request, 01 reply, 02 message, 03 device error, 0f client
// error; session id, num, payload length, request id) and after ": " the payload in hex or the error code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace MivoTra.VideoSystems.RcppNet.Wrapper
{
    public delegate void RcpCallback(object state, RcpHeader hdr, RcpInputStream payload);

    public class RcpClient
    {
        internal const int RcpDefaultPort = 1756;
        private const int DefaultTimeout = 5000;
        private const int ErrResponseTimeout = 0x101, ErrInvalidAddress = 0x104, ErrSocket = 0x131,
            ErrApplicationDisconnect = 0x122;
        private const uint MsgConnectionEstablished = 0x00100020, MsgConnectionLost = 0x00110020;
        private const uint OpLocalHttpPort = 0x09540230, OpHttpTunnel = 0xFFFF0020;

        private readonly string m_scheme;
        private readonly string m_host;
        private readonly int m_port;
        private readonly NetworkCredential m_credential;
        private readonly uint m_sessionId;
        private readonly string m_logName;

        private readonly object m_connectLock = new object();
        private TcpClient m_tcp;
        private NetworkStream m_stream;
        private int m_privilegeLevel = -1;
        private int m_nextRequestId;
        private DateTime m_lastReceived;
        private Timer m_liveCheck;
        private readonly ConcurrentDictionary<uint, Pending> m_pending = new ConcurrentDictionary<uint, Pending>();
        private readonly ConcurrentDictionary<long, Subscription> m_subscriptions = new ConcurrentDictionary<long, Subscription>();
        private long m_nextSubscriptionId;
        private List<byte[]> m_remoteCertificates = new List<byte[]>();
        private HttpWebRequest m_upload;
        private readonly ConcurrentQueue<Action> m_messages = new ConcurrentQueue<Action>();
        private int m_delivering;
        private readonly object m_callbackLock = new object();

        private sealed class Pending
        {
            internal OpCode OpCode;
            internal ushort Num;
            internal uint Id;
            internal uint Session;
            internal RcpCallback Callback;
            internal object State;
            internal RcpInputStream Sync;
            internal Timer Timer;
            internal int Done;
        }

        private sealed class Subscription
        {
            internal RcpCallback Callback;
            internal object State;
            internal HashSet<uint> OpCodes;
        }

        public RcpClient(string url, NetworkCredential cred)
            : this(url, cred, 0, 0)
        {
        }

        public RcpClient(string url, NetworkCredential cred, int reserved1, int reserved2)
        {
            var uri = new Uri(url.Contains("://") ? url : "rcpp://" + url);
            m_scheme = uri.Scheme.ToLowerInvariant();
            m_host = uri.Host.Trim('[', ']');
            m_port = uri.Port > 0 ? uri.Port : m_scheme == "https" ? 443 : m_scheme == "http" ? 80 : RcpDefaultPort;
            m_credential = cred;
            // the log file is named as the program names a device's log: its address with the characters a file name
            // cannot hold and ':' as '_'
            m_logName = Path.GetInvalidFileNameChars().Aggregate(url, (n, c) => n.Replace(c, '_')).Replace(':', '_');
        }

        public RcpClient(RcpClient parent, uint sessionId)
        {
            m_scheme = parent.m_scheme;
            m_host = parent.m_host;
            m_port = parent.m_port;
            m_credential = parent.m_credential;
            m_logName = parent.m_logName;
            m_sessionId = sessionId;
        }

        public RcpClient(string ip, uint sessionId, int reserved)
            : this(IPAddress.TryParse(ip, out var a) && a.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + ip + "]" : ip, null, 0, 0)
        {
            m_sessionId = sessionId;
        }

        private bool IsHttp => m_scheme == "http" || m_scheme == "https";

        #region requests

        public void sendRequest(int timeout, OpCode opcode, uint sessionId, ushort num, RcpCallback callback, object state)
        {
            Send(timeout, opcode, sessionId, num, null, callback, state, null);
        }

        public void sendRequest(int timeout, OpCode opcode, uint sessionId, ushort num, RcpOutputStream payload, RcpCallback callback, object state)
        {
            Send(timeout, opcode, sessionId, num, payload, callback, state, null);
        }

        public void sendRequest(int timeout, OpCode opcode, RcpCallback callback, object state)
        {
            Send(timeout, opcode, m_sessionId, 0, null, callback, state, null);
        }

        public void sendRequest(int timeout, OpCode opcode, RcpOutputStream payload, RcpCallback callback, object state)
        {
            Send(timeout, opcode, m_sessionId, 0, payload, callback, state, null);
        }

        public void sendRequest(int timeout, OpCode opcode, RcpOutputStream payload, RcpCallback callback)
        {
            Send(timeout, opcode, m_sessionId, 0, payload, callback, null, null);
        }

        public void sendRequest(int timeout, OpCode opcode, RcpOutputStream payload, RcpInputStream reply)
        {
            Send(timeout, opcode, m_sessionId, 0, payload, null, null, reply);
        }

        public void sendRequest(int timeout, OpCode opcode, RcpOutputStream payload)
        {
            Send(timeout, opcode, m_sessionId, 0, payload, null, null, null);
        }

        private void Send(int timeout, OpCode opcode, uint sessionId, ushort num, RcpOutputStream payload,
            RcpCallback callback, object state, RcpInputStream sync)
        {
            byte[] body = payload?.ToArray() ?? new byte[0];
            if (timeout <= 0) timeout = DefaultTimeout;
            if (sessionId == 0) sessionId = m_sessionId;
            uint id = (uint)Interlocked.Increment(ref m_nextRequestId);
            var p = new Pending { OpCode = opcode, Num = num, Id = id, Session = sessionId, Callback = callback, State = state, Sync = sync };
            LogFrame("send", (uint)opcode, 0, sessionId, num, id, body);
            if (IsHttp)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    if ((uint)opcode == OpHttpTunnel) SendTunnelled(timeout, p, body);
                    else SendHttp(timeout, p, sessionId, body);
                });
                return;
            }
            // requests go out over the connection in the order they were sent
            InOrder(() =>
            {
                int status = EnsureConnected(timeout);
                if (status != 0)
                {
                    ThreadPool.QueueUserWorkItem(_ => Complete(p, status, null));
                    return;
                }
                m_pending[id] = p;
                p.Timer = new Timer(o => { if (m_pending.TryRemove(id, out var q)) Complete(q, ErrResponseTimeout, null); },
                    null, timeout, Timeout.Infinite);
                try
                {
                    new RcpFrame { OpCode = (uint)opcode, Num = num, SessionId = sessionId, Action = RcpFrame.ActionRequest, RequestId = id, Payload = body }
                        .WriteTo(m_stream);
                }
                catch (Exception)
                {
                    if (m_pending.TryRemove(id, out var q)) ThreadPool.QueueUserWorkItem(_ => Complete(q, ErrSocket, null));
                    ConnectionLost();
                }
            });
        }

        private readonly Queue<Action> m_sendQueue = new Queue<Action>();
        private bool m_sending;

        /// <summary>Runs the sends one after another on a pool thread, in the order they were queued.</summary>
        private void InOrder(Action send)
        {
            lock (m_sendQueue)
            {
                m_sendQueue.Enqueue(send);
                if (m_sending) return;
                m_sending = true;
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                while (true)
                {
                    Action next;
                    lock (m_sendQueue)
                    {
                        if (m_sendQueue.Count == 0)
                        {
                            m_sending = false;
                            return;
                        }
                        next = m_sendQueue.Dequeue();
                    }
                    next();
                }
            });
        }

        private void Complete(Pending p, int status, byte[] payload)
        {
            if (Interlocked.Exchange(ref p.Done, 1) != 0) return;
            p.Timer?.Dispose();
            // a reply, a device's error status, or the client's own error (timeout, socket); the HTTP tunnel's reply is the
            // response; the login's reply (no request id) is the connection's line
            if (p.Id != 0 && (status == 0 || ((uint)p.OpCode == OpHttpTunnel && payload != null)))
                LogFrame("recv", (uint)p.OpCode, 1, p.Session, p.Num, p.Id, payload);
            else if (p.Id != 0)
                LogFrame(status == ErrResponseTimeout ? "tout" : "recv", (uint)p.OpCode, status < 0x100 ? 3 : 0x0F, p.Session, p.Num, p.Id, null, (status & 0xFF).ToString("x2"));
            if (p.Sync != null)
            {
                p.Sync.Status = status;
                p.Sync.Set(payload);
            }
            if (p.Callback == null) return;
            var hdr = new RcpHeader { opCode = p.OpCode, num = p.Num, action = 1, status = status };
            lock (m_callbackLock)
            {
                try
                {
                    p.Callback(p.State, hdr, new RcpInputStream(payload));
                }
                catch (Exception ex)
                {
                    RcpSystem.Log(m_logName, "reply callback failed: " + ex);
                }
            }
        }

        #endregion

        #region TCP connection

        private int EnsureConnected(int timeout)
        {
            lock (m_connectLock)
            {
                if (m_stream != null) return 0;
                var tcp = new TcpClient();
                try
                {
                    if (!tcp.ConnectAsync(m_host, m_port).Wait(timeout))
                    {
                        tcp.Close();
                        return ErrResponseTimeout;
                    }
                }
                catch (Exception ex)
                {
                    tcp.Close();
                    return ex.GetBaseException() is SocketException se && se.SocketErrorCode == SocketError.HostNotFound
                        ? ErrInvalidAddress : ErrSocket;
                }
                m_tcp = tcp;
                m_stream = tcp.GetStream();
                m_lastReceived = DateTime.UtcNow;
                var stream = m_stream;
                new Thread(() => ReadLoop(tcp, stream)) { IsBackground = true, Name = "RcpClient " + m_host + ":" + m_port }.Start();

                // log in: the reply carries the privilege level the device grants to the credential
                var login = new RcpInputStream();
                uint id = (uint)Interlocked.Increment(ref m_nextRequestId);
                m_pending[id] = new Pending { Sync = login };
                string user = m_credential?.UserName ?? "";
                string pass = m_credential?.Password ?? "";
                try
                {
                    new RcpFrame { Action = RcpFrame.ActionLogin, SessionId = m_sessionId, RequestId = id, Payload = Encoding.UTF8.GetBytes(user + ":" + pass) }
                        .WriteTo(stream);
                }
                catch (Exception)
                {
                    m_pending.TryRemove(id, out _);
                    CloseLocked();
                    return ErrSocket;
                }
                if (!WaitFor(login, timeout))
                {
                    m_pending.TryRemove(id, out _);
                    CloseLocked();
                    return ErrResponseTimeout;
                }
                m_privilegeLevel = login.available() > 0 ? login.readOctet() : 0;
            }
            RcpSystem.Log(m_logName, string.Format("connected to {0}:{1}, privilege level {2}", m_host, m_port, m_privilegeLevel));
            RaiseMessage(MsgConnectionEstablished);
            return 0;
        }

        /// <summary>One log line of a request, reply or message (see the top of this file); long payloads are cut after 1024 bytes.</summary>
        private void LogFrame(string kind, uint opcode, int action, uint session, ushort num, uint id, byte[] payload, string value = null)
        {
            payload = payload ?? new byte[0];
            value = value ?? BitConverter.ToString(payload, 0, Math.Min(payload.Length, 1024)).Replace("-", "").ToLowerInvariant() + (payload.Length > 1024 ? "..." : "");
            RcpSystem.Log(m_logName, string.Format("{0} {1:x8}.{2:x2}.{3:x8}.{4:x4}{5:x4}{6:x6}: {7}", kind, opcode, action, session, num, payload.Length & 0xFFFF, id & 0xFFFFFF, value));
        }

        private static bool WaitFor(RcpInputStream s, int timeout)
        {
            return System.Threading.Tasks.Task.Run(() => s.wait()).Wait(timeout);
        }

        private void ReadLoop(TcpClient tcp, NetworkStream stream)
        {
            try
            {
                RcpFrame f;
                while ((f = RcpFrame.ReadFrom(stream)) != null)
                {
                    m_lastReceived = DateTime.UtcNow;
                    if (f.Action == RcpFrame.ActionMessage)
                    {
                        LogFrame("recv", f.OpCode, 2, f.SessionId, f.Num, f.RequestId, f.Payload);
                        Dispatch(f.OpCode, f.Num, f.Status, f.Payload);
                    }
                    else if (f.Action != RcpFrame.ActionKeepAlive && m_pending.TryRemove(f.RequestId, out var p))
                    {
                        var reply = f;
                        ThreadPool.QueueUserWorkItem(_ => Complete(p, reply.Status, reply.Payload));
                    }
                }
            }
            catch (Exception)
            {
            }
            if (m_tcp == tcp) ConnectionLost();
        }

        private void ConnectionLost()
        {
            bool wasOpen;
            lock (m_connectLock)
            {
                wasOpen = m_stream != null;
                CloseLocked();
            }
            FailPending(ErrSocket);
            if (wasOpen) RcpSystem.Log(m_logName, string.Format("connection to {0}:{1} lost", m_host, m_port));
            if (wasOpen) RaiseMessage(MsgConnectionLost);
        }

        private void CloseLocked()
        {
            try { m_tcp?.Close(); } catch { }
            m_tcp = null;
            m_stream = null;
        }

        private void FailPending(int status)
        {
            foreach (var id in m_pending.Keys.ToArray())
            {
                if (m_pending.TryRemove(id, out var p))
                    ThreadPool.QueueUserWorkItem(_ => Complete(p, status, null));
            }
        }

        public void setLiveCheckInterval(int seconds)
        {
            m_liveCheck?.Dispose();
            m_liveCheck = null;
            if (seconds <= 0 || IsHttp) return;
            int ms = seconds * 1000;
            m_liveCheck = new Timer(_ =>
            {
                var stream = m_stream;
                if (stream == null) return;
                if ((DateTime.UtcNow - m_lastReceived).TotalMilliseconds > 3 * ms)
                {
                    ConnectionLost();
                    return;
                }
                try
                {
                    new RcpFrame { Action = RcpFrame.ActionKeepAlive, SessionId = m_sessionId }.WriteTo(stream);
                }
                catch (Exception)
                {
                    ConnectionLost();
                }
            }, null, ms, ms);
        }

        public void disconnect()
        {
            m_liveCheck?.Dispose();
            m_liveCheck = null;
            lock (m_connectLock)
            {
                CloseLocked();
            }
            FailPending(ErrApplicationDisconnect);
        }

        public int getPrivilegeLevel()
        {
            if (IsHttp)
            {
                if (m_privilegeLevel < 0)
                {
                    var ins = new RcpInputStream();
                    Send(DefaultTimeout, (OpCode)OpLocalHttpPort, m_sessionId, 0, null, null, null, ins);
                    WaitFor(ins, DefaultTimeout + 1000);
                }
            }
            else
            {
                EnsureConnected(DefaultTimeout);
            }
            return Math.Max(0, m_privilegeLevel);
        }

        public int getInfo(int what)
        {
            // 0x8001: version of the TLS link (0x303 = TLS 1.2); rcpp:// and http:// links are not encrypted
            return what == 0x8001 && m_scheme == "https" && m_remoteCertificates.Count > 0 ? 0x303 : 0;
        }

        public int getInfo(int what, out byte[] data)
        {
            // 1: the local client certificate; this client presents none
            data = null;
            return 0;
        }

        public List<byte[]> getRemoteCertificate()
        {
            return new List<byte[]>(m_remoteCertificates);
        }

        #endregion

        #region messages

        public long subscribeMessageCallback(RcpCallback callback, object state, OpCode[] opcodes)
        {
            long id = Interlocked.Increment(ref m_nextSubscriptionId);
            m_subscriptions[id] = new Subscription
            {
                Callback = callback,
                State = state,
                OpCodes = new HashSet<uint>((opcodes ?? new OpCode[0]).Select(o => (uint)o))
            };
            // messages only arrive over an open connection
            if (!IsHttp) ThreadPool.QueueUserWorkItem(_ => EnsureConnected(DefaultTimeout));
            return id;
        }

        public void unsubscribeMessageCallback(long id)
        {
            m_subscriptions.TryRemove(id, out _);
        }

        private void RaiseMessage(uint opcode)
        {
            Dispatch(opcode, 0, 0, null);
        }

        private void Dispatch(uint opcode, ushort num, int status, byte[] payload)
        {
            foreach (var s in m_subscriptions.Values.Where(s => s.OpCodes.Contains(opcode)).ToArray())
            {
                var hdr = new RcpHeader { opCode = (OpCode)opcode, num = num, action = RcpFrame.ActionMessage, status = status };
                m_messages.Enqueue(() => s.Callback(s.State, hdr, new RcpInputStream(payload)));
            }
            if (Interlocked.CompareExchange(ref m_delivering, 1, 0) == 0)
                ThreadPool.QueueUserWorkItem(_ => DeliverMessages());
        }

        /// <summary>Messages reach the subscribers one after the other, in the order the device sent them.</summary>
        private void DeliverMessages()
        {
            do
            {
                while (m_messages.TryDequeue(out var deliver))
                {
                    try
                    {
                        deliver();
                    }
                    catch (Exception ex)
                    {
                        RcpSystem.Log(m_logName, "message callback failed: " + ex.Message);
                    }
                }
                Interlocked.Exchange(ref m_delivering, 0);
            }
            while (!m_messages.IsEmpty && Interlocked.CompareExchange(ref m_delivering, 1, 0) == 0);
        }

        #endregion

        #region HTTP (rcp.xml CGI)

        private static readonly string[] TypeNames = { "F_FLAG", "T_OCTET", "T_WORD", "", "T_INT", "", "", "", "T_DWORD", "", "", "", "P_OCTET", "", "", "", "P_STRING", "", "", "", "P_UNICODE" };

        private string HttpBase => m_scheme + "://" + (m_host.Contains(":") ? "[" + m_host + "]" : m_host) + ":" + m_port;

        private HttpWebRequest CreateHttpRequest(string url, int timeout)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Timeout = timeout;
            req.ReadWriteTimeout = timeout;
            if (m_credential != null && !string.IsNullOrEmpty(m_credential.UserName))
            {
                req.Headers[HttpRequestHeader.Authorization] = "Basic " +
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(m_credential.UserName + ":" + m_credential.Password));
            }
            if (m_scheme == "https")
            {
                // the program validates the device certificate itself (getRemoteCertificate)
                req.ServerCertificateValidationCallback = (s, cert, chain, errors) =>
                {
                    var certs = new List<byte[]>();
                    if (chain != null) certs.AddRange(chain.ChainElements.Cast<X509ChainElement>().Select(e => e.Certificate.RawData));
                    else if (cert != null) certs.Add(cert.GetRawCertData());
                    m_remoteCertificates = certs;
                    return true;
                };
            }
            return req;
        }

        private void SendHttp(int timeout, Pending p, uint sessionId, byte[] body)
        {
            uint op = (uint)p.OpCode;
            int type = (int)((op >> 8) & 0xFF);
            string typeName = type < TypeNames.Length ? TypeNames[type] : "P_OCTET";
            var url = new StringBuilder(HttpBase + "/rcp.xml?command=0x" + (op >> 16).ToString("X4"));
            url.Append("&type=").Append(typeName);
            url.Append("&direction=").Append((op & 1) == 1 ? "WRITE" : "READ");
            url.Append("&num=").Append(p.Num);
            if (body.Length > 0) url.Append("&payload=0x").Append(BitConverter.ToString(body).Replace("-", ""));
            if (sessionId != 0) url.Append("&sessionid=0x").Append(sessionId.ToString("X8"));
            int status;
            byte[] payload = null;
            try
            {
                using (var resp = (HttpWebResponse)CreateHttpRequest(url.ToString(), timeout).GetResponse())
                using (var s = resp.GetResponseStream())
                {
                    var rcp = XDocument.Load(s).Root;
                    if (int.TryParse((string)rcp.Element("auth"), out int auth)) m_privilegeLevel = auth;
                    var result = rcp.Element("result");
                    var err = (string)result?.Element("err");
                    if (err != null)
                    {
                        status = Convert.ToInt32(err.Trim(), 16);
                    }
                    else
                    {
                        status = 0;
                        payload = DecodeCgiResult(type, result);
                    }
                }
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
            {
                status = ErrResponseTimeout;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse r && r.StatusCode == HttpStatusCode.Unauthorized)
            {
                m_privilegeLevel = 0;
                status = 0xA0;
            }
            catch (Exception)
            {
                status = ErrSocket;
            }
            Complete(p, status, payload);
        }

        /// <summary>The HTTP tunnel (http://host:port/http1, request 0xFFFF0020 carrying a whole HTTP request): the device's
        /// web server answers it for the logged-in client; the reply status is the HTTP status, the payload the whole response.</summary>
        private void SendTunnelled(int timeout, Pending p, byte[] request)
        {
            int status;
            byte[] payload = null;
            try
            {
                var lines = new List<string>();
                int pos = 0;
                while (pos < request.Length)
                {
                    int nl = Array.IndexOf(request, (byte)'\n', pos);
                    if (nl < 0) nl = request.Length;
                    string line = Encoding.ASCII.GetString(request, pos, nl - pos).TrimEnd('\r');
                    pos = nl + 1;
                    if (line.Length == 0) break;
                    lines.Add(line);
                }
                string[] first = lines[0].Split(' ');
                var req = CreateHttpRequest(HttpBase + first[1], timeout);
                req.Method = first[0];
                foreach (string line in lines.Skip(1))
                {
                    int colon = line.IndexOf(':');
                    string name = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                    if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) req.ContentType = value;
                    else if (!WebHeaderCollection.IsRestricted(name) && !name.Equals("Authorization", StringComparison.OrdinalIgnoreCase)) req.Headers[name] = value;
                }
                if (pos < request.Length)
                {
                    using (var s = req.GetRequestStream()) s.Write(request, pos, request.Length - pos);
                }
                HttpWebResponse resp;
                try
                {
                    resp = (HttpWebResponse)req.GetResponse();
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse r)
                {
                    resp = r;
                }
                using (resp)
                using (var s = resp.GetResponseStream())
                {
                    var head = new StringBuilder("HTTP/1.1 " + (int)resp.StatusCode + " " + resp.StatusDescription + "\r\n");
                    foreach (string name in resp.Headers) head.Append(name).Append(": ").Append(resp.Headers[name]).Append("\r\n");
                    var all = new MemoryStream();
                    byte[] h = Encoding.ASCII.GetBytes(head.Append("\r\n").ToString());
                    all.Write(h, 0, h.Length);
                    s.CopyTo(all);
                    status = (int)resp.StatusCode;
                    payload = all.ToArray();
                }
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
            {
                status = ErrResponseTimeout;
            }
            catch (Exception)
            {
                status = ErrSocket;
            }
            Complete(p, status, payload);
        }

        private static byte[] DecodeCgiResult(int type, XElement result)
        {
            if (result == null) return new byte[0];
            string str = (string)result.Element("str") ?? "";
            string dec = (string)result.Element("dec");
            switch (type)
            {
                case 0x00:
                case 0x01: return new[] { (byte)ulong.Parse(dec ?? "0") };
                case 0x02: return BigEndian(ulong.Parse(dec ?? "0"), 2);
                case 0x04: return BigEndian((ulong)(uint)int.Parse(dec ?? "0"), 4);
                case 0x08: return BigEndian(ulong.Parse(dec ?? "0"), 4);
                case 0x10: return Encoding.UTF8.GetBytes(str + "\0");
                case 0x14: return Encoding.BigEndianUnicode.GetBytes(str + "\0");
                default:
                    str = str.Replace(" ", "").Replace("-", "");
                    var b = new byte[str.Length / 2];
                    for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(str.Substring(2 * i, 2), 16);
                    return b;
            }
        }

        private static byte[] BigEndian(ulong v, int size)
        {
            var b = new byte[size];
            for (int i = size - 1; i >= 0; i--, v >>= 8) b[i] = (byte)v;
            return b;
        }

        #endregion

        #region firmware upload

        /// <summary>Posts the file to the device's upload.htm (multipart, field "file"); progress and outcome
        /// come back as messages (RcppCommands.ConfUploadProgressUpdate ...). Returns 0 when started.</summary>
        public int startFirmwareUpload(string path)
        {
            if (!File.Exists(path)) return -1;
            string httpBase = HttpBase;
            if (!IsHttp)
            {
                // the HTTP port of an rcpp:// device is one of its values
                var ins = new RcpInputStream();
                Send(DefaultTimeout, (OpCode)OpLocalHttpPort, m_sessionId, 0, null, null, null, ins);
                if (!WaitFor(ins, DefaultTimeout + 1000) || ins.Status != 0 || ins.available() < 2) return -1;
                httpBase = "http://" + (m_host.Contains(":") ? "[" + m_host + "]" : m_host) + ":" + ins.readUShort();
            }
            var req = CreateHttpRequest(httpBase + "/upload.htm", 15 * 60 * 1000);
            string boundary = "----rcpupload" + DateTime.Now.Ticks.ToString("x");
            req.Method = "POST";
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            m_upload = req;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    using (var s = req.GetRequestStream())
                    {
                        var head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" +
                            Path.GetFileName(path) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                        s.Write(head, 0, head.Length);
                        using (var f = File.OpenRead(path)) f.CopyTo(s);
                        var tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                        s.Write(tail, 0, tail.Length);
                    }
                    req.GetResponse().Close();
                }
                catch (Exception)
                {
                    // the device reports the outcome through its upload messages
                }
                finally
                {
                    if (m_upload == req) m_upload = null;
                }
            });
            return 0;
        }

        public void abortFirmwareUpload()
        {
            m_upload?.Abort();
            m_upload = null;
        }

        #endregion
    }
}
