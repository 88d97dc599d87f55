using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// A Json converter for type <see cref="DownloadEventType" />
    /// </summary>
    public class DownloadEventTypeJsonConverter : JsonConverter<DownloadEventType>
    {
        /// <summary>
        /// Returns a DownloadEventType from the Json object
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="typeToConvert"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public override DownloadEventType Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            string? rawValue = reader.GetString();

            return rawValue == null
                ? throw new JsonException()
                : DownloadEventTypeValueConverter.FromStringOrDefault(rawValue) ?? throw new JsonException();
        }

        /// <summary>
        /// Writes a DownloadEventType as a json value.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="downloadEventType"></param>
        /// <param name="options"></param>
        public override void Write(Utf8JsonWriter writer, DownloadEventType downloadEventType, JsonSerializerOptions options)
        {
            writer.WriteStringValue(DownloadEventTypeValueConverter.ToJsonValue(downloadEventType).ToString());
        }
    }

    /// <summary>
    /// A Json converter for type <see cref="DownloadEventType" />
    /// </summary>
    public class DownloadEventTypeNullableJsonConverter : JsonConverter<DownloadEventType?>
    {
        /// <summary>
        /// Returns a DownloadEventType from the Json object
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="typeToConvert"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public override DownloadEventType? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return null;

            string? rawValue = reader.GetString();

            return rawValue == null
                ? throw new JsonException()
                : DownloadEventTypeValueConverter.FromStringOrDefault(rawValue) ?? throw new JsonException();
        }

        /// <summary>
        /// Writes a DownloadEventType as a json value.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="downloadEventType"></param>
        /// <param name="options"></param>
        public override void Write(Utf8JsonWriter writer, DownloadEventType? downloadEventType, JsonSerializerOptions options)
        {
            if (downloadEventType == null)
                writer.WriteNullValue();
            else
                writer.WriteStringValue(DownloadEventTypeValueConverter.ToJsonValue(downloadEventType.Value).ToString());
        }
    }
}
