using System;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// A converter for type <see cref="DownloadEventType" />
    /// </summary>
    public static class DownloadEventTypeValueConverter
    {
        /// <summary>
        /// Creates a <see cref="DownloadEventType" /> from a string value.
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="NotImplementedException"></exception>
        /// <returns><see cref="DownloadEventType" /></returns>
        public static DownloadEventType FromString(string value)
        {
            if (value.Equals("FILE_PROGRESS"))
                return DownloadEventType.FILEPROGRESS;

            if (value.Equals("FILE_COMPLETED"))
                return DownloadEventType.FILECOMPLETED;

            if (value.Equals("BATCH_COMPLETED"))
                return DownloadEventType.BATCHCOMPLETED;

            if (value.Equals("STATE_CHANGED"))
                return DownloadEventType.STATECHANGED;

            throw new NotImplementedException($"Could not convert value to type DownloadEventType: '{value}'");
        }

        /// <summary>
        /// Creates a <see cref="DownloadEventType" /> from a string value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns><see cref="DownloadEventType" /></returns>
        public static DownloadEventType? FromStringOrDefault(string value)
        {
            if (value.Equals("FILE_PROGRESS"))
                return DownloadEventType.FILEPROGRESS;

            if (value.Equals("FILE_COMPLETED"))
                return DownloadEventType.FILECOMPLETED;

            if (value.Equals("BATCH_COMPLETED"))
                return DownloadEventType.BATCHCOMPLETED;

            if (value.Equals("STATE_CHANGED"))
                return DownloadEventType.STATECHANGED;

            return null;
        }

        /// <summary>
        /// Converts the <see cref="DownloadEventType" /> to the json value
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="NotImplementedException"></exception>
        /// <returns><see cref="string" /></returns>
        public static string? ToJsonValue(DownloadEventType value)
        {
            if (value == DownloadEventType.FILEPROGRESS)
                return "FILE_PROGRESS";

            if (value == DownloadEventType.FILECOMPLETED)
                return "FILE_COMPLETED";

            if (value == DownloadEventType.BATCHCOMPLETED)
                return "BATCH_COMPLETED";

            if (value == DownloadEventType.STATECHANGED)
                return "STATE_CHANGED";

            throw new NotImplementedException($"Value could not be handled: '{value}'");
        }
    }
}
