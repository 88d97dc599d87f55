/*
 * Sends binary RCP+ requests to a device and routes the replies into cached values, events and log
 * entries. DoRcppRequest awaits a single reply through a task source, while the read and write
 * methods return at once and report results through callbacks. Both read and write turn a command
 * string into an opcode and a numeric descriptor. They refuse early when the device is disposed,
 * fails encryption or is locked, convert the value to a payload, and send it through the RCP
 * client. Write replies reach rcpCallbackWrite, which also parses relayed BiCom bytes for opcode
 * 0x09A50C31 into BiCom values and device properties. Replies built locally are queued on shared
 * timers so they arrive after the call returns. GetRtspWebSocket separately opens an authenticated
 * WebSocket tunnel.
 */
using Mivotra.Config.ConfigManager.WebAppsHost.Exceptions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.RcppTools;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using System;
using System.Linq;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using System.Timers;
using Britetec.VidosLite.ConfigManager.Logging;
using System.Threading;
using System.Net;
using System.Net.WebSockets;
using System.Net.Security;
using System.Text;

#pragma warning disable SA1600 // Elements should be documented

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// RCP+ device.
    /// </summary>
    public partial class RcppDevice : Device
    {
        /// <summary>
        /// Lets one RTSP tunnel at a time set and restore the process-wide certificate callback.
        /// </summary>
        private static readonly SemaphoreSlim s_certificateCallbackLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Do an RCP+ Request, asynchronously sending out multiple.
        /// </summary>
        /// <param name="opcode">OpCode.</param>
        /// <param name="numericDescriptor">NumericDescriptor.</param>
        /// <param name="requestBytes">Request Data.</param>
        /// <param name="cancellationToken">Cancellation Token.</param>
        public override async Task<byte[]> DoRcppRequest(
            uint opcode,
            int numericDescriptor,
            byte[] requestBytes,
            CancellationToken cancellationToken)
        {
            // The task source is the only way the result reaches the awaiting caller; whatever
            // handles the reply must complete it through the request state built below.
            var tcs = new TaskCompletionSource<byte[]>();
            // If the token fires before a reply arrives, the task becomes canceled and the await
            // at the end throws instead of returning bytes.
            using CancellationTokenRegistration registration = cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken));

            // Return early if disposed or shutdown
            if (m_disposed || m_shutdown)
            {
                // The exception is thrown after the cancellation registration, so nothing has been
                // sent when the device is disposed or shut down.
                throw new RcppException(289);
            }

            // Default Rcpp Timeout is 5 Seconds.
            var isRead = (opcode & 0x1) == 0x1;
            int timeout = isRead ? 5000 : 5000;

            // The opcode and descriptor are logged with the raw request bytes before any hook
            // runs, so the log also shows requests that a hook later takes over.
            LogNet(isRead ? LoggingType.RcpWriteBinary : LoggingType.RcpReadBinary, (OpCode)opcode, (ushort)numericDescriptor, requestBytes);

            // The request state travels with the send as its state object, which lets the reply
            // handler find the task source and the original request data.
            var requestState = new RcpRequestState()
            {
                TaskCompletionSource = tcs,
                RequestData = requestBytes,
            };

            RcpOutputStream rcpBytes = null;
            // OnDoRcppResponse receives every reply for this request, whether the request is sent
            // below or by a pre-send hook, because the same callback is passed to both.
            var callback = new RcpCallback(OnDoRcppResponse);

            // A null request gives no payload stream, and the send without a stream argument is
            // used further down.
            if (requestBytes != null)
            {
                rcpBytes = new RcpOutputStream();
                rcpBytes.write(requestBytes, 0, requestBytes.Length);
            }

            // Execute pre-hook if configured
            bool hookExecuted = false;
            // A hook returning true means it sent the request itself and the normal send is
            // skipped. If it throws, hookExecuted stays false, so the exception is logged and the
            // request is still sent the usual way.
            if (RcppCommandBeforeSendHooks.TryGetValue((OpCode)opcode, out var hook))
            {
                try
                {
                    // The device is passed twice so that a hook can use it both as the sender and
                    // as the client context. The request state goes along so that a hook which
                    // sends the request can still complete the caller's task.
                    hookExecuted = hook.OnBeforeSend(this, this, opcode, 0, (ushort)numericDescriptor, rcpBytes, callback, requestState);
                }
                catch (Exception ex)
                {
                    LogNet(LoggingType.RcpException, (OpCode)opcode, (ushort)numericDescriptor, ex);
                }
            }

            // Execute normal send if hook didn't skip it
            if (!hookExecuted)
            {
                // The stream overload is used only when request bytes were given; both overloads
                // pass the same timeout, opcode, descriptor, callback and state.
                if (rcpBytes != null)
                {
                    this.Client.sendRequest(timeout, (OpCode)opcode, 0u, (ushort)numericDescriptor, rcpBytes, callback, requestState);
                }
                else
                {
                    this.Client.sendRequest(timeout, (OpCode)opcode, 0u, (ushort)numericDescriptor, callback, requestState);
                }
            }

            // Execute post-hook if configured
            if (RcppCommandAfterSendHooks.TryGetValue((OpCode)opcode, out var afterHook))
            {
                try
                {
                    afterHook.OnAfterSend(this, this, opcode, 0, (ushort)numericDescriptor);
                }
                catch (Exception ex)
                {
                    LogNet(LoggingType.RcpException, (OpCode)opcode, (ushort)numericDescriptor, ex);
                }
            }

            // Completion comes only from the reply callback or from cancellation; the timeout
            // given to sendRequest bounds the wait from the client side.
            return await tcs.Task;
        }

        /// <inheritdoc/>
        public override async Task<WebSocket> GetRtspWebSocket(int line, CancellationToken cancellationToken)
        {
            // The certificate callback on ServicePointManager is process-wide, so the old value is
            // kept here and put back in the finally block. Tunnels opened at the same time take
            // turns, so each one keeps and restores the value that no other tunnel has replaced.
            await s_certificateCallbackLock.WaitAsync(cancellationToken);
            var backup = ServicePointManager.ServerCertificateValidationCallback;
            ClientWebSocket websocket = null;

            try
            {
                websocket = new ClientWebSocket();
                var baseUri = new Uri(HttpUrl);
                // Only an https base URL maps to wss; http and any other scheme become ws, and the
                // certificate override below is applied only for wss.
                string wsScheme = baseUri.Scheme == "https" ? "wss" : "ws";

                var wsUriBuilder = new UriBuilder
                {
                    Scheme = wsScheme,
                    Host = baseUri.Host,
                    Port = baseUri.Port,
                    Path = baseUri.AbsolutePath.TrimEnd('/') + "/websocket/rtsp_tunnel",
                };
                // This collapses doubled slashes anywhere in the path, for example a base path of
                // /a//b becomes /a/b/websocket/rtsp_tunnel.
                wsUriBuilder.Path = wsUriBuilder.Path.Replace("//", "/");
                var wsUri = wsUriBuilder.Uri;

                CmLog.Log(LoggingCategory.WebView2, $"Connecting to WebSocket: {wsUri}");
                string credentials = string.Empty;
                // The password is read only inside the Use callback, and the Basic credential is
                // the Base64 of the UTF-8 text username:password.
                SecureStringTools.Use(URL.SecurePassword, pwd =>
                {
                    credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{URL.Username}:{pwd}"));
                });
                websocket.Options.SetRequestHeader("Authorization", $"Basic {credentials}");

                if (wsScheme == "wss")
                {
                    // This assignment has to come before ConnectAsync, because the TLS handshake
                    // happens during the connect call.
                    ServicePointManager.ServerCertificateValidationCallback =
                        (RemoteCertificateValidationCallback)CMSecurity.RemoteCertificateValidationCallback;
                }

                // ClientWebSocket sends keep-alive frames every 30 seconds, so an idle tunnel is
                // not dropped while no video data is flowing.
                websocket.Options.KeepAliveInterval = TimeSpan.FromSeconds(30);

                CmLog.Log(LoggingCategory.RTPStreaming, $"Connecting RTSP via WebSocket: {wsUri}");
                // The cancellation token aborts only the connect; once this returns, the caller
                // owns the socket and is responsible for closing and disposing it.
                await websocket.ConnectAsync(wsUri, cancellationToken);
                CmLog.Log(LoggingCategory.RTPStreaming, $"WebSocket connected successfully. State: {websocket.State}");

                return websocket;
            }
            catch (Exception ex)
            {
                // The failure is logged with the line number, the socket is disposed, and the
                // exception is rethrown with throw, which keeps the original stack trace for the
                // caller.
                CmLog.Log(LoggingCategory.RTPStreaming, $"Failed to connect WebSocket for line {line}: {ex.Message}");
                websocket?.Dispose();
                throw;
            }
            finally
            {
                // This runs on success, failure and cancellation alike, so the global callback is
                // overridden only for the duration of the connect.
                ServicePointManager.ServerCertificateValidationCallback = backup;
                s_certificateCallbackLock.Release();
            }
        }

        /// <summary>
        /// Write device value.
        /// </summary>
        /// <param name="cmd">Command string.</param>
        /// <param name="val">Value.</param>
        /// <param name="vo">Value options.</param>
        public override void WriteDeviceValue(string cmd, object val, ValueOptions vo)
        {
            uint code = 0;
            ushort numDescr = 0;

            // Command strings use the form seen elsewhere in this file, such as rcpp:0B3F0031n0.
            // On success, code and numDescr hold the opcode and the numeric descriptor.
            if (!RcpPlusValue.ParseControlId(cmd, ref code, ref numDescr))
            {
                // A parse failure is reported like a device reply: a header with opcode 0 and
                // status 576 is made up, logged and replayed as a write error, so callers still
                // get an answer.
                IRcpHeader hdr = new RcpHeader();
                hdr.opCode = 0;
                hdr.action = 1;
                hdr.num = numDescr;
                hdr.status = 576;

                LogNet(LoggingType.RcpBadMessageCommand, hdr, null, vo);
                ReplayRWError(false, (OpCode)0, numDescr, hdr, vo);
                return;
            }

            // Once parsed, the string form behaves exactly like the typed overload.
            WriteDeviceValue((OpCode)code, numDescr, val, vo);
        }

        /// <summary>
        /// Write device value.
        /// </summary>
        /// <param name="opCode">OpCode.</param>
        /// <param name="numDescr">Numeric Descriptor.</param>
        /// <param name="val">Value.</param>
        /// <param name="vo">Value options.</param>
        public override void WriteDeviceValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo)
        {
            if (m_disposed)
            {
                // A disposed device answers with a shutdown error and sends nothing; the
                // pending-write counter is not touched.
                SendShutdownError(vo);
                return;
            }

            // The callback finds the device, and later the written value, through vo, so these
            // must be set before any reply can be produced.
            vo.Device = this;
            vo.Value = val;

            var notificationsNeeded = false;
            var statusMessage = 0;

            // Encryption is checked before the lock, so a device that fails both reports status
            // 592 rather than 529.
            if (!this.EncryptionPassed())
            {
                notificationsNeeded = true;
                statusMessage = 592;
            }
            else if (m_locked)
            {
                notificationsNeeded = true;
                statusMessage = 529;
            }

            if (notificationsNeeded)
            {
                this.LogNet(LoggingType.RcpWriteBinary, opCode, numDescr, val, vo);

                IRcpHeader hdr = new RcpHeader();
                hdr.opCode = opCode;
                hdr.action = 1;
                hdr.num = numDescr;
                hdr.status = statusMessage;

                // These refusals return before m_pendingWriteProcesses is raised, because no reply
                // callback will run to lower it again.
                this.ReplayRWError(false, opCode, numDescr, hdr, vo);
                return;
            }

            // Each increment here is matched by the decrement in rcpCallbackWrite, or in
            // OnExceptionWriteDeviceValue if sending throws.
            m_pendingWriteProcesses++;

            // A null value is never sent. Instead a reply with status 528 and an empty stream is
            // queued, which takes the normal error path of rcpCallbackWrite, including lowering
            // the counter.
            if (val == null)
            {
                IRcpHeader hdr = new RcpHeader();
                hdr.opCode = opCode;
                hdr.action = 1;
                hdr.num = numDescr;
                hdr.status = 528;

                TimerRcpCallbackWrite(vo, hdr, new RTRcpInputStream());
                return;
            }

            this.LogNet(LoggingType.RcpWriteBinary, opCode, numDescr, val, vo);
            RcpClient client = this.CheckCreateRcppClient(10);

            // A nonzero WriteTimeout in vo overrides the device default; zero means use
            // m_writeTimeout.
            int writeTimeout = m_writeTimeout;
            if (vo.WriteTimeout != 0)
            {
                writeTimeout = vo.WriteTimeout;
            }

            try
            {
                // The payload form comes from the opcode's data type. Without a registered,
                // non-null converter the stream stays null and the request is sent with no
                // payload.
                var dataType = GetDataType(opCode);
                RcpOutputStream rcpOutputStream = null;
                if (Converters.TryGetValue(dataType, out var converter) && converter != null)
                {
                    rcpOutputStream = converter(val);
                }

                // rcpCallbackWrite is the reply handler and vo is its state object, which is how
                // the status and value reach the caller.
                client.sendRequest(writeTimeout, (OpCode)opCode, 0, (ushort)numDescr, rcpOutputStream, this.rcpCallbackWrite, vo);
            }
            catch
            {
                // Any failure during conversion or sending is turned into an error event instead
                // of an exception, and it also balances the pending counter.
                this.OnExceptionWriteDeviceValue(opCode, numDescr, val, vo);
            }

            // This counts send attempts that reached the try block, including those that threw,
            // but not the refusals or null-value writes above.
            m_transmittedCount++;
        }

        /// <summary>
        /// Timer RCP callback write.
        /// </summary>
        /// <param name="obj">Value options.</param>
        /// <param name="hdr">Rcppn header.</param>
        /// <param name="ris">Rcpp input stream.</param>
        private void TimerRcpCallbackWrite(object obj, IRcpHeader hdr, RTRcpInputStream ris)
        {
            // Holding the instance monitor keeps enqueueing and enabling the timer together as one
            // step for callers that also lock on this device.
            System.Threading.Monitor.Enter(this);

            // Each item records its device, because the queue and timer are static and are shared
            // by every device instance.
            RcpCallbackItem item = new RcpCallbackItem(this, obj, hdr, ris);

            lock (m_rcpCallbackWriteQueue.SyncRoot)
            {
                m_rcpCallbackWriteQueue.Enqueue(item);
            }

            // Replies made up locally are delivered from the timer thread, not inline, so the
            // caller sees them only after WriteDeviceValue has returned.
            if (!m_rcpCallbackWriteTimer.Enabled)
            {
                m_rcpCallbackWriteTimer.Enabled = true;
            }

            System.Threading.Monitor.Exit(this);
        }

        /// <summary>
        /// RCP callback write timer event.
        /// </summary>
        /// <param name="source">Input source.</param>
        /// <param name="e">Event arguments.</param>
        private static void RcpCallbackWriteTimerEvent(object source, ElapsedEventArgs e)
        {
            // Each tick handles at most one item, so several queued replies are delivered one per
            // timer interval.
            RcpCallbackItem item = null;
            lock (m_rcpCallbackWriteQueue.SyncRoot)
            {
                if (m_rcpCallbackWriteQueue.Count > 0)
                {
                    item = (RcpCallbackItem)m_rcpCallbackWriteQueue.Dequeue();
                }

                // The timer is stopped while the queue lock is still held, so an enqueue that
                // follows sees Enabled as false and starts it again.
                if (m_rcpCallbackWriteQueue.Count == 0)
                {
                    m_rcpCallbackWriteTimer.Enabled = false;
                }
            }

            // The cast picks the IRTRcpInputStream overload, which is the same handler that
            // network replies reach after being wrapped.
            item?.Device.rcpCallbackWrite(item.Obj, item.Hdr, (IRTRcpInputStream)item.Ris);
        }

        /// <summary>
        /// This overload matches the callback type given to sendRequest. Wrapping the library
        /// stream lets network replies and queued local replies share one handler.
        /// </summary>
        private void rcpCallbackWrite(
            object obj,
            IRcpHeader hdr,
            RcpInputStream ris)
        {
            // wrap the input stream in a legacy object
            rcpCallbackWrite(obj, hdr, (IRTRcpInputStream)new RTRcpInputStream(ris));
        }

        private void rcpCallbackWrite(
            object obj,
            IRcpHeader hdr,
            IRTRcpInputStream ris)
        {
            // After shutdown, replies are dropped completely: no counters change, no events fire
            // and vo is not updated.
            if (m_shutdown)
            {
                return;
            }

            m_receivedCount++;
            ValueOptions vo = null;
            // A state object that is not a ValueOptions is ignored, and a fresh ValueOptions is
            // used so that the status and events still have a carrier.
            if (obj != null)
            {
                try
                {
                    vo = (ValueOptions)obj;
                }
                catch
                {
                }
            }

            if (vo == null)
            {
                vo = new ValueOptions();
            }

            vo.Status = hdr.status;

            // This balances the increment made when the write was issued, whatever the reply
            // status.
            m_pendingWriteProcesses--;

            // Only BiCom pipe replies keep the caller's IsReadOperation flag, because a BiCom
            // command can be a relayed read.
            if (hdr.opCode != (OpCode)0x09A50C31u)
            {
                vo.IsReadOperation = false;
            }

            RcpPlusValue rcpPlusValue;

            // On a nonzero status, any cached value for the opcode is cleared and change
            // notifications run. The reply then ends here, so no value is parsed and the
            // configured-flag logic below is skipped.
            if (hdr.status != 0)
            {
                // An error reply still shows that the device answered, so this may move a
                // timed-out device to online or unreachable depending on the error code.
                this.EvalauteStateOnRcppCallback(hdr);
                vo.ErrorMessage = GetErrorString(hdr.status, (uint)hdr.opCode);

                rcpPlusValue = GetDeviceValue(RcpPlusValue.GetRcppTagCode(hdr.opCode));
                if (rcpPlusValue != null)
                {
                    SetRcppValueToNull(rcpPlusValue, hdr, vo);
                    ProcessChangedRcpPlusValue(rcpPlusValue, hdr.num, true);
                }

                if (hdr.opCode != (OpCode)0x09A50C31u)
                {
                    SendRcpPlusEvent(hdr, vo);
                }

                // BiCom errors are answered through the value response and the BiCom-received
                // notification with success false. 0xF0 is the code given to the BiCom error log.
                if (hdr.opCode == (OpCode)0x09A50C31u)
                {
                    SendValueResponse(vo, null);
                    OnBicomCommandReceived(vo.CommandID, vo, false);
                    LogNet(LoggingType.RcpReceivePipeMessage, hdr, null, vo);
                    LogNetBiComError(0xF0, vo.CommandID, vo);
                }
                else
                {
                    LogNet(LoggingType.RcpReceivePipeMessage, hdr, null, vo);
                }

                return;
            }

            rcpPlusValue = null;
            if (hdr.opCode == (OpCode)(0x09A50C31u))
            {
                byte[] data = null;
                bool ok = true;

                // The whole remaining reply is read at once; a failing read is answered with a
                // null response and logged as a corrupt BiCom reply.
                try
                {
                    int nAvailable = ris.available();
                    data = new byte[nAvailable];
                    ris.read(data, 0, nAvailable);
                }
                catch
                {
                    this.SendValueResponse(vo, null);
                    this.LogNetBiCom(LoggingType.RcpBadMessageCommand, "rcpp:09A50C31n0", vo, "Corrupt BiCom command reply received.");
                    this.OnBicomCommandReceived(vo.CommandID, vo, false);
                    ok = false;
                }

                // Replies shorter than five bytes are answered with a null response and free
                // their BiCom slot.
                if (ok && (data == null || data.Length < 5))
                {
                    this.SendValueResponse(vo, null);
                    this.OnBicomCommandReceived(vo.CommandID, vo, false);
                }

                if (ok && data != null && data.Length >= 5)
                {
                    int offset = 0;
                    // A first byte of 0x80 or more shifts every following field by one. For
                    // example, with data {0x81, a, b, c, d, op, ...}, the operation is at index 5
                    // and the payload starts at 6.
                    if (data[0] >= 0x80)
                    {
                        offset = 1;
                    }

                    string cmd = vo.CommandID;

                    // An operation byte of zero marks an error or empty reply. Example: {0x01, a,
                    // b, c, 0x00, 0x12} has offset 0 and length 6, so 0x12 is logged as the error
                    // code. A five-byte reply whose first byte is 0x80 or more passes the length
                    // check above but matches neither branch; it is answered like a short reply.
                    if (data.Length >= 5 + offset && data[4 + offset] == 0)
                    {
                        if (data.Length > 5 + offset)
                        {
                            // error
                            this.LogNetBiComError(data[5 + offset], cmd, vo);
                        }

                        this.SendValueResponse(vo, null);
                        this.OnBicomCommandReceived(cmd, vo, false);
                    }
                    else if (data.Length >= 5 + offset)
                    {
                        // The BiCom value is looked up by the caller's CommandID; replies for
                        // commands with no registered BiComValue get a null response.
                        BiComValue bcv = this.GetBiComValue(cmd);

                        if (bcv == null)
                        {
                            this.SendValueResponse(vo, null);
                            this.OnBicomCommandReceived(cmd, vo, false);
                        }

                        if (bcv != null)
                        {
                            // The payload is everything after the operation byte. With no bytes
                            // after it, the stored value is set to null.
                            if (data.Length > 5 + offset)
                            {
                                bcv.SetValue(data, 5 + offset);
                            }
                            else
                            {
                                bcv.SetValue((byte[])null);
                            }

                            this.OnBicomCommandReceived(cmd, vo, true);

                            // Acknowledgement-only operations answer the caller right away, while
                            // operations that carry data are answered through the value-changed
                            // event below.
                            BiComOperation operation = (BiComOperation)data[4 + offset];
                            bool dataReceived = false;
                            switch (operation)
                            {
                                case BiComOperation.CMDO_RESPONSE:
                                    break;
                                case BiComOperation.CMDO_SENDMSG:
                                case BiComOperation.CMDO_SETMSG:
                                case BiComOperation.CMDO_GETMSG:
                                case BiComOperation.CMDO_GETGROUP:
                                case BiComOperation.CMDO_GETINFO:
                                    this.LogNetBiCom(LoggingType.AckReceived, bcv.XmlCommandString, vo, string.Empty);
                                    this.SendValueResponse(vo, null);
                                    break;
                                case BiComOperation.CMDO_GET:
                                case BiComOperation.CMDO_RELEASE:
                                case BiComOperation.CMDO_CLOSE:
                                case BiComOperation.CMDO_STORE:
                                case BiComOperation.CMDO_RECALL:
                                case BiComOperation.CMDO_SET:
                                case BiComOperation.CMDO_GETSTATUS:
                                case BiComOperation.CMDO_LOCK:
                                    dataReceived = true;
                                    break;
                                default:
                                    // operations 0x80 to 0x84 carry data as well
                                    dataReceived = data[4 + offset] >= 0x80 && data[4 + offset] <= 0x84;
                                    break;
                            }

                            if (dataReceived)
                            {
                                this.LogNetBiCom(LoggingType.RcpDataInformation, bcv.XmlCommandString, vo, bcv.GetByteArr());
                                this.SendBiComValueChangedEvent(bcv, vo);
                                BiComDeviceProperties prop = null;
                                // If the capabilities hold no BiCom properties yet, new ones are
                                // created for this device type and kept in m_biComDeviceProperties
                                // so the values below have a home.
                                if (!this.Capabilities.TryGetBiCom(out prop))
                                {
                                    prop = new BiComDeviceProperties(this.Type);
                                    m_biComDeviceProperties = prop;
                                }

                                // The command's opcode string decides which property the payload
                                // fills: type, software version, hardware version, illuminator
                                // setup, or one of two capability blocks. Only a type change
                                // raises a property-changed event.
                                if (bcv.OpCodeString == "00020100")
                                {
                                    prop.SetType(bcv.GetUInt16());
                                    this.SendPropertyChangedEvent(DBControls.DBProperty.Type);
                                }
                                else if (bcv.OpCodeString == "00020110")
                                {
                                    prop.SwVersion = bcv.GetUInt16();
                                }
                                else if (bcv.OpCodeString == "00020120")
                                {
                                    prop.HwVersion = bcv.GetUInt16();
                                }
                                else if (bcv.OpCodeString == "00040412")
                                {
                                    prop.IlluminatorSetup = (IlluminatorSetupEn)bcv.GetUInt16();
                                }
                                else if (bcv.OpCodeString == "00040520")
                                {
                                    if (ConfDeviceCapabilities != null)
                                    {
                                        byte[] data2 = bcv.GetByteArr();
                                        // Capability payloads shorter than four bytes are ignored.
                                        // The image pipe features are stored at the index given by
                                        // the reply's numeric descriptor.
                                        if (data2 != null && data2.Length >= 4)
                                        {
                                            ConfDeviceCapabilities.ImagePipeFeaturesCollection.SetItem(hdr.num, data2);
                                        }
                                    }
                                }
                                else if (bcv.OpCodeString == "00020370")
                                {
                                    if (ConfDeviceCapabilities != null)
                                    {
                                        byte[] data2 = bcv.GetByteArr();
                                        if (data2 != null && data2.Length >= 4)
                                        {
                                            ConfDeviceCapabilities.BiComDeviceCapabilities.Set(data2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        this.SendValueResponse(vo, null);
                        this.OnBicomCommandReceived(cmd, vo, false);
                    }
                }
            }
            else
            {
                // The cache is locked because replies arrive on client and timer threads; a
                // missing entry is created so that later reads find the value.
                lock (m_rcpPlusValues)
                {
                    rcpPlusValue = (RcpPlusValue)m_rcpPlusValues[RcpPlusValue.GetRcppTagCode(hdr.opCode)];
                    if (rcpPlusValue == null)
                    {
                        rcpPlusValue = new RcpPlusValue(hdr.opCode, this);
                        m_rcpPlusValues.Add(rcpPlusValue.TagCode, rcpPlusValue);
                    }
                }

                if (rcpPlusValue != null)
                {
                    // When the reply cannot be stored, handling stops here, so no privilege check,
                    // event, acknowledgement log or configured-flag update happens.
                    if (!SetRcppValue(rcpPlusValue, hdr, ris, vo))
                    {
                        return;
                    }

                    ProcessChangedRcpPlusValue(rcpPlusValue, hdr.num, true);
                }
            }

            // This runs after every successful reply, BiCom or not, once the value has been
            // stored.
            this.CheckRcppPrivilegeLevel();

            if (hdr.opCode != (OpCode)0x09A50C31u)
            {
                SendRcpPlusEvent(hdr, vo);
            }

            object objVal;
            // The acknowledgement log includes the stored value for this descriptor when there is
            // one, otherwise null.
            if (rcpPlusValue != null && rcpPlusValue.TryGetValue(hdr.num, out objVal))
            {
                LogNet(LoggingType.AckReceived, hdr, objVal, vo);
            }
            else
            {
                LogNet(LoggingType.AckReceived, hdr, null, vo);
            }

            // Writes to these six opcodes count as configuration changes; only the first such
            // reply triggers the follow-up write.
            switch (hdr.opCode)
            {
                case (OpCode)0x007C1031u:
                case (OpCode)0x007D1031u:
                case (OpCode)0x007F1031u:
                case (OpCode)0x00AF0131u:
                case (OpCode)0x0B061031u:
                case (OpCode)0x0B111031u:
                    m_setConfiguredFlag++;

                    // Because the counter only grows here, the follow-up write to rcpp:0B3F0031n0
                    // is sent at most once per counter lifetime, and never for the four listed
                    // device types.
                    if (m_setConfiguredFlag == 1
                        && Type != DeviceType.EnduraHeadend
                        && Type != DeviceType.EnduraEncoder
                        && Type != DeviceType.VS5Encoder
                        && Type != DeviceType.VS5Headend)
                    {
                        // This write goes back through the string overload and its reply returns
                        // through this method. Its opcode is not in the list above, so it does not
                        // count again.
                        WriteDeviceValue("rcpp:0B3F0031n0", false, new ValueOptions());
                    }

                    break;
            }
        }

        private void OnExceptionWriteDeviceValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo)
        {
            // Instead of rethrowing, the error event is sent so that callers waiting for the reply are released.
            m_pendingWriteProcesses--;
            // The error event is reported as a write, whatever flag the caller had set on vo.
            vo.IsReadOperation = false;

            SendRcpPlusRWErrorEvent(opCode, numDescr, vo);

            LogNet(LoggingType.RcpReceivePipeMessage, opCode, numDescr, val, vo);
        }

        /// <summary>
        /// Read device value.
        /// </summary>
        /// <param name="cmd">Command string.</param>
        /// <param name="vo">Value options.</param>
        public override void ReadDeviceValue(string cmd, ValueOptions vo)
        {
            // A read without a value sends no payload, because RcppDataType.None is paired with a
            // null value.
            this.ReadDeviceValue(cmd, null, RcppDataType.None, vo);
        }

        /// <summary>
        /// Read device value.
        /// </summary>
        /// <param name="cmd">Command string.</param>
        /// <param name="val">Value.</param>
        /// <param name="dataType">Data Type.</param>
        /// <param name="vo">Value options.</param>
        public override void ReadDeviceValue(string cmd, object val, RcppDataType dataType, ValueOptions vo)
        {
            uint code = 0;
            ushort numDescr = 0;

            // The string form is parsed like the write path; a bad command is answered with a
            // made-up header carrying opcode 0 and status 576.
            if (!RcpPlusValue.ParseControlId(cmd, ref code, ref numDescr))
            {
                IRcpHeader hdr = new RcpHeader();
                hdr.opCode = 0;
                hdr.action = 1;
                hdr.num = numDescr;
                hdr.status = 576;

                this.LogNet(LoggingType.RcpBadMessageCommand, hdr, null, vo);
                this.ReplayRWError(true, (OpCode)0, numDescr, hdr, vo);
                return;
            }

            this.ReadDeviceValue((OpCode)code, numDescr, val, dataType, vo);
        }

        /// <summary>
        /// Read device value.
        /// </summary>
        /// <param name="opCode">OpCode.</param>
        /// <param name="numDescr">Numeric descriptor.</param>
        /// <param name="vo">Value options.</param>
        public override void ReadDeviceValue(OpCode opCode, ushort numDescr, ValueOptions vo)
        {
            this.ReadDeviceValue(opCode, numDescr, null, RcppDataType.None, vo);
        }

        /// <summary>
        /// Read device value.
        /// </summary>
        /// <param name="opCode">OpCode.</param>
        /// <param name="numDescr">Numeric Descriptor.</param>
        /// <param name="val">Value.</param>
        /// <param name="dataType">Data Type.</param>
        /// <param name="vo">Value options.</param>
        public override void ReadDeviceValue(OpCode opCode, ushort numDescr, object val, RcppDataType dataType, ValueOptions vo)
        {
            // A disposed device answers a read with the read/write error event, where the write
            // path uses the shutdown error.
            if (m_disposed)
            {
                SendRcpPlusRWErrorEvent(opCode, numDescr, vo);
                return;
            }

            vo.Device = this;

            var notificationsNeeded = false;
            var statusMessage = 0;

            // Encryption failure takes precedence over the lock, as on the write path, and both
            // refusals log the read before reporting the error.
            if (!this.EncryptionPassed())
            {
                notificationsNeeded = true;
                statusMessage = 592;
            }
            else if (m_locked)
            {
                notificationsNeeded = true;
                statusMessage = 529;
            }

            if (notificationsNeeded)
            {
                this.LogNet(LoggingType.RcpReadBinary, opCode, numDescr, val, vo);

                IRcpHeader hdr = new RcpHeader();
                hdr.opCode = opCode;
                hdr.action = 1;
                hdr.num = numDescr;
                hdr.status = statusMessage;

                this.ReplayRWError(true, opCode, numDescr, hdr, vo);
                return;
            }

            this.LogNet(LoggingType.RcpReadBinary, opCode, numDescr, val, vo);

            // Reads never raise m_pendingWriteProcesses; that counter tracks writes only.
            RcpClient client = this.CheckCreateRcppClient(10);

            // A nonzero ReadTimeout in vo overrides m_readTimeout.
            int readTimeout = m_readTimeout;
            if (vo.ReadTimeout != 0)
            {
                readTimeout = vo.ReadTimeout;
            }

            try
            {
                // A null value always means an empty request, whatever data type the caller passed
                // in.
                if (val == null)
                {
                    dataType = RcppDataType.None;
                }

                RcpOutputStream rcpOutputStream = null;
                if (Converters.TryGetValue(dataType, out var converter) && converter != null)
                {
                    rcpOutputStream = converter(val);
                }

                // Without a converted payload the request is sent with no stream; otherwise val
                // becomes the request payload, for example to select what the device should
                // return.
                if (rcpOutputStream == null)
                {
                    client.sendRequest(readTimeout, (OpCode)opCode, 0, (ushort)numDescr, this.rcpCallbackRead, vo);
                }
                else
                {
                    client.sendRequest(readTimeout, (OpCode)opCode, 0, (ushort)numDescr, rcpOutputStream, this.rcpCallbackRead, vo);
                }
            }
            catch
            {
                // Send or conversion failures are reported through OnExceptionReadDeviceValue
                // rather than thrown, and the transmit count below still rises.
                this.OnExceptionReadDeviceValue(opCode, numDescr, val, vo);
            }

            m_transmittedCount++;
        }

        /// <summary>
        /// val must not be null, because GetType is called on it. Only strings that bool.TryParse
        /// accepts, such as "true" or "False", become booleans; everything else is returned
        /// unchanged.
        /// </summary>
        private static object CheckBoolString(object val)
        {
            if (val.GetType() == typeof(string))
            {
                bool result;
                if (bool.TryParse(((string)val), out result))
                {
                    return result;
                }
            }

            return val;
        }

        /// <summary>
        /// This mirrors the write queue with its own static queue and timer, so local read replies
        /// are also delivered after the call returns, one per tick.
        /// </summary>
        private void TimerRcpCallbackRead(object obj, IRcpHeader hdr, RTRcpInputStream ris)
        {
            System.Threading.Monitor.Enter(this);

            RcpCallbackItem item = new RcpCallbackItem(this, obj, hdr, ris);

            lock (m_rcpCallbackReadQueue.SyncRoot)
            {
                m_rcpCallbackReadQueue.Enqueue(item);
            }

            if (!m_rcpCallbackReadTimer.Enabled)
            {
                m_rcpCallbackReadTimer.Enabled = true;
            }

            System.Threading.Monitor.Exit(this);
        }

        /// <summary>
        /// The timer is stopped under the queue lock once the queue is empty, matching the write
        /// handler.
        /// </summary>
        private static void RcpCallbackReadTimerEvent(object source, ElapsedEventArgs e)
        {
            RcpCallbackItem item = null;
            lock (m_rcpCallbackReadQueue.SyncRoot)
            {
                if (m_rcpCallbackReadQueue.Count > 0)
                {
                    item = (RcpCallbackItem)m_rcpCallbackReadQueue.Dequeue();
                }

                if (m_rcpCallbackReadQueue.Count == 0)
                {
                    m_rcpCallbackReadTimer.Enabled = false;
                }
            }

            item?.Device.rcpCallbackRead(item.Obj, item.Hdr, (IRTRcpInputStream)item.Ris);
        }

        /// <summary>
        /// Network read replies are wrapped in the legacy stream type so they reach the same
        /// handler as queued local replies.
        /// </summary>
        private void rcpCallbackRead(
            object obj,
            IRcpHeader hdr,
            RcpInputStream ris)
        {
            // wrap the input stream in a legacy object
            rcpCallbackRead(obj, hdr, (IRTRcpInputStream)new RTRcpInputStream(ris));
        }

        /// <summary>
        /// The status changes only for a device currently marked Timeout. Error codes in neither
        /// set leave the status as it was.
        /// </summary>
        private void EvalauteStateOnRcppCallback(IRcpHeader hdr)
        {
            if (m_status == DeviceStatus.Timeout)
            {
                if (OfflineConnectionErrors.Contains((RcppErrorCodes)hdr.status))
                {
                    this.Status = DeviceStatus.Unreachable;
                }
                else if (ReachableConnectionErrors.Contains((RcppErrorCodes)hdr.status))
                {
                    this.Status = DeviceStatus.Online;
                }
            }
        }
    }
}
