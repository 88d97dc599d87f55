/*
 * Turns a recorder's job report into a read-only status object. When the header's action is 0, the
 * constructor reads the full payload in wire order. Any other action marks the job as failed, uses
 * the header's status as the error code and zeroes the counters. Parse failures are logged and
 * leave later fields at their defaults, and callers then read the getters, IsBackupJob and
 * IsError.
 */
using System;
using System.Linq;
using Britetec.Util;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;

namespace Britetec.SystemData
{
    public class BackupStatus
    {
        private string m_vrmip;
        private int m_jobid; // VRM Jobid
        /// <summary>
        /// Named values for the error code byte; the constructor stores the raw number and never
        /// converts it to this type.
        /// </summary>
        private enum JobErrorCode : int
        {
            ErrorNone = 0,
            ErrorUnknown = 113,
            ErrorAddFormatJob = 114,
            ErrorAddBackupJob = 115,
            ErrorBackup = 116, // VRM-JOB-ERROR_COPYFAILED
            ErrorSourceLunNotFound = 117,
            ErrorBackupLunNotFound = 118,
            ErrorCameraNotFound = 119,
            ErrorTrackNotFound = 120,
            ErrorBlockAllocation = 121,
            ErrorBackupJobNotFound = 129,
            ErrorDeviceNotInANRMode = 130,
            ErrorSourceLunNotOnline = 131,
            ErrorAddANRJob = 132,
            ErrorAddANRJobWithIdenticalInterval = 133,
            ErrorFormatRunning = 134,
            ErrorCanceled = 135,
            RcpResponseTimeout = 256,
        }

        /// <summary>
        /// Raw values of the Status byte; for example, Status 101 corresponds to Finished. Only
        /// Error is assigned directly, on the failure path.
        /// </summary>
        private enum JobStatus : int
        {
            Irrelevant = 0,
            Pending = 11,
            Error = 75,
            Finished = 101,
            Canceled = 102,
            Active = 105,
        }
        private ushort m_type;
        private uint m_starttime;
        private uint m_stoptime;

        private DateTime m_datestarttime;
        private DateTime m_datestoptime;
        private String m_ip;
        private String m_target_idx;
        private String m_lun;
        private String m_span_idx;
        private uint m_kbCopied;
        private uint m_datarate;
        private int m_track_id;

        private ushort m_progress;

        /// <summary>
        /// Builds a one-line summary in which start and stop are raw second counts; unlike
        /// Destination, the destination here uses backslashes and includes the span index.
        /// </summary>
        public string ToString()
        {
            return "BackupStatus from VRM " + m_vrmip + ", " +
                   "Status " + m_status.ToString() + ", " +
                   "KB copied " + m_kbCopied.ToString() + ", " +
                   "TrackId " + m_track_id.ToString() + ", " +
                   "done " + m_doneSeconds.ToString() + ", " +
                   "total " + m_totalSeconds.ToString() + ", " +
                   "Progress " + m_progress.ToString() + ", " +
                   "ExportJobID " + m_exportjobid.ToString() + ", " +
                   "VRMJobId " + m_jobid.ToString() + ", " +
                   "StartTime " + m_starttime.ToString() + ", " +
                   "StopTime " + m_stoptime.ToString() + ", " +
                   "DestinationBlock " + m_ip + "\\" + m_target_idx + "\\" + m_lun + "\\" + m_span_idx;
        }

        //HDR RcpInputStream
        public BackupStatus(IRcpHeader hdr, RcpInputStream ris)
        {
            try
            {
                // A nonzero action means no job data follows, so the else branch builds an error
                // record without reading the stream.
                if (hdr.action == 0)
                {
                    // Alles ok, wir haben die Daten für einen aktuellen Job
                    #region
                    uint vrmip = ris.readULong();
                    this.m_vrmip = this.GetIpAddressString(vrmip);


                    // Convert.ToInt32 throws OverflowException for values above int.MaxValue; the
                    // catch logs it, and every later field keeps its default.
                    this.m_jobid = Convert.ToInt32(ris.readULong());

                    this.m_type = ris.readUShort();

                    uint ip = ris.readULong();

                    this.m_ip = this.GetIpAddressString(ip);

                    this.m_target_idx = Convert.ToUInt16(ris.readOctet()).ToString();
                    this.m_lun = Convert.ToUInt16(ris.readOctet()).ToString();
                    this.m_span_idx = ris.readUShort().ToString();
                    // One octet between the span index and the track id is read and discarded so
                    // that the later fields line up.
                    ris.readOctet();

                    this.m_track_id = ris.readUShort();
                    this.m_starttime = ris.readULong();
                    this.m_stoptime = ris.readULong();

                    // Start and stop are seconds after the fixed base moment built here; for
                    // example, 86400 gives one day after it. StartTime and StopTime keep the raw
                    // counts.
                    this.m_datestarttime = new DateTime(2000, 1, 1, 0, 0, 0, 0).AddSeconds((double)this.m_starttime);

                    this.m_datestoptime = new DateTime(2000, 1, 1, 0, 0, 0, 0).AddSeconds((double)this.m_stoptime);

                    this.m_datarate = ris.readULong();

                    this.m_kbCopied = ris.readULong();

                    this.m_progress = ris.readOctet();

                    this.m_status = Convert.ToUInt16(ris.readOctet());

                    this.m_errorcode = ris.readOctet();

                    this.m_exportjobid = ris.readULong();

                    this.m_doneSeconds = (int)ris.readULong();
                    this.m_totalSeconds = (int)ris.readULong();
                    #endregion
                }
                else
                {
                    // Fehler
                    m_errorcode = hdr.status;
                    // Status becomes 75 (Error), but IsError checks only the error code, so it
                    // returns false if hdr.status is 0.
                    m_status = (ushort)JobStatus.Error;
                    m_datarate = m_kbCopied = 0;
                    m_totalSeconds = m_doneSeconds = 0;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("EventDataClasses", "BackupStatus: Error: " + ex.ToString());
            }
        }


        private string GetIpAddressString(uint addr)
        {
            uint b4 = (addr & 0xff000000) >> 24;
            uint b3 = (addr & 0x00ff0000) >> 16;
            uint b2 = (addr & 0x0000ff00) >> 8;
            uint b1 = (addr & 0x000000ff);

            String ip = b4.ToString() + "." + b3.ToString() + "." + b2.ToString() + "." + b1.ToString();
            return ip;
        }

        /// <summary>
        /// Type 2 marks a backup job; m_type is only read on the success path, so failed reports
        /// return false.
        /// </summary>
        public bool IsBackupJob()
        {
            if (this.m_type == 2)
                return true;

            return false;
        }


        public bool IsError()
        {
            if (this.m_errorcode != 0)
                return true;
            return false;
        }

        public string VrmIP
        {
            get { return this.m_vrmip; }
        }

        public int JobID
        {
            get { return this.m_jobid; }
        }

        public string Destination
        {
            get { return (this.m_ip + "/" + this.m_target_idx + "/" + this.m_lun); }
        }

        public uint StartTime
        {
            get { return this.m_starttime; }
        }

        public uint StopTime
        {
            get { return this.m_stoptime; }
        }

        public DateTime DateStartTime
        {
            get { return this.m_datestarttime; }
        }

        public DateTime DateStopTime
        {
            get { return this.m_datestoptime; }
        }

        private ulong m_exportjobid;
        public ulong EXPORTJOBID { get { return this.m_exportjobid; } }

        private int m_doneSeconds;
        public int doneSeconds { get { return this.m_doneSeconds; } }

        private int m_totalSeconds;
        public int totalSeconds { get { return this.m_totalSeconds; } }

        /// <summary>
        /// Total 600 and done 150 give 450; the result is negative if done exceeds total.
        /// </summary>
        public int remainingSeconds { get { return (this.m_totalSeconds - this.m_doneSeconds); } }

        public String IP { get { return this.m_ip; } }

        public String TargetID { get { return this.m_target_idx; } }

        public String LunID { get { return this.m_lun; } }

        public String SpanID { get { return this.m_span_idx; } }

        public uint KBCopied { get { return this.m_kbCopied; } }

        public uint Datarate { get { return this.m_datarate; } }

        public int TrackID { get { return this.m_track_id; } }

        /// <summary>
        /// Filled from a single octet, so the value ranges from 0 to 255.
        /// </summary>
        public ushort totalProgressPercent { get { return this.m_progress; } }

        private ushort m_status;
        public ushort Status { get { return this.m_status; } }

        private int m_errorcode;
        public int ErrorCode { get { return this.m_errorcode; } }


    }

}
