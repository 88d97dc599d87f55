/*
 * Sends RCP+ read and write requests for one device and turns the replies into cached values,
 * events and log entries. WriteDeviceValue and ReadDeviceValue first turn requests away while the
 * encryption check fails or the device is locked. Otherwise they encode the value with a
 * registered converter and pass it to the RCP+ client, with rcpCallbackWrite or rcpCallbackRead as
 * the reply handler. Replies update the per-device table of RcpPlusValue objects keyed by tag
 * code. Write replies for the BiCom sender opcode are parsed as BiCom frames that update
 * BiComValue objects and device properties. BiCom writes go through a per-device queue that keeps
 * at most 20 commands in flight, and replies built locally reach the same handlers later through
 * static queues that shared timers drain one item per tick.
 */
using Ixdalin.VideoSDK.GCALib;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Discovery;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Firmware;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Mivotra.Config.ConfigManager.Shared.Extensions;
using Mivotra.Config.ConfigManager.Shared.Interfaces.Io;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows.Forms;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DeviceManager.Args;
using Britetec.VidosLite.ConfigManager.DeviceManager.Proxy;
using Britetec.VidosLite.ConfigManager.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Profiles;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Shared.Tools.RbacRtsp;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public partial class RcppDevice : Device
    {
        public override void WriteDeviceValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo)
        {
            // A disposed device answers with a shutdown error and leaves the options untouched, so
            // nothing is logged, counted or sent.
            if (this.m_disposed)
            {
                base.SendShutdownError(vo);
                return;
            }
            // The options travel with the request as its callback state, so the reply handler can
            // recover the device and the value that was written.
            vo.Device = this;
            vo.Value = val;
            bool flag = false;
            int num = 0;
            // The encryption check is tested before the lock, so a device that fails both reports
            // status 592 rather than 529.
            bool flag2 = !base.EncryptionPassed();
            if (flag2)
            {
                flag = true;
                num = 592;
            }
            else
            {
                bool locked = this.m_locked;
                if (locked)
                {
                    flag = true;
                    num = 529;
                }
            }
            bool flag3 = flag;
            if (flag3)
            {
                // A turned-away write is still logged as a write and answered through
                // ReplayRWError with a header built here that carries the chosen status. No
                // request reaches the device and the pending counter is not touched.
                base.LogNet(LoggingType.Write, opCode, numDescr, val, vo, 0);
                RcpHeader rcpHeader = new RcpHeader();
                rcpHeader.opCode = opCode;
                rcpHeader.action = 1;
                rcpHeader.num = numDescr;
                rcpHeader.status = num;
                base.ReplayRWError(false, opCode, numDescr, rcpHeader, vo);
            }
            else
            {
                // Each write that gets this far raises m_pendingWriteProcesses by one. The
                // matching decrement happens in rcpCallbackWrite when the reply is handled, or in
                // OnExceptionWriteDeviceValue if sending throws.
                this.m_pendingWriteProcesses += 1U;
                bool flag4 = val == null;
                // A null value is not sent. A header with status 528 is built here and queued
                // through TimerRcpCallbackWrite, so the caller is answered later from the timer
                // event through the same error branch of rcpCallbackWrite that a device error
                // takes. That branch also undoes the pending increment.
                if (flag4)
                {
                    RcpHeader nullHeader = new RcpHeader();
                    nullHeader.opCode = opCode;
                    nullHeader.action = 1;
                    nullHeader.num = numDescr;
                    nullHeader.status = 528;
                    this.TimerRcpCallbackWrite(vo, nullHeader, new RTRcpInputStream());
                }
                else
                {
                    base.LogNet(LoggingType.Write, opCode, numDescr, val, vo, 0);
                    RcpClient rcpClient = base.CheckCreateRcppClient(10);
                    // A non-zero WriteTimeout in the options overrides the device default:
                    // WriteTimeout 5000 sends with 5000, while 0 falls back to m_writeTimeout.
                    int num2 = this.m_writeTimeout;
                    bool flag5 = vo.WriteTimeout != 0;
                    if (flag5)
                    {
                        num2 = vo.WriteTimeout;
                    }
                    try
                    {
                        // The payload encoding is chosen from the opcode's data type. When
                        // Converters has no entry, or a null entry, for that type, the request
                        // goes out with a null output stream.
                        RcppDataType dataType = RcppDevice.GetDataType(opCode);
                        RcpOutputStream rcpOutputStream = null;

                        Func<object, RcpOutputStream> func;
                        bool flag7 = RcppDevice.Converters.TryGetValue(dataType, out func) && func != null;
                        if (flag7)
                        {

                            rcpOutputStream = func(val);

                        }
                        // The options object is the callback state here; rcpCallbackWrite casts it
                        // back to ValueOptions.
                        rcpClient.sendRequest(num2, opCode, 0, numDescr, rcpOutputStream, new RcpCallback(this.rcpCallbackWrite), vo);
                    }
                    catch
                    {
                        // An exception during conversion or sending is reported as a write error,
                        // and the attempt is still counted below.
                        this.OnExceptionWriteDeviceValue(opCode, numDescr, val, vo);
                    }
                    // m_transmittedCount grows once per attempted send, including attempts whose
                    // send threw.
                    this.m_transmittedCount += 1;
                }
            }
        }

        /// <summary>
        /// Wraps a reply built locally into an RcpCallbackItem and appends it to the write queue
        /// shared by all RcppDevice instances, then turns on the shared write timer if it is off.
        /// The item keeps a reference to this device, so the timer can later call this instance's
        /// handler. This device's monitor is held across both the enqueue and the enable step.
        /// </summary>
        private void TimerRcpCallbackWrite(object obj, RcpHeader hdr, RTRcpInputStream ris)
        {
            Monitor.Enter(this);
            RcpCallbackItem value = new RcpCallbackItem(this, obj, hdr, ris);
            lock (RcppDevice.m_rcpCallbackWriteQueue.SyncRoot)
            {
                RcppDevice.m_rcpCallbackWriteQueue.Enqueue(value);
            }
            bool flag2 = RcppDevice.m_rcpCallbackWriteTimer.Enabled == false;
            if (flag2)
            {
                RcppDevice.m_rcpCallbackWriteTimer.Enabled = true;
            }

            Monitor.Exit(this);
        }

        /// <summary>
        /// Runs on each tick of the shared write timer and handles at most one queued item per
        /// tick, so three queued items need three ticks. The timer is switched off inside the queue
        /// lock as soon as the queue is empty after the dequeue, and TimerRcpCallbackWrite switches
        /// it back on for the next item. The handler runs outside the lock, so other threads can
        /// keep enqueueing while it works.
        /// </summary>
        private static void RcpCallbackWriteTimerEvent(object source, ElapsedEventArgs e)
        {
            RcpCallbackItem rcpCallbackItem = null;
            lock (RcppDevice.m_rcpCallbackWriteQueue.SyncRoot)
            {
                bool flag3 = RcppDevice.m_rcpCallbackWriteQueue.Count > 0;
                if (flag3)
                {
                    rcpCallbackItem = (RcpCallbackItem)RcppDevice.m_rcpCallbackWriteQueue.Dequeue();
                }
                bool flag4 = RcppDevice.m_rcpCallbackWriteQueue.Count == 0;
                if (flag4)
                {
                    RcppDevice.m_rcpCallbackWriteTimer.Enabled = false;
                }
            }
            bool flag5 = rcpCallbackItem != null;
            if (flag5)
            {
                // The stored stream is cast to IRTRcpInputStream, which selects the interface
                // overload of rcpCallbackWrite.
                rcpCallbackItem.Device.rcpCallbackWrite(rcpCallbackItem.Obj, rcpCallbackItem.Hdr, (IRTRcpInputStream)rcpCallbackItem.Ris);
            }
        }

        /// <summary>
        /// This is the handler given to the RCP+ client. It wraps the library stream in
        /// RTRcpInputStream so that device replies and replies queued locally share one handler.
        /// </summary>
        private void rcpCallbackWrite(object obj, RcpHeader hdr, Britetec.RcpPlus.RcpInputStream ris)
        {
            this.rcpCallbackWrite(obj, hdr, (IRTRcpInputStream)new RTRcpInputStream(ris));
        }

        /// <summary>
        /// Handles a write reply, whether it came from the device or was built locally. It recovers
        /// the options, records the status, and then follows one of three paths: an error status, a
        /// successful BiCom sender reply parsed as a BiCom frame, or a successful RCP+ write whose
        /// returned data is stored in the cached value. Once m_shutdown is set, the reply is
        /// dropped without any counting.
        /// </summary>
        private void rcpCallbackWrite(object obj, RcpHeader hdr, IRTRcpInputStream ris)
        {
            bool shutdown = this.m_shutdown;
            if (!shutdown)
            {
                this.m_receivedCount += 1;
                ValueOptions valueOptions = null;
                bool flag = obj != null;
                if (flag)
                {
                    try
                    {
                        // A state object of another type makes the cast throw. The empty catch
                        // then leaves valueOptions null, so a new empty ValueOptions is used
                        // instead.
                        valueOptions = (ValueOptions)obj;
                    }
                    catch
                    {
                    }
                }
                bool flag2 = valueOptions == null;
                if (flag2)
                {
                    valueOptions = new ValueOptions();
                }
                valueOptions.Status = hdr.status;
                // Balances the increment made in WriteDeviceValue for this request.
                this.m_pendingWriteProcesses -= 1U;
                // Only replies for opcodes other than the BiCom sender are forced to
                // IsReadOperation = false; BiCom replies keep the value WriteBiComValue set.
                bool flag3 = hdr.opCode != OpCode.BiComCommandSender;
                if (flag3)
                {
                    valueOptions.IsReadOperation = false;
                }
                bool flag4 = hdr.status != 0;
                RcpPlusValue rcpPlusValue;
                if (flag4)
                {
                    // On an error status, the device status may leave Unknown, and the error text
                    // is built from the status and the opcode. Any cached value for the opcode is
                    // then cleared and reported as changed.
                    this.EvalauteStateOnRcppCallback(hdr);
                    valueOptions.ErrorMessage = RcppDevice.GetErrorString(hdr.status, (uint)hdr.opCode);
                    // The clear-and-report step runs only when GetDeviceValue returns a value for
                    // the opcode's tag code.
                    rcpPlusValue = this.GetDeviceValue(RcpPlusValue.GetRcppTagCode(hdr.opCode));
                    bool flag5 = rcpPlusValue != null;
                    if (flag5)
                    {
                        this.SetRcppValueToNull(rcpPlusValue, hdr, valueOptions);
                        this.ProcessChangedRcpPlusValue(rcpPlusValue, hdr.num, true);
                    }
                    bool flag6 = hdr.opCode != OpCode.BiComCommandSender;
                    if (flag6)
                    {
                        this.SendRcpPlusEvent(hdr, valueOptions);
                    }
                    // A failed BiCom command gets a response without a value.
                    // OnBicomCommandReceived then frees its in-flight slot, which may send the
                    // next queued command. The failure is logged both as a write error and as a
                    // BiCom error with code 240.
                    bool flag7 = hdr.opCode == OpCode.BiComCommandSender;
                    if (flag7)
                    {
                        this.SendValueResponse(valueOptions, null);
                        this.OnBicomCommandReceived(valueOptions.CommandID, valueOptions, false);
                        base.LogNet(LoggingType.WriteError, hdr, null, valueOptions);
                        this.LogNetBiComError(240, valueOptions.CommandID, valueOptions);
                    }
                    else
                    {
                        base.LogNet(LoggingType.WriteError, hdr, null, valueOptions);
                    }
                }
                else
                {
                    RcpPlusValue rcpPlusValue2 = null;
                    bool flag8 = hdr.opCode == OpCode.BiComCommandSender;
                    if (flag8)
                    {
                        // A successful reply for the BiCom sender opcode is read completely into a
                        // byte array and parsed as a BiCom frame.
                        byte[] array = null;
                        bool flag9 = true;
                        try
                        {
                            int num = ris.available();
                            array = new byte[num];
                            ris.read(array, 0, num);
                        }
                        catch
                        {
                            // A read failure counts as a failed command: the caller is answered
                            // without a value, the corruption is logged and the command's slot is
                            // released. flag9 then stops any further parsing.
                            this.SendValueResponse(valueOptions, null);
                            this.LogNetBiCom(LoggingType.Error, "rcpp:09A50C31n0", valueOptions, "Corrupt BiCom command reply received.");
                            this.OnBicomCommandReceived(valueOptions.CommandID, valueOptions, false);
                            flag9 = false;
                        }
                        // A usable frame has at least five bytes, or six when the first byte is
                        // 128 or more, because that flag shifts the operation byte and the payload
                        // by one. For example, a 5-byte frame starting with 0x90 fails, while a
                        // 6-byte one passes with its operation byte at index 5.
                        bool flag10 = flag9 && array != null && array.Length >= 5 && array.Length >= 5 + (array[0] >= 128 ? 1 : 0);
                        // A frame that was read but is too short gets a response without a value
                        // and releases its slot, with no log entry.
                        if (flag9 && !flag10)
                        {
                            this.SendValueResponse(valueOptions, null);
                            this.OnBicomCommandReceived(valueOptions.CommandID, valueOptions, false);
                        }
                        if (flag10)
                        {
                            // num2 is the offset added by the flag in the first byte: the
                            // operation byte sits at 4 + num2, and any payload starts at 5 + num2.
                            int num2 = 0;
                            bool flag11 = array[0] >= 128;
                            if (flag11)
                            {
                                num2 = 1;
                            }
                            string commandID = valueOptions.CommandID;
                            // An operation byte of 0 marks a failed command. The next byte, when
                            // present, is logged as the BiCom error code.
                            bool flag12 = array[4 + num2] == 0;
                            if (flag12)
                            {
                                bool flag13 = array.Length > 5 + num2;
                                if (flag13)
                                {
                                    this.LogNetBiComError((int)array[5 + num2], commandID, valueOptions);
                                }
                                this.SendValueResponse(valueOptions, null);
                                this.OnBicomCommandReceived(commandID, valueOptions, false);
                            }
                            else
                            {
                                bool flag14 = array.Length >= 5 + num2;
                                if (flag14)
                                {
                                    // The BiComValue is looked up by the command ID that
                                    // WriteBiComValue stored in the options. Without a match, the
                                    // caller gets a response without a value and the command
                                    // counts as failed.
                                    BiComValue biComValue = this.GetBiComValue(commandID);
                                    if (biComValue == null)
                                    {
                                        this.SendValueResponse(valueOptions, null);
                                        this.OnBicomCommandReceived(commandID, valueOptions, false);
                                    }
                                    bool flag15 = biComValue != null;
                                    if (flag15)
                                    {
                                        // Bytes after the operation byte become the value:
                                        // SetValue receives the frame with start offset 5 + num2.
                                        // A frame that ends at the operation byte, such as a
                                        // 6-byte frame with num2 = 1, stores null.
                                        bool flag16 = array.Length > 5 + num2;
                                        if (flag16)
                                        {
                                            biComValue.SetValue(array, 5 + num2);
                                        }
                                        else
                                        {
                                            biComValue.SetValue(null);
                                        }
                                        // The slot is released before the reply is dispatched, so
                                        // the next queued command may already be sent while this
                                        // reply is still being handled.
                                        this.OnBicomCommandReceived(commandID, valueOptions, true);
                                        BiComOperation biComOperation = (BiComOperation)array[4 + num2];
                                        bool valueReply = false;
                                        // Five operations are acknowledgements: they log a write
                                        // reply and answer the caller, with no value event. Nine
                                        // operations carry a value, as do unlisted operation bytes
                                        // from 128 to 132. Any other byte leaves valueReply false,
                                        // and this method sends nothing further for it.
                                        switch (biComOperation)
                                        {
                                            case BiComOperation.Inq:
                                            case BiComOperation.Est:
                                            case BiComOperation.Dsc:
                                            case BiComOperation.Req:
                                            case BiComOperation.Esc:
                                                {
                                                    this.LogNetBiCom(LoggingType.WriteReply, biComValue.XmlCommandString, valueOptions, "");
                                                    this.SendValueResponse(valueOptions, null);
                                                    break;
                                                }
                                            case BiComOperation.Set:
                                            case BiComOperation.FocusAbsoluteMove:
                                            case BiComOperation.FocusRelativeMove:
                                            case BiComOperation.ZoomAbsoluteMove:
                                            case BiComOperation.ZoomRelativeMove:
                                            case BiComOperation.IrisAbsoluteMove:
                                            case BiComOperation.IrisRelativeMove:
                                            case BiComOperation.TitlePrint:
                                            case BiComOperation.Custom:
                                                {
                                                    valueReply = true;
                                                    break;
                                                }
                                            default:
                                                {
                                                    valueReply = array[4 + num2] >= 128 && array[4 + num2] <= 132;
                                                    break;
                                                }
                                        }
                                        if (valueReply)
                                        {
                                            // Value replies are logged with their raw bytes and
                                            // raise a value-changed event. They may then update
                                            // the device's BiCom properties according to the
                                            // opcode string.
                                            this.LogNetBiCom(LoggingType.Reply, biComValue.XmlCommandString, valueOptions, biComValue.GetByteArr());
                                            this.SendBiComValueChangedEvent(biComValue, valueOptions);
                                            BiComDeviceProperties setVal = null;
                                            // If the capabilities hold no BiCom properties yet, a
                                            // new object for this device type is created and kept
                                            // in m_biComDeviceProperties, so the fields below have
                                            // an object to update.
                                            bool flag17 = !base.Capabilities.TryGetBiCom(out setVal);
                                            if (flag17)
                                            {
                                                setVal = new BiComDeviceProperties(this.Type);
                                                this.m_biComDeviceProperties = setVal;
                                            }

                                            // Each known opcode string updates one field from the
                                            // reply, and any other opcode string changes no
                                            // property. Only the type branch raises a
                                            // property-changed event, for DBProperty.Type.
                                            bool flag18 = biComValue.OpCodeString == "00020100";
                                            if (flag18)
                                            {
                                                setVal.SetType(biComValue.GetUInt16());
                                                this.SendPropertyChangedEvent(new DBProperty[]
                                                {
                                                DBProperty.Type
                                                });
                                            }
                                            else
                                            {
                                                bool flag19 = biComValue.OpCodeString == "00020110";
                                                if (flag19)
                                                {
                                                    setVal.SwVersion = biComValue.GetUInt16();
                                                }
                                                else
                                                {
                                                    bool flag20 = biComValue.OpCodeString == "00020120";
                                                    if (flag20)
                                                    {
                                                        setVal.HwVersion = biComValue.GetUInt16();
                                                    }
                                                    else
                                                    {
                                                        bool flag21 = biComValue.OpCodeString == "00040412";
                                                        if (flag21)
                                                        {
                                                            setVal.IlluminatorSetup = (IlluminatorSetupEn)biComValue.GetUInt16();
                                                        }
                                                        else
                                                        {
                                                            bool flag22 = biComValue.OpCodeString == "00040520";
                                                            if (flag22)
                                                            {
                                                                // The feature and capability blocks need
                                                                // ConfDeviceCapabilities and at least four bytes, so
                                                                // shorter replies are ignored. The feature block is
                                                                // stored under the reply's hdr.num.
                                                                bool flag23 = this.ConfDeviceCapabilities != null;
                                                                if (flag23)
                                                                {
                                                                    byte[] byteArr = biComValue.GetByteArr();
                                                                    bool flag24 = byteArr != null && byteArr.Length >= 4;
                                                                    if (flag24)
                                                                    {
                                                                        this.ConfDeviceCapabilities.ImagePipeFeaturesCollection.SetItem(hdr.num, byteArr);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                bool flag25 = biComValue.OpCodeString == "00020370";
                                                                if (flag25)
                                                                {
                                                                    bool flag26 = this.ConfDeviceCapabilities != null;
                                                                    if (flag26)
                                                                    {
                                                                        byte[] byteArr2 = biComValue.GetByteArr();
                                                                        if (byteArr2 != null && byteArr2.Length >= 4)
                                                                        {
                                                                            this.ConfDeviceCapabilities.BiComDeviceCapabilities.Set(byteArr2);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // For an ordinary write reply, the cached value for the opcode's tag code
                        // is fetched or created under the table lock, so two replies for a new
                        // opcode cannot both add the same key.
                        lock (this.m_rcpPlusValues)
                        {
                            rcpPlusValue2 = (RcpPlusValue)this.m_rcpPlusValues[RcpPlusValue.GetRcppTagCode(hdr.opCode)];
                            bool flag27 = rcpPlusValue2 == null;
                            if (flag27)
                            {
                                rcpPlusValue2 = new RcpPlusValue(hdr.opCode, this);
                                this.m_rcpPlusValues.Add(rcpPlusValue2.TagCode, rcpPlusValue2);
                            }
                        }

                        rcpPlusValue = rcpPlusValue2;
                        bool flag28 = rcpPlusValue == null;
                        if (!flag28)
                        {
                            // If SetRcppValue reports failure, the method returns at once, so no
                            // privilege check, event, log entry or configured-flag step follows.
                            bool flag29 = !this.SetRcppValue(rcpPlusValue, hdr, ris, valueOptions);
                            if (flag29)
                            {
                                return;
                            }
                            this.ProcessChangedRcpPlusValue(rcpPlusValue, hdr.num, true);
                        }

                    }
                    // This step runs for successful BiCom and RCP+ write replies alike.
                    CheckRcppPrivilegeLevel();
                    // BiCom replies were already answered above through SendValueResponse, so the
                    // RCP+ event is raised only for other opcodes.
                    bool flag39 = hdr.opCode != OpCode.BiComCommandSender;
                    if (flag39)
                    {
                        this.SendRcpPlusEvent(hdr, valueOptions);
                    }
                    object obj2 = null;
                    // The log entry carries the stored value for the reply's number when there is
                    // one, otherwise null. BiCom replies always log null, because rcpPlusValue2 is
                    // only assigned on the RCP+ path.
                    bool flag40 = rcpPlusValue2 != null && rcpPlusValue2.TryGetValue(hdr.num, out obj2);
                    if (flag40)
                    {
                        base.LogNet(LoggingType.WriteReply, hdr, obj2, valueOptions);
                    }
                    else
                    {
                        base.LogNet(LoggingType.WriteReply, hdr, null, valueOptions);
                    }

                    // Only six opcodes continue past this point. The check is split at 8327217: an
                    // opcode at or below it must be one of the first three, and an opcode above it
                    // one of the other three; anything else returns.
                    OpCode opCode = hdr.opCode;
                    if ((uint)opCode <= 8327217u)
                    {
                        if (opCode != OpCode.GcaOpGetPrivateData && opCode != OpCode.GcaOpSetPrivateData && opCode != OpCode.PrivHttpsTsd)
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (opCode != OpCode.PrivtBiComOrInt16Get && opCode != OpCode.PrivtBiComOrInt16Set && opCode != OpCode.PrivtBicomOrInt16Set)
                        {
                            return;
                        }
                    }
                    // m_setConfiguredFlag counts successful replies to those opcodes. Only the
                    // count reaching exactly 1 triggers the fixed follow-up write, and only for
                    // device types other than the four listed; later replies just raise the
                    // counter.
                    this.m_setConfiguredFlag += 1;
                    bool flag41 = this.m_setConfiguredFlag == 1 && this.Type != DeviceType.IP_4000_i_VGA_4CH_DI_DO_AB_Bi_La_Se_Var_stream && this.Type != DeviceType.IP_4000_i_IP66_VGA_4CH_DI_DO_AB_Bi_La_Se_Var_stream && this.Type != DeviceType.IP_5000_i_IP66_VGA_4CH_DI_DO_AB_Bi_La_Se_Var_stream && this.Type != DeviceType.IP_5000_i_VGA_4CH_DI_DO_AB_Bi_La_Se_Var_stream;
                    if (flag41)
                    {
                        // The follow-up uses the string-command overload of WriteDeviceValue with
                        // new, empty options.
                        this.WriteDeviceValue("rcpp:0B3F0031n0", false, new ValueOptions());
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the pending increment for a write whose send threw, marks the options as a write
        /// and reports the error by event and log. In this code it is called only from the catch in
        /// WriteDeviceValue, which runs after the increment.
        /// </summary>
        private void OnExceptionWriteDeviceValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo)
        {
            this.m_pendingWriteProcesses -= 1U;
            vo.IsReadOperation = false;
            base.SendRcpPlusRWErrorEvent(opCode, numDescr, vo);
            base.LogNet(LoggingType.WriteError, opCode, numDescr, val, vo, 0);
        }

        /// <summary>
        /// A plain read with no payload and no data type.
        /// </summary>
        public override void ReadDeviceValue(string cmd, ValueOptions vo)
        {
            this.ReadDeviceValue(cmd, null, RcppDataType.None, vo);
        }

        /// <summary>
        /// Resolves a control-id string into an opcode and a number. A string that ParseControlId
        /// rejects is answered at once as an error with status 576 and the default opcode. The
        /// number is whatever the parser left in num2, which is 0 if it was not touched.
        /// </summary>
        public override void ReadDeviceValue(string cmd, object val, RcppDataType dataType, ValueOptions vo)
        {
            uint num = 0U;
            ushort num2 = 0;
            bool flag = !RcpPlusValue.ParseControlId(cmd, ref num, ref num2);
            if (flag)
            {
                RcpHeader hdr = new RcpHeader();

                hdr.opCode = default(OpCode);
                hdr.action = 1;
                hdr.num = num2;
                hdr.status = 576;
                base.LogNet(LoggingType.Error, hdr, null, vo);
                base.ReplayRWError(true, default(OpCode), num2, hdr, vo);
            }
            else
            {
                this.ReadDeviceValue((OpCode)num, num2, val, dataType, vo);
            }
        }

        /// <summary>
        /// A read by opcode without a request payload.
        /// </summary>
        public override void ReadDeviceValue(OpCode opCode, ushort numDescr, ValueOptions vo)
        {
            this.ReadDeviceValue(opCode, numDescr, null, RcppDataType.None, vo);
        }

        /// <summary>
        /// Mirrors the checks in WriteDeviceValue for reads. A disposed device raises an RW error
        /// event. A failing encryption check gives status 592 and a locked device gives 529, and
        /// both are answered through ReplayRWError with true as the first argument, where writes
        /// pass false. Reads never touch m_pendingWriteProcesses.
        /// </summary>
        public override void ReadDeviceValue(OpCode opCode, ushort numDescr, object val, RcppDataType dataType, ValueOptions vo)
        {
            bool disposed = this.m_disposed;
            if (disposed)
            {
                base.SendRcpPlusRWErrorEvent(opCode, numDescr, vo);
            }
            else
            {
                vo.Device = this;
                bool flag = false;
                int num = 0;
                bool flag2 = !base.EncryptionPassed();
                if (flag2)
                {
                    flag = true;
                    num = 592;
                }
                else
                {
                    bool locked = this.m_locked;
                    if (locked)
                    {
                        flag = true;
                        num = 529;
                    }
                }
                bool flag3 = flag;
                if (flag3)
                {
                    base.LogNet(LoggingType.Read, opCode, numDescr, val, vo, 0);
                    RcpHeader hdr = new RcpHeader
                    {
                        opCode = opCode,
                        action = 1,
                        num = numDescr,
                        status = num
                    };
                    base.ReplayRWError(true, opCode, numDescr, hdr, vo);
                }
                else
                {
                    base.LogNet(LoggingType.Read, opCode, numDescr, val, vo, 0);
                    RcpClient rcpClient = base.CheckCreateRcppClient(10);
                    // A non-zero ReadTimeout in the options replaces m_readTimeout for this
                    // request only.
                    int num2 = this.m_readTimeout;
                    bool flag4 = vo.ReadTimeout != 0;
                    if (flag4)
                    {
                        num2 = vo.ReadTimeout;
                    }
                    try
                    {
                        // Without a value there is nothing to encode, so the data type is forced
                        // to None. When no converter applies or the converter returns null, the
                        // overload without an output stream is used. A read with a payload goes to
                        // the same callback with that stream.
                        bool flag5 = val == null;
                        if (flag5)
                        {
                            dataType = RcppDataType.None;
                        }
                        RcpOutputStream rcpOutputStream = null;

                        Func<object, RcpOutputStream> func;
                        bool flag7 = RcppDevice.Converters.TryGetValue(dataType, out func) && func != null;
                        if (flag7)
                        {

                            rcpOutputStream = func(val);
                        }
                        bool flag8 = rcpOutputStream == null;
                        if (flag8)
                        {
                            rcpClient.sendRequest(num2, opCode, 0, numDescr, new RcpCallback(this.rcpCallbackRead), vo);
                        }
                        else
                        {
                            rcpClient.sendRequest(num2, opCode, 0, numDescr, rcpOutputStream, new RcpCallback(this.rcpCallbackRead), vo);
                        }
                    }
                    catch
                    {
                        // Exceptions during encoding or sending go to OnExceptionReadDeviceValue,
                        // and the attempt is still counted.
                        this.OnExceptionReadDeviceValue(opCode, numDescr, val, vo);
                    }
                    this.m_transmittedCount += 1;
                }
            }
        }

        /// <summary>
        /// Turns a string that bool.TryParse accepts into a boxed bool and passes everything else
        /// through unchanged. For example, "True" or "false" become bool values, while "1" stays
        /// the string "1". val must not be null, since GetType is called on it.
        /// </summary>
        private static object CheckBoolString(object val)
        {
            bool value = false;
            bool flag = val.GetType() == typeof(string) && bool.TryParse((string)val, out value);
            object result;
            if (flag)
            {
                result = value;
            }
            else
            {
                result = val;
            }
            return result;
        }

        /// <summary>
        /// The read counterpart of TimerRcpCallbackWrite: it feeds the static read queue and read
        /// timer, which deliver the item to rcpCallbackRead.
        /// </summary>
        private void TimerRcpCallbackRead(object obj, RcpHeader hdr, RTRcpInputStream ris)
        {
            Monitor.Enter(this);
            RcpCallbackItem value = new RcpCallbackItem(this, obj, hdr, ris);
            lock (RcppDevice.m_rcpCallbackReadQueue.SyncRoot)
            {
                RcppDevice.m_rcpCallbackReadQueue.Enqueue(value);
            }
            bool flag2 = RcppDevice.m_rcpCallbackReadTimer.Enabled == false;
            if (flag2)
            {
                RcppDevice.m_rcpCallbackReadTimer.Enabled = true;
            }

            Monitor.Exit(this);
        }

        /// <summary>
        /// Drains the read queue one item per tick, in the same way as the write timer event, and
        /// turns the read timer off once the queue is empty.
        /// </summary>
        private static void RcpCallbackReadTimerEvent(object source, ElapsedEventArgs e)
        {
            RcpCallbackItem rcpCallbackItem = null;
            lock (RcppDevice.m_rcpCallbackReadQueue.SyncRoot)
            {
                bool flag3 = RcppDevice.m_rcpCallbackReadQueue.Count > 0;
                if (flag3)
                {
                    rcpCallbackItem = (RcpCallbackItem)RcppDevice.m_rcpCallbackReadQueue.Dequeue();
                }
                bool flag4 = RcppDevice.m_rcpCallbackReadQueue.Count == 0;
                if (flag4)
                {
                    RcppDevice.m_rcpCallbackReadTimer.Enabled = false;
                }
            }
            bool flag5 = rcpCallbackItem != null;
            if (flag5)
            {
                rcpCallbackItem.Device.rcpCallbackRead(rcpCallbackItem.Obj, rcpCallbackItem.Hdr, (IRTRcpInputStream)rcpCallbackItem.Ris);
            }
        }

        /// <summary>
        /// Wraps the library stream so that replies from the RCP+ client reach the interface
        /// overload of rcpCallbackRead.
        /// </summary>
        private void rcpCallbackRead(object obj, RcpHeader hdr, Britetec.RcpPlus.RcpInputStream ris)
        {
            this.rcpCallbackRead(obj, hdr, (IRTRcpInputStream)new RTRcpInputStream(ris));
        }

        /// <summary>
        /// A reply error changes the device status only while it is still Unknown. Statuses in
        /// OfflineConnectionErrors make the device Unreachable, those in ReachableConnectionErrors
        /// make it Online, and any other status leaves it Unknown. The offline list is checked
        /// first, so a status found in both lists gives Unreachable.
        /// </summary>
        private void EvalauteStateOnRcppCallback(RcpHeader hdr)
        {
            bool flag = this.m_status == DeviceStatus.Unknown;
            if (flag)
            {
                bool flag2 = ((IEnumerable<RcppErrorCodes>)OfflineConnectionErrors).Contains((RcppErrorCodes)hdr.status);
                if (flag2)
                {
                    this.Status = DeviceStatus.Unreachable;
                }
                else
                {
                    bool flag3 = ((IEnumerable<RcppErrorCodes>)ReachableConnectionErrors).Contains((RcppErrorCodes)hdr.status);
                    if (flag3)
                    {
                        this.Status = DeviceStatus.Online;
                    }
                }
            }
        }

        /// <summary>
        /// Handles a read reply. After the shutdown check, it recovers the options as
        /// rcpCallbackWrite does and raises an RW error event if the device is disposed. Otherwise
        /// it marks the operation as a read and takes either the error path or the success path.
        /// Unlike writes, the error text here is built with opcode 0.
        /// </summary>
        private void rcpCallbackRead(object obj, RcpHeader hdr, IRTRcpInputStream ris)
        {
            bool shutdown = this.m_shutdown;
            if (!shutdown)
            {
                this.m_receivedCount += 1;
                ValueOptions valueOptions = null;
                bool flag = obj != null;
                if (flag)
                {
                    try

                    {
                        valueOptions = (ValueOptions)obj;
                    }
                    catch
                    {
                    }
                }
                bool flag2 = valueOptions == null;
                if (flag2)
                {
                    valueOptions = new ValueOptions();
                }
                bool disposed = this.m_disposed;
                if (disposed)
                {
                    base.SendRcpPlusRWErrorEvent(hdr.opCode, hdr.num, valueOptions);
                }
                else
                {
                    valueOptions.IsReadOperation = true;
                    valueOptions.Status = hdr.status;
                    bool flag3 = hdr.status != 0;
                    if (flag3)
                    {
                        this.EvalauteStateOnRcppCallback(hdr);
                        valueOptions.ErrorMessage = RcppDevice.GetErrorString(hdr.status, 0U);
                        RcpPlusValue rcpPlusValue = this.GetDeviceValue(RcpPlusValue.GetRcppTagCode(hdr.opCode));
                        bool flag4 = rcpPlusValue != null;
                        if (flag4)
                        {
                            // A value with tag code 36 also gets a TrySetName(false) call when its
                            // read fails.
                            bool flag5 = rcpPlusValue.TagCode == 36;
                            if (flag5)
                            {
                                this.TrySetName(false);
                            }
                            // For the user and service password opcodes and the Unicode unit name,
                            // the cached value is left as it was. For other opcodes, it is cleared
                            // and reported as changed.
                            bool flag6 = hdr.opCode != OpCode.ConfUserPassword && hdr.opCode != OpCode.ConfServicePassword && hdr.opCode != OpCode.ConfUnitNameUnicode;
                            if (flag6)
                            {
                                this.SetRcppValueToNull(rcpPlusValue, hdr, valueOptions);
                                this.ProcessChangedRcpPlusValue(rcpPlusValue, hdr.num, false);
                            }
                        }
                        else
                        {
                            // When no cached value exists yet, an empty one is created so that
                            // later lookups for this opcode find an entry. This new value is not
                            // cleared or reported.
                            lock (this.m_rcpPlusValues)
                            {
                                rcpPlusValue = (RcpPlusValue)this.m_rcpPlusValues[RcpPlusValue.GetRcppTagCode(hdr.opCode)];
                                if (rcpPlusValue == null)
                                {
                                    rcpPlusValue = new RcpPlusValue(hdr.opCode, this);
                                    this.m_rcpPlusValues.Add(rcpPlusValue.TagCode, rcpPlusValue);
                                }
                            }
                        }
                        // A GetNetworkConfiguration read that fails with status 160 sets
                        // m_checkAccessOption.
                        bool flag7 = hdr.opCode == OpCode.GetNetworkConfiguration && hdr.status == 160;
                        if (flag7)
                        {
                            this.m_checkAccessOption = true;
                        }
                        // Both error variants end with the RCP+ event and an error log entry.
                        this.SendRcpPlusEvent(hdr, valueOptions);
                        base.LogNet(LoggingType.Error, hdr, null, valueOptions);
                    }
                    else
                    {
                        // Success is processed only when the header's action is 1. A reply with
                        // any other action is counted as received and otherwise ignored.
                        bool flag8 = hdr.action == 1;
                        if (flag8)
                        {
                            this.CheckRcppPrivilegeLevel();
                            RcpPlusValue rcpPlusValue2 = null;
                            lock (this.m_rcpPlusValues)
                            {
                                rcpPlusValue2 = (RcpPlusValue)this.m_rcpPlusValues[RcpPlusValue.GetRcppTagCode(hdr.opCode)];
                                bool flag9 = rcpPlusValue2 == null;
                                if (flag9)
                                {
                                    rcpPlusValue2 = new RcpPlusValue(hdr.opCode, this);
                                    this.m_rcpPlusValues.Add(rcpPlusValue2.TagCode, rcpPlusValue2);
                                }
                            }

                            RcpPlusValue setRcppValue = rcpPlusValue2;
                            // If SetRcppValue fails, nothing is reported. Otherwise the change is
                            // processed, a value-changed event is sent, and the stored value for
                            // the reply's number is logged when present.
                            bool flag10 = !this.SetRcppValue(setRcppValue, hdr, ris, valueOptions);
                            if (!flag10)
                            {
                                this.ProcessChangedRcpPlusValue(setRcppValue, hdr.num, false);
                                this.SendRcpPlusValueChangedEvent(hdr.opCode, setRcppValue, hdr.num, valueOptions);
                                bool flag11 = setRcppValue.TryGetValue(hdr.num, out object obj2);
                                if (flag11)
                                {
                                    base.LogNet(LoggingType.Reply, hdr, obj2, valueOptions);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports a read whose send threw. Reads keep no pending counter, so there is nothing to
        /// undo.
        /// </summary>
        private void OnExceptionReadDeviceValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo)
        {
            vo.IsReadOperation = true;
            base.SendRcpPlusRWErrorEvent(opCode, numDescr, vo);
            base.LogNet(LoggingType.Error, opCode, numDescr, val, vo, 0);
        }

        #region BiComTools

        /// <summary>
        /// Sends a BiCom command at once while fewer than 20 are awaiting replies, and otherwise
        /// appends it to m_bicomCommandQueue. The send happens inside the lock on
        /// m_bicomCommandQueue, which also guards m_bicomProgressList, so the in-flight list and
        /// the queue change together. With 20 commands in flight, the 21st waits until
        /// OnBicomCommandReceived frees a slot.
        /// </summary>
        private void QueueBicomCommand(ushort numDescr, object val, ValueOptions vo)
        {
            RcppDevice.BicomCommand item = new RcppDevice.BicomCommand(numDescr, val, vo);
            lock (this.m_bicomCommandQueue)
            {
                bool flag = this.m_bicomProgressList.Count < 20;
                if (flag)
                {
                    this.WriteDeviceValue(OpCode.BiComCommandSender, item.numDescr, item.Value, item.vo);
                    this.m_bicomProgressList.Add(item);
                }
                else
                {
                    this.m_bicomCommandQueue.Enqueue(item);
                }
            }
        }

        /// <summary>
        /// Called once a BiCom reply has been handled, whether it succeeded or failed. It acts only
        /// when the options' ProtocolManagerTag holds a BicomCommand. That command leaves the
        /// in-flight list, and if any are waiting, the oldest queued command is sent and takes its
        /// place.
        /// </summary>
        private void OnBicomCommandReceived(string id, ValueOptions vo, bool success)
        {
            bool flag = !(vo.ProtocolManagerTag is RcppDevice.BicomCommand);
            if (!flag)
            {
                lock (this.m_bicomCommandQueue)
                {
                    this.m_bicomProgressList.Remove((RcppDevice.BicomCommand)vo.ProtocolManagerTag);
                    bool flag3 = this.m_bicomCommandQueue.Count > 0;
                    if (flag3)
                    {
                        RcppDevice.BicomCommand item = this.m_bicomCommandQueue.Dequeue();

                        this.WriteDeviceValue(OpCode.BiComCommandSender, item.numDescr, item.Value, item.vo);
                        this.m_bicomProgressList.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Checks and encodes a BiCom command string, then queues it. The options are tagged with
        /// the command ID, so rcpCallbackWrite can find the matching BiComValue when the reply
        /// comes back.
        /// </summary>
        public override void WriteBiComValue(string cmd, object val, ValueOptions vo)
        {
            bool disposed = this.m_disposed;
            if (disposed)
            {
                base.SendShutdownError(vo);
            }
            else
            {
                vo.Device = this;
                vo.IsReadOperation = false;
                vo.CommandID = cmd;
                vo.Value = val;
                // A command shorter than 17 characters, or one without the bicom: prefix, is
                // answered without a value and logged as corrupt; nothing is sent.
                bool flag = cmd.Length < 17 || !cmd.StartsWith("bicom:");
                if (flag)
                {
                    this.SendValueResponse(vo, null);
                    this.LogNetBiCom(LoggingType.Error, cmd, vo, "Corrupt BiCom command.");
                }
                else
                {
                    BiComValue biComValue;
                    // Each distinct command string has one BiComValue, created on first use under
                    // the table lock. Its data type is parsed again from the command on every
                    // write.
                    lock (this.m_biComValues)
                    {
                        biComValue = (BiComValue)this.m_biComValues[cmd];
                        bool flag3 = biComValue == null;
                        if (flag3)
                        {
                            biComValue = new BiComValue(cmd, this);
                            this.m_biComValues.Add(cmd, biComValue);
                        }
                    }
                    biComValue.SetDataType(BiComValue.ParseDataType(cmd));
                    string logCmd = cmd;
                    // The character at index 15 is rewritten to 2 when it is 1, B or C, and the
                    // rewritten string is used both for logging and for building the bytes sent.
                    // For example, a command whose 16th character is B is logged and sent with 2
                    // in that place, while its BiComValue stays keyed by the original string.
                    string text = cmd.Substring(15, 1);
                    bool flag4 = text == "1" || text == "B" || text == "C";
                    if (flag4)
                    {
                        logCmd = cmd.Substring(0, 15) + "2" + cmd.Substring(16);
                    }
                    this.LogNetBiCom(LoggingType.Write, logCmd, vo, val);
                    // For the device types listed, a write more than 60000 ms after the previous
                    // one first queues a fixed extra command. The timestamp is updated on every
                    // write for these types, so writes 59 s apart never add it again. A write at
                    // tick 75000 after one at 10000, a gap of 65000, does add it.
                    bool flag5 = this.Type == DeviceType.Camera_Driver |
                                 this.Type == DeviceType.Smart_Decoder |
                                 this.Type == DeviceType.Smart_Decoder_Dual |
                                 this.Type == DeviceType.FES_IP_Unit_for_Axxord_Wall_Mount |
                                 this.Type == DeviceType.IP_4000_i_RPP_4CH_DI_DO_AB_Bi_La_Se_Var_stream |
                                 this.Type == DeviceType.IP_4000_i_IP66_RPP_4CH_DI_DO_AB_Bi_La_Se_Var_stream |
                                 this.Type == DeviceType.IP_5000_i_IP66_RPP_4CH_DI_DO_AB_Bi_La_Se_Var_stream |
                                 this.Type == DeviceType.IP_5000_i_RPP_4CH_DI_DO_AB_Bi_La_Se_Var_stream |
                                 this.Type == DeviceType.Bicom_Encoder_1CH |
                                 this.Type == DeviceType.Bicom_Encoder_2CH |
                                 this.Type == DeviceType.Bicom_Dome_Camera |
                                 this.Type == DeviceType.Bicom_Box_Camera |
                                 this.Type == DeviceType.Bicom_Dome_Camera_IP66 |
                                 this.Type == DeviceType.Bicom_Box_Camera_HD;
                    if (flag5)
                    {
                        int tickCount = Environment.TickCount;
                        bool flag6 = tickCount - this.m_biComCmdUnlockTickCount > 60000;
                        if (flag6)
                        {
                            this.QueueBicomCommand(0, BiComValue.GetCmdArr("bicom:0002016001us"), vo);
                        }
                        this.m_biComCmdUnlockTickCount = tickCount;
                    }
                    // A byte[] value is framed as given, and any other value is encoded
                    // little-endian using the BiComValue's data type. The number sent with the
                    // command comes from ParseRND on the original command string.
                    byte[] cmdArr = (val is byte[]) ? BiComValue.GetCmdArr(logCmd, (byte[])val) : BiComValue.GetCmdArr(logCmd, val, ByteOrder.LittleEndian, biComValue.GetDataType());
                    this.QueueBicomCommand(BiComValue.ParseRND(cmd, vo), cmdArr, vo);
                }
            }
        }

        /// <summary>
        /// Reads with little-endian byte order and no value.
        /// </summary>
        public override void ReadBiComValue(string cmd, ValueOptions vo)
        {
            this.ReadBiComValue(cmd, null, ByteOrder.LittleEndian, vo);
        }

        #endregion
    }
}
