/*
 * The kind of a download event, as DownloadEventTypeValueConverter reads and writes it
 * (FILE_PROGRESS, FILE_COMPLETED, BATCH_COMPLETED, STATE_CHANGED).
 */
namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// Defines DownloadEventType
    /// </summary>
    public enum DownloadEventType
    {
        /// <summary>Enum FILEPROGRESS for value: FILE_PROGRESS</summary>
        FILEPROGRESS = 1,

        /// <summary>Enum FILECOMPLETED for value: FILE_COMPLETED</summary>
        FILECOMPLETED = 2,

        /// <summary>Enum BATCHCOMPLETED for value: BATCH_COMPLETED</summary>
        BATCHCOMPLETED = 3,

        /// <summary>Enum STATECHANGED for value: STATE_CHANGED</summary>
        STATECHANGED = 4
    }
}
