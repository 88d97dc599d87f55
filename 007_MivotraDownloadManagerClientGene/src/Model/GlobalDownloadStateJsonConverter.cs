/*
 * Converts GlobalDownloadState to and from JSON for System.Text.Json. Read scans one object's
 * top-level properties and passes state and both GUID lists to JsonSerializer with the caller's
 * options. It builds the object only when all three are present and non-null. Write wraps
 * WriteProperties in braces, and WriteProperties emits state as its JSON text and serializes both
 * lists through the same options.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mivotra.DownloadManager.Client.Generated.Model;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// A Json converter for type <see cref="GlobalDownloadState" />
    /// </summary>
    public class GlobalDownloadStateJsonConverter : JsonConverter<GlobalDownloadState>
    {
        /// <summary>
        /// The method called to read and parse a JSON string into an instance of <see cref="GlobalDownloadState" />
        /// </summary>
        /// <param name="utf8JsonReader"></param>
        /// <param name="typeToConvert"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <returns><see cref="GlobalDownloadState" /></returns>
        public override GlobalDownloadState Read(ref Utf8JsonReader utf8JsonReader, Type typeToConvert, JsonSerializerOptions jsonSerializerOptions)
        {
            // The end token at this depth closes the object, and property names one level deeper
            // belong to it.
            int currentDepth = utf8JsonReader.CurrentDepth;

            // The reader must be on the opening token; anything else throws JsonException before
            // any property is read.
            if (utf8JsonReader.TokenType != JsonTokenType.StartObject && utf8JsonReader.TokenType != JsonTokenType.StartArray)
                throw new JsonException();

            JsonTokenType startingTokenType = utf8JsonReader.TokenType;

            // Each Option starts unset, so a property that never appears can be told apart from
            // one sent as JSON null.
            Mivotra.DownloadManager.Client.Generated.Client.Option<GlobalState?> state = default;
            Mivotra.DownloadManager.Client.Generated.Client.Option<List<Guid>?> missingFiles = default;
            Mivotra.DownloadManager.Client.Generated.Client.Option<List<Guid>?> activeDownloads = default;
            
            while (utf8JsonReader.Read())
            {
                // The depth check keeps the EndArray of missingFiles or activeDownloads, or any
                // nested EndObject, from ending the read.
                if (startingTokenType == JsonTokenType.StartObject && utf8JsonReader.TokenType == JsonTokenType.EndObject && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                if (startingTokenType == JsonTokenType.StartArray && utf8JsonReader.TokenType == JsonTokenType.EndArray && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                // Only names directly inside the starting object are used; names nested in unknown
                // values are skipped.
                if (utf8JsonReader.TokenType == JsonTokenType.PropertyName && currentDepth == utf8JsonReader.CurrentDepth - 1)
                {
                    var localVarJsonPropertyName = utf8JsonReader.GetString();
                    // Moves onto the value so JsonSerializer starts at the value's first token.
                    utf8JsonReader.Read();
                    switch (localVarJsonPropertyName)
                    {
                        case "state":
                            // Deserialize leaves the reader on the last token of the value, so the
                            // outer loop's next Read moves past it.
                            state = new Mivotra.DownloadManager.Client.Generated.Client.Option<GlobalState?>(JsonSerializer.Deserialize<GlobalState?>(ref utf8JsonReader, jsonSerializerOptions));
                            break;
                        case "missingFiles":
                            // An empty array gives an empty list and is accepted. JSON null gives
                            // null and is refused below, and an element that is not a GUID makes
                            // the serializer throw.
                            missingFiles = new Mivotra.DownloadManager.Client.Generated.Client.Option<List<Guid>?>(JsonSerializer.Deserialize<List<Guid>?>(ref utf8JsonReader, jsonSerializerOptions));
                            break;
                        case "activeDownloads":
                            activeDownloads = new Mivotra.DownloadManager.Client.Generated.Client.Option<List<Guid>?>(JsonSerializer.Deserialize<List<Guid>?>(ref utf8JsonReader, jsonSerializerOptions));
                            break;
                        // Unknown properties are ignored; their tokens pass through the loop
                        // unused.
                        default:
                            break;
                    }
                }
            }

            // Presence is checked for all three properties before nullability, and a missing one
            // raises ArgumentException rather than JsonException.
            if (!state.IsSet)
                throw new ArgumentException("Property is required for class GlobalDownloadState.", nameof(state));

            if (!missingFiles.IsSet)
                throw new ArgumentException("Property is required for class GlobalDownloadState.", nameof(missingFiles));

            if (!activeDownloads.IsSet)
                throw new ArgumentException("Property is required for class GlobalDownloadState.", nameof(activeDownloads));

            // A property that is present but null raises ArgumentNullException.
            if (state.IsSet && state.Value == null)
                throw new ArgumentNullException(nameof(state), "Property is not nullable for class GlobalDownloadState.");

            if (missingFiles.IsSet && missingFiles.Value == null)
                throw new ArgumentNullException(nameof(missingFiles), "Property is not nullable for class GlobalDownloadState.");

            if (activeDownloads.IsSet && activeDownloads.Value == null)
                throw new ArgumentNullException(nameof(activeDownloads), "Property is not nullable for class GlobalDownloadState.");

            // state.Value.Value cannot fail here because the check above proved the nullable state
            // holds a value.
            return new GlobalDownloadState(state.Value.Value, missingFiles.Value!, activeDownloads.Value!);
        }

        /// <summary>
        /// The method called to write <see cref="GlobalDownloadState" /> to JSON using the default serialization technique.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="globalDownloadState"></param>
        /// <param name="jsonSerializerOptions"></param>
        public override void Write(Utf8JsonWriter writer, GlobalDownloadState globalDownloadState, JsonSerializerOptions jsonSerializerOptions)
        {
            // The braces are written here, so WriteProperties can also write the members into an
            // object opened elsewhere.
            writer.WriteStartObject();

            WriteProperties(writer, globalDownloadState, jsonSerializerOptions);
            writer.WriteEndObject();
        }

        /// <summary>
        /// The method called to write <see cref="GlobalDownloadState" /> properties to JSON.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="globalDownloadState"></param>
        /// <param name="jsonSerializerOptions"></param>
        public void WriteProperties(Utf8JsonWriter writer, GlobalDownloadState globalDownloadState, JsonSerializerOptions jsonSerializerOptions)
        {
            // Only the lists are null-checked; State is an enum and always holds some value.
            if (globalDownloadState.MissingFiles == null)
                throw new ArgumentNullException(nameof(globalDownloadState.MissingFiles), "Property is required for class GlobalDownloadState.");

            if (globalDownloadState.ActiveDownloads == null)
                throw new ArgumentNullException(nameof(globalDownloadState.ActiveDownloads), "Property is required for class GlobalDownloadState.");

            // An enum value outside the four known members makes ToJsonValue throw
            // NotImplementedException.
            var stateRawValue = GlobalStateValueConverter.ToJsonValue(globalDownloadState.State);
            writer.WriteString("state", stateRawValue);
            // The lists are written through the serializer with the caller's options, so each GUID
            // element is formatted as those options dictate.
            writer.WritePropertyName("missingFiles");
            JsonSerializer.Serialize(writer, globalDownloadState.MissingFiles, jsonSerializerOptions);
            writer.WritePropertyName("activeDownloads");
            JsonSerializer.Serialize(writer, globalDownloadState.ActiveDownloads, jsonSerializerOptions);
        }
    }
}
