/*
 * Maps DownloadStatus values to and from their JSON text. The two parsers compare the input with
 * each member's name through string.Equals, which is ordinal and case-sensitive. They differ only
 * when nothing matches: FromString throws, while FromStringOrDefault returns null, which the JSON
 * converters then turn into a JsonException. ToJsonValue returns fixed upper-case literals, so
 * "ACTIVE" parses to ACTIVE and is written back as "ACTIVE", but "active" is rejected.
 */
#nullable enable

using System;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// A converter for DownloadStatus
    /// </summary>
    public static class DownloadStatusValueConverter
    {
       /// <summary>
       /// Converts a string to DownloadStatus
       /// </summary>
       /// <param name="value"></param>
       /// <exception cref="NotImplementedException"></exception>
       public static DownloadStatus FromString(string value)
       {
           // The comparison is against the enum member's name, so renaming a member changes which
           // text it accepts.
           if (value.Equals(DownloadStatus.INACTIVE.ToString()))
               return DownloadStatus.INACTIVE;

           if (value.Equals(DownloadStatus.PENDING.ToString()))
               return DownloadStatus.PENDING;

           if (value.Equals(DownloadStatus.ACTIVE.ToString()))
               return DownloadStatus.ACTIVE;

           if (value.Equals(DownloadStatus.COMPLETED.ToString()))
               return DownloadStatus.COMPLETED;

           if (value.Equals(DownloadStatus.CANCELLED.ToString()))
               return DownloadStatus.CANCELLED;

           if (value.Equals(DownloadStatus.FAILED.ToString()))
               return DownloadStatus.FAILED;

           // Reached for any text matching none of the six names, including an empty string.
           throw new NotImplementedException($"Could not convert value to type DownloadStatus: '{value}'");
       }

       /// <summary>
       /// Converts a string to DownloadStatus? and allows for null
       /// </summary>
       /// <param name="value"></param>
       /// <returns></returns>
       public static DownloadStatus? FromStringOrDefault(string value)
       {
           // Same matching as FromString, but a non-match gives null instead of an exception.
           if (value.Equals(DownloadStatus.INACTIVE.ToString()))
               return DownloadStatus.INACTIVE;

           if (value.Equals(DownloadStatus.PENDING.ToString()))
               return DownloadStatus.PENDING;

           if (value.Equals(DownloadStatus.ACTIVE.ToString()))
               return DownloadStatus.ACTIVE;

           if (value.Equals(DownloadStatus.COMPLETED.ToString()))
               return DownloadStatus.COMPLETED;

           if (value.Equals(DownloadStatus.CANCELLED.ToString()))
               return DownloadStatus.CANCELLED;

           if (value.Equals(DownloadStatus.FAILED.ToString()))
               return DownloadStatus.FAILED;

           // Null here lets the callers choose the error; both JSON converters throw JsonException
           // on it.
           return null;
       }

        /// <summary>
        /// Converts the DownloadStatus to the json value
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="NotImplementedException"></exception>
        public static string ToJsonValue(DownloadStatus value)
        {
            // These literals must stay equal to the member names, or text written here would no
            // longer parse back through the methods above.
            if (value == DownloadStatus.INACTIVE)
                return "INACTIVE";

            if (value == DownloadStatus.PENDING)
                return "PENDING";

            if (value == DownloadStatus.ACTIVE)
                return "ACTIVE";

            if (value == DownloadStatus.COMPLETED)
                return "COMPLETED";

            if (value == DownloadStatus.CANCELLED)
                return "CANCELLED";

            if (value == DownloadStatus.FAILED)
                return "FAILED";

            // Reached only for a value outside the six named members, such as an integer cast to
            // DownloadStatus.
            throw new NotImplementedException($"Value could not be handled: '{value}'");
        }
    }
}
