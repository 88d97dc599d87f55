/*
 * Converts DownloadFileRequest to and from JSON with the same depth-tracking token loop as
 * DownloadEventPayloadJsonConverter. Read collects the four members into Options, requires all of
 * them, rejects explicit nulls and passes the unwrapped values to the constructor. WriteProperties
 * first checks that SourceUrl and Hash are not null, then writes all four members and turns the
 * hash algorithm enum into its lowercase string.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mivotra.DownloadManager.Client.Generated.Client;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// A Json converter for type <see cref="DownloadFileRequest" />
    /// </summary>
    public class DownloadFileRequestJsonConverter : JsonConverter<DownloadFileRequest>
    {
        /// <summary>
        /// Returns a DownloadFileRequest from the Json object
        /// </summary>
        /// <param name="utf8JsonReader"></param>
        /// <param name="typeToConvert"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <returns></returns>
        public override DownloadFileRequest? Read(ref Utf8JsonReader utf8JsonReader, Type typeToConvert, JsonSerializerOptions jsonSerializerOptions)
        {
            // Depth of the opening token: direct-child property names sit at this depth plus one,
            // and the loop ends at the end token back at this depth.
            int currentDepth = utf8JsonReader.CurrentDepth;

            // A value that starts with anything other than an object or an array throws
            // JsonException at once.
            if (utf8JsonReader.TokenType != JsonTokenType.StartObject && utf8JsonReader.TokenType != JsonTokenType.StartArray)
                throw new JsonException();

            JsonTokenType startingTokenType = utf8JsonReader.TokenType;

            // Each stays unset until its property is met, and all four are required after the
            // loop.
            Option<Guid?> fileId = default;
            Option<string?> sourceUrl = default;
            Option<string?> hash = default;
            Option<DownloadFileRequest.HashAlgorithmEnum?> hashAlgorithm = default;

            while (utf8JsonReader.Read())
            {
                // Only the end token at the starting depth ends the loop, so closing tokens of
                // nested values are passed over.
                if (startingTokenType == JsonTokenType.StartObject && utf8JsonReader.TokenType == JsonTokenType.EndObject && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                if (startingTokenType == JsonTokenType.StartArray && utf8JsonReader.TokenType == JsonTokenType.EndArray && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                // Only direct children are read, so a hashAlgorithm key inside a nested object is
                // ignored.
                if (utf8JsonReader.TokenType == JsonTokenType.PropertyName && currentDepth == utf8JsonReader.CurrentDepth - 1)
                {
                    string? propertyName = utf8JsonReader.GetString();
                    utf8JsonReader.Read();

                    switch (propertyName)
                    {
                        case "fileId":
                            // A JSON null becomes a set null and is rejected after the loop; a
                            // string that is not in Guid form makes GetGuid throw.
                            fileId = new Option<Guid?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (Guid?)null : utf8JsonReader.GetGuid());
                            break;
                        case "sourceUrl":
                            // GetString returns null for a JSON null, so the Option is set with
                            // null and the later not-nullable check throws; a number makes
                            // GetString throw InvalidOperationException.
                            sourceUrl = new Option<string?>(utf8JsonReader.GetString()!);
                            break;
                        case "hash":
                            hash = new Option<string?>(utf8JsonReader.GetString()!);
                            break;
                        case "hashAlgorithm":
                            // A JSON null leaves hashAlgorithm unset, so it shows up as the
                            // missing-property ArgumentException rather than the null one.
                            string? hashAlgorithmRawValue = utf8JsonReader.GetString();
                            // Matching is exact and case-sensitive: sha1 and sha256 map, while
                            // SHA256 or md5 return null from the OrDefault lookup and throw
                            // JsonException.
                            if (hashAlgorithmRawValue != null)
                                hashAlgorithm = new Option<DownloadFileRequest.HashAlgorithmEnum?>(DownloadFileRequest.HashAlgorithmEnumFromStringOrDefault(hashAlgorithmRawValue) ?? throw new JsonException());
                            break;
                        default:
                            break;
                    }
                }
            }

            // Missing members throw ArgumentException; members present as null throw
            // ArgumentNullException further down.
            if (!fileId.IsSet)
                throw new ArgumentException("Property is required for class DownloadFileRequest.", nameof(fileId));

            if (!sourceUrl.IsSet)
                throw new ArgumentException("Property is required for class DownloadFileRequest.", nameof(sourceUrl));

            // Only presence is checked here. The 40- or 64-hex-character Hash pattern lives in
            // DownloadFileRequest's Validate and is not applied while reading.
            if (!hash.IsSet)
                throw new ArgumentException("Property is required for class DownloadFileRequest.", nameof(hash));

            if (!hashAlgorithm.IsSet)
                throw new ArgumentException("Property is required for class DownloadFileRequest.", nameof(hashAlgorithm));

            if (fileId.IsSet && fileId.Value == null)
                throw new ArgumentNullException(nameof(fileId), "Property is not nullable for class DownloadFileRequest.");

            if (sourceUrl.IsSet && sourceUrl.Value == null)
                throw new ArgumentNullException(nameof(sourceUrl), "Property is not nullable for class DownloadFileRequest.");

            if (hash.IsSet && hash.Value == null)
                throw new ArgumentNullException(nameof(hash), "Property is not nullable for class DownloadFileRequest.");

            if (hashAlgorithm.IsSet && hashAlgorithm.Value == null)
                throw new ArgumentNullException(nameof(hashAlgorithm), "Property is not nullable for class DownloadFileRequest.");

            // By this point all four Options are set and non-null, so each unwrap succeeds.
            return new DownloadFileRequest(fileId.Value!.Value!, sourceUrl.Value!, hash.Value!, hashAlgorithm.Value!.Value!);
        }

        /// <summary>
        /// Serializes a DownloadFileRequest
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="downloadFileRequest"></param>
        /// <param name="jsonSerializerOptions"></param>
        public override void Write(Utf8JsonWriter writer, DownloadFileRequest downloadFileRequest, JsonSerializerOptions jsonSerializerOptions)
        {
            writer.WriteStartObject();

            // WriteProperties writes only the members, so Write opens and closes the object around
            // them.
            WriteProperties(writer, downloadFileRequest, jsonSerializerOptions);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Serializes the properties of DownloadFileRequest
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="downloadFileRequest"></param>
        /// <param name="jsonSerializerOptions"></param>
        public void WriteProperties(Utf8JsonWriter writer, DownloadFileRequest downloadFileRequest, JsonSerializerOptions jsonSerializerOptions)
        {
            // These null checks run before any member is written, although Write has already
            // opened the object.
            if (downloadFileRequest.SourceUrl == null)
                throw new ArgumentNullException(nameof(downloadFileRequest.SourceUrl), "Property is required for class DownloadFileRequest.");

            if (downloadFileRequest.Hash == null)
                throw new ArgumentNullException(nameof(downloadFileRequest.Hash), "Property is required for class DownloadFileRequest.");

            // FileId is a non-nullable Guid, so it is always written, in its standard string form.
            writer.WriteString("fileId", downloadFileRequest.FileId);
            writer.WriteString("sourceUrl", downloadFileRequest.SourceUrl);
            writer.WriteString("hash", downloadFileRequest.Hash);
            // Throws NotImplementedException for any enum value other than Sha1 and Sha256, for
            // example default(HashAlgorithmEnum), which is 0 because the members start at 1.
            var hashAlgorithmRawValue = DownloadFileRequest.HashAlgorithmEnumToJsonValue(downloadFileRequest.HashAlgorithm);
            writer.WriteString("hashAlgorithm", hashAlgorithmRawValue);
        }
    }
}
