/*
 * The state of a download job or of one of its files, as DownloadStatusValueConverter reads and
 * writes it (INACTIVE, PENDING, ACTIVE, COMPLETED, CANCELLED, FAILED).
 */
namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// Defines DownloadStatus
    /// </summary>
    public enum DownloadStatus
    {
        /// <summary>Enum INACTIVE for value: INACTIVE</summary>
        INACTIVE = 1,

        /// <summary>Enum PENDING for value: PENDING</summary>
        PENDING = 2,

        /// <summary>Enum ACTIVE for value: ACTIVE</summary>
        ACTIVE = 3,

        /// <summary>Enum COMPLETED for value: COMPLETED</summary>
        COMPLETED = 4,

        /// <summary>Enum CANCELLED for value: CANCELLED</summary>
        CANCELLED = 5,

        /// <summary>Enum FAILED for value: FAILED</summary>
        FAILED = 6
    }
}
