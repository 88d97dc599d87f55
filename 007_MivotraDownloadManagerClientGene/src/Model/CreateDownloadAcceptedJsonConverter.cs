/*
 * Turns CreateDownloadAccepted into JSON and back. Read scans the direct children of one JSON
 * object for downloadId, which it parses as a GUID string, and for status. It passes status to the
 * serializer, so the DownloadStatus handling registered in the options decides its format. After
 * the scan both keys must be present and non-null, or an ArgumentException or
 * ArgumentNullException is thrown. Write wraps WriteProperties in object brackets, and the status
 * text there comes from DownloadStatusValueConverter.ToJsonValue rather than from the serializer
 * options.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mivotra.DownloadManager.Client.Generated.Client;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// A Json converter for type <see cref="CreateDownloadAccepted" />
    /// </summary>
    public class CreateDownloadAcceptedJsonConverter : JsonConverter<CreateDownloadAccepted>
    {
        /// <summary>
        /// The method called to deserialize <see cref="CreateDownloadAccepted" /> from JSON.
        /// </summary>
        /// <param name="utf8JsonReader">The reader.</param>
        /// <param name="typeToConvert">The type to convert.</param>
        /// <param name="jsonSerializerOptions">The <see cref="JsonSerializerOptions"/> to use.</param>
        /// <returns></returns>
        public override CreateDownloadAccepted Read(ref Utf8JsonReader utf8JsonReader, Type typeToConvert, JsonSerializerOptions jsonSerializerOptions)
        {
            // The starting depth and token let the loop find the matching closing token and tell
            // this object's own keys from those of nested values.
            var startingDepth = utf8JsonReader.CurrentDepth;

            // A reader not positioned on an object or array start fails with JsonException before
            // anything is consumed.
            if (utf8JsonReader.TokenType != JsonTokenType.StartObject && utf8JsonReader.TokenType != JsonTokenType.StartArray)
                throw new JsonException();

            JsonTokenType startingTokenType = utf8JsonReader.TokenType;

            Option<Guid?> downloadId = default;
            Option<DownloadStatus?> status = default;
        
            while (utf8JsonReader.Read())
            {
                // The end token must sit at the starting depth; closing tokens of deeper values do
                // not end the scan.
                if (startingTokenType == JsonTokenType.StartObject && utf8JsonReader.TokenType == JsonTokenType.EndObject && startingDepth == utf8JsonReader.CurrentDepth)
                    break;

                if (startingTokenType == JsonTokenType.StartArray && utf8JsonReader.TokenType == JsonTokenType.EndArray && startingDepth == utf8JsonReader.CurrentDepth)
                    break;
                
                // In {"status":…,"downloadId":…} read from depth 0, both names are at depth 1 and
                // are taken in any order. Keys inside nested values fail this test.
                if (utf8JsonReader.TokenType == JsonTokenType.PropertyName && startingDepth == utf8JsonReader.CurrentDepth - 1)
                {
                    string localVarPropertyName = utf8JsonReader.GetString();
                    // Advances from the name to its value so the case below reads the value.
                    utf8JsonReader.Read();

                    switch (localVarPropertyName)
                    {
                        case "downloadId":
                            // A JSON null becomes a set option holding null and is rejected after
                            // the loop. A non-GUID string throws in GetGuid.
                            Guid? localVarDownloadId = utf8JsonReader.TokenType == JsonTokenType.Null ? (Guid?) null : utf8JsonReader.GetGuid();
                            downloadId = new Option<Guid?>(localVarDownloadId);
                            break;
                        case "status":
                            // The serializer consumes the whole status value and leaves the reader
                            // on that value's last token, so the next Read continues with the
                            // following key. A JSON null gives a set option holding null.
                            status = new Option<DownloadStatus?>(JsonSerializer.Deserialize<DownloadStatus?>(ref utf8JsonReader, jsonSerializerOptions));
                            break;
                        // Other keys are ignored; their values are passed over by later loop
                        // passes.
                        default:
                            break;
                    }
                }
            }

            // Absence is checked first and downloadId before status, so {} reports downloadId as
            // missing.
            if (!downloadId.IsSet)
                throw new ArgumentException("Property is required for class CreateDownloadAccepted.", nameof(downloadId));

            if (!status.IsSet)
                throw new ArgumentException("Property is required for class CreateDownloadAccepted.", nameof(status));
            
            if (downloadId.IsSet && downloadId.Value == null)
                throw new ArgumentNullException(nameof(downloadId), "Property is not nullable for class CreateDownloadAccepted.");
            
            if (status.IsSet && status.Value == null)
                throw new ArgumentNullException(nameof(status), "Property is not nullable for class CreateDownloadAccepted.");
            
            // The checks above guarantee non-null values, so unwrapping both nullables cannot
            // throw.
            return new CreateDownloadAccepted(downloadId.Value.Value, status.Value.Value);
        }

        /// <summary>
        /// The method called to serialize <see cref="CreateDownloadAccepted" /> to JSON.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="createDownloadAccepted">The value.</param>
        /// <param name="jsonSerializerOptions">The <see cref="JsonSerializerOptions"/> to use.</param>
        public override void Write(Utf8JsonWriter writer, CreateDownloadAccepted createDownloadAccepted, JsonSerializerOptions jsonSerializerOptions)
        {
            writer.WriteStartObject();

            WriteProperties(writer, createDownloadAccepted, jsonSerializerOptions);
            writer.WriteEndObject();
        }

        /// <summary>
        /// The method called to serialize <see cref="CreateDownloadAccepted" /> properties to JSON.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="createDownloadAccepted">The value.</param>
        /// <param name="jsonSerializerOptions">The <see cref="JsonSerializerOptions"/> to use.</param>
        public void WriteProperties(Utf8JsonWriter writer, CreateDownloadAccepted createDownloadAccepted, JsonSerializerOptions jsonSerializerOptions)
        {
            writer.WriteString("downloadId", createDownloadAccepted.DownloadId);
            // The converter's result goes straight to WriteString, so status is always emitted as
            // a JSON string, and jsonSerializerOptions plays no part here.
            var statusRawValue = DownloadStatusValueConverter.ToJsonValue(createDownloadAccepted.Status);
            writer.WriteString("status", statusRawValue);
        }
    }
}
