/*
 * Parses one PackageArtifact from JSON. It scans the properties of the current object and keeps
 * each known value in an Option, then checks the required and non-null rules only after the
 * closing brace. Scalars are read straight from the reader's tokens, so a value of the wrong JSON
 * type throws from the reader itself. Unknown keys are skipped and are not copied into
 * AdditionalProperties.
 */
namespace Mivotra.PackageRepository.Client.Generated.Model
{
    public partial class PackageArtifactJsonConverter : System.Text.Json.Serialization.JsonConverter<PackageArtifact>
    {
        /// <summary>
        /// Deserializes json to <see cref="PackageArtifact"/>
        /// </summary>
        /// <param name="utf8JsonReader"></param>
        /// <param name="typeToConvert"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <returns></returns>
        /// <exception cref="System.Text.Json.JsonException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        public override PackageArtifact Read(ref System.Text.Json.Utf8JsonReader utf8JsonReader, System.Type typeToConvert, System.Text.Json.JsonSerializerOptions jsonSerializerOptions)
        {
            // This is the depth of the opening token; the loop stops at the matching close at the
            // same depth and reads only names one level deeper. An opening bracket is also
            // accepted, but names inside its elements sit two levels deeper. So nothing is
            // collected, and the url check then throws.
            int currentDepth = utf8JsonReader.CurrentDepth;

            if (utf8JsonReader.TokenType != System.Text.Json.JsonTokenType.StartObject && utf8JsonReader.TokenType != System.Text.Json.JsonTokenType.StartArray)
                throw new System.Text.Json.JsonException();

            System.Text.Json.JsonTokenType startingTokenType = utf8JsonReader.TokenType;

            Mivotra.PackageRepository.Client.Generated.Client.Option<string?> url = default;
            Mivotra.PackageRepository.Client.Generated.Client.Option<long?> size = default;
            Mivotra.PackageRepository.Client.Generated.Client.Option<string?> sha1 = default;
            Mivotra.PackageRepository.Client.Generated.Client.Option<string?> sha256 = default;

            while (utf8JsonReader.Read())
            {
                if (startingTokenType == System.Text.Json.JsonTokenType.StartObject && utf8JsonReader.TokenType == System.Text.Json.JsonTokenType.EndObject && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                if (startingTokenType == System.Text.Json.JsonTokenType.StartArray && utf8JsonReader.TokenType == System.Text.Json.JsonTokenType.EndArray && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                if (utf8JsonReader.TokenType == System.Text.Json.JsonTokenType.PropertyName && currentDepth == utf8JsonReader.CurrentDepth - 1)
                {
                    string? propertyName = utf8JsonReader.GetString();
                    // Moves onto the value token. Since these values are scalars, the reader stays
                    // on them and the next Read in the loop moves past.
                    utf8JsonReader.Read();

                    switch (propertyName)
                    {
                        case "url":
                            url = new Mivotra.PackageRepository.Client.Generated.Client.Option<string?>(utf8JsonReader.GetString());
                            break;
                        case "size":
                            // A JSON null becomes a null value that fails the non-null check
                            // below. A number that is not a whole Int64, such as 3.5, makes
                            // GetInt64 throw FormatException. A string such as "10" makes it throw
                            // InvalidOperationException.
                            size = new Mivotra.PackageRepository.Client.Generated.Client.Option<long?>(utf8JsonReader.TokenType == System.Text.Json.JsonTokenType.Null ? (long?)null : utf8JsonReader.GetInt64());
                            break;
                        case "sha1":
                            sha1 = new Mivotra.PackageRepository.Client.Generated.Client.Option<string?>(utf8JsonReader.GetString());
                            break;
                        case "sha256":
                            sha256 = new Mivotra.PackageRepository.Client.Generated.Client.Option<string?>(utf8JsonReader.GetString());
                            break;
                        default:
                            break;
                    }
                }
            }

            // Every missing required key is reported before any null one. An object lacking "url"
            // therefore throws ArgumentException even if "sha1" is null.
            if (!url.IsSet)
                throw new System.ArgumentException("Property is required for class PackageArtifact.", nameof(url));

            if (!size.IsSet)
                throw new System.ArgumentException("Property is required for class PackageArtifact.", nameof(size));

            if (!sha1.IsSet)
                throw new System.ArgumentException("Property is required for class PackageArtifact.", nameof(sha1));

            if (url.IsSet && url.Value == null)
                throw new System.ArgumentNullException(nameof(url), "Property is not nullable for class PackageArtifact.");

            if (size.IsSet && size.Value == null)
                throw new System.ArgumentNullException(nameof(size), "Property is not nullable for class PackageArtifact.");

            if (sha1.IsSet && sha1.Value == null)
                throw new System.ArgumentNullException(nameof(sha1), "Property is not nullable for class PackageArtifact.");

            // sha256 may be absent, but if present it must not be null. The Option is passed on as
            // it is, so the result stays unset when the key was absent.
            if (sha256.IsSet && sha256.Value == null)
                throw new System.ArgumentNullException(nameof(sha256), "Property is not nullable for class PackageArtifact.");

            return new PackageArtifact(url.Value, size.Value!.Value!, sha1.Value!, sha256);
        }
    }
}
