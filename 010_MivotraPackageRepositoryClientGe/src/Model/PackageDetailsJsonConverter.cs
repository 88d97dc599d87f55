/*
 * Reads one PackageDetails from the current JSON object. Scalar strings come straight from the
 * reader. Artifact, release date and dependencies go to JsonSerializer with the caller's options,
 * which consumes each nested value and leaves the reader on its last token. After the closing
 * brace, required keys are checked for presence, then every found value for null. The Options for
 * the optional members reach the constructor unchanged, so absent ones stay unset. Unknown keys
 * are skipped and not kept.
 */
namespace Mivotra.PackageRepository.Client.Generated.Model
{
    public partial class PackageDetailsJsonConverter : System.Text.Json.Serialization.JsonConverter<PackageDetails>
    {
        /// <summary>
        /// Deserializes json to <see cref="PackageDetails"/>
        /// </summary>
        /// <param name="utf8JsonReader"></param>
        /// <param name="typeToConvert"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <returns></returns>
        /// <exception cref="System.Text.Json.JsonException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        public override PackageDetails Read(ref System.Text.Json.Utf8JsonReader utf8JsonReader, System.Type typeToConvert, System.Text.Json.JsonSerializerOptions jsonSerializerOptions)
        {
            // Only names exactly one level below this depth are read, so keys inside the artifact
            // or dependency values never reach the switch. The loop ends at the close token at
            // this same depth.
            int currentDepth = utf8JsonReader.CurrentDepth;

            if (utf8JsonReader.TokenType != System.Text.Json.JsonTokenType.StartObject && utf8JsonReader.TokenType != System.Text.Json.JsonTokenType.StartArray)
                throw new System.Text.Json.JsonException();

            System.Text.Json.JsonTokenType startingTokenType = utf8JsonReader.TokenType;

            Mivotra.PackageRepository.Client.Generated.Client.Option<string?> packageId = default;
            Mivotra.PackageRepository.Client.Generated.Client.Option<string?> varVersion = default;
            Mivotra.PackageRepository.Client.Generated.Client.Option<PackageArtifact?> artifact = default;
            Mivotra.PackageRepository.Client.Generated.Client.Option<System.DateTimeOffset?> releaseDate = default;
            Mivotra.PackageRepository.Client.Generated.Client.Option<string?> releaseNotes = default;
            Mivotra.PackageRepository.Client.Generated.Client.Option<System.Collections.Generic.List<PackageSummary>?> dependencies = default;

            while (utf8JsonReader.Read())
            {
                if (startingTokenType == System.Text.Json.JsonTokenType.StartObject && utf8JsonReader.TokenType == System.Text.Json.JsonTokenType.EndObject && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                if (startingTokenType == System.Text.Json.JsonTokenType.StartArray && utf8JsonReader.TokenType == System.Text.Json.JsonTokenType.EndArray && currentDepth == utf8JsonReader.CurrentDepth)
                    break;

                if (utf8JsonReader.TokenType == System.Text.Json.JsonTokenType.PropertyName && currentDepth == utf8JsonReader.CurrentDepth - 1)
                {
                    string? propertyName = utf8JsonReader.GetString();
                    // Steps onto the value. For the three nested members, the deserializer
                    // advances through the whole value. For strings, the reader stays put and the
                    // next Read in the loop moves on.
                    utf8JsonReader.Read();

                    switch (propertyName)
                    {
                        case "packageId":
                            packageId = new Mivotra.PackageRepository.Client.Generated.Client.Option<string?>(utf8JsonReader.GetString());
                            break;
                        case "version":
                            varVersion = new Mivotra.PackageRepository.Client.Generated.Client.Option<string?>(utf8JsonReader.GetString());
                            break;
                        case "artifact":
                            // The value is parsed by whatever PackageArtifact converter the
                            // options hold. If that is PackageArtifactJsonConverter, an artifact
                            // missing "sha1" throws from inside this call, before the checks below
                            // run.
                            artifact = new Mivotra.PackageRepository.Client.Generated.Client.Option<PackageArtifact?>(System.Text.Json.JsonSerializer.Deserialize<PackageArtifact>(ref utf8JsonReader, jsonSerializerOptions)!);
                            break;
                        case "releaseDate":
                            // This uses the serializer's own DateTimeOffset parsing rather than
                            // ReleaseDateFormat, so any ISO 8601 form it accepts is read. Text
                            // that does not parse throws JsonException.
                            releaseDate = new Mivotra.PackageRepository.Client.Generated.Client.Option<System.DateTimeOffset?>(System.Text.Json.JsonSerializer.Deserialize<System.DateTimeOffset>(ref utf8JsonReader, jsonSerializerOptions)!);
                            break;
                        case "releaseNotes":
                            releaseNotes = new Mivotra.PackageRepository.Client.Generated.Client.Option<string?>(utf8JsonReader.GetString());
                            break;
                        case "dependencies":
                            // A JSON null gives a null list, which the check further down rejects.
                            // An empty array gives an empty list and is accepted.
                            dependencies = new Mivotra.PackageRepository.Client.Generated.Client.Option<System.Collections.Generic.List<PackageSummary>?>(System.Text.Json.JsonSerializer.Deserialize<System.Collections.Generic.List<PackageSummary>?>(ref utf8JsonReader, jsonSerializerOptions));
                            break;
                        default:
                            break;
                    }
                }
            }

            // Presence is checked for all required keys before any null checks. A missing
            // "version" is reported as ArgumentException even if "packageId" is null.
            if (!packageId.IsSet)
                throw new System.ArgumentException("Property is required for class PackageDetails.", nameof(packageId));

            if (!varVersion.IsSet)
                throw new System.ArgumentException("Property is required for class PackageDetails.", nameof(varVersion));

            if (!artifact.IsSet)
                throw new System.ArgumentException("Property is required for class PackageDetails.", nameof(artifact));

            if (packageId.IsSet && packageId.Value == null)
                throw new System.ArgumentNullException(nameof(packageId), "Property is not nullable for class PackageDetails.");

            if (varVersion.IsSet && varVersion.Value == null)
                throw new System.ArgumentNullException(nameof(varVersion), "Property is not nullable for class PackageDetails.");

            if (artifact.IsSet && artifact.Value == null)
                throw new System.ArgumentNullException(nameof(artifact), "Property is not nullable for class PackageDetails.");

            if (releaseDate.IsSet && releaseDate.Value == null)
                throw new System.ArgumentNullException(nameof(releaseDate), "Property is not nullable for class PackageDetails.");

            if (releaseNotes.IsSet && releaseNotes.Value == null)
                throw new System.ArgumentNullException(nameof(releaseNotes), "Property is not nullable for class PackageDetails.");

            if (dependencies.IsSet && dependencies.Value == null)
                throw new System.ArgumentNullException(nameof(dependencies), "Property is not nullable for class PackageDetails.");

            // The Options for date, notes and dependencies are passed as found. An absent key
            // stays unset and is left out when the object is written again.
            return new PackageDetails(packageId.Value!, varVersion.Value!, artifact.Value!, releaseDate, releaseNotes, dependencies);
        }
    }
}
