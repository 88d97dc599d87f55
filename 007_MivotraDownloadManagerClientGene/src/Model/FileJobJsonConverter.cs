/*
 * Converts FileJob objects to and from JSON for System.Text.Json. Read walks the tokens of one
 * object and stores each known top-level property in an Option that records whether it appeared.
 * It then checks that the seven required properties are present and non-null before building a
 * FileJob. Write opens an object and delegates to WriteProperties, which rejects missing required
 * strings. WriteProperties emits the optional hash, hashAlgorithm and lastError fields only when
 * their Option is set, so a field that was absent stays absent on a round trip.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mivotra.DownloadManager.Client.Generated.Model;
using Mivotra.DownloadManager.Client.Generated.Client;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// A Json converter for type <see cref="FileJob" />
    /// </summary>
    public class FileJobJsonConverter : JsonConverter<FileJob>
    {
        /// <summary>
        /// The method called to read and parse a JSON string into an instance of <see cref="FileJob" />
        /// </summary>
        /// <param name="utf8JsonReader"></param>
        /// <param name="typeToConvert"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <returns><see cref="FileJob" /></returns>
        public override FileJob Read(ref Utf8JsonReader utf8JsonReader, Type typeToConvert, JsonSerializerOptions jsonSerializerOptions)
        {
            // The starting depth marks the object's own level: the end token at this depth closes
            // it, and property names exactly one level deeper belong to it.
            int currentDepth = utf8JsonReader.CurrentDepth;

            // The reader must sit on the opening token when the converter is called; a scalar or
            // null value throws JsonException here.
            if (utf8JsonReader.TokenType != JsonTokenType.StartObject && utf8JsonReader.TokenType != JsonTokenType.StartArray)
                throw new JsonException();

            // An array start is also accepted, and the loop then stops at the matching EndArray.
            // Property names inside array elements sit at least two levels deeper, so none pass
            // the depth test and the required checks below fail.
            JsonTokenType startingTokenType = utf8JsonReader.TokenType;

            // Each default Option starts unset. IsSet becomes true once its property is read, even
            // when the JSON value is null, which lets the checks below tell a missing property
            // from a null one.
            Option<Guid?> fileId = default;
            Option<DownloadStatus?> status = default;
            Option<long?> bytesDownloaded = default;
            Option<long?> totalBytes = default;
            Option<string> sourceUrl = default;
            Option<string> destinationPath = default;
            Option<bool?> canRetry = default;
            Option<string?> hash = default;
            Option<FileJob.HashAlgorithmEnum?> hashAlgorithm = default;
            Option<string?> lastError = default;
            
            while (utf8JsonReader.Read())
            {
                // Matching on depth as well as token type keeps the EndObject of a nested value,
                // such as one inside an unknown property, from ending the read early.
                if (startingTokenType == JsonTokenType.StartObject && utf8JsonReader.TokenType == JsonTokenType.EndObject && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                if (startingTokenType == JsonTokenType.StartArray && utf8JsonReader.TokenType == JsonTokenType.EndArray && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                // Only names one level below the start are used. Names inside nested objects are
                // skipped, and the tokens of unknown or nested values pass through later
                // iterations.
                if (utf8JsonReader.TokenType == JsonTokenType.PropertyName && currentDepth == utf8JsonReader.CurrentDepth - 1)
                {
                    string? propertyName = utf8JsonReader.GetString();
                    // Moves from the name to its value so each case reads the value token
                    // directly.
                    utf8JsonReader.Read();
                    switch (propertyName)
                    {
                        case "fileId":
                            // A JSON null yields a set Option holding null, which is rejected
                            // below; text that is not a valid GUID makes GetGuid throw.
                            fileId = new Option<Guid?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (Guid?)null : utf8JsonReader.GetGuid());
                            break;
                        case "status":
                            // The serializer is given the same options, so how the status text is
                            // parsed depends on the converters registered there.
                            status = new Option<DownloadStatus?>(JsonSerializer.Deserialize<DownloadStatus?>(ref utf8JsonReader, jsonSerializerOptions));
                            break;
                        case "bytesDownloaded":
                            // A number that is not a whole Int64, such as 1.5, makes GetInt64
                            // throw rather than being rounded.
                            bytesDownloaded = new Option<long?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (long?)null : utf8JsonReader.GetInt64());
                            break;
                        case "totalBytes":
                            totalBytes = new Option<long?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (long?)null : utf8JsonReader.GetInt64());
                            break;
                        case "sourceUrl":
                            // The null-forgiving operator does not stop a JSON null here:
                            // GetString returns null, the Option is set, and the nullability check
                            // below throws ArgumentNullException.
                            sourceUrl = new Option<string>(utf8JsonReader.GetString()!);
                            break;
                        case "destinationPath":
                            destinationPath = new Option<string>(utf8JsonReader.GetString()!);
                            break;
                        case "canRetry":
                            canRetry = new Option<bool?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (bool?)null : utf8JsonReader.GetBoolean());
                            break;
                        case "hash":
                            // A JSON null still sets the Option, so an explicit null hash is
                            // refused below while a missing hash is accepted.
                            hash = new Option<string?>(utf8JsonReader.GetString());
                            break;
                        case "hashAlgorithm":
                            string? hashAlgorithmRawValue = utf8JsonReader.GetString();
                            // A JSON null for hashAlgorithm leaves the Option unset, so it is
                            // treated like a missing property rather than refused.
                            if (hashAlgorithmRawValue != null)
                            {
                                // Text that matches no HashAlgorithmEnum member returns null and
                                // is turned into a JsonException.
                                FileJob.HashAlgorithmEnum? hashAlgorithmEnumValue = FileJob.HashAlgorithmEnumFromStringOrDefault(hashAlgorithmRawValue) ;
                                if (hashAlgorithmEnumValue != null)
                                    hashAlgorithm = new Option<FileJob.HashAlgorithmEnum?>(hashAlgorithmEnumValue);
                                else
                                    throw new JsonException();
                            }
                            break;
                        case "lastError":
                            lastError = new Option<string?>(utf8JsonReader.GetString());
                            break;
                        // Unknown properties are ignored, and the outer loop steps over their
                        // value tokens.
                        default:
                            break;
                    }
                }
            }

            // All presence checks run before any nullability check. For example, a payload missing
            // fileId and holding a null status reports fileId. Missing required fields raise
            // ArgumentException, not JsonException.
            if (!fileId.IsSet)
                throw new ArgumentException("Property is required for class FileJob.", nameof(fileId));

            if (!status.IsSet)
                throw new ArgumentException("Property is required for class FileJob.", nameof(status));

            if (!bytesDownloaded.IsSet)
                throw new ArgumentException("Property is required for class FileJob.", nameof(bytesDownloaded));

            if (!totalBytes.IsSet)
                throw new ArgumentException("Property is required for class FileJob.", nameof(totalBytes));

            if (!sourceUrl.IsSet)
                throw new ArgumentException("Property is required for class FileJob.", nameof(sourceUrl));

            if (!destinationPath.IsSet)
                throw new ArgumentException("Property is required for class FileJob.", nameof(destinationPath));

            if (!canRetry.IsSet)
                throw new ArgumentException("Property is required for class FileJob.", nameof(canRetry));

            if (fileId.IsSet && fileId.Value == null)
                throw new ArgumentNullException(nameof(fileId), "Property is not nullable for class FileJob.");

            if (status.IsSet && status.Value == null)
                throw new ArgumentNullException(nameof(status), "Property is not nullable for class FileJob.");

            if (bytesDownloaded.IsSet && bytesDownloaded.Value == null)
                throw new ArgumentNullException(nameof(bytesDownloaded), "Property is not nullable for class FileJob.");

            if (totalBytes.IsSet && totalBytes.Value == null)
                throw new ArgumentNullException(nameof(totalBytes), "Property is not nullable for class FileJob.");

            if (sourceUrl.IsSet && sourceUrl.Value == null)
                throw new ArgumentNullException(nameof(sourceUrl), "Property is not nullable for class FileJob.");

            if (destinationPath.IsSet && destinationPath.Value == null)
                throw new ArgumentNullException(nameof(destinationPath), "Property is not nullable for class FileJob.");

            if (canRetry.IsSet && canRetry.Value == null)
                throw new ArgumentNullException(nameof(canRetry), "Property is not nullable for class FileJob.");

            // For the optional fields a missing property passes, but one present with JSON null is
            // refused.
            if (hash.IsSet && hash.Value == null)
                throw new ArgumentNullException(nameof(hash), "Property is not nullable for class FileJob.");

            if (hashAlgorithm.IsSet && hashAlgorithm.Value == null)
                throw new ArgumentNullException(nameof(hashAlgorithm), "Property is not nullable for class FileJob.");

            if (lastError.IsSet && lastError.Value == null)
                throw new ArgumentNullException(nameof(lastError), "Property is not nullable for class FileJob.");

            // The required values are unwrapped because the checks above proved them set and
            // non-null. The three optional ones are passed as Options so FileJob keeps whether
            // each was present.
            return new FileJob(fileId.Value!.Value, status.Value!.Value, bytesDownloaded.Value!.Value, totalBytes.Value!.Value, sourceUrl.Value!, destinationPath.Value!, canRetry.Value!.Value, hash, hashAlgorithm, lastError);
        }

        /// <summary>
        /// The method called to write <see cref="FileJob" /> to JSON using the default serialization technique.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="fileJob"></param>
        /// <param name="jsonSerializerOptions"></param>
        public override void Write(Utf8JsonWriter writer, FileJob fileJob, JsonSerializerOptions jsonSerializerOptions)
        {
            // Write supplies the enclosing braces and WriteProperties writes only the members, so
            // WriteProperties can also fill an object that another caller has opened.
            writer.WriteStartObject();

            WriteProperties(writer, fileJob, jsonSerializerOptions);
            writer.WriteEndObject();
        }

        /// <summary>
        /// The method called to write <see cref="FileJob" /> properties to JSON.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="fileJob"></param>
        /// <param name="jsonSerializerOptions"></param>
        public void WriteProperties(Utf8JsonWriter writer, FileJob fileJob, JsonSerializerOptions jsonSerializerOptions)
        {
            // These checks run before the first member is emitted, so a FileJob that fails them
            // writes no members.
            if (fileJob.SourceUrl == null)
                throw new ArgumentNullException(nameof(fileJob.SourceUrl), "Property is required for class FileJob.");

            if (fileJob.DestinationPath == null)
                throw new ArgumentNullException(nameof(fileJob.DestinationPath), "Property is required for class FileJob.");

            // A set Option holding null throws, matching Read, which refuses an explicit null for
            // hash and lastError.
            if (fileJob.HashOption.IsSet && fileJob.Hash == null)
                throw new ArgumentNullException(nameof(fileJob.Hash), "Property is required for class FileJob.");

            if (fileJob.LastErrorOption.IsSet && fileJob.LastError == null)
                throw new ArgumentNullException(nameof(fileJob.LastError), "Property is required for class FileJob.");

            writer.WriteString("fileId", fileJob.FileId);
            // The status enum is written as its JSON string rather than as a number.
            var statusRawValue = DownloadStatusValueConverter.ToJsonValue(fileJob.Status);
            writer.WriteString("status", statusRawValue);
            writer.WriteNumber("bytesDownloaded", fileJob.BytesDownloaded);
            writer.WriteNumber("totalBytes", fileJob.TotalBytes);
            writer.WriteString("sourceUrl", fileJob.SourceUrl);
            writer.WriteString("destinationPath", fileJob.DestinationPath);
            writer.WriteBoolean("canRetry", fileJob.CanRetry);

            // Optional members are emitted only when their Option is set, so a field that was
            // missing stays missing on the next Read.
            if (fileJob.HashOption.IsSet)
                writer.WriteString("hash", fileJob.Hash);

            if (fileJob.HashAlgorithmOption.IsSet)
            {
                // Value!.Value assumes a set hashAlgorithm Option holds a value; the enum is then
                // converted to its JSON text.
                var hashAlgorithmRawValue = FileJob.HashAlgorithmEnumToJsonValue(fileJob.HashAlgorithmOption.Value!.Value);
                writer.WriteString("hashAlgorithm", hashAlgorithmRawValue);
            }

            if (fileJob.LastErrorOption.IsSet)
                writer.WriteString("lastError", fileJob.LastError);
        }
    }
}
