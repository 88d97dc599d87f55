/*
 * Reads the recording status of every device of an IIoTarget for
 * RecordingStatusLogic and restarts recordings by a span switch.
 *
 * Read() sends, per device and one after the other, CONF_RECORDING_STATUS, CONF_BACKUP_RECORDING_STATUS
 * and CONF_ISCSI_MULTIPATH_STATE (num 0), then raises StatusRead with the three answers in one
 * RequestTag; when every device has answered it raises ReadDone. A failed read leaves its part empty.
 * ForceSpanSwitchAfterRead(recording) makes the next Read() end with CONF_REC_SPAN_MGR_w (one byte:
 * the recording, 0xff = all) to every device, raising SpanSwitch(device, success) for each answer and
 * SpanSwitchDone after the last one.
 *
 * Payload of CONF_RECORDING_STATUS (all numbers big-endian): 16 bytes per recording entry,
 *   0 camera (1 byte, 1-based; 0 = none, 0xff = camera state unknown)
 *   1 recording index (1 byte, RecStatus.RecordingIndex bit: 1 primary, 2 mirror)
 *   2 status (1 byte, RecStatus.Status)
 *   3 error (1 byte, RecStatus.Error, 0 = none)
 *   4 data rate in kbps (uint32)
 *   8 current recording span: target IP address (uint32), target index (uint16), LUN (uint16).
 * Payload of CONF_BACKUP_RECORDING_STATUS: one byte per camera (camera 1 first): 0 idle, 1 active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>Storage locations of a device, one bit per location number (1 &lt;&lt; location).</summary>
    [Flags]
    public enum StorageMedium
    {
        None = 0,
    }

    public class RecordingStatus
    {
        public const int EntrySize = 16;

        public static string tr(string text)
        {
            return Britetec.Translator.Translate("RecordingStatus", text);
        }

        /// <summary>The answers of one device's read.</summary>
        public class RequestTag
        {
            public IDevice device;
            public List<RecStatus> recStatus = new List<RecStatus>();
            public ConfIscsiMultipathState iscsiMultipathState;
            public byte[] backupRecStatus;
        }

        public class RecStatus
        {
            public enum Status : byte { IDLE = 0, RUNNING = 1, PENDING = 2, ERROR = 3, OFFLINE = 4 }

            [Flags]
            public enum RecordingIndex : byte { PRIMARY = 1, MIRROR = 2 }

            public enum Error : byte { ERR_NONE = 0 }

            public struct RecSpan
            {
                public uint ip;
                public ushort targetIdx;
                public ushort lun;

                public bool IsZero()
                {
                    return ip == 0 && targetIdx == 0 && lun == 0;
                }
            }

            public byte camera;
            public RecordingIndex recIdx;
            public Status status;
            public Error error;
            public uint datarate;
            public RecSpan currentRecSpan;

            /// <summary>Reads the entry at offset (see the payload format at the top of the file).</summary>
            public RecStatus(byte[] data, int offset)
            {
                camera = data[offset];
                recIdx = (RecordingIndex)data[offset + 1];
                status = (Status)data[offset + 2];
                error = (Error)data[offset + 3];
                datarate = ReadUInt32(data, offset + 4);
                currentRecSpan.ip = ReadUInt32(data, offset + 8);
                currentRecSpan.targetIdx = (ushort)((data[offset + 12] << 8) | data[offset + 13]);
                currentRecSpan.lun = (ushort)((data[offset + 14] << 8) | data[offset + 15]);
            }

            private static uint ReadUInt32(byte[] data, int offset)
            {
                return (uint)(data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]);
            }

            public static string StatusToString(Status status)
            {
                switch (status)
                {
                    case Status.IDLE: return tr("Idle");
                    case Status.RUNNING: return tr("Running");
                    case Status.PENDING: return tr("Pending");
                    case Status.ERROR: return tr("Error");
                    case Status.OFFLINE: return tr("Offline");
                }
                return status.ToString();
            }

            public static string RecordingIdxToString(RecStatus rs)
            {
                return rs.recIdx == RecordingIndex.MIRROR ? tr("Recording 2") : tr("Recording 1");
            }
        }

        public static class BackupRecStatus
        {
            public static string ANRstatus(byte[] backupRecStatus, byte camera)
            {
                bool active = backupRecStatus != null && camera >= 1 && camera <= backupRecStatus.Length
                    && backupRecStatus[camera - 1] != 0;
                return tr("ANR:") + " " + (active ? tr("active") : tr("idle"));
            }
        }

        public delegate void StatusReadEvent(RequestTag rt);
        public delegate void SpanSwitchEvent(IDevice device, bool success);

        public event StatusReadEvent StatusRead;
        public event EventHandler ReadDone;
        public event EventHandler SpanSwitchDone;
        public event SpanSwitchEvent SpanSwitch;

        private readonly IIoTarget m_targets;
        private readonly object m_lock = new object();
        private int m_outstandingReads;
        private int m_outstandingSwitches;
        private byte? m_spanSwitchRecording;

        public RecordingStatus(IIoTarget targets)
        {
            m_targets = targets;
        }

        public bool HasOutstandingSpanSwitch()
        {
            lock (m_lock)
            {
                return m_spanSwitchRecording.HasValue || m_outstandingSwitches > 0;
            }
        }

        public void ForceSpanSwitchAfterRead(byte recording)
        {
            lock (m_lock)
            {
                m_spanSwitchRecording = recording;
            }
        }

        public void Read()
        {
            List<IDevice> devices = m_targets?.Devices?.Where(d => d != null).ToList() ?? new List<IDevice>();
            lock (m_lock)
            {
                m_outstandingReads = devices.Count;
            }
            if (devices.Count == 0)
            {
                Finish();
                return;
            }
            foreach (IDevice device in devices)
            {
                RequestTag rt = new RequestTag { device = device };
                device.ReadDeviceValue(RcppOpCodes.CONF_RECORDING_STATUS, 0, new ValueOptions(OnRecordingStatus, rt));
            }
        }

        private static byte[] Payload(object val, ValueOptions vo)
        {
            return vo.Error || vo.Status != 0 ? null : val as byte[];
        }

        private void OnRecordingStatus(string id, object val, ValueOptions vo)
        {
            RequestTag rt = (RequestTag)vo.Tag;
            byte[] data = Payload(val, vo);
            for (int i = 0; data != null && i + EntrySize <= data.Length; i += EntrySize)
            {
                rt.recStatus.Add(new RecStatus(data, i));
            }
            rt.device.ReadDeviceValue(RcppOpCodes.CONF_BACKUP_RECORDING_STATUS, 0, new ValueOptions(OnBackupStatus, rt));
        }

        private void OnBackupStatus(string id, object val, ValueOptions vo)
        {
            RequestTag rt = (RequestTag)vo.Tag;
            rt.backupRecStatus = Payload(val, vo);
            rt.device.ReadDeviceValue(RcppOpCodes.CONF_ISCSI_MULTIPATH_STATE, 0, new ValueOptions(OnMultipathState, rt));
        }

        private void OnMultipathState(string id, object val, ValueOptions vo)
        {
            RequestTag rt = (RequestTag)vo.Tag;
            byte[] data = Payload(val, vo);
            if (data != null)
            {
                rt.iscsiMultipathState = new ConfIscsiMultipathState(data);
            }
            StatusRead?.Invoke(rt);
            bool last;
            lock (m_lock)
            {
                last = --m_outstandingReads == 0;
            }
            if (last)
            {
                Finish();
            }
        }

        /// <summary>Raises ReadDone, then sends a requested span switch to every device.</summary>
        private void Finish()
        {
            ReadDone?.Invoke(this, EventArgs.Empty);
            List<IDevice> devices;
            byte recording;
            lock (m_lock)
            {
                if (!m_spanSwitchRecording.HasValue)
                {
                    return;
                }
                recording = m_spanSwitchRecording.Value;
                m_spanSwitchRecording = null;
                devices = m_targets?.Devices?.Where(d => d != null).ToList() ?? new List<IDevice>();
                m_outstandingSwitches = devices.Count;
            }
            if (devices.Count == 0)
            {
                SpanSwitchDone?.Invoke(this, EventArgs.Empty);
                return;
            }
            foreach (IDevice device in devices)
            {
                device.WriteDeviceValue(RcppOpCodes.CONF_REC_SPAN_MGR_w, 0, new byte[] { recording }, new ValueOptions(OnSpanSwitch, device));
            }
        }

        private void OnSpanSwitch(string id, object val, ValueOptions vo)
        {
            SpanSwitch?.Invoke((IDevice)vo.Tag, !vo.Error && vo.Status == 0);
            bool last;
            lock (m_lock)
            {
                last = --m_outstandingSwitches == 0;
            }
            if (last)
            {
                SpanSwitchDone?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public static class RecordingStatusErrorExtensions
    {
        public static string GetErrorString(this RecordingStatus.RecStatus.Error error, StorageMedium medium)
        {
            return RecordingStatus.tr("Error") + " " + (int)error;
        }
    }
}
