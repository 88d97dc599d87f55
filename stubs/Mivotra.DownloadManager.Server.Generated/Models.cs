// Stand-in for the generated models of the download-manager server API (not in the tree); members as the web host's
// download manager (001) uses them. The status enum carries both vocabularies the callers use, as one set of values.
using System;
using System.Collections.Generic;

namespace Mivotra.DownloadManager.Server.Generated.Models
{
    public enum DownloadStatus
    {
        Pending,
        Created = Pending,
        Queued,
        Downloading,
        InProgress = Downloading,
        Paused,
        Finished,
        Completed = Finished,
        Error,
        Failed = Error,
        ResultPartial,
        Canceled
    }

    public enum DownloadEventType
    {
        None,
        DownloadingFile,
        DownloadedFile,
        DownloadStatusChanged,
        Downloaded
    }

    public enum GlobalState
    {
        NoDownload,
        Ongoing,
        Failed,
        Complete
    }

    public class FileJob
    {
        public enum HashAlgorithmEnum
        {
            Md5,
            Sha256
        }

        public Guid FileId { get; set; }
        public DownloadStatus Status { get; set; }
        public string SourceUrl { get; set; }
        public string DestinationPath { get; set; }
        public string Hash { get; set; }
        public HashAlgorithmEnum HashAlgorithm { get; set; }
        public bool CanRetry { get; set; }
        public long BytesDownloaded { get; set; }
        public long TotalBytes { get; set; }
        public string LastError { get; set; }
    }

    public class DownloadJob
    {
        public Guid DownloadId { get; set; }
        public DownloadStatus Status { get; set; }
        public float ProgressPercent { get; set; }
        public Dictionary<string, FileJob> FileJobs { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class DownloadFileRequest
    {
        public enum HashAlgorithmEnum
        {
            Md5,
            Sha256
        }

        public Guid FileId { get; set; }
        public string SourceUrl { get; set; }
        public string Hash { get; set; }
        public HashAlgorithmEnum HashAlgorithm { get; set; }
    }

    public class CreateDownloadRequest
    {
        public List<DownloadFileRequest> Files { get; set; }
    }

    public class CreateDownloadAccepted
    {
        public Guid DownloadId { get; set; }
        public DownloadStatus Status { get; set; }
    }

    public class CancelDownloadResponse
    {
        public Guid DownloadId { get; set; }
        public bool Accepted { get; set; }
    }

    public class RetryAcceptedResponse
    {
        public enum ActionEnum
        {
            Retry
        }

        public bool Accepted { get; set; }
        public ActionEnum Action { get; set; }
        public Guid FileId { get; set; }
    }

    public class DownloadEventPayload
    {
        public DownloadEventType EventType { get; set; }
        public DateTime Timestamp { get; set; }
        public Guid DownloadId { get; set; }
        public Guid? FileId { get; set; }
        public long BytesDownloaded { get; set; }
        public long TotalBytes { get; set; }
        public float ProgressPercent { get; set; }
    }

    public class GlobalDownloadState
    {
        public GlobalState State { get; set; }
        public List<Guid> MissingFiles { get; set; }
        public List<Guid> ActiveDownloads { get; set; }
    }
}
