/*
 * Keeps one protocol client per device and runs everything through it. Ping and the other request
 * paths get the client from CheckCreateRcppClient, which builds it once under a semaphore and
 * attaches a single message subscription covering every opcode that has consumers in
 * m_messageSubscriptions. SubscribeMessage and UnSubscribeMessage edit that opcode-to-consumer
 * table, and they rebuild the client subscription when an opcode gains its first consumer or loses
 * its last one. MessageCallback decodes each incoming message with ReadInputStream, updates
 * status, the storage report or the connection state, and then posts the message to consumers on
 * their synchronizing objects. Ping replies and pending requests complete through rcpCallbackPing
 * and OnDoRcppResponse, and received values are cached by AddRcppValue and AddBiComValueSilent.
 */
#region << Using >>

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;

using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Mivotra.Config.ConfigManager.WebAppsHost.Exceptions;

using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;

using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

#endregion << Using >>

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// The class <c>RcppDevice</c> defines a device that communicates using the CPP7.3/RCP+ protocol.
    /// </summary>
    public partial class RcppDevice : Device
    {
        #region << Public Methods >>

        /// <summary>
        /// The method <c>Ping</c> requests the device to return its current status. 
        /// To do so, the parameter <paramref name="protocol"/> needs to be initialized with a value:
        /// <para>By default, the RCP+ ping is performed, to RCP+ replying devices.</para>
        /// <para>IsiStor devices need PingProtocolEn.BiCom to detect status "5A".</para>
        /// </summary>
        /// <param name="protocol">
        /// The protocol used to ping the device,
        /// see <see cref="PingProtocolEn"/>.
        /// </param>
        /// <param name="vo">
        /// The <see cref="ValueOptions"/> for the call.
        /// </param>
        public override void Ping(PingProtocolEn protocol = PingProtocolEn.Default, ValueOptions vo = null)
        {
            // A caller may pass no options; the fresh instance then carries the reply state
            // through to rcpCallbackPing, which reads it back from the callback object.
            if (vo == null) vo = new ValueOptions();

            // Stored before sending because rcpCallbackPing reads this field to decide how to
            // parse the reply; a second Ping with another protocol before the first reply arrives
            // changes how that earlier reply is read.
            m_pingProtocol = protocol;

            int timeout = m_readTimeout;
            // A ReadTimeout of 0 means "not set", so the device default is kept; for example,
            // m_readTimeout 3000 with vo.ReadTimeout 0 sends with 3000, while vo.ReadTimeout 500
            // sends with 500.
            if (vo.ReadTimeout != 0) { timeout = vo.ReadTimeout; }

            // Obtains the shared client and creates or recreates it when none exists or a
            // reconnect is pending, so a ping also serves as the first connect.
            var client = CheckCreateRcppClient();


            if (m_pingProtocol == PingProtocolEn.Default)
            {
                // The storage manager family is pinged with a different opcode; both variants have
                // no payload and the reply goes to rcpCallbackPing.
                OpCode opcode = IsStorageManagerFamily
                    ? (OpCode)0xD0100C30
                    : (OpCode)0x09E30830;

                // log operation
                LogNet(LoggingType.Debug, opcode, 0, null, vo);

                client.sendRequest(timeout, opcode, 0, 0, rcpCallbackPing, vo);
            }
            else if (m_pingProtocol == PingProtocolEn.BiCom)
            {
                // The BiCom ping wraps a BiCom command in an RCP+ request, so the command bytes
                // are written into an output stream and sent as the payload.
                LogNet(LoggingType.Debug, (OpCode)0x09A50C31, 0, null, vo);
                RcpOutputStream ros = new RcpOutputStream();
                // GetCmdArr turns the command string into the byte form sent to the device; the
                // same command string is used again in rcpCallbackPing to hold the reply value.
                byte[] arr = BiComValue.GetCmdArr("bicom:0002011001ul");
                ros.write(arr, 0, arr.Length);
                // Any protocol value other than Default or BiCom falls through both branches, so
                // no request is sent and no response is delivered to vo.
                client.sendRequest(timeout, (OpCode)0x09A50C31, 0, 0, ros, rcpCallbackPing, vo);
            }
        }

        /// <summary>
        /// The method <c>Disconnect</c> disconnects the RCP+ client from the device.
        /// When operations are required the RCP+ client is reconnected automatically.
        /// </summary>
        public override void Disconnect()
        {
            // Keeps the message subscription registered on the client while disconnecting; only
            // the reconnect paths and the connection-state messages pass true.
            DisconnectLocal(false);
        }

        /// <summary>
        /// The method <c>DisconnectLocal</c> disconnects the RCP+ client and resets the TLS state.
        /// </summary>
        /// <param name="unsubscribe">If true the message subscription of the client is removed first.</param>
        protected void DisconnectLocal(bool unsubscribe)
        {
            // The client field is guarded by m_rcpClientLock here, and the client is set to null
            // inside the lock so that a later call sees no client.
            lock (m_rcpClientLock)
            {
                if (m_rcpClient != null)
                {
                    if (unsubscribe && m_rcpClientSubscribedMessageId != 0)
                    {
                        // The id is copied and zeroed before unsubscribing, so every later check
                        // of m_rcpClientSubscribedMessageId sees 0, which is the "no subscription"
                        // marker used by SubscribeMessage and UnSubscribeMessage.
                        long subscriptionId = m_rcpClientSubscribedMessageId;
                        m_rcpClientSubscribedMessageId = 0;
                        m_rcpClient?.unsubscribeMessageCallback(subscriptionId);
                    }

                    m_rcpClient?.disconnect();
                    m_rcpClient = null;
                }
            }

            // TLS state and trust level are reset even when there was no client, so the next
            // connection starts its security negotiation from Unknown.
            TLS.Clear();
            TrustLevel = CMSecurity.TrustLevel.Unknown;
        }

        /// <summary>
        /// The method <c>AddRcppValue</c> adds a RCPP Z- value to the device.
        /// The Z- values are stored in a hashtable and can be retrieved at a later time.
        /// This way not all values need to be read from devices.
        /// </summary>
        /// <param name="opCode">The OpCode.</param>
        /// <param name="numDescr">The value description number.</param>
        /// <param name="val">The value.</param>
        /// <param name="vo">Some additional parameters.</param>
        /// <param name="generateEvent">
        /// if true an event is send to notify the user interface that the device configuration changed.
        /// Device configuration events are not generated when the values are loaded from the database.
        /// </param>
        /// <returns>The RcpPlusValue object.</returns>
        public RcpPlusValue AddRcppValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo = null, bool generateEvent = true)
        {
            if (vo == null)
            {
                // The lowest opcode bit marks a write: 0x09E30830 ends in 0 and counts as a read,
                // while an opcode ending in 1 counts as a write.
                var isReadOperation = ((uint)opCode & 1) == 0;
                vo = new ValueOptions() { IsReadOperation = isReadOperation };
            }

            RcpPlusValue rcpValue = null;

            // The lookup and the insert run under the same lock, so two threads adding the same
            // tag cannot create two RcpPlusValue objects; SetValue runs after the lock is
            // released.
            lock (m_rcpPlusValues)
            {
                // Entries are keyed by the tag code derived from the opcode, not by the opcode
                // itself, and the value number numDescr is stored inside the RcpPlusValue.
                rcpValue = (RcpPlusValue)m_rcpPlusValues[RcpPlusValue.GetRcppTagCode(opCode)];
                
                if (rcpValue == null)
                {
                    rcpValue = new RcpPlusValue(opCode, this);
                    m_rcpPlusValues.Add(rcpValue.TagCode, rcpValue);
                }
            }
            rcpValue.SetValue(numDescr, val);

            if (generateEvent)
            {
                // A value that was only read from the device is reported as unchanged; only write
                // operations mark it changed, for example an opcode ending in 1 with default
                // options.
                bool valueChanged = !vo.IsReadOperation;

                ProcessChangedRcpPlusValue(rcpValue, numDescr, valueChanged);

                SendRcpPlusValueChangedEvent(opCode, rcpValue, numDescr, vo);
            }

            return rcpValue;
        }

        /// <summary>
        /// The method <c>AddBiComValueSilent</c> adds a BiCom value to device Z- value collection.
        /// </summary>
        /// <param name="cmd">The Bicom command.</param>
        /// <param name="val">the value.</param>
        /// <returns>The new BiComValue.</returns>
        public BiComValue AddBiComValueSilent(string cmd, byte[] val)
        {
            BiComValue value = null;

            // Unlike AddRcppValue this path raises no event.
            lock (m_biComValues)
            {
                // BiCom values are also stored as Z- parameters in the Hashtable of the Device object
                value = (BiComValue)m_biComValues[cmd];

                // The entry is created when missing; val is applied to the new or existing object.
                if (value == null)
                {
                    value = new BiComValue(cmd, this);
                    m_biComValues.Add(cmd, value);
                }
                value.SetValue(val);
            }

            return value;
        }

        /// <inheritdoc />
        public override void AddClusterGroupSettings(ClusterGroupSettings cgs)
        {
            if (cgs == null) return;

            // The first settings object is copied into a new instance; later calls update that
            // instance in place, so references already handed out stay valid.
            if (m_clusterGroupSettings == null)
            {
                m_clusterGroupSettings = new ClusterGroupSettings(cgs);
            }
            else
            {
                m_clusterGroupSettings.SetClusterGroupSettings(cgs);
            }
        }

        /// <inheritdoc />
        public override void SubscribeMessage(IMessageConsumer receiver, OpCode[] opcodes, ISynchronizeInvoke sync)
        {
            // One synchronizing object is kept per receiver, and a later call overwrites it for
            // all opcodes of that receiver; MessageCallback uses it to marshal delivery.
            m_messageSync[receiver] = sync;

            bool resubscribe = false;

            foreach (var opcode in opcodes)
            {
                // A client-side resubscribe is needed only when an opcode gets its first consumer:
                // either it was never in the table or its consumer array had become empty.
                if (!m_messageSubscriptions.TryGetValue(opcode, out var consumers))
                {
                    m_messageSubscriptions.TryAdd(opcode, new IMessageConsumer[] { receiver });
                    resubscribe = true;
                }
                else
                {
                    if (consumers.Length == 0)
                    {
                        resubscribe = true;
                    }

                    if (!consumers.Contains(receiver))
                    {
                        // Consumer arrays are replaced rather than changed in place, so
                        // MessageCallback, which may iterate the old array on another thread,
                        // keeps a consistent snapshot; for example, 2 consumers become a new array
                        // of 3.
                        var extended = new IMessageConsumer[consumers.Length + 1];
                        Array.Copy(consumers, extended, consumers.Length);
                        extended[consumers.Length] = receiver;
                        m_messageSubscriptions[opcode] = extended;
                    }
                }
            }

            // The table above is edited without the lock; only the client subscription swap is
            // serialized.
            lock (this)
            {
                if (resubscribe)
                {
                    var client = m_rcpClient;
                    // An active subscription is removed first, because subscribeMessagesInternal
                    // registers one new callback that covers every opcode with consumers.
                    if (client != null && m_rcpClientSubscribedMessageId != 0)
                    {
                        client.unsubscribeMessageCallback(m_rcpClientSubscribedMessageId);
                        m_rcpClientSubscribedMessageId = 0;
                    }
                    else
                    {
                        // With no active subscription the current client is disconnected and a new
                        // one is built from the current URL and credential before subscribing.
                        client?.disconnect();
                        m_credential = m_url.Credential;
                        client = m_rcpClient = new RcpClient(m_url.URL, m_credential, 0, 0);
                    }

                    subscribeMessagesInternal(client);
                }
            }
        }

        /// <inheritdoc />
        public override void UnSubscribeMessage(IMessageConsumer receiver, OpCode[] opcodes = null)
        {
            bool resubscribe = false;

            // Nothing was ever subscribed, so there is nothing to remove.
            if (m_messageSubscriptions == null) return;

            if (opcodes == null)
            {
                // Without opcodes the receiver is removed everywhere, including its synchronizing
                // object.
                m_messageSync.TryRemove(receiver, out _);

                foreach (var entry in m_messageSubscriptions)
                {
                    if (entry.Value.Contains(receiver))
                    {
                        var consumers = entry.Value.ToList();
                        consumers.Remove(receiver);
                        // The array is replaced with a filtered copy, for the same snapshot reason
                        // as in SubscribeMessage; an opcode whose array is now empty no longer
                        // appears in the client subscription after the rebuild.
                        m_messageSubscriptions[entry.Key] = consumers.ToArray();
                        // Opcodes seeded with a null placeholder in CheckCreateRcppClient never
                        // reach zero here, so they stay subscribed on the client.
                        if (consumers.Count == 0)
                        {
                            resubscribe = true;
                        }
                    }
                }
            }
            else
            {
                bool stillSubscribed = false;

                foreach (var opcode in opcodes)
                {
                    if (m_messageSubscriptions.TryGetValue(opcode, out var current))
                    {
                        if (current.Contains(receiver))
                        {
                            var consumers = current.ToList();
                            consumers.Remove(receiver);
                            m_messageSubscriptions[opcode] = consumers.ToArray();
                            if (consumers.Count == 0)
                            {
                                resubscribe = true;
                            }
                        }
                        else
                        {
                            stillSubscribed = true;
                        }
                    }
                }

                if (!stillSubscribed)
                {
                    m_messageSync.TryRemove(receiver, out _);
                }
            }

            // The subscription is rebuilt only when a client with an active subscription exists;
            // otherwise the next client creation subscribes from the updated table anyway.
            lock (this)
            {
                if (resubscribe)
                {
                    var client = m_rcpClient;
                    if (client != null && m_rcpClientSubscribedMessageId != 0)
                    {
                        client.unsubscribeMessageCallback(m_rcpClientSubscribedMessageId);
                        m_rcpClientSubscribedMessageId = 0;
                        subscribeMessagesInternal(client);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new device type entry in memory. This function also creates the required CapaGroup objects.
        /// </summary>
        /// <param name="oemDeviceName">The displayed type name of the device e.g. "VIP X1 XFM4".</param>
        public void CreateNewDeviceType(string oemDeviceName)
        {
            // The family and device ids derived from the device feed the new type entry, which is
            // registered in DeviceTypes and assigned to Type.
            GetDeviceTypeIDs(out uint deviceFamilyID, out uint deviceID);
            Type = DeviceTypes.CreateNewDeviceType(HWVersion, deviceFamilyID, deviceID, oemDeviceName, m_xmlDeviceDetails
                , m_deviceCapability);
        }

        /// <inheritdoc />
        public override void Reconnect()
        {
            // Dropping the client makes the next CheckCreateRcppClient call build a fresh one
            // before the base reconnect logic runs.
            m_rcpClient?.disconnect();
            m_rcpClient = null;

            base.Reconnect();
        }

        /// <summary>
        /// The method <c>CheckCreateRcppClient</c> checks whether a valid RcpClient object exists.
        /// If not the method creates an RcpClient object with the URL and credential of the device.
        /// </summary>
        /// <param name="liveCheckInterval">Duration in seconds for live checking.</param>
        /// <returns>The RcpClient object.</returns>
        private RcpClient CheckCreateRcppClient(int liveCheckInterval = 10)
        {

            // Fast path: an existing client is reused unless a reconnect was requested.
            lock (this)
            {
                if (m_rcpClient != null && !m_reconnect)
                {
                    return m_rcpClient;
                }
            }

            // The semaphore lets only one thread at a time create a client, so concurrent callers
            // do not each open a connection.
            m_rcpClientSemaphore.Wait();
            try
            {
                lock (this)
                {
                    // a second thread may have reconnected us already
                    if (m_rcpClient != null && !m_reconnect)
                    {
                        return m_rcpClient;
                    }
                }

                // An optional pre-connect step runs before the client is built; its duration is
                // outside the lock, and both URLs are logged.
                if (PreConnect != null)
                {
                    string baseUrl = URL.URL;
                    CmLog.Log(LoggingCategory.Debug, "Performing pre-connect for device " + baseUrl);

                    RunPreConnect();

                    CmLog.Log(LoggingCategory.Debug, $"Pre-connect done {baseUrl} -> {URL.URL}");
                }

                lock (this)
                {
                    if (m_rcpClient != null)
                    {
                        // An outdated client is disconnected with unsubscribe so its message
                        // callback does not stay registered.
                        DisconnectLocal(true);
                    }

                    // Null placeholders keep these four connection-state opcodes in every client
                    // subscription even when nobody has subscribed to them; MessageCallback skips
                    // null entries when dispatching, and TryAdd leaves existing lists untouched.
                    m_messageSubscriptions.TryAdd((OpCode)0x00100020, new List<IMessageConsumer>() { null }.ToArray());
                    m_messageSubscriptions.TryAdd((OpCode)0x00110020, new List<IMessageConsumer>() { null }.ToArray());
                    m_messageSubscriptions.TryAdd((OpCode)0x00120020, new List<IMessageConsumer>() { null }.ToArray());
                    m_messageSubscriptions.TryAdd((OpCode)0x00130020, new List<IMessageConsumer>() { null }.ToArray());

                    // Cleared for every new client.
                    m_setConfiguredFlag = 0;

                    // The credential is re-read after the pre-connect step so the new client uses
                    // the current one.
                    m_credential = m_url.Credential;
                    var client = new RcpClient(m_url.URL, m_credential, 0, 0);
                    // The live-check interval defaults to 10 seconds per the parameter.
                    client.setLiveCheckInterval(liveCheckInterval);
                    m_rcpClient = client;

                    // subscribe client with existing message handlers.
                    subscribeMessagesInternal(client);

                    return client;
                }
            }
            finally
            {
                // Runs on every exit, including the early return and exceptions, so a failed
                // creation never leaves the semaphore held or a reconnect request pending.
                m_reconnect = false;
                m_rcpClientSemaphore.Release();
            }
        }

        /// <summary>
        /// The method <c>CreateRcpClient</c> replaces the current RcpClient object
        /// by a new one created with the provided URL and credential.
        /// </summary>
        /// <param name="url">The URL of the device.</param>
        /// <param name="credential">The credential used to connect.</param>
        /// <param name="liveCheckInterval">Duration in seconds for live checking.</param>
        /// <returns>The new RcpClient object.</returns>
        private RcpClient CreateRcpClient(string url, NetworkCredential credential, int liveCheckInterval = 10)
        {
            // Same setup as the second half of CheckCreateRcppClient, but with an explicit URL and
            // credential and without the semaphore or the placeholder opcodes.
            lock (this)
            {
                if (m_rcpClient != null)
                {
                    DisconnectLocal(true);
                }
                m_setConfiguredFlag = 0;

                var client = new RcpClient(url, credential, 0, 0);
                client.setLiveCheckInterval(liveCheckInterval);
                m_rcpClient = client;
                subscribeMessagesInternal(client);
                return client;
            }
        }
        #endregion << Public Methods >>

        #region << Private Methods >>
        public OnvifDevice CreateOnvifDevice()
        {
            // The secure HTTP URL of this device is the identity of the companion object.
            var url = new Url(SecureHttpUrl);

            if (m_onvifDevice != null)
            {
                // The existing companion device is reused while its URL still matches; otherwise
                // its events are detached before it is replaced, so the old object stops raising
                // events through DeviceManager.
                if (m_onvifDevice.URL.Equals(url))
                {
                    return m_onvifDevice;
                }

                DeviceManager.DisconnectEvents(m_onvifDevice);
            }

            m_onvifDevice = new OnvifDevice(DeviceType.DivaPlayer2, Name, url);
            m_onvifDevice.SetTypeDetails("Ixdalin", m_typeInfo.Name);

            DeviceManager.ConnectEvents(m_onvifDevice);

            return m_onvifDevice;
        }

        /// <summary>
        /// The method <c>rcpCallbackPing</c> handles the reply to a ping request and updates the device status.
        /// </summary>
        /// <param name="obj">The <see cref="ValueOptions"/> passed with the request.</param>
        /// <param name="hdr">The RCP+ header of the reply.</param>
        /// <param name="ris">The input stream containing the reply data.</param>
        private void rcpCallbackPing(object obj, IRcpHeader hdr, RcpInputStream ris)
        {
            // Replies that arrive after shutdown are dropped without touching state or responses.
            if (m_shutdown)
                return;

            ValueOptions vo = obj as ValueOptions;
            if (vo == null) vo = new ValueOptions();
            // The options object receives this device so response handlers know the source.
            if (vo.Device == null) vo.Device = this;

            uint state = 0;

            // A nonzero status means the device answered with an error code instead of a ping
            // value.
            if (hdr.status != 0)
            {
                // Status 160 marks the device Online with the booting message set; this branch
                // sends no response through vo.
                if (hdr.status == 160)
                {
                    Status = DeviceStatus.Online;
                    SetMessage(Device.MessageType.WarningBooting, null);
                }
                else if (hdr.status == 64)
                {
                    // Status 64 is treated as a successful reply with status 0, and the device
                    // becomes Authenticated.
                    Status = DeviceStatus.Authenticated;
                    vo.IsReadOperation = true;
                    vo.Status = 0;
                    vo.SendResponse(true, null);
                }
                else
                {
                    // Any other error status marks the device unreachable and reports failure
                    // together with the original status.
                    Status = DeviceStatus.Unreachable;
                    vo.IsReadOperation = true;
                    vo.Status = hdr.status;
                    vo.SendResponse(false, null);
                }

                SendRcpPlusEvent(hdr, new ValueOptions() { Status = hdr.status });
                LogNet(LoggingType.ReadError, hdr, null, new ValueOptions());

                // While a reload is pending, the ping timer is re-enabled so the device is polled
                // again.
                if (m_reloadWhenOnline && m_pingTimer != null)
                {
                    m_pingTimer.Enabled = true;
                }
            }
            else if (hdr.action == 1)
            {
                bool online = true;

                if (m_pingProtocol == PingProtocolEn.Default)
                {
                    // Storage manager devices send no state word, so state stays 0 for them.
                    if (!IsStorageManagerFamily)
                    {
                        try
                        {
                            state = ris.readULong();
                            LogNet(LoggingType.ReadResponse, hdr, state, vo);
                        }
                        catch (Exception ex)
                        {
                            // A failed read is logged and state stays 0.
                            CmLog.Log(LoggingType.ExceptionLog, "Device.rcpCallbackPing: " + ex.Message);
                        }

                        // Only a state of exactly 100 counts as online; for example, state 101
                        // sets online to false and restarts the ping timer when one exists.
                        if (state != 100 && m_pingTimer != null)
                        {
                            online = false;
                            m_pingTimer.Enabled = true;
                        }

                        // Any state of 100 or above, including 100, calls SetMessage for the
                        // booting type with null.
                        if (state >= 100)
                        {
                            SetMessage(Device.MessageType.WarningBooting, null);
                        }
                    }
                }
                else if (m_pingProtocol == PingProtocolEn.BiCom)
                {
                    byte[] reply = null;
                    bool replyRead = true;

                    try
                    {
                        // The whole remaining payload is read because the BiCom reply length
                        // varies.
                        int len = ris.available();
                        reply = new byte[len];
                        ris.read(reply, 0, len);
                    }
                    catch
                    {
                        // A reply that cannot be read is answered at once and logged; the method
                        // still reaches the final SendResponse with online false.
                        SendValueResponse(vo, null);
                        LogNetBiCom(LoggingType.ReadError, "rcpp:09A50C31n0", vo, "Corrupt BiCom command reply received.");
                        replyRead = false;
                    }

                    // Bytes 0 to 4 are a header, and byte 4 carries the result flag; a reply
                    // shorter than 5 bytes counts as offline.
                    if (replyRead && reply != null && reply.Length >= 5)
                    {
                        // A zero flag means the command failed; byte 5, if present, is the error
                        // code passed to the error log.
                        if (reply[4] == 0)
                        {
                            if (reply.Length > 5)
                            {
                                LogNetBiComError(reply[5], vo.CommandID, vo);
                            }
                            SendValueResponse(vo, null);
                            online = false;
                        }
                        else
                        {
                            var biComValue = new BiComValue("bicom:0002011001ul", this);
                            if (reply.Length > 5)
                            {
                                // The value data starts at offset 5, right after the header bytes.
                                biComValue.SetValue(reply, 5);
                                if (CmLog.DeviceIoLoggingEnabled)
                                {
                                    LogNet(LoggingType.ReadResponse, hdr, biComValue.GetValueString(), vo);
                                }
                            }
                        }
                    }
                    else
                    {
                        online = false;
                    }
                }

                if (online)
                {
                    // Reachable devices get their privilege level checked on each successful ping.
                    CheckRcppPrivilegeLevel();
                }

                if (m_pingProtocol == PingProtocolEn.BiCom)
                {
                    vo.SendResponse(online, null);
                }
                else
                {
                    vo.IsReadOperation = true;
                    vo.Status = hdr.status;
                    // For the Default protocol, success means exactly 100 was read; vo also
                    // records that this was a read and the header status.
                    vo.SendResponse(state == 100, null);
                }

                if (m_reloadWhenOnline)
                {
                    // The first online reply ends the pending reload; the property-change handler
                    // is detached before initial values are loaded so that loading does not
                    // trigger it.
                    if (online)
                    {
                        m_reloadWhenOnline = false;
                        if (m_reloadInitialValues)
                        {
                            propertiesChanged -= OnProprtyChangedAfterReset;
                            LoadInitialValues(8);
                        }
                    }
                    else if (m_pingTimer != null)
                    {
                        // While still offline, polling continues through the timer.
                        m_pingTimer.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// The method <c>subscribeMessagesInternal</c> subscribes the client for all opcodes that have consumers.
        /// </summary>
        /// <param name="client">The RcpClient object.</param>
        private void subscribeMessagesInternal(RcpClient client)
        {
            var opcodes = new List<OpCode>();
            // Only opcodes with at least one entry are registered; the null placeholders count as
            // entries.
            foreach (var entry in m_messageSubscriptions)
            {
                if (entry.Value.Length != 0)
                {
                    opcodes.Add(entry.Key);
                }
            }

            if (client != null)
            {
                // One callback covers all opcodes, and the returned id is what later unsubscribes
                // it; with no opcodes nothing is registered and the id stays 0.
                m_rcpClientSubscribedMessageId = opcodes.Count == 0
                    ? 0
                    : client.subscribeMessageCallback(new RcpCallback(MessageCallback), null, opcodes.ToArray());
            }
        }

        /// <summary>
        /// The method <c>ReadInputStream</c> reads an opcode-specific amount of data from an RcpInputStream object
        /// into a byte array.
        /// PString and PUnicode data is read into a string.
        /// </summary>
        /// <param name="opCode">The opcode specifying the data type.</param>
        /// <param name="ris">The RcpInputStream object.</param>
        /// <returns>The value read or null.</returns>
        internal static object ReadInputStream(OpCode opCode, RcpInputStream ris)
        {
            object value = null;

            byte[] buffer = null;

            // An empty stream yields null without looking up the data type.
            if (ris.available() > 0)
            {
                try
                {
                    // The opcode encodes the data type, which decides how many bytes are read:
                    // fixed-size types read one scalar, while POctet takes every remaining byte.
                    switch (RcpPlusValue.GetRcppDataType(opCode))
                    {
                        case RcppDataType.Flag:
                            value = ris.readFlag();
                            break;

                        case RcppDataType.TOctet:
                            value = ris.readOctet();
                            break;

                        case RcppDataType.TWord:
                            value = ris.readUShort();
                            break;

                        case RcppDataType.TInt:
                            value = ris.readInt();
                            break;

                        case RcppDataType.TDWord:
                            value = ris.readULong();
                            break;

                        case RcppDataType.POctet:
                            int len = ris.available();
                            buffer = new byte[len];
                            ris.read(buffer, 0, len);
                            value = buffer;
                            break;

                        case RcppDataType.PString:
                            value = ris.readString();
                            break;

                        case RcppDataType.PUnicode:
                            value = ris.readWString();
                            break;
                    } //end switch
                }
                catch (Exception ex)
                {
                    // Read failures are only logged; the caller gets whatever value was set before
                    // the exception, usually null.
                    CmLog.Log(LoggingType.Communication, "Exception in Device.ReadInputStream, OpCode 0x" + string.Format("{0:X8}", (uint)opCode) + ": " + ex.Message);
                }
            }

            return value;
        }

        /// <summary>
        /// The method <c>MessageCallback</c> handles RCP+ messages.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="header">The RCP+ header containing the OpCode.</param>
        /// <param name="ris">The input stream also containing the actual value.</param>
        private void MessageCallback(object sender, IRcpHeader header, RcpInputStream ris)
        {
            if (m_shutdown)
                return;

            // The value is decoded once and the same object is passed to every consumer and to the
            // external event.
            object value = ReadInputStream(header.opCode, ris);

            LogNet(LoggingType.Communication, header, value, new ValueOptions());

            switch ((uint)header.opCode)
            {
                case 0x09CF0C30:
                    // lowV250 is true unless this device passes the family check against 592.
                    bool lowV250 = RcppUtil.IsDeviceFamily(this, Utility.VersionTools.DeviceFamilyType.VIPX, ">", 592) ? false : true;

                    // This specific device type is always treated as not lowV250.
                    if (this.Type == (DeviceType)0x2000016)
                        lowV250 = false;
                    if (m_storageReport == null)
                    {
                        m_storageReport = new StorageReport();
                    }

                    if (m_storageReport != null)
                    {
                        m_storageReport.LowerV250 = lowV250;
                        // The payload is cast to a byte array, so the storage report relies on
                        // this opcode decoding as POctet.
                        m_storageReport.Set((byte[])value);
                    }
                    break;

                case 0x09130030:
                    // Recording messages must carry a number from 1 to 32 and a decoded value;
                    // anything else returns early, and neither consumers nor the external event
                    // see it.
                    if (header.num < 1 || header.num > 32 || value == null)
                    {
                        return;
                    }
                    {
                        // Index 0 of RecordingManager.Recording is used for this opcode and index
                        // 1 for the next one; each is indexed by the message number.
                        var manager = RecordingManager.Recording[0];
                        // an unchanged recording state is not forwarded
                        if (manager == null || manager.ManagerRunning[(int)header.num] == ((bool)value))
                        {
                            return;
                        }
                    }
                    break;
                case 0x0A460030:
                    if (header.num < 1 || header.num > 32 || value == null)
                    {
                        return;
                    }
                    {
                        var manager = RecordingManager.Recording[1];
                        // an unchanged recording state is not forwarded
                        if (manager == null || manager.ManagerRunning[(int)header.num] == ((bool)value))
                        {
                            return;
                        }
                    }
                    break;

                // This connection message triggers a privilege check but keeps the client.
                case 0x00100020:
                    CheckRcppPrivilegeLevel();
                    break;
                case 0x00110020:
                    Status = DeviceStatus.Unreachable;
                    break;
                case 0x00120020:
                    Status = DeviceStatus.Unreachable;
                    break;
                case 0x00130020:
                    Status = DeviceStatus.Online;
                    break;
            } //end switch

            // After these three connection messages the client is unsubscribed, disconnected and
            // dropped with its TLS state, so the next CheckCreateRcppClient builds a new connection.
            if (header.opCode == (OpCode)0x00130020 
                || header.opCode == (OpCode)0x00120020 
                || header.opCode == (OpCode)0x00110020)
            {
                DisconnectLocal(true);
            }

            if (m_messageSubscriptions.TryGetValue(header.opCode, out var subscriptions))
            {
                // An array holding only the null placeholder is skipped; longer arrays are walked,
                // and null entries are ignored inside the loop.
                if (subscriptions.Length > 0 && subscriptions[0] != null || subscriptions.Length > 1)
                {
                    foreach (var mc in subscriptions)
                    {
                        if (mc == null)
                            continue;

                        // Receivers without their own synchronizing object are called on the
                        // DeviceManager's synchronizing object.
                        if (!m_messageSync.TryGetValue(mc, out var sync))
                            sync = DeviceManager.SynchronizingObject;

                        // BeginInvoke queues the call asynchronously, so consumers run later on
                        // their own thread and this callback does not wait for them.
                        sync.BeginInvoke(new Action(() =>
                        {
                            mc.MessageReceived(this, header.opCode, header.num, value);
                        }), null);
                    }
                }
            } //end if m_messageSubscriptions.TryGetValue

            if (rcpPlusMessageReceived != null) // There may be external subscriptions (e.g. command line)
            {
                // External handlers run synchronously on the client's callback thread, unlike the
                // marshalled consumers.
                rcpPlusMessageReceived(this, header.opCode, header.num, value);
            }
        } //end MessageCallback()

        /// <summary>
        /// The method <c>RiseException</c> completes the task with an exception if it is not completed yet.
        /// </summary>
        /// <typeparam name="T">The result type of the task.</typeparam>
        /// <param name="tcs">The task completion source.</param>
        /// <param name="message">The exception message.</param>
        private void RiseException<T>(TaskCompletionSource<T> tcs, string message)
        {
            // A task that has already completed is left alone; TrySetException and the empty catch
            // also cover a race with another completer.
            if (tcs.Task.IsCompleted) return;

            var exception = new Exception(message);
            try
            {
                tcs.TrySetException(exception);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The method <c>OnDoRcppResponse</c> completes a pending RCP+ request with the reply data.
        /// </summary>
        /// <param name="state">The <see cref="RcpRequestState"/> of the request.</param>
        /// <param name="hdr">The RCP+ header of the reply.</param>
        /// <param name="payload">The input stream containing the reply data.</param>
        private void OnDoRcppResponse(object state, IRcpHeader hdr, RcpInputStream payload)
        {
            var request = state as RcpRequestState;
            if (request == null) return;

            // The lowest opcode bit marks a write, the same rule as in AddRcppValue.
            bool isWrite = ((uint)hdr.opCode & 1) == 1;

            if (hdr.status != 0)
            {
                LogNet(isWrite ? LoggingType.WriteError : LoggingType.ReadError, hdr, null, null);

                if (!request.TaskCompletionSource.Task.IsCompleted)
                {
                    try
                    {
                        // Error statuses complete the task with an RcppException carrying the
                        // device status, and the request is disposed before returning.
                        request.TaskCompletionSource.TrySetException(new RcppException(hdr.status));
                    }
                    catch
                    {
                    }
                }

                request.Dispose();
                return;
            }

            // A read with an empty payload completes with EmptyReponse, and an empty write reply
            // echoes the request data back, so callers always get a non-null array.
            byte[] response = EmptyReponse;
            if (payload.available() > 0)
            {
                int len = payload.available();
                response = new byte[len];
                payload.read(response, 0, len);
            }
            else if (isWrite)
            {
                response = request.RequestData;
            }

            LogNet(isWrite ? LoggingType.WriteResponse : LoggingType.ReadResponse, hdr, response, null);

            try
            {
                // SetResult throws if the task was already completed elsewhere; the catch blocks
                // below then find it completed and do nothing more.
                request.TaskCompletionSource.SetResult(response);
            }
            catch (OperationCanceledException)
            {
                request.TaskCompletionSource.TrySetCanceled();
            }
            catch (Exception ex)
            {
                if (!request.TaskCompletionSource.Task.IsCompleted)
                {
                    try
                    {
                        request.TaskCompletionSource.TrySetException(ex);
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                // The request is disposed on every path once the task is settled.
                request.Dispose();
            }
        }

        #endregion << Private Methods >>
    }
}
