/*
 * Reads and writes JSON for CreateDownloadRequest, whose single field, files, is a list of
 * DownloadFileRequest handled by the serializer. Read collects files from the object's direct
 * children, ignores every other key, and requires the key to be present and non-null. An empty
 * array passes and yields an empty list. Write checks Files for null, then emits the files
 * property through JsonSerializer, so each element uses the converter the options supply.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mivotra.DownloadManager.Client.Generated.Client;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// A Json converter for type <see cref="CreateDownloadRequest" />
    /// </summary>
    public class CreateDownloadRequestJsonConverter : JsonConverter<CreateDownloadRequest>
    {
        /// <summary>
        /// The method called to deserialize <see cref="CreateDownloadRequest" /> from JSON.
        /// </summary>
        /// <param name="utf8JsonReader">The reader.</param>
        /// <param name="typeToConvert">The type to convert.</param>
        /// <param name="jsonSerializerOptions">The <see cref="JsonSerializerOptions"/> to use.</param>
        /// <returns></returns>
        public override CreateDownloadRequest Read(ref Utf8JsonReader utf8JsonReader, Type typeToConvert, JsonSerializerOptions jsonSerializerOptions)
        {
            // The starting depth identifies both the closing token that ends this value and which
            // property names are direct children.
            var startingDepth = utf8JsonReader.CurrentDepth;

            // Only an object or array start is accepted; any other token throws JsonException.
            if (utf8JsonReader.TokenType != JsonTokenType.StartObject && utf8JsonReader.TokenType != JsonTokenType.StartArray)
                throw new JsonException();

            JsonTokenType startingTokenType = utf8JsonReader.TokenType;

            Option<List<DownloadFileRequest>> files = default;
        
            while (utf8JsonReader.Read())
            {
                if (startingTokenType == JsonTokenType.StartObject && utf8JsonReader.TokenType == JsonTokenType.EndObject && startingDepth == utf8JsonReader.CurrentDepth)
                    break;

                if (startingTokenType == JsonTokenType.StartArray && utf8JsonReader.TokenType == JsonTokenType.EndArray && startingDepth == utf8JsonReader.CurrentDepth)
                    break;
                
                // Only names exactly one level below the start count. Starting on an array never
                // meets this test, so such input ends in the missing-property exception.
                if (utf8JsonReader.TokenType == JsonTokenType.PropertyName && startingDepth == utf8JsonReader.CurrentDepth - 1)
                {
                    string localVarPropertyName = utf8JsonReader.GetString();
                    utf8JsonReader.Read();

                    switch (localVarPropertyName)
                    {
                        case "files":
                            // The serializer reads the whole array and leaves the reader on its
                            // EndArray at one level deeper than the start. That is why the end
                            // test at the top of the loop, which needs the starting depth, does
                            // not stop the scan there.
                            files = new Option<List<DownloadFileRequest>>(JsonSerializer.Deserialize<List<DownloadFileRequest>>(ref utf8JsonReader, jsonSerializerOptions));
                            break;
                        default:
                            break;
                    }
                }
            }

            // A body without a files key throws ArgumentException; "files": null passes this check
            // and is caught by the next one.
            if (!files.IsSet)
                throw new ArgumentException("Property is required for class CreateDownloadRequest.", nameof(files));

            if (files.IsSet && files.Value == null)
                throw new ArgumentNullException(nameof(files), "Property is not nullable for class CreateDownloadRequest.");

            // The list the serializer built is handed over as is, so the model holds that same
            // instance.
            return new CreateDownloadRequest(files.Value);
        }

        /// <summary>
        /// The method called to serialize <see cref="CreateDownloadRequest" /> to JSON.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="createDownloadRequest">The value.</param>
        /// <param name="jsonSerializerOptions">The <see cref="JsonSerializerOptions"/> to use.</param>
        public override void Write(Utf8JsonWriter writer, CreateDownloadRequest createDownloadRequest, JsonSerializerOptions jsonSerializerOptions)
        {
            writer.WriteStartObject();

            WriteProperties(writer, createDownloadRequest, jsonSerializerOptions);
            writer.WriteEndObject();
        }

        /// <summary>
        /// The method called to serialize <see cref="CreateDownloadRequest" /> properties to JSON.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="createDownloadRequest">The value.</param>
        /// <param name="jsonSerializerOptions">The <see cref="JsonSerializerOptions"/> to use.</param>
        public void WriteProperties(Utf8JsonWriter writer, CreateDownloadRequest createDownloadRequest, JsonSerializerOptions jsonSerializerOptions)
        {
            // A null Files throws before the property name is written, but Write has already
            // opened the object by then. The exception reports the name "Files".
            if (createDownloadRequest.Files == null)
                throw new ArgumentNullException(nameof(createDownloadRequest.Files), "Property is required for class CreateDownloadRequest.");

            writer.WritePropertyName("files");
            // Serializing the list through the options lets each DownloadFileRequest use whatever
            // converter they resolve for it.
            JsonSerializer.Serialize(writer, createDownloadRequest.Files, jsonSerializerOptions);
        }
    }
}
