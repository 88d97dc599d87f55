/*
 * Requests storage job status from the device selected in the system devices view and decodes the
 * reply into IJob objects. RequestJobInfo picks the request form by firmware: older devices answer
 * with fixed 52-byte Job records, and devices at or above version 768 get an entity list request
 * whose property list drives JobV3 parsing. RcpCallback runs when the response arrives, builds the
 * job list for either opcode, keeps only format jobs and raises JobInfoReceived, or raises
 * JobInfoError when the device reports failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.Util;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using static Britetec.VidosLite.ConfigManager.Utility.JobInformation;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class JobInformation
    {
        private const int TIMEOUT = 5000;

        /// <summary>
        /// Receives only format jobs from one reply, together with the opcode that tells which
        /// record layout produced them.
        /// </summary>
        public delegate void JobInfoReceivedHandler(IEnumerable<IJob> jobs, OpCode opCode);

        public delegate void JobInfoErrorHandler();

        public event JobInfoReceivedHandler JobInfoReceived;
        public event JobInfoErrorHandler JobInfoError;

        private static string tr(string text)
        {
            return Translator.Translate("TargetEditorCtrl", text);
        }

        /// <summary>
        /// Sends an asynchronous request and returns at once; results arrive through RcpCallback.
        /// Without a system devices view it returns silently, and without a client it only logs.
        /// </summary>
        public void RequestJobInfo(byte type)
        {
            IFormsResourceView view = GlobalState.Instance.MainViewResource.GetFormsIResourceView(CM_Resource.SystemDevices);

            if (view == null)
            {
                return;
            }

            RcpClient client = view.CurrentISystemConfig.Device.RcppDeviceClass.Client;

            if (client == null)
            {
                Logger.Log("JobInformation", "Failed to request job information.");
                return;
            }

            // Firmware at or above 768 selects the entity list form; the opcode of the reply later
            // tells the callback which parser to use.
            bool isv3 = RcppUtil.IsDeviceFirmwareVersion(view.CurrentISystemConfig.Device, ">=", 768u);
            var ros = new RcpOutputStream();

            if (isv3)
            {
                EntityListRequest elr = new EntityListRequest(type, JobV3.AllProperties);
                byte[] payload = elr.Payload;
                ros.write(payload, 0, payload.Length);
                // The request object travels as the callback state, because JobV3.Parse needs its
                // property list to read each record.
                client.sendRequest(TIMEOUT, JobV3.OpCode, ros, RcpCallback, elr);
            }
            else
            {
                // The older request is the type followed by a zero ushort; its callback state is
                // this instance, which the callback ignores for this opcode.
                ros.writeUShort(type);
                ros.writeUShort((ushort)0);
                client.sendRequest(TIMEOUT, Job.OpCode, ros, RcpCallback, this);
            }
        }

        /// <summary>
        /// Handles both reply forms: o is the state given to sendRequest, and h.opCode says which
        /// layout response holds.
        /// </summary>
        private void RcpCallback(object o, IRcpHeader h, RcpInputStream response)
        {
            // Action 1 is treated as a successful reply; any other value raises JobInfoError with
            // no job data.
            if (h.action == 1)
            {
                var length = response.available();
                var jobs = new List<IJob>();

                if (h.opCode == JobInformation.Job.OpCode)
                {
                    // Records are fixed at Job.len bytes, so the count is the byte total divided
                    // by 52. For example, 130 available bytes give 2 records and the trailing 26
                    // bytes stay unread; the loop also stops if fewer than 52 bytes remain.
                    var numberOfJobs = length / JobInformation.Job.len;
                    for (var i = 0; i < numberOfJobs && response.available() >= JobInformation.Job.len; i++)
                    {
                        Job job = ParseJob(response);
                        // Records with job ID 0 are dropped and never reported.
                        if (job.job_id > 0)
                        {
                            jobs.Add(job);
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
                    // elr.Parse consumes the entity list header; a ushort job count follows, then
                    // a ushort that is read and discarded before the records.
                    elr.Parse(response, true);
                    var number_of_jobs = response.readUShort();
                    response.readUShort();
                    for (var i = 0; i < number_of_jobs; i++)
                    {
                        jobs.Add(new JobV3().Parse(response, elr));
                    }
                }

                // Only jobs of type Format (1) reach subscribers, whatever type was requested; the
                // Where is lazy, so it runs when the handler enumerates.
                JobInfoReceived?.Invoke(jobs.Where(j => j.JobType == (byte)JobType.Format), h.opCode);
            }
            else
            {
                JobInfoError?.Invoke();
            }
        }

        /// <summary>
        /// Maps error codes to translated text. Codes without a case, such as ErrorBackup, fall
        /// back to the enum member name, and undefined values fall back to their number.
        /// </summary>
        public static string ErrorCodeToString(ErrorCode errorcode)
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

        /// <summary>
        /// Reads one legacy record: 4 address bytes, 4 ID, 2 type, 4 iSCSI address, target, LUN, 2
        /// span index, 1 skipped, 2 track, four 4-byte values, progress, status, error code and
        /// three skipped 4-byte values, which sums to Job.len of 52.
        /// </summary>
        private Job ParseJob(RcpInputStream response)
        {
            var ip = new byte[4];
            var job = new Job();

            // The same 4-byte buffer serves both addresses; ParseIP turns it into a string before
            // it is overwritten.
            response.read(ip, 0, 4);
            job.vrm_ip = JobInformation.ParseIP(ip, 0);
            job.job_id = (uint)response.readInt();
            job.job_type = (JobType)response.readUShort();

            response.read(ip, 0, 4);
            job.iscsi_ip = JobInformation.ParseIP(ip, 0);
            job.target = response.readOctet();
            job.lun = response.readOctet();
            job.span_idx = response.readUShort();

            response.readOctet();
            job.track_id = response.readUShort();
            job.start_time = (uint)response.readInt();
            job.stop_time = (uint)response.readInt();
            job.data_rate = (uint)response.readInt();
            job.kb_copied = (uint)response.readInt();

            job.progress = (byte)response.readOctet();
            job.status = (JobStatus)response.readOctet();
            job.error_code = (ErrorCode)response.readOctet();
            response.readInt();
            response.readInt();
            response.readInt();

            return job;
        }

        /// <summary>
        /// Formats four bytes starting at offset as dotted decimal; the array must hold offset + 4
        /// bytes or indexing throws.
        /// </summary>
        public static string ParseIP(byte[] data, int offset)
        {
            return string.Format("{0}.{1}.{2}.{3}", data[offset], data[offset + 1], data[offset + 2], data[offset + 3]);
        }

        public enum LunType
        {
            Standard = 0x00,
            Transient = 0x01,
            ReadOnly = 0x02,
            Backup = 0x03,
            Unknown = 0xFF
        }

        /// <summary>
        /// Any number up to 65535 is cast, even one with no named member, while non-numeric or
        /// out-of-range text gives Unknown; for example, "3" gives Backup and "abc" gives Unknown.
        /// </summary>
        public static LunType LunTypeFromString(string type)
        {
            ushort res;
            if (ushort.TryParse(type, out res))
            {
                return (LunType)res;
            }

            return LunType.Unknown;
        }

        public enum ErrorCode
        {
            ErrorNone = 0,                                  //!< seems weird, but it differentiates from other codes

            ErrorUnknown = 0x71,                            //!< Unknown error
            ErrorAddFormatJob = 0x72,                      //!< Format job could not be added
            ErrorAddBackupJob = 0x73,                      //!< Backup job could not be added
            ErrorBackup = 0x74,                            //!< Backup failed
            ErrorSourceLunNotFound = 0x75,                 //!< Source LUN of transient LUN not found
            ErrorBackupLunNotFound = 0x76,                 //!< Backup LUN for transient LUN not found
            ErrorCameraNotFound = 0x77,                    //!< Camera not found
            ErrorTrackNotFound = 0x78,                     //!< Track not found
            ErrorBlockAllocation = 0x79,
            ErrorBackupJobNotFound = 0x81,                    //!< Backup job not found
            ErrorDeviceNotInANRMode = 0x82,                   //!< Devices is not in ANR mode
            ErrorSourceLunNotOnline = 0x83,                   //!< Source LUn is not online
            ErrorAddANRJob = 0x84,                            //!< Adding ANR job failed
            ErrorAddANRJobWithIdenticalInterval = 0x85,       //!< It is not possible to have two ANR jobs with the same LUN and camera
            ErrorFormatRunning = 0x86,                        //!< A operation led to a format with a Lun that is in format already

            RcpResponseTimeout = 0x100,                           //!< RCP response timeout
        }

        /// <summary>
        /// Legacy job type codes; RcpCallback compares IJob.JobType against Format to filter every
        /// reply.
        /// </summary>
        public enum JobType : byte
        {
            All = 0,
            Format = 1,
            Backup = 2,
            ANR = 3,
            PeriodicBackup = 0x04
        }

        public enum JobStatus
        {
            Irrelevant,
            Pending = 0x0B,        //!< job has has not sarted yet but is planned to start
            /**
            @def Rcp::JOB_ERROR
            @ingroup Jobs
            @brief Job error bit
            */
            Error = 0x4B,          //!< job has failed for any reason

            /**
            @def Rcp::JOB_FINISHED
            @ingroup Jobs
            @brief Job finished bit
            */
            Finished = 0x65,       //!< job has finished without error

            Canceled = 0x66,        //!< job was canceled
            Active = 0x69,          //!< active is a combined status for RUNNING | READY
        }

        /// <summary>
        /// One fixed-layout record as filled by ParseJob. The snake_case fields hold the raw values
        /// behind the IJob properties, and DetailedErrorCode and LastExecutionTime are always 0
        /// because this layout carries neither.
        /// </summary>
        public class Job : IJob
        {
            /// <summary>
            /// Byte size of one record on the wire; it matches exactly what ParseJob consumes.
            /// </summary>
            public const int len = 52;

            public static MivoTra.VideoSystems.RcppNet.Abstractions.OpCode
            OpCode = (OpCode)System.Convert.ToUInt32("d0120c30", 16);

            public string vrm_ip;
            public uint job_id;
            public uint JobID => job_id;
            public string iscsi_ip;
            public string LunKey => lun_key;
            /// <summary>
            /// Joins the iSCSI address, target and LUN with underscores, the same shape JobV3
            /// builds from its Destination property, so both layouts produce keys of one form.
            /// </summary>
            public string lun_key
            {
                get { return iscsi_ip + "_" + target.ToString() + "_" + lun.ToString(); }
            }
            public byte target;
            public byte lun;
            public JobType job_type;
            public byte JobType => (byte)job_type;
            public ushort span_idx;
            public ushort track_id;
            public uint start_time;
            public uint stop_time;
            public uint data_rate;
            public uint kb_copied;
            public byte progress;
            public byte Progress => progress;
            public JobStatus status;
            public JobStatus Status => status;
            public ErrorCode error_code;
            public ErrorCode ErrorCode => error_code;
            public ushort DetailedErrorCode => 0;
            public uint LastExecutionTime => 0;
        }

        /// <summary>
        /// One record from the entity list reply: Parse checks each property header and SetProperty
        /// stores the value into the m_ fields behind the IJob properties.
        /// </summary>
        public class JobV3 : IJob
        {
            /// <summary>
            /// Property IDs as they appear on the wire; Parse rejects any ID not listed here.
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
            /// Maps Properties to its respective length
            /// </summary>
            public Dictionary<Properties, int> PropertiesLength = new Dictionary<Properties, int>
            {
                { Properties.JobID, 4 },
                { Properties.JobType, 2 },
                { Properties.Progress, 1 },
                { Properties.Status, 1 },
                { Properties.ErrorCode, 2 },
                { Properties.DetailedErrorCode, 1 },
                { Properties.LastExecutionTime, 4 },
                { Properties.Destination, 6 }
            };

            public static MivoTra.VideoSystems.RcppNet.Abstractions.OpCode
            OpCode = (OpCode)System.Convert.ToUInt32("d0340c30", 16);

            /// <summary>
            /// Returns a new array on each call listing every property, so RequestJobInfo always
            /// asks for full records.
            /// </summary>
            public static ushort[] AllProperties
            {
                get
                {
                    return new ushort[]
                    {
                    (ushort)Properties.JobID,
                    (ushort)Properties.JobType,
                    (ushort)Properties.Progress,
                    (ushort)Properties.Status,
                    (ushort)Properties.ErrorCode,
                    (ushort)Properties.DetailedErrorCode,
                    (ushort)Properties.LastExecutionTime,
                    (ushort)Properties.Destination
                    };
                }
            }

            public uint m_jobId;
            public uint JobID => m_jobId;

            public byte m_jobType;
            public byte JobType => m_jobType;

            public byte m_progress;
            public byte Progress => m_progress;

            public JobStatus m_status;
            public JobStatus Status => m_status;

            public ErrorCode m_errorCode;
            public ErrorCode ErrorCode => m_errorCode;

            public ushort m_detailedErrorCode;
            public ushort DetailedErrorCode => m_detailedErrorCode;

            public uint m_lastExecutionTime;
            public uint LastExecutionTime => m_lastExecutionTime;

            public string m_lunKey;
            public string LunKey => m_lunKey;


            /// <summary>
            /// Reads one property value. The reads match PropertiesLength; for example, ErrorCode
            /// is a 2-byte ushort and DetailedErrorCode a single byte.
            /// </summary>
            private void SetProperty(ushort id, ushort len, RcpInputStream response)
            {
                switch ((JobV3.Properties)id)
                {
                    case Properties.JobID: m_jobId = response.readULong(); break;
                    case Properties.JobType: m_jobType = (byte)response.readUShort(); break;
                    case Properties.Progress: m_progress = response.readOctet(); break;
                    case Properties.ErrorCode: m_errorCode = (ErrorCode)response.readUShort(); break;
                    case Properties.DetailedErrorCode: m_detailedErrorCode = response.readOctet(); break;
                    case Properties.Status: m_status = (JobStatus)response.readOctet(); break;
                    case Properties.LastExecutionTime: m_lastExecutionTime = response.readULong(); break;
                    // Destination is 6 bytes: a 4-byte address, then target and LUN bytes, joined
                    // as address_target_lun like Job.lun_key.
                    case Properties.Destination:
                        var ip = new byte[4];
                        response.read(ip, 0, 4);
                        m_lunKey = string.Format(
                            "{0}_{1}_{2}",
                            JobInformation.ParseIP(ip, 0),
                            response.readOctet().ToString(),
                            response.readOctet().ToString());
                        break;
                    // Unknown IDs are skipped by their declared length, so the stream stays
                    // aligned with the next property.
                    default:
                        var dum = new byte[len];
                        response.read(dum, 0, len);
                        break;
                }
            }

            /// <summary>
            /// Reads one record: a leading ushort that is discarded, then an id, length and value
            /// for each requested property. It returns this so the caller can add the result
            /// directly.
            /// </summary>
            public JobV3 Parse(RcpInputStream response, EntityListRequest elr)
            {
                response.readUShort();

                for (var i = 0; i < elr.Properties.Count; i++)
                {
                    ushort id = response.readUShort();
                    ushort len = response.readUShort();

                    // Safety mechanisms to catch and end abnormal behaviours
                    if (!Enum.IsDefined(typeof(Properties), id) ||
                        !elr.Properties.Contains(id) ||
                        !PropertiesLength.ContainsKey((Properties)id) ||
                        PropertiesLength[(Properties)id] != len)
                    {
                        // An ID that isn't defined, wasn't requested, or carries a length other
                        // than PropertiesLength stops parsing, since reading on would misread
                        // every later byte.
                        throw new Exception();
                    }
                    SetProperty(id, len, response);
                }
                return this;
            }
        }

        public enum JobTypeV3 : byte
        {
            All = 0,
            Format = 1,
            Reorganize = 4,
            Relocation = 5,
            Export = 6
        }

        /// <summary>
        /// Common view of both record layouts; this is all that JobInfoReceived handlers see.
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
    }
}
