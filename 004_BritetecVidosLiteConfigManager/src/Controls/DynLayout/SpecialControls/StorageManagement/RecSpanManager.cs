/*
 * Lets the configuration tool read and write a recording device's storage assignment for its two
 * recordings, and the settings of up to eight remote storage devices. Storage assignments travel
 * as packed 16-byte RecSpanMgrData records through m_device's value read and write calls, and
 * replies come back to OnValueResponseRead or OnValueResponseWrite. Each RemoteDevice opens its
 * own RcpClient to its IP to fetch or store its initiator name, target password and management
 * mode. It counts the replies it gets and raises its done event once all of them have arrived.
 * RecSpanManager counts those per-device completions in OnInitiatorNameReceived and reports the
 * whole set once.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using System;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement.StorageList;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    public partial class RecSpanManager
    {
        /// <summary>
        /// rec carries the recording number, 1 or 2, that the read was for.
        /// </summary>
        public delegate void RecSpanReadDoneHandler(RecSpanManager sender, bool success, RecSpanMgrData[] info, ushort rec, IDevice device);

        public delegate void RecSpanWriteDoneHandler(RecSpanManager sender, bool success, RecSpanMgrData[] info, IDevice device);

        public delegate void RemoteDeviceReadDoneHandler(RecSpanManager sender, bool success, RemoteDevice[] rDevices);

        public delegate void RemoteDeviceWriteDoneHandler(RecSpanManager sender, bool success, RemoteDevice rDevice);

        public class RemoteDevice
        {
            public delegate void SecondaryDataReadDoneHandler(RemoteDevice sender, bool success, RemoteDevice device);

            public delegate void SecondaryDataWriteDoneHandler(RemoteDevice sender, bool success, RemoteDevice device);

            private string ip;

            private int idx;

            private string initiatorName;

            private string password;

            private ManagementMode state;

            /// <summary>
            /// Replies that succeeded in the current read or write. It is compared against
            /// valuesToTransmit together with valuesRWError.
            /// </summary>
            private int valuesReceived;

            private int valuesRWError;

            /// <summary>
            /// The number of replies the current operation waits for: 3 for a read, 1 for a write.
            /// </summary>
            private int valuesToTransmit;

            private const OpCode CONF_ISCSI_INITIATOR_NAME = OpCode.CONF_ISCSI_INITIATOR_NAME_READ;

            private const OpCode CONF_ISCSI_TARGET_PWD_WRITE = OpCode.CONF_ISCSI_TARGET_PASSWORD_WRITE;

            private const OpCode CONF_ISCSI_TARGET_PWD_READ = OpCode.CONF_ISCSI_TARGET_PASSWORD_READ;

            internal const OpCode CONF_REC_MGNT_READ = OpCode.CONF_REC_MGNT_READ;

            public string IpAddress
            {
                get
                {
                    return ip;
                }
                set
                {
                    ip = value;
                }
            }

            public int Index => idx;

            public string Password
            {
                get
                {
                    return password;
                }
                set
                {
                    password = value;
                }
            }

            public string InitiatorName => initiatorName;

            public ManagementMode Mode => state;

            public event SecondaryDataReadDoneHandler SecondaryDataReadDone;

            public event SecondaryDataWriteDoneHandler SecondaryDataWriteDone;

            public RemoteDevice(string ip, int idx)
            {
                this.ip = ip;
                this.idx = idx;
                // The stored address is normalised in place, so IpAddress may differ from the
                // string that was passed in.
                NetUtil.CleanIpAddress(ref this.ip);
            }

            public void ReadSecondaryData()
            {
                valuesToTransmit = 3;
                if (ip == "0.0.0.0" || ip.Length == 0)
                {
                    initiatorName = "";
                    password = "";
                    if (this.SecondaryDataReadDone != null)
                    {
                        this.SecondaryDataReadDone(this, success: true, this);
                    }
                    return;
                }
                // The counters are tested before they are reset. After a full read (valuesReceived
                // == 3), later calls report the cached values without resending. A read that had
                // any failed reply is sent again.
                if (valuesReceived < valuesToTransmit)
                {
                    RcpClient rcpClient = new RcpClient(ip, RcppUtil.GetSessionID(), 0);
                    valuesReceived = (valuesRWError = 0);
                    RcpCallback callback = CallbackRead;
                    // The three requests share one callback and run asynchronously. They may
                    // complete in any order, so completion is detected by counting in
                    // CallbackRead.
                    rcpClient.sendRequest(5000, OpCode.CONF_ISCSI_INITIATOR_NAME_READ, callback, this);
                    rcpClient.sendRequest(5000, OpCode.CONF_ISCSI_TARGET_PASSWORD_READ, callback, this);
                    rcpClient.sendRequest(5000, OpCode.CONF_REC_MGNT_READ, callback, this);
                }
                else if (this.SecondaryDataReadDone != null)
                {
                    this.SecondaryDataReadDone(this, success: true, this);
                }
            }

            private void CallbackRead(object sender, IRcpHeader header, RcpInputStream input)
            {
                // An action of 1 marks a successful reply. Anything else is counted as an error,
                // and the payload is not read.
                bool flag = header.action == 1;
                if (flag)
                {
                    switch (header.opCode)
                    {
                        case OpCode.CONF_ISCSI_INITIATOR_NAME_READ:
                            initiatorName = input.readString();
                            valuesReceived++;
                            break;
                        case OpCode.CONF_ISCSI_TARGET_PASSWORD_READ:
                            password = input.readString();
                            valuesReceived++;
                            break;
                        case OpCode.CONF_REC_MGNT_READ:
                            state = (ManagementMode)input.readOctet();
                            valuesReceived++;
                            break;
                    }
                }
                else
                {
                    valuesRWError++;
                }
                // The event fires once, when successes plus errors reach valuesToTransmit. The
                // success flag passed is true only if no reply failed. For example,
                // if the replies arrive as error, ok, ok, the event reports false.
                if (this.SecondaryDataReadDone != null && valuesReceived + valuesRWError == valuesToTransmit)
                {
                    this.SecondaryDataReadDone(this, valuesRWError == 0, this);
                }
            }

            /// <summary>
            /// Only the target password is written. The IP address goes through
            /// RecSpanManager.WriteRemoteDeviceInfo, and the initiator name and mode are never
            /// written here.
            /// </summary>
            public void WriteSecondaryData()
            {
                valuesToTransmit = 1;
                // The counters are reset before the unused-slot check. A later ReadSecondaryData
                // will therefore fetch from the device again, rather than reusing cached values.
                valuesReceived = (valuesRWError = 0);
                if (ip == "0.0.0.0" || ip.Length == 0)
                {
                    if (this.SecondaryDataWriteDone != null)
                    {
                        this.SecondaryDataWriteDone(this, success: true, this);
                    }
                    return;
                }
                RcpClient rcpClient = new RcpClient(ip, RcppUtil.GetSessionID(), 0);
                RcpCallback callback = CallbackWrite;
                RcpOutputStream rcpOutputStream = new RcpOutputStream();
                rcpOutputStream.writeString(password);
                rcpClient.sendRequest(5000, OpCode.CONF_ISCSI_TARGET_PASSWORD_WRITE, rcpOutputStream, callback, this);
            }

            /// <summary>
            /// Uses the same counting scheme as CallbackRead, with a single expected reply, so the
            /// done event fires on the first response.
            /// </summary>
            private void CallbackWrite(object sender, IRcpHeader header, RcpInputStream input)
            {
                bool flag = header.action == 1;
                if (flag)
                {
                    valuesReceived++;
                    if (header.opCode == OpCode.CONF_ISCSI_TARGET_PASSWORD_READ)
                    {
                        password = input.readString();
                    }
                }
                else
                {
                    valuesRWError++;
                }
                if (this.SecondaryDataWriteDone != null && valuesReceived + valuesRWError == valuesToTransmit)
                {
                    this.SecondaryDataWriteDone(this, flag, this);
                }
            }
        }

        /// <summary>
        /// One storage assignment for a recording, as a 16-byte record. Bytes 0–3 hold the span
        /// manager IP, 4–7 the storage IP, 8 the target index and 9 the LUN. Bytes 12–13 hold the
        /// priority and 14–15 the flags. Bytes 10–11 are left zero, and recording is not part of
        /// the record.
        /// </summary>
        public class RecSpanMgrData
        {
            public enum Flags : ushort
            {
                NONE = 0,
                OVERWRITE_OLDEST_RECORDINGS = 1
            }

            public static int len = 16;

            public uint spanMgrIp;

            public uint storageIp;

            public byte targetIdx;

            public byte lun;

            public ushort priority;

            public Flags flags;

            public ushort recording;

            /// <summary>
            /// Tests whether this record refers to the storage that desc describes, as seen from
            /// the device at deviceIp. For storage other than _MICRO_VRM, a descriptor IP of 0
            /// stands for the device's own storage. So desc.ipAddress = 0 with storageIp ==
            /// deviceIp matches, as long as LUN and target also match and the span manager is the
            /// device itself. _MICRO_VRM storage needs exact IP, LUN and target equality, and the
            /// span manager must equal the descriptor's _microVrmIp.
            /// </summary>
            public bool CompareTo(StorageDescriptor desc, uint deviceIp)
            {
                if (desc.type != StorageDescriptor.StorageType._MICRO_VRM)
                {
                    if (lun != desc.lun)
                    {
                        return false;
                    }
                    if (desc.ipAddress != storageIp && (desc.ipAddress != 0 || storageIp != deviceIp))
                    {
                        return false;
                    }
                    if (desc.targetIdx != targetIdx)
                    {
                        return false;
                    }
                    return spanMgrIp == deviceIp;
                }
                return lun == desc.lun && desc.ipAddress == storageIp && desc.targetIdx == targetIdx && spanMgrIp == desc._microVrmIp;
            }

            /// <summary>
            /// Reads one record at offset, so an array of n records is parsed at offsets 0, 16, 32
            /// and so on. The caller must make sure offset + 16 is within data. recording stays 0
            /// and must be set by the caller.
            /// </summary>
            public static RecSpanMgrData FromByteArray(byte[] data, int offset)
            {
                return new RecSpanMgrData
                {
                    spanMgrIp = ConvertArray.ToUInt32(data, offset),
                    storageIp = ConvertArray.ToUInt32(data, offset + 4),
                    targetIdx = data[offset + 8],
                    lun = data[offset + 9],
                    priority = ConvertArray.ToUInt16(data, offset + 12),
                    flags = (Flags)ConvertArray.ToUInt16(data, offset + 14)
                };
            }

            public byte[] ToByteArray()
            {
                byte[] array = new byte[len];
                ConvertArray.ToUInt32Arr(spanMgrIp).CopyTo(array, 0);
                ConvertArray.ToUInt32Arr(storageIp).CopyTo(array, 4);
                array[8] = targetIdx;
                array[9] = lun;
                ConvertArray.ToUInt16Arr(priority).CopyTo(array, 12);
                ConvertArray.ToUInt16Arr((ushort)flags).CopyTo(array, 14);
                return array;
            }

            /// <summary>
            /// Builds the inverse of the CompareTo mapping. For storage other than _MICRO_VRM, an
            /// IP of 0 is replaced by mgrIp, and mgrIp becomes the span manager. The priority is 0
            /// for primary and 1 when isFailover is true. flags stays NONE.
            /// </summary>
            public static RecSpanMgrData CreateFromStorageDescriptor(StorageDescriptor descriptor, ushort recording, uint mgrIp, bool isFailover = false)
            {
                RecSpanMgrData recSpanMgrData = new RecSpanMgrData();
                recSpanMgrData.lun = descriptor.lun;
                if (descriptor.type != StorageDescriptor.StorageType._MICRO_VRM)
                {
                    recSpanMgrData.storageIp = ((descriptor.ipAddress != 0) ? descriptor.ipAddress : mgrIp);
                    recSpanMgrData.spanMgrIp = mgrIp;
                }
                else
                {
                    recSpanMgrData.storageIp = descriptor.ipAddress;
                    recSpanMgrData.spanMgrIp = descriptor._microVrmIp;
                }
                recSpanMgrData.recording = recording;
                recSpanMgrData.priority = Convert.ToUInt16(isFailover);
                recSpanMgrData.targetIdx = descriptor.targetIdx;
                return recSpanMgrData;
            }
        }

        private IDevice m_device;

        /// <summary>
        /// Filled by ReadRemoteDeviceInfo, with one slot per requested remote device, up to 8.
        /// </summary>
        private RemoteDevice[] m_remoteDevices;

        private int m_receivedIps;

        /// <summary>
        /// Counts RemoteDevice read completions. It is reset in ReadRemoteDeviceInfo and compared
        /// with m_remoteDevices.Length.
        /// </summary>
        private int m_receivedInitiators;

        private bool m_readSecondary;

        /// <summary>
        /// Holds one record array per recording slot. Only indices 0 and 1 exist.
        /// </summary>
        private RecSpanMgrData[][] m_spans = new RecSpanMgrData[2][];

        public event RecSpanReadDoneHandler RecSpanReadDone;

        public event RecSpanWriteDoneHandler RecSpanWriteDone;

        public RecSpanManager(IDevice device)
        {
            m_device = device;
        }

        /// <summary>
        /// Indexes m_spans directly with recording. Any value of 2 or more returns null instead of
        /// throwing.
        /// </summary>
        public RecSpanMgrData[] GetRecSpanData(ushort recording)
        {
            if (recording >= m_spans.Length)
            {
                return null;
            }
            return m_spans[recording];
        }

        /// <summary>
        /// Returns the first record whose storage IP, target index and LUN equal the descriptor's
        /// exactly. Unlike CompareTo, there is no zero-IP substitution, so a descriptor IP of 0
        /// matches only records with storageIp 0.
        /// </summary>
        public RecSpanMgrData GetRecSpanData(ushort recording, StorageDescriptor sd)
        {
            RecSpanMgrData result = null;
            RecSpanMgrData[] recSpanData = GetRecSpanData(recording);
            if (recSpanData == null)
            {
                return result;
            }
            RecSpanMgrData[] array = recSpanData;
            foreach (RecSpanMgrData recSpanMgrData in array)
            {
                if (recSpanMgrData.storageIp == sd.ipAddress && recSpanMgrData.targetIdx == sd.targetIdx && recSpanMgrData.lun == sd.lun)
                {
                    return recSpanMgrData;
                }
            }
            return result;
        }

        /// <summary>
        /// Clamps the recording to the device's range of 1 to 2, so 0 becomes 1 and 5 becomes 2.
        /// The reply arrives asynchronously at OnValueResponseRead.
        /// </summary>
        public void ReadRecSpanData(ushort recording)
        {
            if (recording < 1)
            {
                recording = 1;
            }
            if (recording > 2)
            {
                recording = 2;
            }
            m_device.ReadDeviceValue(OpCode.CONF_REC_RECORDING_STORAGE_READ, recording, new ValueOptions(OnValueResponseRead, this));
        }

        /// <summary>
        /// The records are packed back to back, so three entries give a 48-byte payload and an
        /// empty array sends an empty payload. info is passed along as the request tag.
        /// </summary>
        public void WriteRecSpanData(IDynControl ctrl, ushort recording, RecSpanMgrData[] info)
        {
            if (recording < 1)
            {
                recording = 1;
            }
            if (recording > 2)
            {
                recording = 2;
            }
            byte[] array = new byte[info.Length * RecSpanMgrData.len];
            for (int i = 0; i < info.Length; i++)
            {
                info[i].ToByteArray().CopyTo(array, i * RecSpanMgrData.len);
            }
            m_device.WriteDeviceValue(OpCode.CONF_REC_RECORDING_STORAGE_WRITE, recording, array, new ValueOptions(ctrl, OnValueResponseWrite, info));
        }

        public event RemoteDeviceReadDoneHandler RemoteDeviceReadDone;

        public event RemoteDeviceWriteDoneHandler RemoteDeviceWriteDone;

        /// <summary>
        /// Requests remote IP slots 1 to num, capped at 8, one request each. Calling this again
        /// replaces the device array and resets both counters, so results from an earlier round are
        /// dropped from the count. readSecondary is stored for the reply handling.
        /// </summary>
        public void ReadRemoteDeviceInfo(ushort num, bool readSecondary)
        {
            if (num > 8)
            {
                num = 8;
            }
            m_readSecondary = readSecondary;
            m_remoteDevices = new RemoteDevice[num];
            m_receivedIps = (m_receivedInitiators = 0);
            for (ushort num2 = 1; num2 <= num; num2 = (ushort)(num2 + 1))
            {
                m_device.ReadDeviceValue(OpCode.CONF_REC_REMOTE_IP_ADDRESS_READ, num2, new ValueOptions(OnValueResponseRead, this));
            }
        }

        public void WriteRemoteDeviceInfo(ushort num, RemoteDevice rd)
        {
            // Slot numbers outside 1 to 8 are ignored silently, and no RemoteDeviceWriteDone event
            // follows.
            if (num >= 1 && num <= 8)
            {
                m_device.WriteDeviceValue(OpCode.CONF_REC_REMOTE_IP_ADDRESS_WRITE, num, rd.IpAddress, new ValueOptions(OnValueResponseWrite, rd));
            }
        }

        /// <summary>
        /// Every completion is counted, whether it succeeded or failed. The set is reported with
        /// success true once the count reaches the number of devices requested, for example on the
        /// fourth completion when num was 4.
        /// </summary>
        private void OnInitiatorNameReceived(RemoteDevice sender, bool success, RemoteDevice device)
        {
            m_receivedInitiators++;
            if (this.RemoteDeviceReadDone != null && m_receivedInitiators == m_remoteDevices.Length)
            {
                this.RemoteDeviceReadDone(this, success: true, m_remoteDevices);
            }
        }

        /// <summary>
        /// Storage replies are parsed into m_spans[rec - 1] and reported; remote IP replies fill
        /// m_remoteDevices, and once all have arrived the set is reported, after each device's
        /// secondary data when m_readSecondary is set.
        /// </summary>
        private void OnValueResponseRead(string id, object val, ValueOptions vo)
        {
            ushort num = (ushort)RcppUtil.GetValueNumDescr(id);
            if (RcppUtil.IsEqualTag(id, OpCode.CONF_REC_RECORDING_STORAGE_READ))
            {
                byte[] data = (vo.Error ? null : val as byte[]) ?? new byte[0];
                RecSpanMgrData[] info = new RecSpanMgrData[data.Length / RecSpanMgrData.len];
                for (int i = 0; i < info.Length; i++)
                {
                    info[i] = RecSpanMgrData.FromByteArray(data, i * RecSpanMgrData.len);
                    info[i].recording = num;
                }
                if (num >= 1 && num <= m_spans.Length)
                {
                    m_spans[num - 1] = info;
                }
                this.RecSpanReadDone?.Invoke(this, !vo.Error, info, num, m_device);
            }
            else if (RcppUtil.IsEqualTag(id, OpCode.CONF_REC_REMOTE_IP_ADDRESS_READ) && num >= 1 && num <= m_remoteDevices.Length)
            {
                m_remoteDevices[num - 1] = new RemoteDevice(vo.Error ? "" : (val as string) ?? "", num);
                if (++m_receivedIps < m_remoteDevices.Length)
                {
                    return;
                }
                if (!m_readSecondary)
                {
                    this.RemoteDeviceReadDone?.Invoke(this, true, m_remoteDevices);
                    return;
                }
                foreach (RemoteDevice rd in m_remoteDevices)
                {
                    rd.SecondaryDataReadDone += OnInitiatorNameReceived;
                    rd.ReadSecondaryData();
                }
            }
        }

        /// <summary>
        /// Tells the two kinds of write apart by the reply tag. Success is the inverse of vo.Error.
        /// </summary>
        private void OnValueResponseWrite(string id, object val, ValueOptions vo)
        {
            if (RcppUtil.IsEqualTag(id, OpCode.CONF_REC_RECORDING_STORAGE_WRITE))
            {
                if (this.RecSpanWriteDone != null)
                {
                    // An empty array is reported, not the records that were written.
                    this.RecSpanWriteDone(this, !vo.Error, new RecSpanMgrData[0], m_device);
                }
            }
            else if (RcppUtil.IsEqualTag(id, OpCode.CONF_REC_REMOTE_IP_ADDRESS_WRITE) && this.RemoteDeviceWriteDone != null)
            {
                // vo.Tag is the RemoteDevice given to WriteRemoteDeviceInfo, so listeners receive
                // the same instance.
                this.RemoteDeviceWriteDone(this, !vo.Error, vo.Tag as RemoteDevice);
            }
        }
    }
}
