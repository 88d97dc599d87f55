/*
 * Handles the RCP+ connection side of a device. A ping callback reads the device's answer to set
 * Status, show booting warnings and decide whether the ping timer runs again. Per-opcode message
 * subscriptions are kept in m_messageSubscriptions and m_messageSync and mirrored into a single
 * callback registration on the shared m_rcpClient, whose id is kept in
 * m_rcpClientSubscribedMessageId. That registration is rebuilt from the whole opcode set when an
 * opcode gains its first receiver or loses its last one. Raw requests are sent asynchronously and
 * completed through a TaskCompletionSource in OnDoRcppResponse. The file also opens an RTSP tunnel
 * over a WebSocket and routes string-addressed writes to the opcode overload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.WebSockets;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.ConfigManager.WebAppsHost.Exceptions;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// General RCPP device class
    /// </summary>
    public partial class RcppDevice : Device
    {
        // one RTSP tunnel at a time sets and restores the process-wide certificate callback
        private static readonly SemaphoreSlim s_certificateCallbackLock = new SemaphoreSlim(1, 1);

        #region Ping stuff

        /// <summary>
        /// Handles the answer to a ping request. obj is the ValueOptions given with the request;
        /// for anything else, a fresh ValueOptions bound to this device is used so that a reply can
        /// still be sent. A non-Ok status sets the device state directly. A Read answer is parsed
        /// according to the ping protocol in use, which decides whether the device counts as fully
        /// up (pingCallbackDone) or whether the ping timer must run again.
        /// </summary>
        private void rcpCallbackPing(object obj, RcpHeader hdr, RcpInputStream ris)
        {
            // After shutdown, answers are dropped, so a device being torn down gets no status
            // change and no response.
            if (m_shutdown)
                return;
            ValueOptions vos = null;
            if (obj != null)
            {
                // A foreign object type makes the cast throw; the empty catch leaves vos null, and
                // the fallback below takes over.
                try
                {
                    vos = (ValueOptions)obj;
                }
                catch { }
            }
            if (vos == null)
                vos = new ValueOptions();
            if (vos.Device == null)
                vos.Device = this;
            // val stays 0 unless an RCPP read sets it. The RCPP success flag sent to the caller is
            // val == 100.
            uint val = 0;
            if (hdr.status != (ushort)RcppStatus.Ok)
            {
                // A booting device is counted as Online and gets a warning message, but this
                // branch sends no response to the caller.
                if (hdr.status == (ushort)RcppStatus.Booting)
                {
                    this.Status = DeviceStatus.Online;
                    SetMessage(MessageType.WarningBooting);
                }
                else if (hdr.status == (ushort)RcppStatus.Unauthorized)
                {   // this is the only case where we are "connected"
                    // An Unauthorized answer still shows that the device replied. The device is
                    // therefore marked Authenticated, and the caller gets an Ok, successful read
                    // response.
                    this.Status = DeviceStatus.Authenticated;
                    if(vos != null)
                    {
                        vos.IsReadOperation = true;
                        vos.Status = (ushort)RcppStatus.Ok;
                        vos.SendResponse(true);
                    }
                }
                else
                {
                    // Any other error status marks the device Unreachable and passes the raw
                    // status on to the caller with a failed response.
                    this.Status = DeviceStatus.Unreachable;
                    if (vos != null)
                    {
                        vos.IsReadOperation = true;
                        vos.Status = hdr.status;
                        vos.SendResponse(val == 100);
                    }
                }
                // Every error status is also published as an RCP+ event and logged, whichever
                // branch above ran.
                SendRcpPlusEvent(hdr, new ValueOptions { Status = hdr.status });
                LogNet(LoggingType.Errors, hdr, null, new ValueOptions());      // log anyway (status != 0)
                // try again, if we don't get an answer and if m_reloadWhenOnline is set
                if (m_reloadWhenOnline && m_pingTimer != null)
                {
                    // The timer is re-armed only while waiting for the device to come online after
                    // a reset. Otherwise an error status ends the polling.
                    m_pingTimer.Enabled = true;
                }
            }
            else if (hdr.action == (int)RcppAction.Read)
            {
                // This flag is cleared when the answer shows the device is not ready. That re-arms
                // the timer and skips both the privilege check and the initial-value reload below.
                bool pingCallbackDone = true;
                // Only RCPP pings of devices outside the storage manager family parse a value. For
                // the storage manager family, val stays 0 and pingCallbackDone stays true.
                if (m_pingProtocol == PingProtocolEn.Rcpp)
                {
                    if (IsStorageManagerFamily == false)
                    {
                        try
                        {
                            val = ris.readULong();
                            LogNet(LoggingType.Info, hdr, val, vos);
                        }
                        catch (Exception ex)
                        {
                            CmLog.Log(LoggingType.Exceptions, "Device.rcpCallbackPing: " + ex.Message);
                        }
                        // try again, if we didn't get a usable answer (== 100)
                        if (val != 100)
                        {
                            // A retry needs a timer. Without one, the answer counts as done even
                            // when val is not 100.
                            if (m_pingTimer != null)
                            {
                                pingCallbackDone = false;
                                m_pingTimer.Enabled = true;
                            }
                        }
                        // Example values: 50 re-arms the timer with no warning; 100 leaves the
                        // timer off but shows the booting warning; 120 re-arms the timer and also
                        // shows the warning.
                        if (val >= 100)
                        {
                            // Device is still booting but will then be online
                            SetMessage(MessageType.WarningBooting);
                        }
                    }
                }
                else if (m_pingProtocol == PingProtocolEn.BiCom)
                {
                    // hdr.status == 0, but number of bytes send is invalid: BiCom protocol throws back the code on error
                    byte[] data = null;
                    // A failed read sends an empty response and logs a corrupt reply. That case,
                    // and a reply shorter than five bytes, both go to the else branch, where
                    // pingCallbackDone is cleared.
                    bool tryAgain = true;
                    try
                    {
                        int avail = ris.available();
                        data = new byte[avail];
                        ris.read(data, 0, avail);
                    }
                    catch (Exception)
                    {
                        SendValueResponse(vos, null);
                        LogNetBiCom(LoggingType.Errors, "rcpp:09A50C31n0", vos, "Corrupt BiCom command reply received.");
                        tryAgain = false;
                    }
                    if (tryAgain && data !=null && data.Length >= 5)
                    {
                        // If byte 4 equals the master processor id, the reply is an error reply.
                        // Its byte 5, when present, is logged as the error code, and the ping
                        // counts as not done. Replies from any other processor count as done.
                        if (data[4] == (byte)BiCom.ProcessorID.Master)
                        {
                            if (data.Length > 5)
                                LogNetBiComError(data[5], vos.CommandID, vos);
                            SendValueResponse(vos, null);
                            pingCallbackDone = false;
                        }
                        else if (data.Length >= 5)
                        {
                            // The bytes from offset 5 are loaded into a BiComValue only for the
                            // I/O log; nothing is stored on the device.
                            BiComValue rcve = new BiComValue("bicom:0002011001ul", this);
                            if (rcve != null && data.Length > 5)
                            {
                                rcve.SetValue(data, 5);
                                if (CmLog.DeviceIoLoggingEnabled)
                                    LogNet(LoggingType.Info, hdr, rcve.GetValueString(), vos);
                            }
                        }
                    }
                    else
                    {
                        pingCallbackDone = false;
                    }
                }
                // Only a complete answer leads to the RCPP privilege level check.
                if (pingCallbackDone)
                {
                    CheckRcppPrivilegeLevel();
                }
                if (vos != null)
                {
                    // BiCom answers report pingCallbackDone to the caller. RCPP answers report val
                    // == 100 as a read result with the header status.
                    if (m_pingProtocol == PingProtocolEn.BiCom)
                        vos.SendResponse(pingCallbackDone);
                    else
                    {
                        vos.IsReadOperation = true;
                        vos.Status = hdr.status;
                        vos.SendResponse(val == 100);
                    }
                }
                // At start try only until valid value is returned, then stop automatic ping unless manually initiated
                if (m_reloadWhenOnline)
                {   // found online: switch timer off and reload parameters if so configured
                    // A complete answer ends the post-reset wait. With m_reloadInitialValues set,
                    // OnProprtyChangedAfterReset is detached and all initial values are reloaded
                    // in one go.
                    if (pingCallbackDone)
                    {
                        m_reloadWhenOnline = false;
                        if (m_reloadInitialValues)
                        {
                            this.propertiesChanged -= OnProprtyChangedAfterReset;
                            //Reload initial values only when every value is changed./ Not partially
                            LoadInitialValues((int)InitialValuesConfiguration.ResetRequired);
                        }
                    }
                    else if (m_pingTimer != null)
                    {
                        // An answer that is not done keeps the wait going by re-arming the timer.
                        m_pingTimer.Enabled = true;
                    }
                }
            }
        }
        #endregion

        #region Methods for setting/removing message subscriptions

        /// <summary>
        /// Subscribes the specified opcodes
        /// </summary>
        /// <param name="receiver">Instance receiving the messages</param>
        /// <param name="opcodes">Opcodes to messages to be received</param>
        /// <param name="sync">Optional - call BeginInvoke to receiver's sync object to pass message to receiver's thread explicitly</param>
        public override void SubscribeMessage(IMessageConsumer receiver, OpCode[] opcodes, ISynchronizeInvoke sync)
        {
            // The sync object is stored per receiver, replacing any earlier one; MessageCallback
            // uses it to marshal delivery. dirty is set only when an opcode is new or its receiver
            // array was empty. A receiver joining an opcode that already has receivers leaves the
            // client registration as it is.
            m_messageSync[receiver] = sync;
            bool dirty = false;
            foreach (OpCode opc in opcodes)
            {
                IMessageConsumer[] existing = null;
                if (!m_messageSubscriptions.TryGetValue(opc, out existing))
                {
                    m_messageSubscriptions.TryAdd(opc, new[] { receiver });
                    dirty = true;
                }
                else
                {
                    if (existing.Length == 0)
                        dirty = true;
                    if (!existing.Contains(receiver))
                    {   // add instance to subscription
                        // A new array is built and swapped in instead of changing the old one, so
                        // a loop already running over the old array is not affected.
                        IMessageConsumer[] subscriptions = new IMessageConsumer[existing.Length + 1];
                        Array.Copy(existing, subscriptions, existing.Length);
                        subscriptions[existing.Length] = receiver;
                        m_messageSubscriptions[opc] = subscriptions;
                    }
                }
            }
            // If a registration is live, its id is released and the full set is registered again
            // on the same client. If there is no client, or the client has id 0, any existing
            // client is disconnected and a new one is built from the current URL and credential
            // before registering.
            lock (this)
            {
                if (dirty)
                {
                    var client = m_rcpClient;
                    if (client != null && m_rcpClientSubscribedMessageId != 0)
                    {   // unsubscribe, we'll subscribe again anyway
                        client.unsubscribeMessageCallback(m_rcpClientSubscribedMessageId);
                        m_rcpClientSubscribedMessageId = 0; // unsubscribed
                    }
                    else
                    {   // (re)establish connection
                        client?.disconnect();
                        m_credential = m_url.Credential;
                        client = m_rcpClient = new Britetec.RcpPlus.RcpClient(m_url.URL, m_credential);
                    }

                    subscribeMessagesInternal(client);
                }
            }
        }

        /// <summary>
        /// Unsubscribes for specified opcodes or all
        /// </summary>
        /// <param name="receiver">Receiver</param>
        /// <param name="opcodes">Opcodes to unsubscribe or null for complete unsubscription</param>
        public override void UnSubscribeMessage(IMessageConsumer receiver, OpCode[] opcodes = null)
        {
            // dirty is set only when an opcode loses its last receiver, since only then does the
            // registered opcode set change.
            bool dirty = false;
            if (m_messageSubscriptions == null) return;

            // A null opcode list removes the receiver from every opcode and also drops its sync
            // entry.
            if (opcodes == null)
            {   // unsubscribe from all the slots
                ISynchronizeInvoke dummy;
                m_messageSync.TryRemove(receiver, out dummy);
                foreach (KeyValuePair<OpCode, IMessageConsumer[]> kvp in m_messageSubscriptions)
                {
                    if (kvp.Value.Contains(receiver))
                    {
                        List<IMessageConsumer> subscriptions = kvp.Value.ToList();
                        subscriptions.Remove(receiver);
                        m_messageSubscriptions[kvp.Key] = subscriptions.ToArray();
                        if (subscriptions.Count == 0)
                            dirty = true;
                    }
                }
            }
            else
            {
                // The receiver's sync entry is removed unless at least one listed opcode was found
                // without this receiver among its receivers.
                bool hasOpcodes = false;
                foreach (OpCode opc in opcodes)
                {
                    IMessageConsumer[] receivers = null;
                    if (m_messageSubscriptions.TryGetValue(opc, out receivers))
                    {
                        if (receivers.Contains(receiver))
                        {
                            List<IMessageConsumer> subscriptions = receivers.ToList();
                            subscriptions.Remove(receiver);
                            m_messageSubscriptions[opc] = subscriptions.ToArray();
                            if (subscriptions.Count == 0)
                                dirty = true;
                        }
                        else
                            hasOpcodes = true;
                    }
                }
                if (hasOpcodes == false)
                {
                    ISynchronizeInvoke dummy;
                    m_messageSync.TryRemove(receiver, out dummy);
                }
            }
            // The set is rebuilt only over a live registration. With id 0 nothing is sent, and the
            // reduced set takes effect at the next registration.
            lock (this)
            {
                if (dirty)
                {
                    var client = m_rcpClient;
                    if (client != null && m_rcpClientSubscribedMessageId != 0)
                    {   // unsubscribe, we'll subscribe again
                        client.unsubscribeMessageCallback(m_rcpClientSubscribedMessageId);
                        m_rcpClientSubscribedMessageId = 0; // unsubscribed
                        // resubscribe
                        subscribeMessagesInternal(client);
                    }
                }
            }
        }

        /// <summary>
        /// Collects every opcode that has at least one entry, including the null placeholders from
        /// CheckCreateRcppClient, and registers them all under MessageCallback. An empty set stores
        /// id 0, which the subscribe paths read as "nothing registered".
        /// </summary>
        private void subscribeMessagesInternal(RcpClient client)
        {
            List<OpCode> subs = new List<OpCode>();
            foreach (KeyValuePair<OpCode, IMessageConsumer[]> kvp in m_messageSubscriptions)
                if (kvp.Value.Length != 0)
                    subs.Add(kvp.Key);
            if (client != null)
            {
                m_rcpClientSubscribedMessageId = subs.Count == 0 ? 0 : client.subscribeMessageCallback(MessageCallback, null, subs.ToArray());
            }
        }

        /// <summary>
        /// Reads a message payload using the data type derived from the opcode. An empty payload or
        /// an unhandled type returns null, and read exceptions are logged and also give null. For
        /// example, a TWord opcode returns a boxed ushort, and POctet returns all remaining bytes.
        /// </summary>
        internal static object ReadInputStream(OpCode opCode, RcpInputStream ris)
        {
            object val = null;
            byte[] data = null;
            if (ris.available() > 0)
            {
                try
                {
                    switch (RcpPlusValue.GetRcppDataType(opCode))
                    {
                        case RcppDataType.Flag:
                            val = ris.readFlag();
                            break;
                        case RcppDataType.TOctet:
                            val = ris.readOctet();
                            break;
                        case RcppDataType.TWord:
                            val = ris.readUShort();
                            break;
                        case RcppDataType.TInt:
                            val = ris.readInt();
                            break;
                        case RcppDataType.TDWord:
                            val = ris.readULong();
                            break;
                        case RcppDataType.POctet:
                            int avail = ris.available();
                            data = new byte[avail];
                            ris.read(data, 0, avail);
                            val = data;
                            break;
                        case RcppDataType.PString:
                            val = ris.readString();
                            break;
                        case RcppDataType.PUnicode:
                            val = ris.readWString();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingType.Messages, "Exception in Device.ReadInputStream, OpCode 0x" + string.Format("{0:X8}", (uint)opCode) + ": " + ex.Message);
                }
            }
            return val;
        }

        /// <summary>
        /// Common callback method for the messages subscribed by opcode
        /// </summary>
        /// <param name="sender">Rcp client object</param>
        /// <param name="header">Rcpp response message</param>
        /// <param name="ris">Input stream or original messages</param>
        private void MessageCallback(object sender, RcpHeader header, RcpInputStream ris)
        {
            if (m_shutdown)
                return;
            // The payload is decoded once and shared by the switch, the subscribers and the event.
            object val = ReadInputStream(header.opCode, ris);
            LogNet(LoggingType.Messages, header, val, new ValueOptions());

            switch (header.opCode)
            {
                case OpCode.StorageLevelReport:
                    // The storage report is created on first use. Its LowerV250 flag is cleared
                    // for device families above the compared version and always for VIP_21, and it
                    // is then fed the raw payload bytes.
                    bool isNewVimaPackage = RcppUtil.IsDeviceFamily(this, VersionTools.DeviceFamilyType.VIPX, ">", 592);
                    if (Type == DeviceTypes.VIP_21)
                        isNewVimaPackage = true;
                    if (m_storageReport == null)
                        m_storageReport = new Britetec.VidosLite.ConfigManager.RcppTools.StorageReport();
                    if (m_storageReport != null)
                    {
                        m_storageReport.LowerV250 = !isNewVimaPackage;
                        m_storageReport.Set((byte[])val);
                    }
                    break;
                case OpCode.StorageStatusRec:
                    // Instance numbers outside 1 to 32, a missing value, a missing manager or an
                    // unchanged running state all return early, so no subscriber and no event sees
                    // the message.
                    if (header.num < 1 || header.num > 32 || val == null)
                        return;
                    if (RecordingManager.Recording[0] == null || RecordingManager.Recording[0].ManagerRunning[header.num] == (bool)val)
                        return;  // nothing to do
                    break;
                case OpCode.StoragePlbStatus:
                    if (header.num < 1 || header.num > 32 || val == null)
                        return;
                    // Same filter as above, checked against the second recording manager entry.
                    if (RecordingManager.Recording[1] == null || RecordingManager.Recording[1].ManagerRunning[header.num] == (bool)val)
                        return; // nothing to do
                    break;
                case OpCode.ConnectionEstablished:
                    // A new connection triggers the privilege level check again.
                    CheckRcppPrivilegeLevel();
                    break;
                case OpCode.ConnectionLost:
                    this.Status = DeviceStatus.Unreachable;
                    break;
                case OpCode.RebootRequired:
                    this.Status = DeviceStatus.Unreachable;
                    break;
                case OpCode.ConnectionSerialNumber:
                    // This is sent when device takes or hands over the connection
                    this.Status = DeviceStatus.Online;  // trigger this again so the connection is updated; needed when only the reason for lost connection was removed
                    break;
            }

            // After the status is set, these three pseudo-messages drop the client together with
            // its callback registration.
            if (header.opCode == OpCode.ConnectionLost || header.opCode == OpCode.ConnectionSerialNumber ||
                header.opCode == OpCode.RebootRequired)
            {   // tell VDP to drop this client: unsubscribed and disconnected
                DisconnectLocal(true);
            }
            IMessageConsumer[] subscribers;
            if (m_messageSubscriptions.TryGetValue(header.opCode, out subscribers))
            {
                // Skips an array that is empty or holds only the single null placeholder added for
                // pseudo-messages.
                if (subscribers.Length != 0 && subscribers[0] != null || subscribers.Length > 1)
                    foreach (IMessageConsumer mc in subscribers)
                    {
                        if (mc == null)
                            continue;
                        ISynchronizeInvoke sync;
                        // Receivers without their own sync object fall back to
                        // DeviceManager.SynchronizingObject. BeginInvoke queues delivery, so this
                        // callback thread does not wait for receivers.
                        if (!m_messageSync.TryGetValue(mc, out sync))
                            sync = DeviceManager.SynchronizingObject;
                        sync.BeginInvoke(new Action(() =>
                        {
                            mc.MessageReceived(this, header.opCode, header.num, val);
                        }), null);
                    }
            }
            // The event handlers run synchronously on the callback thread, after the subscriber
            // deliveries have been queued.
            if (rcpPlusMessageReceived != null)
            {
                rcpPlusMessageReceived(this, header.opCode, header.num, val);
            }
        }

        #endregion

        /// <summary>
        /// Drops the client without first releasing the callback registration.
        /// DisconnectLocal(true) also releases it and zeroes its id.
        /// </summary>
        public override void Disconnect()
        {
            DisconnectLocal(false);
        }

        protected void DisconnectLocal(bool unsubscribe)
        {
            // TLS and TrustLevel are reset on every call, even when there is no client.
            lock (m_rcpClientLock)
            {
                if (m_rcpClient != null)
                {
                    if (unsubscribe)
                    {
                        if (m_rcpClientSubscribedMessageId != 0)
                        {

                            // The id is zeroed before the unsubscribe call, so other code that
                            // checks it sees no live registration.
                            var id = m_rcpClientSubscribedMessageId;
                            m_rcpClientSubscribedMessageId = 0;

                            m_rcpClient?.unsubscribeMessageCallback(id);

                        }
                    }
                    m_rcpClient?.disconnect();
                    m_rcpClient = null;
                }
            }
            TLS.Clear();
            TrustLevel = CMSecurity.TrustLevel.Unknown;
        }

        /// <summary>
        /// Checks, if value exists and creates, if missing ...
        /// </summary>
        /// <param name="opCode">Value's OpCode</param>
        /// <param name="numDescr">Instance nummer</param>
        /// <param name="val">Value</param>
        /// <param name="vo">Client object to be handed over for message forwarding ...</param>
        /// <param name="generateEvent">true, if an event should be generated</param>
        /// <returns>Value object</returns>
        public RcpPlusValue AddRcppValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo = null, bool generateEvent = true)
        {
            // The default options infer the direction from the opcode's low bit: even opcodes are
            // reads and odd opcodes are writes. For example, an opcode ending in 0x...1 is treated
            // as a write.
            if (vo == null)
            {
                vo = new ValueOptions() { IsReadOperation = ((uint)opCode & 1) == 0 };
            }
            RcpPlusValue rpv = null;
            // Values are keyed by the tag code derived from the opcode and created on first use
            // under the lock. The value is set and the events are raised after the lock is
            // released.
            lock (m_rcpPlusValues)
            {
                rpv = (RcpPlusValue)m_rcpPlusValues[RcpPlusValue.GetRcppTagCode(opCode)];
                if (rpv == null)
                {
                    rpv = new RcpPlusValue(opCode, this);
                    m_rcpPlusValues.Add(rpv.TagCode, rpv);
                }
            }
            if (rpv != null)
            {
                rpv.SetValue(numDescr, val);
                if (generateEvent)
                {
                    // ProcessChangedRcpPlusValue receives true for writes, the negation of
                    // IsReadOperation.
                    ProcessChangedRcpPlusValue(rpv, numDescr, !vo.IsReadOperation);
                    SendRcpPlusValueChangedEvent(opCode, rpv, numDescr, vo);
                }
            }
            return rpv;
        }

        /// <summary>
        /// Registers a BiCom value silently without generating events.
        /// </summary>
        /// <param name="cmd">BiCom IDN</param>
        /// <param name="val">Value to be stored in the instance</param>
        /// <returns>BiComValue object</returns>
        public BiComValue AddBiComValueSilent(string cmd, byte[] val)
        {
            // Unlike AddRcppValue, the value is keyed by the command string and set inside the
            // lock, and no change events are raised.
            BiComValue rpv = null;
            lock (m_biComValues)
            {
                rpv = (BiComValue)m_biComValues[cmd];
                if (rpv == null)
                {
                    rpv = new BiComValue(cmd, this);
                    m_biComValues.Add(cmd, rpv);
                }
                rpv.SetValue(val);
            }
            return rpv;
        }


        /// <summary>
        /// A null argument is ignored. The first call copies cgs, and later calls merge it through
        /// SetClusterGroupSettings.
        /// </summary>
        public override void AddClusterGroupSettings(ClusterGroupSettings cgs)
        {
            if (cgs == null)
                return;
            if (m_clusterGroupSettings == null)
                m_clusterGroupSettings = new ClusterGroupSettings(cgs);
            else
                m_clusterGroupSettings.SetClusterGroupSettings(cgs);
        }

        #region additional methods specific to device type

        /// <summary>
        /// Builds a new device type from the device's own type and feature ids, hardware version,
        /// XML details and capability, and replaces Type with it.
        /// </summary>
        public void CreateNewDeviceType(string oemDeviceName)
        {
            uint iDeviceType;
            uint iDeviceFeature;
            GetDeviceTypeIDs(out iDeviceType, out iDeviceFeature);
            Type = DeviceTypes.CreateNewDeviceType(HWVersion, iDeviceType, iDeviceFeature, oemDeviceName, m_xmlDeviceDetails, m_deviceCapability);
        }

        #endregion additional methods specific to device type

        public override void Reconnect()
        {
            // The client is dropped without releasing its callback registration before the base
            // reconnect runs.
            m_rcpClient?.disconnect();
            m_rcpClient = null;
            base.Reconnect();
        }

        /// <summary>
        /// Creates and returns RcpClient object
        /// </summary>
        /// <param name="liveCheckInterval">Heartbeat interva or -1 if no live check should be done</param>
        /// <returns>Rcp client for this device</returns>
        private RcpClient CheckCreateRcppClient(int liveCheckInterval = 10)
        {
            // Uses double-checked creation. A fast path returns the current client under the lock
            // unless m_reconnect forces a new one. The semaphore lets only one caller build a
            // client, and the second check returns a client that a caller ahead in the queue has
            // just built.
            lock (this)
            {
                if (m_rcpClient != null && !m_reconnect)
                    return m_rcpClient;     // fastest track ...
            }
            m_rcpClientSemaphore.Wait();
            try
            {
                lock (this)
                {
                    if (m_rcpClient != null && !m_reconnect)
                        return m_rcpClient; // wait track ...
                }

                // A pre-connect step may change the URL, which is why it is logged before and
                // after.
                if (PreConnect != null)
                {
                    string urlOldText = URL.URL;
                    CmLog.Log(LoggingCategory.Debug, "Performing pre-connect for device " + urlOldText);
                    RunPreConnect();
                    CmLog.Log(LoggingCategory.Debug, "Pre-connect done " + urlOldText + " -> " + URL.URL);
                }

                lock (this)
                {
                    if (m_rcpClient != null)
                        DisconnectLocal(true);
                    // Each pseudo-message opcode gets a single null placeholder through TryAdd, so
                    // existing receivers are kept. These opcodes are then included in every
                    // registration even without a receiver, and MessageCallback skips the null
                    // entry.
                    List<IMessageConsumer> subscriptions = new List<IMessageConsumer>();
                    subscriptions.Add(null);

                    // Subscribe to pseudo messages
                    m_messageSubscriptions.TryAdd(OpCode.ConnectionEstablished, subscriptions.ToArray());
                    m_messageSubscriptions.TryAdd(OpCode.ConnectionLost, subscriptions.ToArray());
                    m_messageSubscriptions.TryAdd(OpCode.RebootRequired, subscriptions.ToArray());
                    m_messageSubscriptions.TryAdd(OpCode.ConnectionSerialNumber, subscriptions.ToArray());

                    m_setConfiguredFlag = 0;
                    m_credential = m_url.Credential;
                    RcpClient rcpClient = new Britetec.RcpPlus.RcpClient(m_url.URL, m_credential);
                    rcpClient.setLiveCheckInterval(liveCheckInterval);
                    m_rcpClient = rcpClient;

                    subscribeMessagesInternal(rcpClient);
                    return rcpClient;
                }
            }
            finally
            {   // after successfully creating client, reconnect is done
                // The finally block runs on every exit, including the early return and exceptions.
                // It clears m_reconnect and releases the semaphore.
                m_reconnect = false;
                m_rcpClientSemaphore.Release();
            }
        }

        /// <summary>
        /// Same as the tail of CheckCreateRcppClient, but it uses the caller's URL and credential.
        /// It skips the semaphore, the pre-connect step and the pseudo-message placeholders, and
        /// leaves m_credential unchanged.
        /// </summary>
        private RcpClient CreateRcpClient(string url, NetworkCredential credential, int liveCheckInterval = 10)
        {
            lock (this)
            {
                if (m_rcpClient != null)
                    DisconnectLocal(true);

                m_setConfiguredFlag = 0;
                Britetec.RcpPlus.RcpClient rcpClient = new Britetec.RcpPlus.RcpClient(url, credential);
                rcpClient.setLiveCheckInterval(liveCheckInterval);
                m_rcpClient = rcpClient;

                subscribeMessagesInternal(rcpClient);
                return rcpClient;
            }
        }

        public OnvifDevice CreateOnvifDevice()
        {
            Url url = new Url(SecureHttpUrl);
            // The cached ONVIF twin is reused while its URL equals the secure HTTP URL. Otherwise
            // its events are disconnected and it is replaced by a new one.
            if (m_onvifDevice != null)
            {
                if (m_onvifDevice.URL.Equals(url))
                    return m_onvifDevice;
                else
                    DeviceManager.DisconnectEvents(m_onvifDevice);
            }

            m_onvifDevice = new OnvifDevice(DeviceTypes.ONVIF_GENERIC, this.Name, url);
            m_onvifDevice.SetTypeDetails("Ixdalin", m_typeInfo.Name);

            DeviceManager.ConnectEvents(m_onvifDevice);
            return m_onvifDevice;
        }

        #region Http methods and stuff
        private void OnDoRcppResponse(object @object, RcpHeader hdr, RcpInputStream payload)
        {
            // type-cast and null-check request state
            RcpRequestState? rcpReqState = @object as RcpRequestState;
            // A state object of any other type is ignored, and no task is completed here.
            if (rcpReqState == null)
                return;
            // The opcode's low bit gives the direction: 1 means write and 0 means read.
            bool isWriteOperation = ((uint)hdr.opCode & 1u) == 1u; // 1 = write 0 = read
            // ERROR
            if (hdr.status != 0)
            {
                // LOG EVENT!
                LogNet(isWriteOperation ? LoggingType.SystemErrors : LoggingType.Errors, hdr);

                // set TaskCompletionSource's to faulted (w/ RcppException)
                if (!rcpReqState.TaskCompletionSource.Task.IsCompleted)
                {
                    try
                    {
                        // The task is faulted with an RcppException carrying the device status.
                        // The state is disposed right after.
                        rcpReqState.TaskCompletionSource.TrySetException(new RcppException(hdr.status));
                    }
                    catch
                    {
                        ;/* task maybe already completed or whatever, there is a small window between above check'n set*/
                    }
                }
                // dispose content byte[]
                rcpReqState.Dispose();
            }
            // SUCCESS
            else
            {
                // DEFAULT RESULT
                byte[] result = EmptyReponse;
                // GET-METHOD: READ FROM INPUT STREAM!
                if (payload.available() > 0)
                {
                    // The result is chosen as follows: payload bytes if any; otherwise the sent
                    // request bytes for a write; otherwise EmptyReponse. For example, a write
                    // whose answer has no payload returns its own request data.
                    int avail = payload.available();
                    result = new byte[avail];
                    payload.read(result, 0, avail);
                }
                // SET-METHOD: USE "ORIGINAL" DATA FROM OUT-STREAM
                else if (isWriteOperation)
                {
                    result = rcpReqState.RequestData;
                }

                // LOG EVENT!o
                LogNet(isWriteOperation ? LoggingType.Responses : LoggingType.Info, hdr, result);

                // set TaskCompletionSource's result
                try
                {
                    // SetResult throws when the cancellation token has already completed the task.
                    // The catches below absorb that, and the finally block disposes the state in
                    // every case.
                    rcpReqState.TaskCompletionSource.SetResult(result);
                }
                catch (OperationCanceledException)
                {
                    rcpReqState.TaskCompletionSource.TrySetCanceled();
                }
                catch (Exception e)
                {
                    if (!rcpReqState.TaskCompletionSource.Task.IsCompleted)
                    {
                        try
                        {
                            rcpReqState.TaskCompletionSource.TrySetException(e);
                        }
                        catch
                        {
                            ;/* task maybe already completed or whatever, there is a small window between above check'n set*/
                        }
                    }
                }
                // dispose RcpRequestState (to dispose all the things ...)
                finally
                {
                    rcpReqState.Dispose();
                }
            }
        }

        public async override Task<byte[]> DoRcppRequest(uint opcode, int numericDescriptor, byte[] requestBytes, CancellationToken cancellationToken)
        {
            // The token registration completes the task as cancelled. The using declaration
            // disposes the registration when the method ends.
            TaskCompletionSource<byte[]> tcs = new TaskCompletionSource<byte[]>();
            using CancellationTokenRegistration ctreg = cancellationToken.Register(() => { tcs.TrySetCanceled(cancellationToken); });

            // The disposed or shutdown check runs after the registration, so the exception is
            // thrown directly and no task is returned.
            if (m_disposed || m_shutdown)
                throw new RcppException((0x0121));
            // The direction comes from the opcode's low bit, and 5000 ms is the timeout passed to
            // the client for each request.
            bool isWrite = (opcode & 1u) == 1u;
            int timeout = 5000;

            LogNet(isWrite ? LoggingType.Set : LoggingType.Get, (OpCode)opcode, (ushort)numericDescriptor, requestBytes);

            var rrs = new RcpRequestState()
            {
                TaskCompletionSource = tcs,
                RequestData = requestBytes // for log traces!
            };

            RcpOutputStream ros = null;
            RcpCallback cb = OnDoRcppResponse;
            // The request bytes are wrapped in an output stream only when present, which selects
            // the sendRequest overload below.
            if (requestBytes != null)
            {
                ros = new RcpOutputStream();
                ros.write(requestBytes, 0, requestBytes.Length);
            }

            // A before-send hook for this opcode may take over sending by returning true. If the
            // hook throws, a warning is logged and the default send still runs.
            bool skipDefaultRcppRequestInvoker = false;
            // BeforeSend-Hook
            if (RcppCommandBeforeSendHooks.TryGetValue((OpCode)opcode, out IRcppBeforeSendHook? beforeSendHook))
            {
                try
                {
                    skipDefaultRcppRequestInvoker = beforeSendHook.OnBeforeSend(this, this, opcode, 0, (ushort)numericDescriptor, ros, cb, rrs);
                }
                catch (Exception ex)
                {
                    LogNet(LoggingType.Warnings, (OpCode)opcode, (ushort)numericDescriptor, ex);
                }
            }


            // DefaultRcppRequestInvoker
            if (!skipDefaultRcppRequestInvoker)
            {
                if (ros != null)
                {
                    Client.sendRequest(timeout, (OpCode)opcode, 0, (ushort)numericDescriptor, ros, cb, rrs);
                }
                else
                {
                    Client.sendRequest(timeout, (OpCode)opcode, 0, (ushort)numericDescriptor, cb, rrs);
                }
            }

            // AfterSend-Hook
            if (RcppCommandAfterSendHooks.TryGetValue((OpCode)opcode, out IRcppAfterSendHook? afterSendHook))
            {
                // The after-send hook runs whether or not the default send ran, and its exceptions
                // are only logged.
                try
                {
                    afterSendHook.OnAfterSend(this, this, opcode, 0, (ushort)numericDescriptor);
                }
                catch (Exception ex)
                {
                    LogNet(LoggingType.Warnings, (OpCode)opcode, (ushort)numericDescriptor, ex);
                }
            }

            // Completes when OnDoRcppResponse or the cancellation sets the task. A faulted task
            // rethrows its RcppException here.
            byte[] response = await tcs.Task;
            return response;
        }
        #endregion Http methods and stuff



        #region Implementation of IDeviceHttpInterop


        public async override Task<WebSocket> GetRtspWebSocket(int line, CancellationToken cancellationToken)
        {
            // The static lock is held through ConnectAsync and released in the finally block,
            // after the saved certificate callback has been put back.
            await s_certificateCallbackLock.WaitAsync(cancellationToken);
            var backup = ServicePointManager.ServerCertificateValidationCallback;
            ClientWebSocket websocket = null;
            try
            {
                websocket = new ClientWebSocket();

                Uri httpUri = new Uri(HttpUrl);
                string scheme = httpUri.Scheme == "https" ? "wss" : "ws";
                var wsUri = new UriBuilder
                {
                    Scheme = scheme,
                    Host = httpUri.Host,
                    Port = httpUri.Port,
                    Path = httpUri.AbsolutePath.TrimEnd('/') + "/websocket/rtsp_tunnel"
                }.Uri;
                wsUri = new UriBuilder(wsUri)
                {
                    Path = wsUri.AbsolutePath.Replace("//", "/")
                }.Uri;


                CmLog.Log(LoggingCategory.WebView2, $"Connecting to WebSocket: {wsUri}");

                // Set auth credentials
                var auth = "";
                // The Basic credentials are the base64 of the UTF-8 text "username:password". The
                // password is read only inside the SecureStringTools.Use callback.
                SecureStringTools.Use(URL.SecurePassword, pwd =>
                {
                    auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(URL.Username + ":" + pwd));
                });
                websocket.Options.SetRequestHeader("Authorization", "Basic " + auth);

                if (scheme == "wss")
                {
#pragma warning disable SYSLIB0014
                    // The process-wide callback is swapped only for wss connections.
                    ServicePointManager.ServerCertificateValidationCallback = CMSecurity.RemoteCertificateValidationCallback;
#pragma warning restore SYSLIB0014
                }

                websocket.Options.KeepAliveInterval = TimeSpan.FromSeconds(30);

                CmLog.Log(LoggingCategory.RTPStreaming, $"Connecting RTSP via WebSocket: {wsUri}");
                await websocket.ConnectAsync(wsUri, cancellationToken);
                CmLog.Log(LoggingCategory.RTPStreaming, $"WebSocket connected successfully. State: {websocket.State}");

                return websocket;
            }
            catch (Exception ex)
            {
                // On failure the socket is disposed and the exception is rethrown. On success, the
                // caller owns the returned socket.
                CmLog.Log(LoggingCategory.RTPStreaming, $"Failed to connect WebSocket for line {line}: {ex.Message}");
                websocket?.Dispose();
                throw;
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = backup;
                s_certificateCallbackLock.Release();
            }
        }

        #endregion  // IDeviceHttpInterop


        /// <summary>
        /// Synchronous call to write device value
        /// </summary>
        /// <param name="cmd">Command identifier, RCP, IDN or BiCom</param>
        /// <param name="val">Value to be written</param>
        /// <param name="vo">Value options</param>
        public override void WriteDeviceValue(string cmd, object val, ValueOptions vo)
        {
            uint opCode = 0;
            ushort numDescr = 0;

            // The command text is parsed into an opcode and an instance number. If it cannot be
            // parsed, a synthetic NotApplicable read header with opcode 0 is logged and reported
            // through ReplayRWError, and nothing is written.
            if (!RcpPlusValue.ParseControlId(cmd, ref opCode, ref numDescr))
            {
                RcpHeader hdr = new()
                {
                    opCode = (OpCode)0,
                    action = (int)RcppAction.Read, // no write allowed since command is unknown unless we implement exception
                    num = numDescr,
                    status = (ushort)RcppStatus.NotApplicable
                };
                LogNet(LoggingType.Errors, hdr, null, vo);

                ReplayRWError(/* read: */ false, (OpCode)0, numDescr, hdr, vo: vo);
                return;
            }

            // A parsed command goes to the typed overload with the instance number taken from the
            // text.
            WriteDeviceValue((OpCode)opCode, numDescr, val, vo);
        }
    }
}
