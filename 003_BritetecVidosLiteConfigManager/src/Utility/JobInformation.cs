/*
 * Requests the storage job list from the device selected in the system-devices view over RCP+,
 * then turns the reply into IJob objects. Devices with firmware 768 or newer get an
 * entity/property request and answer with JobV3 entries. Older devices get a plain request and
 * answer with fixed 52-byte Job records. RequestJobInfo sends the request asynchronously.
 * RcpCallback picks the parser by the reply's opcode, then raises JobInfoReceived with only the
 * format jobs, or raises JobInfoError when the reply is not a normal response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.RcpPlus;
using Britetec.Util;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class JobInformation
    {
        #region public enums

        /// <summary>
        /// Values are the raw status octet read from the device, cast without range checking.
        /// </summary>
        public enum JobStatus
        {
            Irrelevant = 0, // only relevant for some jobs (e.g. format); useful as a default status
            Pending = 11,
            Error = 0x4b,
            Finished = 101,
            Canceled = 102,
            Active = 105

        }

        /// <summary>
        /// Common read-only view over both record formats, so JobInfoReceived subscribers need not
        /// know which protocol produced a job.
        /// </summary>
        public interface IJob
        {
            uint JobID { get; }
            string LunKey { get; }
            byte JobType { get; }
            JobStatus Status { get; }
            ErrorCode ErrorCode { get; }
            ushort DetailedErrorCode { get; }
            byte Progress { get; }
            uint LastExecutionTime { get; }
        }

        /// <summary>
        /// One job from the older fixed-size reply. ParseJob fills the fields in wire order: 4 + 4
        /// + 2 + 4 + 1 + 1 + 2 + 1 + 2 + 4×4 + 1 + 1 + 1 + 12 = 52 bytes, which is len.
        /// </summary>
        public class Job : IJob
        {
            // 52 bytes
            public const int len = 52;
            public string vrm_ip;   // 4 * 4 bytes incl. padding (only 1 * 4 bytes on the wire)
            public uint job_id;     // 4 * 1 bytes
            public JobType job_type;    // 2 * 1 bytes
            public string iscsi_ip; // 4 * 4 bytes incl. padding (only 1 * 4 bytes on the wire); plus 1 byte padding
            public byte target;     // 1 * 1 byte
            public byte lun;        // 1 * 1 byte
            public ushort span_idx; // 2 * 1 bytes
            // 1 * 1 bytes padding
            public ushort track_id; // 2 * 1 bytes
            public uint start_time; // 4 * 1 bytes
            public uint stop_time;  // 4 * 1 bytes
            public uint data_rate;  // 4 * 1 bytes
            public uint kb_copied;  // 4 * 1 bytes
            public byte progress;   // 1 * 1 bytes
            public JobStatus status;    // 1 * 1 bytes
            public ErrorCode error_code;    // 1 * 1 bytes
            // 3 * 4 bytes pedding

            // 0xd0120c30
            public static OpCode OpCode = (OpCode)Convert.ToUInt32("d0120c30", 16);

            public uint JobID
            {
                get { return job_id; }
            }
            public string LunKey
            {
                get { return lun_key; }
            }
            public byte JobType
            {
                get { return (byte)job_type; }
            }
            public JobStatus Status
            {
                get { return status; }
            }
            public ErrorCode ErrorCode
            {
                get { return error_code; }
            }
            /// <summary>
            /// The fixed record carries no detailed error code, so this is always 0.
            /// </summary>
            public ushort DetailedErrorCode
            {
                get { return 0; }
            }
            public byte Progress
            {
                get { return progress; }
            }
            /// <summary>
            /// The fixed record carries no execution time, so this is always 0.
            /// </summary>
            public uint LastExecutionTime
            {
                get { return 0; }
            }

            /// <summary>
            /// Shaped as "&lt;iscsi_ip&gt;_&lt;target&gt;_&lt;lun&gt;", the same shape JobV3 builds
            /// from its Destination property, so LunKey values line up across both formats.
            /// </summary>
            public string lun_key
            {
                get { return iscsi_ip + "_" + target.ToString() + "_" + lun.ToString(); }
            }

        }

        /// <summary>
        /// One job from the entity-list reply. Each property arrives as an id, a length and a
        /// value, and Parse feeds them to SetProperty.
        /// </summary>
        public class JobV3 : IJob
        {
            // 0xd0340c30
            public static OpCode OpCode = (OpCode)Convert.ToUInt32("d0340c30", 16);

            public uint m_jobId;    // JobID
            public byte m_jobType;  // JobType
            public byte m_progress; // Progress
            public JobStatus m_status;  // Status
            public ErrorCode m_errorCode;   // ErrorCode
            public ushort m_detailedErrorCode;  // DetailedErrorCode
            public uint m_lastExecutionTime;    // LastExecutionTime
            public string m_lunKey; // ip_lun

            /// <summary>
            /// Property ids as they appear on the wire and in the request; Parse rejects any id
            /// outside this set.
            /// </summary>
            public enum Properties : ushort
            {
                JobID = 1,
                JobType = 3,
                Progress = 4,
                Status = 5,
                ErrorCode = 6,
                DetailedErrorCode = 7,
                LastExecutionTime = 8,
                Destination = 32,

            }

            /// <summary>
            /// The same ids as Properties, as raw ushorts. A new array is built on each call and
            /// passed to EntityListRequest to ask for every property.
            /// </summary>
            public static ushort[] AllProperties
            {
                get
                {
                    ushort[] props =
                    {
                        1,
                        3,
                        4,
                        5,
                        6,
                        7,
                        8,
                        32
                    };
                    return props;
                }
            }

            public uint JobID
            {
                get { return m_jobId; }
            }
            public string LunKey
            {
                get { return m_lunKey; }
            }
            public byte JobType
            {
                get { return m_jobType; }
            }
            public JobStatus Status
            {
                get { return m_status; }
            }
            public ErrorCode ErrorCode
            {
                get { return m_errorCode; }
            }
            public ushort DetailedErrorCode
            {
                get { return m_detailedErrorCode; }
            }
            public byte Progress
            {
                get { return m_progress; }
            }
            public uint LastExecutionTime
            {
                get { return m_lastExecutionTime; }
            }

            /// <summary>
            /// Reads exactly the value for one property, with a width matching PropertiesLength.
            /// JobType and ErrorCode arrive as 16-bit values; JobType is truncated to a byte.
            /// </summary>
            private void SetProperty(ushort id, ushort len, RcpInputStream response)
            {
                Properties prop = (Properties)id;
                switch (prop)
                {
                    case Properties.JobID:
                        m_jobId = response.readULong();
                        break;
                    case Properties.JobType:
                        m_jobType = (byte)response.readUShort();
                        break;
                    case Properties.Progress:
                        m_progress = (byte)response.readOctet();
                        break;
                    case Properties.ErrorCode:
                        m_errorCode = (ErrorCode)response.readUShort();
                        break;
                    case Properties.DetailedErrorCode:
                        // Only one octet is read here, matching the length of 1 listed for
                        // DetailedErrorCode in PropertiesLength.
                        m_detailedErrorCode = (byte)response.readOctet();
                        break;
                    case Properties.Status:
                        m_status = (JobStatus)response.readOctet();
                        break;
                    case Properties.LastExecutionTime:
                        m_lastExecutionTime = response.readULong();
                        break;
                    case Properties.Destination:
                        var ip = new byte[4];
                        response.read(ip, 0, 4);
                        // Arguments are evaluated left to right, so the target octet is read
                        // before the LUN octet. Four IP bytes plus these two make up the 6 bytes
                        // expected for Destination.
                        m_lunKey = string.Format("{0}_{1}_{2}", ParseIP(ip, 0), response.readOctet().ToString(), response.readOctet().ToString());
                        break;
                    default:
                        // Consumes len bytes so the stream stays aligned for the next property.
                        byte[] dummy = new byte[len];
                        response.read(dummy, 0, len);
                        break;
                }
            }

            /// <summary>
            /// Expected byte length of each property value; Parse compares the length sent by the
            /// device against this before reading. For example, JobID is 4 bytes because
            /// SetProperty reads it with readULong.
            /// </summary>
            public Dictionary<Properties, int> PropertiesLength = new Dictionary<Properties, int>
        {
            { Properties.JobID, 4},
            { Properties.JobType, 2},
            { Properties.Progress, 1},
            { Properties.Status, 1},
            { Properties.ErrorCode, 2},
            { Properties.DetailedErrorCode, 1},
            { Properties.LastExecutionTime, 4},
            { Properties.Destination, 6},
        };

            /// <summary>
            /// Skips the entity id, then reads exactly as many id/length/value entries as the
            /// request asked for. Any unknown, unrequested or wrongly sized property throws,
            /// because reading on would misalign every later field. Returns this so a caller can
            /// write new JobV3().Parse(...).
            /// </summary>
            public JobV3 Parse(RcpInputStream response, EntityListRequest elr)
            {
                response.readUShort(); // entity id

                for (int i = 0; i < elr.Properties.Count; i++)
                {
                    var id = response.readUShort();
                    var len = response.readUShort();
                    if (!Enum.IsDefined(typeof(Properties), id) || !elr.Properties.Contains(id) || !PropertiesLength.ContainsKey((Properties)id) || PropertiesLength[(Properties)id] != len)
                    {
                        throw new Exception();
                    }
                    SetProperty(id, len, response);
                }

                return this;
            }

        }



        /// <summary>
        /// Error codes from the device. Job reads only one octet into this, so 0x100 can come only
        /// from JobV3's 16-bit read or be set locally.
        /// </summary>
        public enum ErrorCode
        {
            ErrorNone = 0,  // this is not an error at all
            ErrorUnknown = 0x71,
            ErrorAddFormatJob = 0x72,
            ErrorAddBackupJob = 0x73,
            ErrorBackup = 0x74,
            ErrorSourceLunNotFound = 0x75,
            ErrorBackupLunNotFound = 0x76,
            ErrorCameraNotFound = 0x77,
            ErrorTrackNotFound = 0x78,
            ErrorBlockAllocation = 0x79,
            ErrorBackupJobNotFound = 0x81,
            ErrorDeviceNotInANRMode = 0x82,
            ErrorSourceLunNotOnline = 0x83,
            ErrorAddANRJob = 0x84,
            ErrorAddANRJobWithIdenticalInterval = 0x85,
            ErrorFormatRunning = 0x86,
            RcpResponseTimeout = 0x100  // >= 256 are not protocol error codes
        }

        /// <summary>
        /// Job types of the older format. The same byte value is what RequestJobInfo writes to
        /// select which jobs to list.
        /// </summary>
        public enum JobType : byte
        {
            All = 0x00,
            Format = 0x01,
            Backup = 0x02,
            ANR = 0x03,
            PeriodicBackup = 0x04
        }

        public enum JobTypeV3 : byte
        {
            All = 0x00,
            Format = 0x01,
            Reorganize = 0x04,
            Relocation = 0x05,
            Export = 0x06
        }

        #endregion public enums

        #region public events

        /// <summary>
        /// The opcode tells a subscriber which of the two formats the jobs came from.
        /// </summary>
        public delegate void JobInfoReceivedHandler(IEnumerable<IJob> jobs, OpCode opCode);
        public event JobInfoReceivedHandler JobInfoReceived;

        public delegate void JobInfoErrorHandler();
        public event JobInfoErrorHandler JobInfoError;

        #endregion public events

        private static String tr(String text)
        {
            return Britetec.Translator.Translate("TargetEditorCtrl", text);
        }

        #region construction

        public JobInformation()
        {
        }

        #endregion construction

        #region public methods

        /// <summary>
        /// Returns silently when the system-devices view is missing, and logs then returns when the
        /// device has no RCP client. The reply arrives later in RcpCallback, and the context object
        /// passed to sendRequest comes back as its first argument.
        /// </summary>
        public void RequestJobInfo(byte type)
        {
            IFormsResourceView frmsResourceView = GlobalState.Instance.MainViewResource.GetFormsIResourceView(CM_Resource.SystemDevices);
            if (frmsResourceView == null)
                return;
            RcpClient client = frmsResourceView.CurrentISystemConfig.Device.RcppDeviceClass.Client;
            RcpOutputStream request = null;
            if (client == null)
            {
                Logger.Log("JobInformation", "Failed to request job information.");
                return;
            }

            // The firmware check picks the protocol: the entity-list request with JobV3.OpCode, or
            // the plain two-word request with Job.OpCode.
            bool fwVersion768 = RcppUtil.IsDeviceFirmwareVersion(frmsResourceView.CurrentISystemConfig.Device, ">=", 768);

            // Send job information request
            request = new RcpOutputStream();

            if (fwVersion768)
            {
                // Only retrieve job information about the selected job type
                var elr = new EntityListRequest(type, JobV3.AllProperties);
                // The EntityListRequest object is also passed as the callback context, because
                // parsing the reply needs the list of requested properties.
                byte[] payload = elr.Payload;
                request.write(payload, 0, payload.Length);
                // transmit request
                client.sendRequest(TIMEOUT, JobV3.OpCode, request, new RcpCallback(RcpCallback), elr);
            }
            else
            {
                request.writeUShort(type); // Retrieve only the jobs of the selected job type
                request.writeUShort(0);    // entity offset returned jobs
                // transmit request
                client.sendRequest(TIMEOUT, Job.OpCode, request, new RcpCallback(RcpCallback), this);
            }

        }
        #endregion public methods

        #region private methods
        /// <summary>
        /// An action of 1 is taken as a normal reply; any other action raises JobInfoError if it
        /// has subscribers.
        /// </summary>
        private void RcpCallback(object o, RcpHeader h, RcpInputStream response)
        {
            if (h.action == 1)
            {
                int len = response.available();
                List<IJob> jobs = new List<IJob>();
                if (h.opCode == Job.OpCode)
                {
                    // Parses len / 52 records and stops early if fewer than 52 bytes remain. For
                    // example, 110 available bytes give 2 records, and the 6 bytes left over are
                    // ignored. Records with job id 0 are dropped.
                    for (int i = len / Job.len; i-- > 0 && response.available() >= Job.len;)
                    {
                        Job jobInfo = ParseJob(response);
                        if (jobInfo.job_id > 0)
                        {
                            jobs.Add(jobInfo);
                        }
                    }
                }
                if (h.opCode == JobV3.OpCode)
                {
                    var elr = o as EntityListRequest;
                    if (elr == null)
                    {
                        JobInfoError();
                        return;
                    }
                    // The entity-list header is handed to the request object first; after it come
                    // two counts, the entries in this reply and the total.
                    elr.Parse(response, true);
                    ushort execEnties = response.readUShort();
                    ushort totalEntities = response.readUShort();
                    // Only the entries in this reply are parsed; the total is read only to move
                    // past it.
                    for (int i = 0; i < execEnties; i++)
                    {
                        JobV3 jobV3 = new JobV3().Parse(response, elr);
                        jobs.Add(jobV3);
                    }
                }
                if (JobInfoReceived != null)
                    JobInfoReceived(jobs.Where(j => j.JobType == 0x01), h.opCode);
                return;
            }

            if (JobInfoError != null)
                JobInfoError();
        }

        /// <summary>
        /// Reads one 52-byte record in wire order. The tmp buffer is reused for both IPs, which is
        /// fine because ParseIP has already turned the first into a string.
        /// </summary>
        private Job ParseJob(RcpInputStream response)
        {
            byte[] tmp = new byte[4];
            Job job = new Job();
            response.read(tmp, 0, 4);
            job.vrm_ip = ParseIP(tmp, 0);
            job.job_id = (uint)response.readInt();
            job.job_type = (JobType)response.readUShort();
            response.read(tmp, 0, 4);
            job.iscsi_ip = ParseIP(tmp, 0);
            job.target = response.readOctet();
            job.lun = response.readOctet();
            job.span_idx = response.readUShort();
            // One padding octet between span_idx and track_id.
            response.readOctet();
            job.track_id = response.readUShort();
            job.start_time = (uint)response.readInt();
            job.stop_time = (uint)response.readInt();
            job.data_rate = (uint)response.readInt();
            job.kb_copied = (uint)response.readInt();
            job.progress = response.readOctet();
            job.status = (JobStatus)response.readOctet();
            job.error_code = (ErrorCode)response.readOctet();
            // The last 12 bytes are padding, read as three ints to finish the 52-byte record.
            response.readInt(); // padding reserved bytes
            response.readInt();
            response.readInt();
            return job;
        }

        /// <summary>
        /// Formats four bytes starting at offset as a dotted quad. The array must hold at least
        /// offset + 4 bytes.
        /// </summary>
        public static String ParseIP(byte[] data, int offset)
        {
            return String.Format("{0}.{1}.{2}.{3}", data[offset], data[offset + 1], data[offset + 2], data[offset + 3]);
        }
        
        /// <summary>
        /// Codes without a translated text fall back to the enum name, and values outside the enum
        /// print as their number.
        /// </summary>
        public static String ErrorCodeToString(ErrorCode errorcode)
        {
            switch (errorcode)
            {
                case ErrorCode.ErrorNone: return tr("Ready");
                case ErrorCode.ErrorUnknown: return tr("Unknown");
                case ErrorCode.ErrorAddFormatJob: return tr("Adding of job not possible");
                case ErrorCode.ErrorSourceLunNotFound: return tr("Source LUN not found");
                case ErrorCode.ErrorBackupLunNotFound: return tr("Backup LUN not found");
                case ErrorCode.ErrorTrackNotFound: return tr("Track not found");
                case ErrorCode.ErrorCameraNotFound: return tr("Camera not found");
                case ErrorCode.ErrorFormatRunning: return tr("Error while formatting");
                default: return errorcode.ToString();

            }
        }
        #endregion private methods

        public enum LunType
        {
            Standard,
            Transient,
            ReadOnly,
            Backup,
            Unknown = 255
        }
        /// <summary>
        /// A numeric string is cast without a range check, so "3" gives Backup while "7" gives an
        /// unnamed value 7. Text that is not a number, or is negative, gives Unknown.
        /// </summary>
        public static LunType LunTypeFromString(String type)
        {
            ushort t_val;

            if (ushort.TryParse(type, out t_val))
            {
                return (LunType)t_val;
            }
            else
            {
                return LunType.Unknown;
            }

        }

        /// <summary>
        /// Used as the response timeout for both request formats.
        /// </summary>
        private const int TIMEOUT = 5000;    // msec for job info response
    }
}
