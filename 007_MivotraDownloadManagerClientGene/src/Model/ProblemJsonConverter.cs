/*
 * Converts the Problem error object to and from JSON for System.Text.Json. Read walks the tokens
 * of one object and keeps only the five known top-level properties, each in an Option so that an
 * absent property and an explicit null can be told apart. It then rejects a missing title or any
 * property sent as null, and hands the rest to the Problem constructor. Write wraps
 * WriteProperties in braces; WriteProperties always emits title and emits each other property only
 * when its Option was set.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mivotra.DownloadManager.Client.Generated.Client;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
	/// <summary>
	/// A JsonConverter for type Problem
	/// </summary>
	public class ProblemJsonConverter : JsonConverter<Problem>
	{
		/// <summary>
		/// Deserializes json to <see cref="Problem"/>
		/// </summary>
		/// <param name="utf8JsonReader"></param>
		/// <param name="typeToConvert"></param>
		/// <param name="jsonSerializerOptions"></param>
		/// <returns></returns>
		public override Problem Read(ref Utf8JsonReader utf8JsonReader, Type typeToConvert, JsonSerializerOptions jsonSerializerOptions)
		{
			// The starting depth lets the loop find this object's own closing brace and its own
			// properties while skipping tokens inside nested values.
			int currentDepth = utf8JsonReader.CurrentDepth;

			// The reader may be positioned on the opening brace or on a property name; any other
			// token fails with JsonException.
			if (utf8JsonReader.TokenType != JsonTokenType.StartObject && utf8JsonReader.TokenType != JsonTokenType.PropertyName)
				throw new JsonException();

			JsonTokenType startingTokenType = utf8JsonReader.TokenType;

			// A default Option is unset, which marks the property as absent rather than null.
			Option<string> title = default;
			Option<string> type = default;
			Option<int?> status = default;
			Option<string> detail = default;
			Option<string> instance = default;

			while (utf8JsonReader.Read())
			{
				// Only an end-of-object token at the starting depth ends the loop, so closing
				// braces of nested objects are passed over.
				if (startingTokenType == JsonTokenType.StartObject && utf8JsonReader.TokenType == JsonTokenType.EndObject && currentDepth == utf8JsonReader.CurrentDepth)
					break;

				if (startingTokenType == JsonTokenType.PropertyName && utf8JsonReader.TokenType == JsonTokenType.EndObject && currentDepth == utf8JsonReader.CurrentDepth)
					break;

				// Only properties exactly one level below the start are read; for example, with
				// the object starting at depth 0, its properties sit at depth 1, while those
				// inside a nested value sit at depth 2 and are skipped.
				if (utf8JsonReader.TokenType == JsonTokenType.PropertyName && currentDepth == utf8JsonReader.CurrentDepth - 1)
				{
					var propertyName = utf8JsonReader.GetString();
					// Moves from the property name to its value token.
					utf8JsonReader.Read();

					switch (propertyName)
					{
						case "title":
							title = new Option<string>(utf8JsonReader.GetString());
							break;
						case "type":
							type = new Option<string>(utf8JsonReader.GetString());
							break;
						case "status":
							// A JSON null is kept as an explicit null; any other value must be a
							// number that fits in an int, or GetInt32 throws.
							status = new Option<int?>(utf8JsonReader.TokenType == JsonTokenType.Null ? (int?)null : utf8JsonReader.GetInt32());
							break;
						case "detail":
							detail = new Option<string>(utf8JsonReader.GetString());
							break;
						case "instance":
							instance = new Option<string>(utf8JsonReader.GetString());
							break;
						// Unknown properties are ignored; a nested value under one is walked over
						// by later loop passes.
						default:
							break;
					}
				}
			}

			// A missing title fails with ArgumentException rather than JsonException.
			if (!title.IsSet)
				throw new ArgumentException("Property is required for class Problem.", nameof(title));

			// Every property sent as null is rejected, so each set Option ends up holding a value.
			if (title.IsSet && title.Value == null)
				throw new ArgumentNullException(nameof(title), "Property is not nullable for class Problem.");
			

			if (type.IsSet && type.Value == null)
				throw new ArgumentNullException(nameof(type), "Property is not nullable for class Problem.");
			

			if (status.IsSet && status.Value == null)
				throw new ArgumentNullException(nameof(status), "Property is not nullable for class Problem.");
			

			if (detail.IsSet && detail.Value == null)
				throw new ArgumentNullException(nameof(detail), "Property is not nullable for class Problem.");
			

			if (instance.IsSet && instance.Value == null)
				throw new ArgumentNullException(nameof(instance), "Property is not nullable for class Problem.");
			
			// Title is passed unwrapped because it is required; the others stay as Options so
			// Problem knows which were present.
			return new Problem(title.Value, type, status, detail, instance);
		}

		/// <summary>
		/// Serializes a <see cref="Problem"/>
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="problem"></param>
		/// <param name="jsonSerializerOptions"></param>
		public override void Write(Utf8JsonWriter writer, Problem problem, JsonSerializerOptions jsonSerializerOptions)
		{
			writer.WriteStartObject();

			WriteProperties(writer, problem, jsonSerializerOptions);
			writer.WriteEndObject();
		}

		/// <summary>
		/// Serializes the properties of <see cref="Problem"/>
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="problem"></param>
		/// <param name="jsonSerializerOptions"></param>
		public void WriteProperties(Utf8JsonWriter writer, Problem problem, JsonSerializerOptions jsonSerializerOptions)
		{
			
			// Title must be non-null, and any other set string property must hold a value before
			// anything is written.
			if (problem.Title == null)
				throw new ArgumentNullException(nameof(problem.Title), "Property is required for class Problem.");
			
			if (problem.TypeOption.IsSet && problem.Type == null)
				throw new ArgumentNullException(nameof(problem.Type), "Property is required for class Problem.");
			
			if (problem.DetailOption.IsSet && problem.Detail == null)
				throw new ArgumentNullException(nameof(problem.Detail), "Property is required for class Problem.");
			
			if (problem.InstanceOption.IsSet && problem.Instance == null)
				throw new ArgumentNullException(nameof(problem.Instance), "Property is required for class Problem.");

			writer.WriteString("title", problem.Title);

			if (problem.TypeOption.IsSet)
				writer.WriteString("type", problem.Type);

			// Status has no null check above, so a set status Option is expected to carry a value
			// for Nullable.Value to read.
			if (problem.StatusOption.IsSet)
				writer.WriteNumber("status", problem.StatusOption.Value.Value);
			
			if (problem.DetailOption.IsSet)
				writer.WriteString("detail", problem.Detail);

			if (problem.InstanceOption.IsSet)
				writer.WriteString("instance", problem.Instance);
		}
	}
}
