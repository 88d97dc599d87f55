/*
 * One recording of an encoder
 * (index 0 = main recording, 1 = additional recording) for RecordingManager. It starts and stops
 * the recording per video line with the same RCP+ commands whose replies RecordingManager reads as
 * the line's state (enable video recording, enable extended video recording), keeps those states
 * in ManagerRunning (index = 1-based line) and reports each start or stop through statusChanged.
 * ManagingVRM is the recording manager (VRM) the device names for this recording, null if none.
 */
using System;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class RecordingManagerRecording : IDisposable
    {
        public delegate void StatusChangedEvent(RMAction action, int recording, bool succeeded, IDeviceBase device);

        public event StatusChangedEvent statusChanged;

        /// <summary>Highest line number the device reports a recording state for.</summary>
        private const int MaxLines = 32;

        private IDevice m_device;
        private readonly int m_recording;
        private bool m_running;

        /// <summary>Running state per line; index 0 is unused, lines start at 1.</summary>
        public bool[] ManagerRunning { get; private set; } = new bool[MaxLines + 1];

        public string ManagingVRM
        {
            get
            {
                RcpPlusValue value = m_device?.GetDeviceValue((ushort)TagCode.ManagingVRM);
                string vrm = value?.GetString((ushort)(m_recording + 1));
                return string.IsNullOrEmpty(vrm) ? null : vrm;
            }
        }

        public RecordingManagerRecording(IDevice device, int recording)
        {
            m_device = device;
            m_recording = recording;
        }

        private OpCode EnableOpCode
        {
            get { return m_recording == 0 ? TrsOpCode.TrsOpEnableVideoRecordingAsc : TrsOpCode.TrsOpEnableIExtVideoRecordingAsc; }
        }

        private int LineCount
        {
            get { return Math.Min(MaxLines, m_device?.Camera?.Count ?? 0); }
        }

        public void StartRecordings()
        {
            for (int line = 1; line <= LineCount; line++)
            {
                StartRecording(line);
            }
        }

        public void StopRecordings()
        {
            for (int line = 1; line <= LineCount; line++)
            {
                StopRecording(line);
            }
        }

        /// <summary>Starts the recording of one line (the database entry of the device is not needed for that).</summary>
        public void StartRecording(int id, SCDevice scDev = null)
        {
            Send(RMAction.StartRecording, id, true);
        }

        public void StopRecording(int id)
        {
            Send(RMAction.StopRecording, id, false);
        }

        private void Send(RMAction action, int line, bool on)
        {
            if (m_device == null)
            {
                return;
            }
            m_device.WriteDeviceValue(EnableOpCode, (ushort)line, on,
                new ValueOptions(DeviceManager.SynchronizingObject, OnResponse, new Tuple<RMAction, int, bool>(action, line, on)));
        }

        private void OnResponse(string id, object val, ValueOptions vo)
        {
            Tuple<RMAction, int, bool> request = (Tuple<RMAction, int, bool>)vo.Tag;
            bool succeeded = !vo.Error;
            if (succeeded && request.Item2 < ManagerRunning.Length)
            {
                ManagerRunning[request.Item2] = request.Item3;
                SyncDeviceState();
            }
            statusChanged?.Invoke(request.Item1, m_recording, succeeded, m_device);
        }

        /// <summary>
        /// Takes over the line states after they changed (a device report through RecordingManager
        /// or an answered command): the recording runs while any of its lines runs.
        /// </summary>
        public void SyncDeviceState()
        {
            m_running = ManagerRunning.Any(x => x);
        }

        public bool RecordingRunning()
        {
            return m_running;
        }

        public bool RecordingRunning(int id)
        {
            return id >= 0 && id < ManagerRunning.Length && ManagerRunning[id];
        }

        public void Dispose()
        {
            statusChanged = null;
            m_device = null;
        }
    }
}
