/*
 * Tracks main and additional recording for one encoder device and raises events when they change.
 * Init decides whether the device has one recording or two from its features and firmware. It then
 * builds one RecordingManagerRecording per recording and relays their action results through
 * actionStatusChanged. UpdateHdMgr asks the device for each camera's recording state; the replies
 * pass through OnHdMgrResponse into MessageReceived, which also accepts pushed messages, updates
 * the per-line running flags and raises statusChanged only when a flag changes. For an XF40 at
 * firmware 848 or later, Init first issues two reads and returns, and ValueReceived calls Init
 * again with reinit once both values are cached. The Start, Stop and running methods forward to
 * index 0 (main) or 1 (additional) and ignore any index at or above RecordingCount.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Recording manager
    /// </summary>
    public class RecordingManager : IDisposable, IMessageConsumer
    {
        /// <summary>
        /// Recording status changed delegate
        /// </summary>
        /// <param name="device">Device</param>
        /// <param name="line">ID of device related to event</param>
        /// <param name="recording">1 for main recording, 2 for additional recording</param>
        /// <param name="running">true for running; false for stopped</param>
        public delegate void RecordingStatusChangedEvent(IDevice device, int line, int recording, bool running);
        /// <summary>
        /// Status of recording changed event<br/>
        /// Device, line, recording, running
        /// </summary>
        public event RecordingStatusChangedEvent statusChanged;
        /// <summary>
        /// Event for action status
        /// </summary>
        public event Action<RMAction, int, bool, IDeviceBase> actionStatusChanged;

        /// <summary>
        /// Supported recording counts
        /// </summary>
        private RecordingManagerRecording[] m_recording = null;
        /// <summary>
        /// Supported recording counts
        /// </summary>
        private int m_recordingCount = 0;

        /// <summary>
        /// Device
        /// </summary>
        private IDevice m_device = null;

        /// <summary>
        /// Recording count
        /// </summary>
        public int RecordingCount { get { return m_recordingCount; } }
        /// <summary>
        /// Access recordings
        /// </summary>
        public RecordingManagerRecording[] Recording { get { return m_recording; } }

        /// <summary>
        /// Create recording manager
        /// </summary>
        public RecordingManager()
        {
            // Two slots is the upper bound: recordingCount in Init starts at 1 and at most one
            // branch adds 1.
            m_recording = new RecordingManagerRecording[2];
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Resetting the count first makes every count-bounded method (StartRecordings,
            // RecordingRunning and the others) act as if no recordings exist.
            m_recordingCount = 0;

            for (int i = 0; i < m_recording.Length; i++)
            {
                if (m_recording[i] != null)
                    m_recording[i].Dispose();

                m_recording[i] = null;
            }
        }

        /// <summary>
        /// Get refreshed events (i.e. initialize)
        /// </summary>
        /// <param name="id">id as string</param>
        /// <param name="val">object Value</param>
        /// <param name="vo">Value options</param>
        private void ValueReceived(string id, object val, ValueOptions vo)
        {
            // Because && binds tighter than ||, this reads as (val not null and AuxRecordingState)
            // or CameraStateAsc. A CameraStateAsc reply therefore gets through even when val is
            // null.
            if (val != null &&
                RcppUtil.IsEqualTag(id, TrsOpCode.TrsOpAuxRecordingState) || RcppUtil.IsEqualTag(id, TrsOpCode.TrsOpCameraStateAsc))
            {
                // The two reads from Init finish independently, and each reply checks the cache
                // for both values. Only once both are present does Init rerun with reinit, which
                // takes the cached-value path.
                RcpPlusValue rpt = m_device.GetDeviceValue((ushort)RcppTagCode.HDRecordType);
                RcpPlusValue csa = m_device.GetDeviceValue(TrsOpCode.TrsOpCameraStateAsc);

                if (rpt != null && csa != null)
                    Init(m_device, true);
            }
        }

        /// <summary>
        /// Initialize <see cref="RecordingManager"/> for given device<br/>
        /// note: should be done once for every new device</br>
        /// </summary>
        /// <param name="device">Device</param>
        /// <param name="reinit">Force reinitialization</param>
        public void Init(IDevice device, bool reinit = false)
        {
            // The device is stored before the encoder check, and ValueReceived and UpdateHdMgr
            // read it. A non-encoder returns without touching the recordings or HD manager states.
            m_device = device;
            DeviceTypeInfo dtInfo = device.TypeInfo;

            // not an encoder
            if (!dtInfo.FeatureSet.HasFlag(DeviceFeature.Encoder))
                return;

            // assume only main recording
            int recordingCount = 1;

            // The if/else-if chain allows at most one extra recording. A VIPX above firmware 1024,
            // or any device with a camera, gets two recordings with no further reads. Only an XF40
            // at firmware 848 or later reaches the EHDR checks.
            if (RcppUtil.IsDeviceFamily(device, VersionTools.DeviceFamilyType.VIPX, ">", 1024) ||
                dtInfo.FeatureSet.HasFlag(DeviceFeature.Camera))
                // VIP-X above firmware 1024 or device with a camera:
                // assume additional recording
                recordingCount++;
            else if (device.Type == Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.XF40 &&
                     RcppUtil.IsDeviceFirmwareVersion(device, ">=", 848))
                // firmware 848 or later: read ehdr support before adding the recording
                if (!reinit)
                {
                    // Both replies go to ValueReceived. Because of the return below, the first
                    // Init call for such a device leaves the recording count and objects unchanged
                    // and skips UpdateHdMgr.
                    m_device.ReadDeviceValue(TrsOpCode.TrsOpAuxRecordingState,
                        (ushort)TrsAuxRecordingState.Ehdr0State,
                                new ValueOptions(ValueReceived, null));

                    m_device.ReadDeviceValue(TrsOpCode.TrsOpCameraStateAsc,
                        (ushort)TrsCameraSubscribe.EHDRSequence,
                                new ValueOptions(ValueReceived, null));

                    return;
                }
                else
                {
                    // The reinit path uses only the cached values, with no round trip to the
                    // device.
                    RcpPlusValue rpt = m_device.GetDeviceValue((ushort)RcppTagCode.HDRecordType);
                    RcpPlusValue csa = m_device.GetDeviceValue(TrsOpCode.TrsOpCameraStateAsc);

                    if (csa != null && rpt != null)
                    {
                        // The first byte of HDRecordType is compared against the XF40 HD record
                        // type.
                        byte hdrType = rpt.GetByte(0);

                        bool availableEhdr = false;

                        if (csa != null)
                        {
                            byte[] ehdrValue = csa.GetByteArray((ushort)TrsCameraSubscribe.EHDRSequence);

                            // EHDR counts as available only when the sequence has at least 8 bytes
                            // and its first byte is nonzero. For example, [1,0,0,0,0,0,0,0]
                            // enables it, while a 4-byte array or a leading 0 does not.
                            if ((ehdrValue != null) && (ehdrValue.Length >= 8))
                                if (ehdrValue[0] != 0)
                                    availableEhdr = true;
                        }

                        // Both the record type and EHDR availability are required; otherwise the
                        // count stays at 1.
                        if (hdrType == (int)RcppRecordHDRType.HDRecordSupportXF40 && availableEhdr)
                            // ehdr is supported
                            recordingCount++;
                    }
            }

            // When the count is unchanged, the existing recording objects and their event
            // subscriptions are kept and only the states are read again.
            if (m_recordingCount != recordingCount)
            {
                // if recording count changes, re-initialize
                int oldRecordingCount = m_recordingCount;
                // The count stays at 0 during the rebuild and is set to the new value only after
                // the new objects are subscribed.
                m_recordingCount = 0;

                // Unsubscribing the old objects stops them from forwarding action results to this
                // manager after they are replaced.
                for (int i = 0; i < oldRecordingCount; i++)
                    if (m_recording[i] != null)
                    {
                        m_recording[i].statusChanged -= new RecordingManagerRecording.StatusChangedEvent(StatusChanged);
                        m_recording[i].Dispose();
                        m_recording[i] = null;
                    }

                for (int i = 0; i < recordingCount; i++)
                {
                    // The slot index doubles as the recording index, 0 for main and 1 for
                    // additional. When the count drops from 2 to 1, slot 1 is not rebuilt and
                    // falls outside the count-bounded methods.
                    m_recording[i] = new RecordingManagerRecording(device, i);
                    m_recording[i].statusChanged += new RecordingManagerRecording.StatusChangedEvent(StatusChanged);
                }

                m_recordingCount = recordingCount;
            }

            // Runs after every Init that gets this far, whether or not the count changed.
            UpdateHdMgr();
        }

        /// <summary>
        /// Read Hd Manager states
        /// </summary>
        public void UpdateHdMgr()
        {
            // Does nothing before Init has stored a device, or when the device reports no cameras.
            if (m_device == null || m_device.Camera == null)
                return;

            foreach (KeyValuePair<int, ISubDevice> kvp in m_device.Camera)
            {
                Camera camera = kvp.Value as Camera;

                if (camera == null)
                    continue;

                // Replies are marshalled through DeviceManager.SynchronizingObject, and the camera
                // travels with them as the options' context object.
                ValueOptions vOpts = new ValueOptions(DeviceManager.SynchronizingObject, OnHdMgrResponse, camera);

                // The camera ID is sent as the read's number, so the reply's number identifies the
                // line in MessageReceived.
                m_device.ReadDeviceValue(TrsOpCode.TrsOpEnableVideoRecordingAsc, (ushort)camera.ID, vOpts);

                // This second request, for the additional recording, is sent only when two
                // recordings exist. It uses a new ValueOptions built from vOpts.
                if (m_recordingCount == 2) // ehdr dual recording is supported: also request ehdr status
                    m_device.ReadDeviceValue(TrsOpCode.TrsOpEnableIExtVideoRecordingAsc, (ushort)camera.ID, new ValueOptions(vOpts));
            }
        }

        /// <summary>
        /// Responses to recording requests
        /// </summary>
        private void OnHdMgrResponse(string id, object val, ValueOptions vo)
        {
            if (val != null)
            {
                ushort numInfo = 0;
                uint opCodeInfo = 0;

                // The reply id is parsed back into an op code and line number. A reply whose id
                // cannot be parsed is dropped.
                if (RcpPlusValue.ParseControlId(id, ref opCodeInfo, ref numInfo))
                    MessageReceived(vo.Device, (OpCode)opCodeInfo, numInfo, val);
            }
        }

        /// <summary>
        /// Message received for recording status
        /// </summary>
        /// <param name="device">Device</param>
        /// <param name="opCode">Op code</param>
        /// <param name="num">Number value</param>
        /// <param name="val">Value</param>
        public void MessageReceived(IDevice device, OpCode opCode, ushort num, object val)
        {
            bool recordingState = false;
            int recordingIndex = 0;

            // A null value changes no state and raises no event.
            if (val == null)
                return;

            // The op code selects both the slot and how the value is decoded. Trs ops carry a
            // bool, while Cgi ops carry bytes whose first byte counts as running when it is above
            // 1 (2 gives true, 1 gives false). Any other op code is ignored.
            switch (opCode)
            {
                case TrsOpCode.TrsOpEnableVideoRecordingAsc:
                    // The cast throws if the value for this op code is not a bool.
                    recordingState = (bool)val;
                    break;

                case TrsOpCode.TrsOpEnableIExtVideoRecordingAsc:
                    recordingState = (bool)val;
                    recordingIndex = 1;
                    break;

                case CgiOpCode.CgiOpSubscrRecording1State:
                    recordingState = ((byte[])val)[0] > 1;
                    break;

                case CgiOpCode.CgiOpSubscrRecording2State:
                    recordingState = ((byte[])val)[0] > 1;
                    recordingIndex = 1;
                    break;

                default:
                    return;
            }

            // The num value is a 1-based line used directly as the index into ManagerRunning, so
            // index 0 is never set. Lines outside 1 to 32, or beyond the array, are ignored. For
            // example, num 3 with an array of length 5 updates element 3.
            if (num >= 1 && num <= 32 &&
                m_recording != null && m_recording[recordingIndex] != null &&
                m_recording[recordingIndex].ManagerRunning != null &&
                m_recording[recordingIndex].ManagerRunning.Length > num)
            {
                // A repeated report of the same state is ignored, so listeners see only real
                // transitions.
                if (m_recording[recordingIndex].ManagerRunning[num] != recordingState)
                {
                    // only if state changes
                    m_recording[recordingIndex].ManagerRunning[num] = recordingState;
                    // The flag is updated before SyncDeviceState runs, so the sync sees the new
                    // state.
                    m_recording[recordingIndex].SyncDeviceState();

                    // The recording argument passed here is the slot index, 0 or 1.
                    if (statusChanged != null)
                        statusChanged(device, num, recordingIndex, recordingState);
                }
            }
        }

        /// <summary>
        /// Start recordings for all encoders
        /// </summary>
        public void StartRecordings()
        {
            // The loop is bounded by the count, so it does nothing before Init has built
            // recordings or after Dispose.
            for (int i = 0; i < m_recordingCount; i++)
                m_recording[i].StartRecordings();
        }

        /// <summary>
        /// Start recordings for an encoder
        /// </summary>
        /// <param name="recording">Recording type (0-recording/1-ehdr)</param>
        public void StartRecordings(int recording)
        {
            // An index outside 0 to RecordingCount-1 is ignored without an error.
            if (recording < 0 || recording >= m_recordingCount) { return; }

            m_recording[recording].StartRecordings();
        }

        /// <summary>
        /// Start recording for encoder
        /// </summary>
        /// <param name="recording">Recording type (0-recording/1-ehdr)</param>
        /// <param name="id">Line id</param>
        public void StartRecording(int recording, int id, SCDevice scDev = null)
        {
            // The line id and optional SCDevice are passed on unchanged. An out-of-range recording
            // index does nothing.
            if (recording < 0 || recording >= m_recordingCount) { return; }

            m_recording[recording].StartRecording(id, scDev);
        }

        /// <summary>
        /// Stop recordings for all encoders
        /// </summary>
        public void StopRecordings()
        {
            if (m_recording == null) { return; }

            for (int i = 0; i < m_recordingCount; i++)
                m_recording[i].StopRecordings();
        }

        /// <summary>
        /// Stop recordings for all encoders
        /// </summary>
        /// <param name="recording">Recording type (0-recording/1-ehdr)</param>
        public void StopRecordings(int recording)
        {
            if (m_recording == null) { return; }

            // An out-of-range recording index is ignored, just as for StartRecordings.
            if (recording < 0 || recording >= m_recordingCount) { return; }

            m_recording[recording].StopRecordings();
        }

        /// <summary>
        /// Stop recording for encoder
        /// </summary>
        /// <param name="recording">Recording type (0-recording/1-ehdr)</param>
        /// <param name="id">Line id</param>
        public void StopRecording(int recording, int id)
        {
            if (m_recording == null) { return; }

            // The line id is passed to the selected recording unchanged.
            if (recording < 0 || recording >= m_recordingCount) { return; }

            m_recording[recording].StopRecording(id);
        }

        /// <summary>
        /// Get recording manager running flag for every recording
        /// </summary>
        /// <returns>Running recording managers</returns>
        public bool RecordingRunning()
        {
            // Returns true as soon as any recording reports running, and false when none exist.
            for (int i = 0; i < m_recordingCount; i++)
            {
                if (m_recording[i] != null &&
                    m_recording[i].RecordingRunning())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Recording running for given recording
        /// </summary>
        /// <param name="recording">Recording type (0-recording/1-ehdr)</param>
        /// <returns>True if recording running</returns>
        public bool RecordingRunning(int recording)
        {
            // An invalid or empty slot reports not running instead of throwing.
            if ((recording < 0) || (recording >= m_recordingCount) || (m_recording[recording] == null))
                return false;
            else
                return m_recording[recording].RecordingRunning();
        }

        /// <summary>
        /// Recording running for given recording
        /// </summary>
        /// <param name="recording">Recording type (0-recording/1-ehdr)</param>
        /// <param name="id">1 based input</param>
        /// <returns>True if recording running</returns>
        public bool RecordingRunning(int recording, int id)
        {
            // The 1-based line id is passed through as given.
            if ((recording < 0) || (recording >= m_recordingCount) || (m_recording[recording] == null))
                return false;
            else
                return m_recording[recording].RecordingRunning(id);
        }

        /// <summary>
        /// Get manager running flag
        /// </summary>
        public bool[] GetManagerRunning(int recording)
        {
            // An invalid index returns an empty array, so callers can loop over the result without
            // a null check.
            if (recording < 0 || recording >= m_recordingCount)
                return new bool[0];
            else
                return m_recording[recording].ManagerRunning;
        }

        /// <summary>
        /// On action status changed
        /// </summary>
        /// <param name="action">Action that has been performed</param>
        /// <param name="recording">Type of recording (0 regular, 1 alternative)</param>
        /// <param name="succeeded">Flag indicating if the actiona was successful</param>
        /// <param name="device">Device instance</param>
        private void StatusChanged(RMAction action, int recording, bool succeeded, IDeviceBase device)
        {
            // Relays each recording's action result to subscribers. The null-conditional call
            // makes having no subscriber harmless.
            actionStatusChanged?.Invoke(action, recording, succeeded, device);
        }

    }
}
