#nullable enable

using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// A Json converter for type DownloadStatus
    /// </summary>
    public class DownloadStatusJsonConverter : JsonConverter<DownloadStatus>
    {
        /// <summary>
        /// Returns a DownloadStatus from the Json object
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="typeToConvert"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public override DownloadStatus Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var rawValue = reader.GetString();

            var value = rawValue == null
                ? default
                : DownloadStatusValueConverter.FromStringOrDefault(rawValue);

            if (value != null)
                return value.Value;

            throw new JsonException();
        }

        /// <summary>
        /// Writes the DownloadStatus to the json writer
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="downloadStatus"></param>
        /// <param name="options"></param>
        /// <exception cref="NotImplementedException"></exception>
        public override void Write(Utf8JsonWriter writer, DownloadStatus downloadStatus, JsonSerializerOptions options)
        {
            writer.WriteStringValue(DownloadStatusValueConverter.ToJsonValue(downloadStatus).ToString());
        }
    }

    /// <summary>
    /// A Json converter for type DownloadStatus?
    /// </summary>
    public class DownloadStatusNullableJsonConverter : JsonConverter<DownloadStatus?>
    {
        /// <summary>
        /// Returns a DownloadStatus? from the Json object
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="typeToConvert"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public override DownloadStatus? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return null;

            var rawValue = reader.GetString();

            var value = rawValue == null
                ? default
                : DownloadStatusValueConverter.FromStringOrDefault(rawValue);

            if (value != null)
                return value.Value;

            throw new JsonException();
        }

        /// <summary>
        /// Writes the DownloadStatus? to the json writer
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="downloadStatus"></param>
        /// <param name="options"></param>
        /// <exception cref="NotImplementedException"></exception>
        public override void Write(Utf8JsonWriter writer, DownloadStatus? downloadStatus, JsonSerializerOptions options)
        {
            if (downloadStatus != null)
                writer.WriteStringValue(DownloadStatusValueConverter.ToJsonValue(downloadStatus.Value).ToString());
            else
                writer.WriteNullValue();
        }
    }
}
