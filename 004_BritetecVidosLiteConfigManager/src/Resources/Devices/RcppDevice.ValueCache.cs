/*
 * Keeps a per-device cache of RCP+ values and BiCom command values, and builds the type, coder,
 * stream, photo and snapshot data that is derived from them. RCP+ read responses arrive in
 * rcpCallbackRead, which decodes the payload through SetRcppValue into m_rcpPlusValues (keyed by
 * the upper 16 bits of the opcode), then raises change events and logs. BiCom reads and writes are
 * checked, cached in m_biComValues, encoded to byte arrays and passed through QueueBicomCommand,
 * which keeps at most 20 writes in flight; OnBicomCommandReceived frees a slot and starts the next
 * queued one. Product, variant and frontend family IDs come from the 12-byte VariantID payload,
 * with XmlDeviceDetails as the fallback.
 */
using CommandLine;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Mivotra.Config.ConfigManager.WebAppsHost.Exceptions;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Web.WebView2.Core;
using PhotonFlowLib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public partial class RcppDevice : Device
    {
        /// <summary>
        /// Handles each RCP+ read response. After shutdown, responses are dropped without any
        /// event. After dispose, the caller still gets an RW error event, but the cache is left
        /// alone. A nonzero status takes the error path. A zero status is decoded only when
        /// hdr.action is 1. Any other action is counted and then ignored.
        /// </summary>
        private void rcpCallbackRead(object obj, IRcpHeader hdr, IRTRcpInputStream ris)
        {
            if (m_shutdown)
            {
                return;
            }

            // The count is taken before the dispose and status checks, so error responses and
            // responses after dispose are counted too. Only responses after shutdown are left out.
            m_receivedCount += 1;
            ValueOptions vo = null;
            if (obj != null)
            {
                // If the cast fails, vo stays null and is replaced just below, so the code after
                // this point can always write to vo.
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
            // The error event completes the caller's pending request, because no value event will
            // follow.
            if (m_disposed)
            {
                SendRcpPlusRWErrorEvent(hdr.opCode, hdr.num, vo);
                return;
            }
            vo.IsReadOperation = true;
            vo.Status = hdr.status;
            // On error, the cached entry for this descriptor is removed, so readers no longer see
            // an earlier value. The change is then processed and an RCP+ event is sent with the
            // error text built from the status.
            if (hdr.status != 0)
            {
                EvalauteStateOnRcppCallback(hdr);
                vo.ErrorMessage = GetErrorString(hdr.status, 0);
                RcpPlusValue val = GetDeviceValue(RcpPlusValue.GetRcppTagCode(hdr.opCode));
                if (val != null)
                {
                    // An error on tag code 0x24 also calls TrySetName(false).
                    if (val.TagCode == 0x24)
                    {
                        TrySetName(false);
                    }
                    // The three photo opcodes keep their cached descriptor entries on error. Every
                    // other opcode has its entry cleared and the change processed.
                    if ((hdr.opCode != OpCode.DeviceUnitPhotoLoad) && (hdr.opCode != OpCode.DeviceUnitPhotoStore) && (hdr.opCode != OpCode.DeviceCameraPhotoLoad))
                    {
                        SetRcppValueToNull(val, hdr, vo);
                        ProcessChangedRcpPlusValue(val, hdr.num, false);
                    }
                }
                else
                {
                    // An empty entry is registered, so a later GetDeviceValue(ushort) for this tag
                    // finds an object instead of null.
                    lock (m_rcpPlusValues)
                    {
                        if (m_rcpPlusValues[RcpPlusValue.GetRcppTagCode(hdr.opCode)] == null)
                        {
                            val = new RcpPlusValue(hdr.opCode, this);
                            m_rcpPlusValues.Add(val.TagCode, val);
                        }
                    }
                }

                // Only the combination of this opcode with status 160 sets m_checkAccessOption.
                // Other statuses leave it unchanged.
                if (hdr.opCode == OpCode.ExtEncoderDescrOld && hdr.status == 160)
                {
                    m_checkAccessOption = true;
                }

                SendRcpPlusEvent(hdr, vo);
                LogNet(LoggingType.RcppErrorClient, hdr, null, vo);
            }
            else
            {
                if (hdr.action == 1)
                {
                    CheckRcppPrivilegeLevel();

                    RcpPlusValue val = null;
                    // Lookup and creation happen under one lock. Without it, two callbacks for the
                    // same tag could both see null and both call Add, and the second Add would
                    // throw on the duplicate key.
                    lock (m_rcpPlusValues)
                    {
                        val = (RcpPlusValue)m_rcpPlusValues[RcpPlusValue.GetRcppTagCode(hdr.opCode)];
                        if (val == null)
                        {
                            val = new RcpPlusValue(hdr.opCode, this);
                            m_rcpPlusValues.Add(val.TagCode, val);
                        }
                    }
                    // If decoding fails, no change event is raised. For an exception, SetRcppValue
                    // has already sent the error event. For an unknown data type, nothing at all
                    // is sent.
                    if (!SetRcppValue(val, hdr, ris, vo))
                    {
                        return;
                    }
                    ProcessChangedRcpPlusValue(val, hdr.num, false);
                    SendRcpPlusValueChangedEvent(hdr.opCode, val, hdr.num, vo);
                    // The update is logged only when the descriptor now holds a value.
                    if (val.TryGetValue(hdr.num, out object value))
                    {
                        LogNet(LoggingType.RcppUpdate, hdr, value, vo);
                    }

                }
            }
        }

        /// <summary>
        /// Reports a failed read for an opcode and descriptor in the same way the callback reports
        /// errors: it marks the operation as a read, sends the RW error event and logs it as a
        /// client error.
        /// </summary>
        private void OnExceptionReadDeviceValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo)
        {
            vo.IsReadOperation = true;
            SendRcpPlusRWErrorEvent(opCode, numDescr, vo);
            LogNet(LoggingType.RcppErrorClient, opCode, numDescr, val, vo);
        }


        /// <summary>
        /// Limits BiCom traffic to 20 commands in flight. While fewer are active, the command is
        /// written at once as a WriteString and recorded in m_bicomProgressList. Otherwise it waits
        /// in the FIFO queue. Example: the 21st command queued before any completion waits until
        /// OnBicomCommandReceived removes one. Both collections are guarded by the lock on
        /// m_bicomCommandQueue.
        /// </summary>
        private void QueueBicomCommand(ushort numDescr, object val, ValueOptions vo)
        {
            BicomCommand bicomCommand = new BicomCommand(numDescr, val, vo);
            lock (m_bicomCommandQueue)
            {
                if (m_bicomProgressList.Count < 20)
                {
                    WriteDeviceValue(OpCode.WriteString, bicomCommand.numDescr, bicomCommand.Value, bicomCommand.vo);
                    m_bicomProgressList.Add(bicomCommand);
                }
                else
                {
                    m_bicomCommandQueue.Enqueue(bicomCommand);
                }
            }
        }

        /// <summary>
        /// Completions are matched through vo.ProtocolManagerTag. Completions without a
        /// BicomCommand there are ignored. The success flag is not checked, so failed commands also
        /// free their slot. Each completion starts at most one queued command, which keeps the
        /// in-flight count at 20 or below.
        /// </summary>
        private void OnBicomCommandReceived(string id, ValueOptions vo, bool success)
        {
            if (!(vo.ProtocolManagerTag is BicomCommand))
            {
                return;
            }
            lock (m_bicomCommandQueue)
            {
                m_bicomProgressList.Remove((BicomCommand)vo.ProtocolManagerTag);
                if (m_bicomCommandQueue.Count > 0)
                {
                    BicomCommand bicomCommand = m_bicomCommandQueue.Dequeue();
                    WriteDeviceValue(OpCode.WriteString, bicomCommand.numDescr, bicomCommand.Value, bicomCommand.vo);
                    m_bicomProgressList.Add(bicomCommand);
                }
            }
        }

        /// <summary>
        /// Sets a BiCom command.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="val"></param>
        /// <param name="vo"></param>
        public override void WriteBiComValue(string cmd, object val, ValueOptions vo)
        {
            // After dispose, the caller gets a shutdown error and nothing is queued.
            if (m_disposed)
            {
                SendShutdownError(vo);
                return;
            }
            vo.Device = this;
            vo.IsReadOperation = false;
            vo.CommandID = cmd;
            vo.Value = val;
            // The Substring calls below read index 15 and the text after it, so commands shorter
            // than 17 characters, or without the "bicom:" prefix, are rejected. The caller gets a
            // response with a null value.
            if (cmd.Length < 17 || !cmd.StartsWith("bicom:"))
            {
                SendValueResponse(vo, null);
                LogNetBiCom(LoggingType.RcppErrorClient, cmd, vo, "Corrupt BiCom command.");
                return;
            }


            BiComValue biComValue = null;
            // Entries are keyed by the full command string and created on first use under the
            // lock. The data type is then parsed again from the command on every call.
            lock (m_biComValues)
            {
                biComValue = (BiComValue)m_biComValues[cmd];
                if (biComValue == null)
                {
                    biComValue = new BiComValue(cmd, this);
                    m_biComValues.Add(cmd, biComValue);
                }
            }
            biComValue.SetDataType(BiComValue.ParseDataType(cmd));

            string cmdAsResp = cmd;
            // The character at index 15 selects the operation. For '1', 'B' or 'C', only that
            // character is replaced with '2'. The rest of the string is kept, and that string is
            // used for logging and encoding. The original cmd is still used to parse the
            // descriptor.
            string sOp = cmd.Substring(15, 1);
            if (sOp == "1" || sOp == "B" || sOp == "C")
            {
                cmdAsResp = cmd.Substring(0, 15) + "2" + cmd.Substring(16);
            }
            LogNetBiCom(LoggingType.RcppBicomSet, cmdAsResp, vo, val);

            // For these device types, a fixed BiCom command with descriptor 0 is queued ahead of
            // the real one when more than 60,000 ms have passed since the previous BiCom write to
            // this device. The tick count is stored on every write, so the window restarts each
            // time. Example: writes at 0 s (first), 30 s and 100 s send the extra command at 0 s
            // and at 100 s (70 s after 30 s), but not at 30 s.
            switch (Type)
            {
                case DeviceType.SMART_HDCBoxPAL:
                case DeviceType.MIC_2000:
                case DeviceType.MIC_5000:
                case DeviceType.AutoDome:
                case DeviceType.AutoDomeSmart5:
                case DeviceType.AutoDome_IP:
                case DeviceType.AutoDomeAllround:
                case DeviceType.AutoDomeSmart7:
                case DeviceType.MIC_5000_dynamic_start:
                case DeviceType.MIC_5000_MIC_5050:
                case DeviceType.MIC_6000:
                case DeviceType.MIC_9000:
                case DeviceType.MIC_IP_Fusion_9000:
                case DeviceType.UhdAutoDome:
                    int tickCount = Environment.TickCount;
                    if (tickCount - m_biComCmdUnlockTickCount > 60 * 1000) //every minuter refresh unlock state
                    {
                        QueueBicomCommand(0, BiComValue.GetCmdArr("bicom:0002016001us"), vo);
                    }
                    m_biComCmdUnlockTickCount = tickCount;
                    break;
            }

            // CPP tool is setting only RND for write, so no conversion, only take #1 or #B or #C and replace it with #2 for responses
            byte[] biComCmdArr;
            // A byte[] value is used as the raw payload. Any other value is encoded most
            // significant byte first, using the data type parsed from the command.
            if (val is byte[])
            {
                biComCmdArr = BiComValue.GetCmdArr(cmdAsResp, (byte[])val);
            }
            else
            {
                biComCmdArr = BiComValue.GetCmdArr(cmdAsResp, val, ByteOrder.MostSignificantByteFirst, biComValue.GetDataType());
            }

            QueueBicomCommand(BiComValue.ParseRND(cmd, vo), biComCmdArr, vo);
        }

        /// <summary>
        /// Function for requesting BiCom values explicitly
        /// <para>NEVER call this method internally, use GetBiComValue or GetBiComValueAsUInt16 instead</para>
        /// </summary>
        /// <param name="cmd">The BiCom opcode</param>
        /// <param name="vo">More options for the set command</param>
        public override void ReadBiComValue(string cmd, ValueOptions vo)
        {
            // Reads carry no value by default and use most-significant-byte-first encoding.
            ReadBiComValue(cmd, null, ByteOrder.MostSignificantByteFirst, vo);
        }

        /// <summary>
        /// Function for requesting BiCom values explicitly
        /// <para>NEVER call this method internally, use GetBiComValue or GetBiComValueAsUInt16 instead</para>
        /// </summary>
        /// <param name="cmd">The BiCom opcode</param>
        /// <param name="val">Optional value that shall be sent to the camera (normally not needed, just for internal reasons)</param>
        /// <param name="vo">More options for the set command</param>
        public override void ReadBiComValue(string cmd, object val, ByteOrder byteOrder, ValueOptions vo)
        {
            // Follows the same checks as WriteBiComValue. The command string is sent unchanged,
            // with no rewrite of index 15. An existing cache entry gets its operation updated from
            // this command through SetOperation.
            if (m_disposed)
            {
                SendShutdownError(vo);
                return;
            }
            vo.Device = this;
            vo.IsReadOperation = true;
            vo.CommandID = cmd;
            if (cmd.Length < 17 || !cmd.StartsWith("bicom:"))
            {
                SendValueResponse(vo, null);
                LogNetBiCom(LoggingType.RcppErrorClient, cmd, vo, "Corrupt BiCom command.");
                return;
            }

            BiComValue biComValue = null;
            lock (m_biComValues)
            {
                biComValue = (BiComValue)m_biComValues[cmd];
                if (biComValue == null)
                {
                    biComValue = new BiComValue(cmd, this);
                    m_biComValues.Add(cmd, biComValue);
                }
                else
                {
                    biComValue.SetOperation(cmd);
                }
            }
            biComValue.SetDataType(BiComValue.ParseDataType(cmd));

            LogNetBiCom(LoggingType.RcppBicomGet, cmd, vo, val);

            // The descriptor is parsed before encoding and goes through the same 20-slot queue as
            // writes.
            ushort numDescr = BiComValue.ParseRND(cmd, vo);
            // CPP tool is setting only RND for write, so no conversion, only take #1 or #B or #C and replace it with #2 for responses
            QueueBicomCommand(numDescr, BiComValue.GetCmdArr(cmd, val, byteOrder, biComValue.GetDataType()), vo);
        }

        /// <summary>
        /// Sends a raw RCP+ command through NetworkScanner, addressed by this device's MAC address.
        /// It does not use the BiCom queue or the value cache. A null payload sends an empty
        /// stream.
        /// </summary>
        public void SendBroadcastRcpPlusCommand(ushort command, byte[] payload)
        {
            MivoTra.VideoSystems.RcppNet.Wrapper.RcpOutputStream oris = new MivoTra.VideoSystems.RcppNet.Wrapper.RcpOutputStream();
            if (payload != null)
            {
                oris.write(payload, 0, payload.Length);
            }
            NetworkScanner.setCommand(NetUtil.GetByteArrMacAddress(MacAddress), command, oris);
        }

        /// <summary>
        /// Get a specified RCP+ value.
        /// </summary>
        /// <param name="tagCode">The rrcp tag code. This can be the <see cref="Britetec.VidosLite.ConfigManager.RcppTools.TagCode"/>(ushort) or the <see cref="OpCode"/>(uint) value.</param>
        /// <param name="numDescr">The descriptor.</param>
        /// <returns>Returns the RCP+ value for the descriptor.</returns>
        /// <example>
        ///    <para>Retrieves the current device location. This works for <see cref="DeviceGroup.Dome"/> and <see cref="DeviceGroup.Fixed"/>.</para>
        ///    <para><code>DeviceValue val = device.GetDeviceValue((ushort)TagCode.LocaltionData, (ushort)0);</code></para>
        /// </example>
        public override T GetDeviceValue<T>(ushort tagCode, ushort numDescr)
        {
            // Returns default(T) when the tag has no entry, when the descriptor has no value, or
            // when the stored object is not exactly a T. No conversion is made, so a stored ushort
            // read as int returns 0. Nothing is created here.
            RcpPlusValue val = (RcpPlusValue)m_rcpPlusValues[tagCode];
            if (val != null &&
                val.TryGetValue(numDescr, out object valObj) &&
                valObj is T tVal)
            {
                return tVal;
            }

            return default;
        }

        /// <summary>
        /// Get the RCP+ value object.
        /// </summary>
        /// <param name="tagCode">The RCP+ tag code.</param>
        /// <returns>Returns the RCP+ value or null.</returns>
        public override RcpPlusValue GetDeviceValue(ushort tagCode)
        {
            // Unlike the OpCode overload, this overload never creates an entry and can return
            // null.
            return (RcpPlusValue)m_rcpPlusValues[tagCode];
        }

        /// <summary>
        /// Takes the upper 16 bits of the opcode as the tag code. Example: 0xD03F0130 gives 0xD03F.
        /// </summary>
        public static ushort OpCodeConvert(OpCode opCode)
        {
            return (ushort)((((uint)opCode) & 0xffff0000) >> 0x10);
        }

        /// <summary>
        /// Get the RCP+ value object.
        /// </summary>
        /// <param name="opCode">The RCP+ operator code.</param>
        /// <returns>Returns the RCP+ value or null.</returns>
        public override RcpPlusValue GetDeviceValue(OpCode opCode)
        {
            // A missing entry is created and stored with the indexer, which does not throw on a
            // duplicate key. This overload therefore never returns null, and callers can chain
            // GetUInt32 or GetByteArray directly.
            RcpPlusValue val = (RcpPlusValue)m_rcpPlusValues[OpCodeConvert(opCode)];
            if (val == null)
            {
                val = new RcpPlusValue(opCode, this);
                m_rcpPlusValues[val.TagCode] = val;
            }
            return val;
        }

        /// <summary>
        /// Get the BiCom value.
        /// </summary>
        /// <param name="opCode">The BiCom operator code.</param>
        /// <returns>Returns the BiCom value or null.</returns>
        public override BiComValue GetBiComValue(string opCode)
        {
            // The lookup key is normalised with GetOpCodeString. A missing entry is returned as a
            // new BiComValue that is not added to m_biComValues.
            BiComValue val = (BiComValue)m_biComValues[BiComValue.GetOpCodeString(opCode)];
            if (val == null)
            {
                val = new BiComValue(opCode, this);
            }
            return val;
        }

        /// <summary>
        /// Builds a key from the hardware and software versions. The gateway type gets a fixed key.
        /// Devices whose HWVersion is not exactly 8 characters get an empty key. The JSON type
        /// scheme is checked before BiCom. Example: PlatformVersion 3, DeviceClass 'A' and
        /// ProductID 12 give "p3Ai12-sw" followed by SWVersion. BiCom devices with known properties
        /// get "-type" and the ASCII hex type string appended.
        /// </summary>
        public override string GetHwSwKey()
        {
            if (Type == DeviceType.BME_GATEWAY)
            {
                return "BarcoRCPAgent";
            }
            else if (HWVersion.Length != 8)
            {
                return string.Empty;
            }
            //new sw scheme
            else if (TypeInfo.TypeScheme == TypeSchemeEn.RcppDeviceIDjson)
            {
                // pXYiZ-swSWVERSION
                //  pX  = platform version
                //  Y   = class of device
                //  iZ  = productID
                return $"p{TypeInfo.PlatformVersion}{(char)TypeInfo.DeviceClass}i{TypeInfo.ProductID}-sw{SWVersion}";
            }

            else if (TypeInfo.Protocol.HasFlag(DTProtocol.BiCom) &&
              m_biComDeviceProperties != null)
            {
                return "hw" + HWVersion + "-sw" + SWVersion + "-type" + m_biComDeviceProperties.TypeStringAsciiHex;
            }
            return "hw" + HWVersion + "-sw" + SWVersion;
        }

        /// <summary>
        /// Get the coder id of the channel.
        /// </summary>
        /// <param name="line">The video input line.</param>
        /// <param name="streamID">A valid stream id > 0.</param>
        /// <returns>Return the coder id of the stream or 0 if invalid.</returns>
        public override ushort GetVideoCoderId(ushort line, int streamID)
        {
            if (m_deviceCapability == null)
            {
                return 0;
            }

            if (streamID == 0)
            {
                return 0;
            }

            int cnt = streamID;
            foreach (SectionVideo v in m_deviceCapability.sectionVideo)
            {
                if (v.InputNo == line)
                {
                    cnt--;
                    if (cnt == 0) //found
                    {
                        return v.Identifier;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Does the reverse lookup: it returns the input of the first coder with this identifier,
        /// or 0 when capabilities are missing, when coderId is 0, or when no coder matches.
        /// </summary>
        public ushort GetVideoLineOfCoder(ushort coderId)
        {
            if (m_deviceCapability == null)
            {
                return 0;
            }
            if (coderId == 0)
            {
                return 0;
            }
            foreach (SectionVideo v in m_deviceCapability.sectionVideo)
            {
                if (v.Identifier == coderId)
                {
                    return v.InputNo;
                }
            }
            return 0;
        }

        /// <summary>
        /// Runs synchronously. An unknown line throws at once instead of returning a faulted task.
        /// The coder id is cast to byte, so only its low 8 bits reach RtpStreamer, and a 0 from
        /// GetVideoCoderId is passed on as 0.
        /// </summary>
        public override Task<IDisposable> Stream(int line, int stream, Action<byte[]> receiveFrame, CancellationToken cancellationToken)
        {
            if (m_cameras.TryGetValue(line, out ISubDevice camera))
            {
                var encoderId = (byte)GetVideoCoderId((ushort)line, stream);
                var streamer = new RtpStreamer(camera, encoderId, true, receiveFrame, cancellationToken);
                return Task.FromResult((IDisposable)streamer);
            }

            throw new Exception($"No camera found for line {line}");
        }

        /// <summary>
        /// Photo bytes are cached by device Type, so all devices of one type share one fetched
        /// photo. On a cache miss, devices with SWVersionInt 1904 or above first download
        /// photos.json to pick a photo name. Older devices go straight to the default name. The
        /// task completes from inside the HTTP callback.
        /// </summary>
        public override Task<Image> GetDeviceImage(CancellationToken cancellationToken)
        {
            if (s_deviceImages.TryGetValue(Type, out var deviceImage))
            {
                return Task.FromResult((Image)new ImageConverter().ConvertFrom(deviceImage));
            }

            var tcs = new TaskCompletionSource<Image>();
            Action<string, bool> loadPicture = (string photoPath, bool defaultImage) =>
            {
                // An empty name faults the task, because there is nothing to request.
                if (string.IsNullOrEmpty(photoPath))
                {
                    tcs.SetException(new Exception("No photo available"));
                    return;
                }
                // A leading slash is added, so a relative name becomes a path on the device's HTTP
                // server.
                if (!photoPath.StartsWith("/"))
                {
                    photoPath = "/" + photoPath;
                }

                HttpClient.SendAsync(photoPath, null, (AdvHttpClientResponse response) =>
                {
                    try
                    {
                        // Errors are thrown into the catch below, so every failure reaches tcs as
                        // an exception or as a cancellation.
                        if (response.Error)
                        {
                            throw new Exception(response.ErrorMessage);
                        }
                        if (response.Completed)
                        {
                            using (var ms = new MemoryStream())
                            {
                                response.Stream.CopyTo(ms);
                                response.Stream.Close();
                                var bytes = ms.ToArray();
                                var imageType = WebImageLoader.ImageCheck(bytes);
                                // Payloads detected as one of the invalid image types are rejected
                                // before conversion, so a non-image response faults the task
                                // instead of producing a broken Image.
                                if (WebImageLoader.InvalidImageTypes.Contains(imageType))
                                {
                                    throw new InvalidDataException();
                                }
                                var image = (Image)new ImageConverter().ConvertFrom(bytes);
                                tcs.SetResult(image);
                                // Default photos are not cached, so a later call still tries to
                                // get the device-specific photo.
                                if(!defaultImage)
                                {
                                    s_deviceImages.AddOrUpdate(Type, bytes, (key, oldValue) => bytes);
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        tcs.TrySetCanceled();
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                }, null);

            };

            if (SWVersionInt >= 1904)
            {
                HttpDownloadStringAsync(new DeviceValueRequest("/js/photos.json", new ValueOptions(new ValueResponseEvent((string id, object val, ValueOptions vo) =>
                {
                    // A null download result falls back to the default name and is flagged as a
                    // default image, so that photo is not cached.
                    string photoName = val != null ? PhotosMap.GetPhotoName(val.ToString(), this) : PhotosMap.GetDefaultName(this);
                    loadPicture(photoName, val == null);
                }), null)));
            }
            else
            {
                loadPicture(PhotosMap.GetDefaultName(this), true);
            }


            return tcs.Task;
        }

        /// <summary>
        /// The device URL always gets a trailing slash before the file name is added. AutoDomePlus
        /// always uses snap_any.jpg with a fixed medium size, whatever the quality or overlay
        /// settings. Example: input 1, quality "M" and overlay enabled append
        /// "snap.jpg?JpegCam=1&amp;JpegSize=M&amp;VCAOverlay=1".
        /// </summary>
        public override string GetSnapshotURL(int videoInput, string quality = "", bool vcd = true)
        {
            string deviceUrl = HttpUrl;
            if (!deviceUrl.EndsWith("/"))
            {
                deviceUrl += "/";
            }
            //Special handling for AUTODOMEPlus Cameras
            if (Type == DeviceType.AutoDomePlus)
            {
                return deviceUrl + "snap_any.jpg?JpegCam=" + videoInput + "&JpegSize=M"; //must be medium, otherwise maybe problems with LandingPage
            }
            else
            {
                string url = deviceUrl + "snap.jpg?JpegCam=" + videoInput;
                if (!string.IsNullOrEmpty(quality))
                {
                    url += "&JpegSize=" + quality;
                }
                if (vcd && Settings.Settings.RenderVCD)
                {
                    if (url.Contains(".jpg?"))
                    {
                        url += "&VCAOverlay=1";
                    }
                    else
                    {
                        url += "?VCAOverlay=1";
                    }
                }
                return url;
            }
        }

        /// <summary>
        /// Storage manager family devices read a 32-bit value at opcode 0xD03F0130. Other devices
        /// read bytes 4 to 7 of a VariantID payload that must be exactly 12 bytes long. Both paths
        /// fall back to XmlDeviceDetails.VariantID when the result is 0. GetDeviceValue(OpCode)
        /// never returns null, so the Get calls need no null check.
        /// </summary>
        public override uint GetVariantIdOrSubmodelType()
        {
            uint variantIdOrSubmodelType = 0;

            if (IsStorageManagerFamilyT(Ut.ParseAsciiHex(HWVersion)))
            {
                variantIdOrSubmodelType = GetDeviceValue((OpCode)0xD03F0130).GetUInt32();
                if (variantIdOrSubmodelType == 0 && XmlDeviceDetails != null)
                {
                    variantIdOrSubmodelType = XmlDeviceDetails.VariantID;
                }
            }
            else
            {
                byte[] typeData = GetDeviceValue(OpCode.VariantID).GetByteArray();
                if (typeData != null && typeData.Length == 12)
                {
                    variantIdOrSubmodelType = ConvertArray.ToUInt32(typeData, 4);
                }

                if (variantIdOrSubmodelType == 0 && XmlDeviceDetails != null)
                {
                    variantIdOrSubmodelType = XmlDeviceDetails.VariantID;
                }
            }
            return variantIdOrSubmodelType;
        }

        /// <summary>
        /// Works like GetVariantIdOrSubmodelType and also fills productID from bytes 0 to 3 of the
        /// payload. Each ID falls back to the XML details on its own when it is 0. The storage
        /// manager path never sets productID, so it stays 0 there.
        /// </summary>
        public void GetDeviceTypeIDs(out uint productID, out uint variantID)
        {
            productID = 0;
            variantID = 0;
            if (IsStorageManagerFamilyT(Ut.ParseAsciiHex(HWVersion)))
            {
                RcpPlusValue val = GetDeviceValue((OpCode)0xD03F0130);
                variantID = val.GetUInt32();
                if (variantID == 0 && XmlDeviceDetails != null)
                {
                    variantID = XmlDeviceDetails.VariantID;
                }
            }
            else
            {
                byte[] typeData = GetDeviceValue(OpCode.VariantID).GetByteArray();
                if (typeData != null && typeData.Length == 12)
                {
                    productID = ConvertArray.ToUInt32(typeData, 0);
                    variantID = ConvertArray.ToUInt32(typeData, 4);
                }

                if (XmlDeviceDetails != null)
                {
                    if (productID == 0)
                    {
                        productID = XmlDeviceDetails.ProductID;
                    }
                    if (variantID == 0)
                    {
                        variantID = XmlDeviceDetails.VariantID;
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the cache for descriptor 0 and accepts payloads of 12 bytes or more. Bytes 8
        /// to 11 give the frontend family. When the payload is missing or short, the XML details
        /// are used, with BicomID as the frontend family. It returns false only when both sources
        /// are missing.
        /// </summary>
        public bool TryGetDeviceTypeIDs(out uint productID, out uint variantID, out uint frontendFamilyID)
        {
            productID = 0;
            variantID = 0;
            frontendFamilyID = 0;

            byte[] typeData = GetDeviceValue(OpCode.VariantID).GetByteArray(0);
            if (typeData == null || typeData.Length < 12)
            {
                return TryGetDeviceTypeIDsFromXmlDeviceDetails(out productID, out variantID, out frontendFamilyID);
            }

            productID = ConvertArray.ToUInt32(typeData, 0);
            variantID = ConvertArray.ToUInt32(typeData, 4);
            frontendFamilyID = ConvertArray.ToUInt32(typeData, 8);
            return true;
        }

        /// <summary>
        /// Unlike TryGetDeviceTypeIDs, this checks the XML details first and sends a live request
        /// for descriptor 0 only when they are missing. A null reply or one shorter than 12 bytes
        /// throws InvalidDatatTypeException instead of returning zeros.
        /// </summary>
        public async Task<(uint productID, uint variantID, uint frontendFamilyID)> GetDeviceTypeIDsAsync(CancellationToken cancellationToken)
        {
            uint productID = 0;
            uint variantID = 0;
            uint frontendFamilyID = 0;

            if (TryGetDeviceTypeIDsFromXmlDeviceDetails(out productID, out variantID, out frontendFamilyID))
            {
                return (productID, variantID, frontendFamilyID);
            }

            var response = await DoRcppRequest((uint)OpCode.VariantID, 0, null, cancellationToken);
            if (response == null || response.Length < 12)
            {
                throw new InvalidDatatTypeException();
            }

            productID = ConvertArray.ToUInt32(response, 0);
            variantID = ConvertArray.ToUInt32(response, 4);
            frontendFamilyID = ConvertArray.ToUInt32(response, 8);

            return (productID, variantID, frontendFamilyID);
        }

        /// <summary>
        /// All three IDs are 0 and the result is false when XmlDeviceDetails is null.
        /// </summary>
        private bool TryGetDeviceTypeIDsFromXmlDeviceDetails(out uint productID, out uint variantID, out uint frontendFamilyID)
        {
            productID = 0;
            variantID = 0;
            frontendFamilyID = 0;
            if (XmlDeviceDetails == null)
            {
                return false;
            }
            productID = XmlDeviceDetails.ProductID;
            variantID = XmlDeviceDetails.VariantID;
            frontendFamilyID = XmlDeviceDetails.BicomID;
            return true;
        }

        /// <summary>
        /// Decodes the payload into the descriptor slot by the entry's data type. POctet takes all
        /// remaining bytes, so an empty payload stores an empty array. An unknown type returns
        /// false without sending an event. A read exception sends an error event and a server error
        /// log entry, and also returns false.
        /// </summary>
        private bool SetRcppValue(RcpPlusValue rcppValue, IRcpHeader hdr, IRTRcpInputStream ris, ValueOptions vo)
        {
            try
            {
                switch (rcppValue.DataType)
                {
                    case RcppDataType.Flag:
                        rcppValue.SetValue(hdr.num, ris.readFlag());
                        break;
                    case RcppDataType.TOctet:
                        rcppValue.SetValue(hdr.num, ris.readOctet());
                        break;
                    case RcppDataType.TWord:
                        rcppValue.SetValue(hdr.num, ris.readUShort());
                        break;
                    case RcppDataType.TInt:
                        rcppValue.SetValue(hdr.num, ris.readInt());
                        break;
                    case RcppDataType.TDWord:
                        rcppValue.SetValue(hdr.num, ris.readULong());
                        break;
                    case RcppDataType.POctet:
                        int length = ris.available();
                        byte[] bytes = new byte[length];
                        ris.read(bytes, 0, length);
                        rcppValue.SetValue(hdr.num, bytes);
                        break;
                    case RcppDataType.PString:
                        rcppValue.SetValue(hdr.num, ris.readString());
                        break;
                    case RcppDataType.PUnicode:
                        rcppValue.SetValue(hdr.num, ris.readWString());
                        break;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                vo.ErrorMessage = "Error reading response payload";
                SendRcpPlusEvent(hdr, vo);
                LogNet(LoggingType.RcppErrorServer, hdr, null, vo);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only removes the descriptor's slot and always returns true. The caller decides whether a
        /// change is processed.
        /// </summary>
        private bool SetRcppValueToNull(RcpPlusValue rcppValue, IRcpHeader hdr, ValueOptions vo)
        {
            rcppValue.Remove(hdr.num);
            return true;
        }
        /// <summary>
        /// Records the camera frontend ID in the cached BiCom value and the BiCom properties. IDs
        /// from 37 to 63 inclusive are stored as 0. The value is written only when it differs from
        /// the cached one, high byte first, with each byte masked by
        /// AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS, and then a Type property change is sent. A 0 sets
        /// the not-available warning. The first nonzero ID after a 0 clears the warning, and
        /// m_cameraFrontendIDOld tracks this change.
        /// </summary>
        public void SetBicomFrontendID(ushort cameraFrontendID)
        {
            if (m_shutdown) return;
            if ((cameraFrontendID >= 37) && (cameraFrontendID <= 63))
            {
                cameraFrontendID = 0;
            }
            BiComDeviceProperties bicom = null;
            // New properties are stored in m_biComDeviceProperties only when Capabilities has
            // none. Otherwise the existing instance from Capabilities is updated.
            if (!Capabilities.TryGetBiCom(out bicom))
            {
                bicom = new BiComDeviceProperties(Type);
                m_biComDeviceProperties = bicom;
            }

            BiComValue biComValue = GetBiComValue("bicom:0002010001us");
            if (biComValue == null || biComValue.GetUInt16() != cameraFrontendID)
            {
                byte[] cmd = new byte[2];
                cmd[0] = (byte)((cameraFrontendID >> 8) & AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS);
                cmd[1] = (byte)(cameraFrontendID & AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS);
                this.AddBiComValueSilent("bicom:0002010001us", cmd);
                bicom.SetType(cameraFrontendID);
                SendPropertyChangedEvent(DBProperty.Type);
            }

            if (cameraFrontendID == 0)
            {
                SetMessage(MessageType.Warning, MSG_CameraFrontendNotAvailable);
            }
            else if (m_cameraFrontendIDOld == 0)
            {
                SetMessage(MessageType.Warning, null);
            }
            m_cameraFrontendIDOld = cameraFrontendID;
        }
    }
}
