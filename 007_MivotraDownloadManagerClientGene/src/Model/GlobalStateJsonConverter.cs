using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mivotra.DownloadManager.Client.Generated.Model;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// A Json converter for type <see cref="GlobalState" />
    /// </summary>
    public class GlobalStateJsonConverter : JsonConverter<GlobalState>
    {
        /// <summary>
        /// Returns a GlobalState from the Json object
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="typeToConvert"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public override GlobalState Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var rawValue = reader.GetString();
            var value = rawValue == null ? (GlobalState?) null : GlobalStateValueConverter.FromStringOrDefault(rawValue);

            if (value != null)
                return (GlobalState)value;

            throw new JsonException();
        }

        /// <summary>
        /// Writes the GlobalState as a Json object
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="globalState"></param>
        /// <param name="options"></param>
        public override void Write(Utf8JsonWriter writer, GlobalState globalState, JsonSerializerOptions options)
        {
            writer.WriteStringValue(GlobalStateValueConverter.ToJsonValue(globalState).ToString());
        }
    }

    /// <summary>
    /// A Json converter for type <see cref="GlobalState?" />
    /// </summary>
    public class GlobalStateNullableJsonConverter : JsonConverter<GlobalState?>
    {
        /// <summary>
        /// Returns a GlobalState? from the Json object
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="typeToConvert"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public override GlobalState? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return null;

            var rawValue = reader.GetString();
            var value = rawValue == null ? (GlobalState?) null : GlobalStateValueConverter.FromStringOrDefault(rawValue);

            if (value != null)
                return (GlobalState?) value;

            throw new JsonException();
        }

        /// <summary>
        /// Writes the GlobalState? as a Json object
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="globalState"></param>
        /// <param name="options"></param>
        public override void Write(Utf8JsonWriter writer, GlobalState? globalState, JsonSerializerOptions options)
        {
            if (globalState == null)
                writer.WriteNullValue();
            else
                writer.WriteStringValue(GlobalStateValueConverter.ToJsonValue((GlobalState)globalState).ToString());
        }
    }
}
