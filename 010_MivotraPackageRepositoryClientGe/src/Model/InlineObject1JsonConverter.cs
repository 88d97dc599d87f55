/*
 * Converts between JSON and InlineObject1, an object whose one required property "packages" holds
 * a list of PackageSummary. Read walks the tokens of a single object and hands the "packages"
 * value to JsonSerializer with the caller's options. It then rejects a missing or null list before
 * building the result. Write emits the braces and leaves the body to WriteProperties, which checks
 * the list first and then serializes it with the same options.
 */
namespace Mivotra.PackageRepository.Client.Generated.Model
{
    public class InlineObject1JsonConverter : System.Text.Json.Serialization.JsonConverter<InlineObject1>
    {
        /// <summary>
        /// Deserializes json to <see cref="InlineObject1"/>
        /// </summary>
        /// <param name="utf8JsonReader"></param>
        /// <param name="typeToConvert"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <returns></returns>
        /// <exception cref="System.Text.Json.JsonException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        public override InlineObject1 Read(ref System.Text.Json.Utf8JsonReader utf8JsonReader, System.Type typeToConvert, System.Text.Json.JsonSerializerOptions jsonSerializerOptions)
        {
            // The starting depth marks this object's own braces. Only property names exactly one
            // level deeper belong to it, so keys inside nested values are passed over.
            int currentDepth = utf8JsonReader.CurrentDepth;

            if (utf8JsonReader.TokenType != System.Text.Json.JsonTokenType.StartObject && utf8JsonReader.TokenType != System.Text.Json.JsonTokenType.StartArray)
                throw new System.Text.Json.JsonException();

            System.Text.Json.JsonTokenType startingTokenType = utf8JsonReader.TokenType;

            Mivotra.PackageRepository.Client.Generated.Client.Option<System.Collections.Generic.List<PackageSummary>?> packages = default;

            while (utf8JsonReader.Read())
            {
                if (startingTokenType == System.Text.Json.JsonTokenType.StartObject && utf8JsonReader.TokenType == System.Text.Json.JsonTokenType.EndObject && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                if (startingTokenType == System.Text.Json.JsonTokenType.StartArray && utf8JsonReader.TokenType == System.Text.Json.JsonTokenType.EndArray && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                if (utf8JsonReader.TokenType == System.Text.Json.JsonTokenType.PropertyName && currentDepth == utf8JsonReader.CurrentDepth - 1)
                {
                    string? propertyName = utf8JsonReader.GetString();
                    // Steps from the property name onto its value. For "packages", the
                    // deserializer below consumes the whole array and leaves the reader on its
                    // closing bracket. For any other key, the depth test in the loop skips the
                    // value's inner tokens one by one.
                    utf8JsonReader.Read();

                    switch (propertyName)
                    {
                        case "packages":
                            packages = new Mivotra.PackageRepository.Client.Generated.Client.Option<System.Collections.Generic.List<PackageSummary>?>(System.Text.Json.JsonSerializer.Deserialize<System.Collections.Generic.List<PackageSummary>>(ref utf8JsonReader, jsonSerializerOptions)!);
                            break;
                        default:
                            break;
                    }
                }
            }

            // Presence is checked before null. An absent "packages" gives ArgumentException, while
            // "packages": null deserializes to a null list and gives ArgumentNullException.
            if (!packages.IsSet)
                throw new System.ArgumentException("Property is required for class InlineObject1.", nameof(packages));

            if (packages.IsSet && packages.Value == null)
                throw new System.ArgumentNullException(nameof(packages), "Property is not nullable for class InlineObject1.");

            return new InlineObject1(packages.Value!);
        }

        /// <summary>
        /// Serializes <see cref="InlineObject1"/> as JSON.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="inlineObject1"></param>
        /// <param name="jsonSerializerOptions"></param>
        public override void Write(System.Text.Json.Utf8JsonWriter writer, InlineObject1 inlineObject1, System.Text.Json.JsonSerializerOptions jsonSerializerOptions)
        {
            writer.WriteStartObject();

            WriteProperties(writer, inlineObject1, jsonSerializerOptions);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Serializes the properties of <see cref="InlineObject1"/>
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="inlineObject1"></param>
        /// <param name="jsonSerializerOptions"></param>
        public void WriteProperties(System.Text.Json.Utf8JsonWriter writer, InlineObject1 inlineObject1, System.Text.Json.JsonSerializerOptions jsonSerializerOptions)
        {
            // The check runs before any property is written. Write has already emitted the opening
            // brace, though, so a failure leaves the writer inside an unfinished object.
            if (inlineObject1.Packages == null)
                throw new System.ArgumentNullException(nameof(inlineObject1.Packages), "Property is required for class InlineObject1.");

            writer.WritePropertyName("packages");
            System.Text.Json.JsonSerializer.Serialize(writer, inlineObject1.Packages, jsonSerializerOptions);
        }
    }
}
