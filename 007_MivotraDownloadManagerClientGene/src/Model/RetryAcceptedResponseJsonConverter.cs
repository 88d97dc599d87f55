/*
 * Converts RetryAcceptedResponse to and from JSON. Read scans one object and collects fileId,
 * action and accepted as nullable Options, so absence and explicit null stay distinct. The action
 * string is mapped to the enum through RetryAcceptedResponse.ActionEnumFromStringOrDefault. All
 * three properties are required and must be non-null before the constructor is called. Write and
 * WriteProperties emit all three properties every time, with the action turned back into its
 * string through ActionEnumToJsonValue.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mivotra.DownloadManager.Client.Generated.Client;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
	/// <summary>
	/// A Json converter for type <see cref="RetryAcceptedResponse"/>
	/// </summary>
	public class RetryAcceptedResponseJsonConverter : JsonConverter<RetryAcceptedResponse>
    {
		/// <summary>
		/// Deserializes json to <see cref="RetryAcceptedResponse"/>
		/// </summary>
		/// <param name="utf8JsonReader"></param>
		/// <param name="typeToConvert"></param>
		/// <param name="jsonSerializerOptions"></param>
		/// <returns></returns>
		public override RetryAcceptedResponse Read(ref Utf8JsonReader utf8JsonReader, Type typeToConvert, JsonSerializerOptions jsonSerializerOptions)
        {
            // Depth is recorded so that only this object's closing brace ends the loop and only
            // its direct properties are read.
            int currentDepth = utf8JsonReader.CurrentDepth;

			if (utf8JsonReader.TokenType != JsonTokenType.StartObject && utf8JsonReader.TokenType != JsonTokenType.PropertyName)
				throw new JsonException();

			JsonTokenType startingTokenType = utf8JsonReader.TokenType;

			// Value types are wrapped as nullable so that a JSON null can be held and rejected
			// later.
			Option<Guid?> fileId = default;
			Option<RetryAcceptedResponse.ActionEnum?> action = default;
			Option<bool?> accepted = default;

			while (utf8JsonReader.Read())
			{
				if (startingTokenType == JsonTokenType.StartObject && utf8JsonReader.TokenType == JsonTokenType.EndObject && currentDepth == utf8JsonReader.CurrentDepth)
					break;

				if (startingTokenType == JsonTokenType.PropertyName && utf8JsonReader.TokenType == JsonTokenType.EndObject && currentDepth == utf8JsonReader.CurrentDepth)
					break;

				// For example, with the object opening at depth 0, its own properties are at depth
				// 1; properties inside nested values are at depth 2 and are skipped.
				if (utf8JsonReader.TokenType == JsonTokenType.PropertyName && currentDepth == utf8JsonReader.CurrentDepth - 1)
				{
					var propertyName = utf8JsonReader.GetString();
					utf8JsonReader.Read();

					switch (propertyName)
					{
						case "fileId":
							// A non-null value must be a GUID string, or GetGuid throws
							// FormatException.
							fileId = new Option<Guid?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (Guid?)null : utf8JsonReader.GetGuid());
							break;
						case "action":
							// GetString gives null for a JSON null, and the continue then leaves
							// action unset, so it later fails as missing rather than as null.
							var actionRawValue = utf8JsonReader.GetString();
							if (actionRawValue == null)
								continue;

							RetryAcceptedResponse.ActionEnum? actionRawValueConverted = RetryAcceptedResponse.ActionEnumFromStringOrDefault(actionRawValue);

							// A string other than "RETRY" (including "retry") fails as malformed
							// JSON.
							if (actionRawValueConverted == null)
								throw new JsonException();

							action = new Option<RetryAcceptedResponse.ActionEnum?>(actionRawValueConverted);
							break;
						case "accepted":
							// A non-null value must be true or false, or GetBoolean throws.
							accepted = new Option<bool?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (bool?)null : utf8JsonReader.GetBoolean());
							break;
						default:
							break;
					}
				}
			}

			// Absent properties fail with ArgumentException, and these checks run before the null
			// checks.
			if (!fileId.IsSet)
				throw new ArgumentException("Property is required for class RetryAcceptedResponse.", nameof(fileId));

			if (!action.IsSet)
				throw new ArgumentException("Property is required for class RetryAcceptedResponse.", nameof(action));

			if (!accepted.IsSet)
				throw new ArgumentException("Property is required for class RetryAcceptedResponse.", nameof(accepted));

			// Explicit nulls fail with ArgumentNullException; action cannot reach its check as
			// null, because a null action is never stored.
			if (fileId.IsSet && fileId.Value == null)
				throw new ArgumentNullException(nameof(fileId), "Property is not nullable for class RetryAcceptedResponse.");

			if (action.IsSet && action.Value == null)
				throw new ArgumentNullException(nameof(action), "Property is not nullable for class RetryAcceptedResponse.");

			if (accepted.IsSet && accepted.Value == null)
				throw new ArgumentNullException(nameof(accepted), "Property is not nullable for class RetryAcceptedResponse.");

			// Each Option is unwrapped twice, first the Option and then the Nullable, both proven
			// to hold values above.
			return new RetryAcceptedResponse(fileId.Value.Value, action.Value.Value, accepted.Value.Value);
        }

        /// <summary>
        /// Serializes a <see cref="RetryAcceptedResponse"/>
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="retryAcceptedResponse"></param>
        /// <param name="jsonSerializerOptions"></param>
        public override void Write(Utf8JsonWriter writer, RetryAcceptedResponse retryAcceptedResponse, JsonSerializerOptions jsonSerializerOptions)
        {
            writer.WriteStartObject();

            WriteProperties(writer, retryAcceptedResponse, jsonSerializerOptions);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Serializes the properties of <see cref="RetryAcceptedResponse"/>
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="retryAcceptedResponse"></param>
        /// <param name="jsonSerializerOptions"></param>
        public void WriteProperties(Utf8JsonWriter writer, RetryAcceptedResponse retryAcceptedResponse, JsonSerializerOptions jsonSerializerOptions)
        {
            // The Guid overload of WriteString writes the standard hyphenated text form.
            writer.WriteString("fileId", retryAcceptedResponse.FileId);

            // Throws NotImplementedException for any enum value other than RETRY, before anything
            // is written for the action.
            var actionRawValue = RetryAcceptedResponse.ActionEnumToJsonValue(retryAcceptedResponse.Action);
            writer.WriteString("action", actionRawValue);

            writer.WriteBoolean("accepted", retryAcceptedResponse.Accepted);
        }
    }
}
