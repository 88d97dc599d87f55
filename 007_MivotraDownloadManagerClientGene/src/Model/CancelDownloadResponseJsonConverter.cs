/*
 * Converts CancelDownloadResponse to and from JSON by hand with System.Text.Json. Read walks the
 * reader token by token from the opening brace to its matching close and picks out the two
 * direct-child keys, downloadId and accepted. It then throws if either key was absent or null, and
 * only after that builds the object. Write opens an object and hands the two name/value pairs to
 * WriteProperties, which emits both fields with no conditions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mivotra.DownloadManager.Client.Generated.Client;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// A Json converter for type <see cref="CancelDownloadResponse" />
    /// </summary>
    public class CancelDownloadResponseJsonConverter : JsonConverter<CancelDownloadResponse>
    {
        /// <summary>
        /// The method called to deserialize <see cref="CancelDownloadResponse" /> from JSON.
        /// </summary>
        /// <param name="utf8JsonReader">The reader.</param>
        /// <param name="typeToConvert">The type to convert.</param>
        /// <param name="jsonSerializerOptions">The <see cref="JsonSerializerOptions"/> to use.</param>
        /// <returns></returns>
        public override CancelDownloadResponse Read(ref Utf8JsonReader utf8JsonReader, Type typeToConvert, JsonSerializerOptions jsonSerializerOptions)
        {
            // The depth of the opening token marks where this value ends and which property names
            // belong to it: its own keys sit exactly one level deeper.
            var startingDepth = utf8JsonReader.CurrentDepth;

            // Anything other than an object or array start, such as a bare string or number, is
            // rejected at once with JsonException.
            if (utf8JsonReader.TokenType != JsonTokenType.StartObject && utf8JsonReader.TokenType != JsonTokenType.StartArray)
                throw new JsonException();

            JsonTokenType startingTokenType = utf8JsonReader.TokenType;

            // Both start as default and are assigned only in the switch, so IsSet after the loop
            // tells whether the key appeared. A repeated key overwrites the earlier value.
            Option<Guid?> downloadId = default;
            Option<bool?> accepted = default;
        
            while (utf8JsonReader.Read())
            {
                // The depth test keeps the closing braces of nested values inside an unknown
                // property from ending the loop early.
                if (startingTokenType == JsonTokenType.StartObject && utf8JsonReader.TokenType == JsonTokenType.EndObject && startingDepth == utf8JsonReader.CurrentDepth)
                    break;

                if (startingTokenType == JsonTokenType.StartArray && utf8JsonReader.TokenType == JsonTokenType.EndArray && startingDepth == utf8JsonReader.CurrentDepth)
                    break;
                
                // Reading {"downloadId":…,"accepted":true} from depth 0 puts both names at depth
                // 1, so both pass. Names inside nested values are deeper and are skipped. When the
                // start was an array, no name ever sits at that depth, so the required checks
                // below throw.
                if (utf8JsonReader.TokenType == JsonTokenType.PropertyName && startingDepth == utf8JsonReader.CurrentDepth - 1)
                {
                    string localVarPropertyName = utf8JsonReader.GetString();
                    // Steps from the property name onto its value token so the switch reads the
                    // value.
                    utf8JsonReader.Read();

                    switch (localVarPropertyName)
                    {
                        case "downloadId":
                            // A JSON null is kept as a set option holding null, so the check below
                            // can report it as ArgumentNullException. A non-string token or a
                            // malformed GUID makes GetGuid throw.
                            Guid? localVarDownloadId = utf8JsonReader.TokenType == JsonTokenType.Null ? (Guid?) null : utf8JsonReader.GetGuid();
                            downloadId = new Option<Guid?>(localVarDownloadId);
                            break;
                        case "accepted":
                            // GetBoolean accepts only the literals true and false; a quoted "true"
                            // or a number throws.
                            bool? localVarAccepted = utf8JsonReader.TokenType == JsonTokenType.Null ? (bool?) null : utf8JsonReader.GetBoolean();
                            accepted = new Option<bool?>(localVarAccepted);
                            break;
                        // Unknown keys are ignored, and later passes of the loop step over their
                        // value tokens because no nested name meets the depth test.
                        default:
                            break;
                    }
                }
            }

            // Missing keys are checked before null ones, and downloadId before accepted, so an
            // empty object {} reports downloadId.
            if (!downloadId.IsSet)
                throw new ArgumentException("Property is required for class CancelDownloadResponse.", nameof(downloadId));

            if (!accepted.IsSet)
                throw new ArgumentException("Property is required for class CancelDownloadResponse.", nameof(accepted));
            
            if (downloadId.IsSet && downloadId.Value == null)
                throw new ArgumentNullException(nameof(downloadId), "Property is not nullable for class CancelDownloadResponse.");
            
            if (accepted.IsSet && accepted.Value == null)
                throw new ArgumentNullException(nameof(accepted), "Property is not nullable for class CancelDownloadResponse.");
            
            // Both checks above passed, so each option holds a non-null value and the inner .Value
            // unwraps the nullable without throwing.
            return new CancelDownloadResponse(downloadId.Value.Value, accepted.Value.Value);
        }

        /// <summary>
        /// The method called to serialize <see cref="CancelDownloadResponse" /> to JSON.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="cancelDownloadResponse">The value.</param>
        /// <param name="jsonSerializerOptions">The <see cref="JsonSerializerOptions"/> to use.</param>
        public override void Write(Utf8JsonWriter writer, CancelDownloadResponse cancelDownloadResponse, JsonSerializerOptions jsonSerializerOptions)
        {
            writer.WriteStartObject();

            // WriteProperties writes only name/value pairs, so the object brackets must surround
            // it here.
            WriteProperties(writer, cancelDownloadResponse, jsonSerializerOptions);
            writer.WriteEndObject();
        }

        /// <summary>
        /// The method called to serialize <see cref="CancelDownloadResponse" /> properties to JSON.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="cancelDownloadResponse">The value.</param>
        /// <param name="jsonSerializerOptions">The <see cref="JsonSerializerOptions"/> to use.</param>
        public void WriteProperties(Utf8JsonWriter writer, CancelDownloadResponse cancelDownloadResponse, JsonSerializerOptions jsonSerializerOptions)
        {
            // Utf8JsonWriter writes the Guid as a hyphenated string and the bool as a bare
            // literal. Neither value can be absent, so no null checks are needed.
            writer.WriteString("downloadId", cancelDownloadResponse.DownloadId);
            writer.WriteBoolean("accepted", cancelDownloadResponse.Accepted);
        }
    }
}
