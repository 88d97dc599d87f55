/*
 * Converts DownloadJob to and from JSON with System.Text.Json. Read walks the tokens of one
 * object, keeps an Option per known property, then checks the required and non-null rules before
 * it calls the DownloadJob constructor. Write opens an object and hands member output to
 * WriteProperties. Status and the nested file jobs go through the serializer options, so
 * converters supplied there decide their shape. The two format properties affect only how optional
 * timestamps are written, not how they are read.
 */
#nullable enable

using Mivotra.DownloadManager.Client.Generated.Client;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// A JsonConverter for type DownloadJob
    /// </summary>
    public class DownloadJobJsonConverter : JsonConverter<DownloadJob>
    {
        /// <summary>
        /// The format to use to serialize CreatedAt
        /// </summary>
        public string CreatedAtFormat { get; private set; } = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffK";

        /// <summary>
        /// The format to use to serialize UpdatedAt
        /// </summary>
        public string UpdatedAtFormat { get; private set; } = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffK";

        /// <summary>
        /// Deserializes json to <see cref="DownloadJob"/>
        /// </summary>
        /// <param name="utf8JsonReader"></param>
        /// <param name="typeToConvert"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <returns></returns>
        public override DownloadJob Read(ref Utf8JsonReader utf8JsonReader, Type typeToConvert, JsonSerializerOptions jsonSerializerOptions)
        {
            // Depth of the opening token; this object's own property names sit one level deeper,
            // which the loop uses to tell them from names inside nested values.
            int currentDepth = utf8JsonReader.CurrentDepth;

            // An array start is also accepted, and the loop then stops at the matching end of the
            // array instead.
            if (utf8JsonReader.TokenType != JsonTokenType.StartObject && utf8JsonReader.TokenType != JsonTokenType.StartArray)
                throw new JsonException();

            JsonTokenType startingTokenType = utf8JsonReader.TokenType;

            // Each Option stays at its default until its property is read, so IsSet separates a
            // missing property from one sent as JSON null.
            Option<Guid?> downloadId = default;
            Option<DownloadStatus?> status = default;
            Option<float?> progressPercent = default;
            Option<Dictionary<string, FileJob>> fileJobs = default;
            Option<DateTimeOffset?> createdAt = default;
            Option<DateTimeOffset?> updatedAt = default;

            while (utf8JsonReader.Read())
            {
                // The end token must be at the starting depth; an inner object that closes deeper
                // does not stop the loop.
                if (startingTokenType == JsonTokenType.StartObject && utf8JsonReader.TokenType == JsonTokenType.EndObject && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                if (startingTokenType == JsonTokenType.StartArray && utf8JsonReader.TokenType == JsonTokenType.EndArray && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                // For example, with the opening brace at depth 0, top-level names are at depth 1,
                // while names inside "fileJobs" are at depth 2 or more and are skipped here.
                if (utf8JsonReader.TokenType == JsonTokenType.PropertyName && currentDepth == utf8JsonReader.CurrentDepth - 1)
                {
                    string? propertyName = utf8JsonReader.GetString();
                    // Moves from the name to its value, so each case below starts on the value
                    // token.
                    utf8JsonReader.Read();

                    switch (propertyName)
                    {
                        case "downloadId":
                            // A JSON null is stored as a set Option holding null, so the
                            // not-nullable check below rejects it rather than the required check.
                            downloadId = new Option<Guid?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (Guid?)null : utf8JsonReader.GetGuid());
                            break;
                        case "status":
                            // Uses whatever DownloadStatus? converter the options supply;
                            // Deserialize leaves the reader on the value's last token.
                            status = new Option<DownloadStatus?>(JsonSerializer.Deserialize<DownloadStatus?>(ref utf8JsonReader, jsonSerializerOptions));
                            break;
                        case "progressPercent":
                            // Read as a double and narrowed to float; for example, 12.5 stays
                            // 12.5.
                            progressPercent = new Option<float?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (float?)null : (float)utf8JsonReader.GetDouble());
                            break;
                        case "fileJobs":
                            // The whole nested object is consumed here, so its inner property
                            // names never reach the depth test above.
                            fileJobs = new Option<Dictionary<string, FileJob>>(JsonSerializer.Deserialize<Dictionary<string, FileJob>>(ref utf8JsonReader, jsonSerializerOptions));
                            break;
                        case "createdAt":
                            createdAt = new Option<DateTimeOffset?>(JsonSerializer.Deserialize<DateTimeOffset>(ref utf8JsonReader, jsonSerializerOptions));
                            break;
                        case "updatedAt":
                            updatedAt = new Option<DateTimeOffset?>(JsonSerializer.Deserialize<DateTimeOffset>(ref utf8JsonReader, jsonSerializerOptions));
                            break;
                        // Unknown properties are not skipped explicitly; their nested tokens are
                        // walked by the outer loop but never match the depth test.
                        default:
                            break;
                    }
                }
            }

            // downloadId, status, progressPercent and fileJobs must be present; createdAt and
            // updatedAt may be absent.
            if (!downloadId.IsSet)
                throw new ArgumentException("Property is required for class DownloadJob.", nameof(downloadId));

            if (!status.IsSet)
                throw new ArgumentException("Property is required for class DownloadJob.", nameof(status));

            if (!progressPercent.IsSet)
                throw new ArgumentException("Property is required for class DownloadJob.", nameof(progressPercent));

            if (!fileJobs.IsSet)
                throw new ArgumentException("Property is required for class DownloadJob.", nameof(fileJobs));

            // A property that is present but null fails here with ArgumentNullException, after the
            // presence checks have passed.
            if (downloadId.IsSet && downloadId.Value == null)
                throw new ArgumentNullException(nameof(downloadId), "Property is not nullable for class DownloadJob.");

            if (status.IsSet && status.Value == null)
                throw new ArgumentNullException(nameof(status), "Property is not nullable for class DownloadJob.");

            if (progressPercent.IsSet && progressPercent.Value == null)
                throw new ArgumentNullException(nameof(progressPercent), "Property is not nullable for class DownloadJob.");

            if (fileJobs.IsSet && fileJobs.Value == null)
                throw new ArgumentNullException(nameof(fileJobs), "Property is not nullable for class DownloadJob.");

            if (createdAt.IsSet && createdAt.Value == null)
                throw new ArgumentNullException(nameof(createdAt), "Property is not nullable for class DownloadJob.");

            if (updatedAt.IsSet && updatedAt.Value == null)
                throw new ArgumentNullException(nameof(updatedAt), "Property is not nullable for class DownloadJob.");

            // The checks above have proved the four required values are set and non-null; the two
            // timestamps are passed as Options so the model keeps whether they were sent.
            return new DownloadJob(downloadId.Value!.Value!, status.Value!.Value!, progressPercent.Value!.Value!, fileJobs.Value!, createdAt, updatedAt);
        }

        /// <summary>
        /// Serializes a <see cref="DownloadJob"/>
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="downloadJob"></param>
        /// <param name="jsonSerializerOptions"></param>
        public override void Write(Utf8JsonWriter writer, DownloadJob downloadJob, JsonSerializerOptions jsonSerializerOptions)
        {
            // WriteProperties writes members only, so the braces around them come from here.
            writer.WriteStartObject();

            WriteProperties(writer, downloadJob, jsonSerializerOptions);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Serializes the properties of <see cref="DownloadJob"/>
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="downloadJob"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <exception cref="NotImplementedException"></exception>
        public void WriteProperties(Utf8JsonWriter writer, DownloadJob downloadJob, JsonSerializerOptions jsonSerializerOptions)
        {
            // Only FileJobs is checked, because the other required members are value types and
            // cannot be null.
            if (downloadJob.FileJobs == null)
                throw new ArgumentNullException(nameof(downloadJob.FileJobs), "Property is required for class DownloadJob.");

            writer.WriteString("downloadId", downloadJob.DownloadId);

            // Status is written as its upper-case text from the value converter, not as a number.
            var statusRawValue = DownloadStatusValueConverter.ToJsonValue(downloadJob.Status);
            writer.WriteString("status", statusRawValue);
            writer.WriteNumber("progressPercent", downloadJob.ProgressPercent);
            writer.WritePropertyName("fileJobs");
            JsonSerializer.Serialize(writer, downloadJob.FileJobs, jsonSerializerOptions);
            // Timestamps are written only when their Option is set, using the round-trip pattern
            // with seven fractional-second digits and the offset.
            if (downloadJob.CreatedAtOption.IsSet)
                writer.WriteString("createdAt", downloadJob.CreatedAtOption.Value!.Value.ToString(CreatedAtFormat));

            if (downloadJob.UpdatedAtOption.IsSet)
                writer.WriteString("updatedAt", downloadJob.UpdatedAtOption.Value!.Value.ToString(UpdatedAtFormat));
        }
    }
}
