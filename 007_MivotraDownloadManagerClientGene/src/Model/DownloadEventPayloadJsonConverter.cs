/*
 * Converts DownloadEventPayload to and from JSON with System.Text.Json. Read walks the tokens of
 * one object and puts each known top-level property into an Option that marks whether it appeared.
 * It then requires eventType and timestamp, rejects any present property whose value is null, and
 * passes the optional Options to the constructor as they are. WriteProperties checks the model's
 * Option flags and emits only the optional members marked as set.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mivotra.DownloadManager.Client.Generated.Client;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// A Json converter for type <see cref="DownloadEventPayload" />
    /// </summary>
    public class DownloadEventPayloadJsonConverter : JsonConverter<DownloadEventPayload>
    {
        /// <summary>
        /// The format to use to serialize Timestamp
        /// </summary>
        public string TimestampFormat { get; private set; } = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffK";

        /// <summary>
        /// Returns a DownloadEventPayload from the Json object
        /// </summary>
        /// <param name="utf8JsonReader"></param>
        /// <param name="typeToConvert"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <returns></returns>
        public override DownloadEventPayload? Read(ref Utf8JsonReader utf8JsonReader, Type typeToConvert, JsonSerializerOptions jsonSerializerOptions)
        {
            // Depth of the opening token. The loop uses it to find the matching end token and to
            // pick only direct-child property names: an opening brace at depth 0 has its own
            // properties at depth 1, and a nested object's properties at depth 2 are passed over.
            int currentDepth = utf8JsonReader.CurrentDepth;

            // Only an object or an array may start the value; a string, number or null here throws
            // JsonException before anything is read.
            if (utf8JsonReader.TokenType != JsonTokenType.StartObject && utf8JsonReader.TokenType != JsonTokenType.StartArray)
                throw new JsonException();

            JsonTokenType startingTokenType = utf8JsonReader.TokenType;

            // Every field starts as default, which the checks after the loop treat as not present;
            // a field becomes set only when its property name is met.
            Option<DownloadEventType?> eventType = default;
            Option<DateTimeOffset?> timestamp = default;
            Option<Guid?> downloadId = default;
            Option<Guid?> fileId = default;
            Option<long?> bytesDownloaded = default;
            Option<long?> totalBytes = default;
            Option<float?> progressPercent = default;
            Option<GlobalState?> state = default;

            while (utf8JsonReader.Read())
            {
                // Stops only on the end token at the starting depth, so end tokens of nested
                // objects or arrays inside a value do not end the loop early.
                if (startingTokenType == JsonTokenType.StartObject && utf8JsonReader.TokenType == JsonTokenType.EndObject && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                // With an array start, property names sit at least two levels down, so none match
                // below and input like [{...}] ends with the missing-eventType exception.
                if (startingTokenType == JsonTokenType.StartArray && utf8JsonReader.TokenType == JsonTokenType.EndArray && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                // Skips property names of nested objects; the nested value of an unknown property
                // is walked token by token and ignored rather than skipped in one step.
                if (utf8JsonReader.TokenType == JsonTokenType.PropertyName && currentDepth == utf8JsonReader.CurrentDepth - 1)
                {
                    string? propertyName = utf8JsonReader.GetString();
                    // Moves from the property name to its value token, which each case below reads
                    // from.
                    utf8JsonReader.Read();

                    switch (propertyName)
                    {
                        case "eventType":
                            // Delegates to the converter the options resolve for
                            // DownloadEventType?, so a JSON null gives a set Option holding null,
                            // which is rejected after the loop.
                            eventType = new Option<DownloadEventType?>(JsonSerializer.Deserialize<DownloadEventType?>(ref utf8JsonReader, jsonSerializerOptions));
                            break;
                        case "timestamp":
                            // Deserializes as non-nullable DateTimeOffset, so a JSON null for
                            // timestamp fails inside the serializer with JsonException before it
                            // reaches the null check below.
                            timestamp = new Option<DateTimeOffset?>(JsonSerializer.Deserialize<DateTimeOffset>(ref utf8JsonReader, jsonSerializerOptions));
                            break;
                        case "downloadId":
                            // A JSON null is kept as a set null so the later check can reject it;
                            // any other token goes to GetGuid, which throws unless it is a string
                            // in Guid form.
                            downloadId = new Option<Guid?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (Guid?)null : utf8JsonReader.GetGuid());
                            break;
                        case "fileId":
                            fileId = new Option<Guid?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (Guid?)null : utf8JsonReader.GetGuid());
                            break;
                        case "bytesDownloaded":
                            // GetInt64 throws if the token is not a number or does not fit a long,
                            // for example a fractional 10.5.
                            bytesDownloaded = new Option<long?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (long?)null : utf8JsonReader.GetInt64());
                            break;
                        case "totalBytes":
                            totalBytes = new Option<long?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (long?)null : utf8JsonReader.GetInt64());
                            break;
                        case "progressPercent":
                            // Read as double and narrowed to float, so long decimals lose
                            // precision: 33.3333333333 becomes about 33.33333.
                            progressPercent = new Option<float?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (float?)null : (float)utf8JsonReader.GetDouble());
                            break;
                        case "state":
                            state = new Option<GlobalState?>(JsonSerializer.Deserialize<GlobalState?>(ref utf8JsonReader, jsonSerializerOptions));
                            break;
                        // Unknown property names are ignored, and their value tokens are consumed
                        // by the next passes of the loop.
                        default:
                            break;
                    }
                }
            }

            // A missing required member throws ArgumentException, which differs from the
            // ArgumentNullException thrown below for members present with a JSON null.
            if (!eventType.IsSet)
                throw new ArgumentException("Property is required for class DownloadEventPayload.", nameof(eventType));

            if (!timestamp.IsSet)
                throw new ArgumentException("Property is required for class DownloadEventPayload.", nameof(timestamp));

            if (eventType.IsSet && eventType.Value == null)
                throw new ArgumentNullException(nameof(eventType), "Property is not nullable for class DownloadEventPayload.");

            if (timestamp.IsSet && timestamp.Value == null)
                throw new ArgumentNullException(nameof(timestamp), "Property is not nullable for class DownloadEventPayload.");

            // Optional members may be absent but not null: an unset Option passes through to the
            // constructor, while a set null throws.
            if (downloadId.IsSet && downloadId.Value == null)
                throw new ArgumentNullException(nameof(downloadId), "Property is not nullable for class DownloadEventPayload.");

            if (fileId.IsSet && fileId.Value == null)
                throw new ArgumentNullException(nameof(fileId), "Property is not nullable for class DownloadEventPayload.");

            if (bytesDownloaded.IsSet && bytesDownloaded.Value == null)
                throw new ArgumentNullException(nameof(bytesDownloaded), "Property is not nullable for class DownloadEventPayload.");

            if (totalBytes.IsSet && totalBytes.Value == null)
                throw new ArgumentNullException(nameof(totalBytes), "Property is not nullable for class DownloadEventPayload.");

            if (progressPercent.IsSet && progressPercent.Value == null)
                throw new ArgumentNullException(nameof(progressPercent), "Property is not nullable for class DownloadEventPayload.");

            if (state.IsSet && state.Value == null)
                throw new ArgumentNullException(nameof(state), "Property is not nullable for class DownloadEventPayload.");

            // The two required values are unwrapped to plain values; the optional ones go in as
            // Options that still carry their present or absent flag.
            return new DownloadEventPayload(eventType.Value!.Value!, timestamp.Value!.Value!, downloadId, fileId, bytesDownloaded, totalBytes, progressPercent, state);
        }

        /// <summary>
        /// Serializes a DownloadEventPayload
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="downloadEventPayload"></param>
        /// <param name="jsonSerializerOptions"></param>
        public override void Write(Utf8JsonWriter writer, DownloadEventPayload downloadEventPayload, JsonSerializerOptions jsonSerializerOptions)
        {
            writer.WriteStartObject();

            // WriteProperties emits the members without braces, so Write supplies the enclosing
            // object.
            WriteProperties(writer, downloadEventPayload, jsonSerializerOptions);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Serializes the properties of DownloadEventPayload
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="downloadEventPayload"></param>
        /// <param name="jsonSerializerOptions"></param>
        public void WriteProperties(Utf8JsonWriter writer, DownloadEventPayload downloadEventPayload, JsonSerializerOptions jsonSerializerOptions)
        {
            // ToJsonValue throws NotImplementedException for any enum value outside the four it
            // maps.
            string? eventTypeRawValue = DownloadEventTypeValueConverter.ToJsonValue(downloadEventPayload.EventType);
            writer.WriteString("eventType", eventTypeRawValue);
            // Formatted with TimestampFormat: a T separator, seven fractional-second digits and
            // the offset from K, whatever the serializer options say.
            writer.WriteString("timestamp", downloadEventPayload.Timestamp.ToString(TimestampFormat));

            // Each optional member is written only when its Option is set; Value!.Value expects a
            // set Option to hold a value and throws InvalidOperationException on a set null.
            if (downloadEventPayload.DownloadIdOption.IsSet)
                writer.WriteString("downloadId", downloadEventPayload.DownloadIdOption.Value!.Value);

            if (downloadEventPayload.FileIdOption.IsSet)
                writer.WriteString("fileId", downloadEventPayload.FileIdOption.Value!.Value);

            if (downloadEventPayload.BytesDownloadedOption.IsSet)
                writer.WriteNumber("bytesDownloaded", downloadEventPayload.BytesDownloadedOption.Value!.Value);

            if (downloadEventPayload.TotalBytesOption.IsSet)
                writer.WriteNumber("totalBytes", downloadEventPayload.TotalBytesOption.Value!.Value);

            if (downloadEventPayload.ProgressPercentOption.IsSet)
                writer.WriteNumber("progressPercent", downloadEventPayload.ProgressPercentOption.Value!.Value);

            // State goes through GlobalStateValueConverter, so the enum is written as its JSON
            // string rather than as a number.
            if (downloadEventPayload.StateOption.IsSet)
            {
                string? stateRawValue = GlobalStateValueConverter.ToJsonValue(downloadEventPayload.State!.Value);
                writer.WriteString("state", stateRawValue);
            }
        }
    }
}
