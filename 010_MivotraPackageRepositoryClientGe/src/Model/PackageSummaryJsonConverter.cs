/*
 * Reads and writes one PackageSummary (the element of PackageDetails.Dependencies and of
 * InlineObject1.Packages). Its constructor takes the optional members as Options, which the
 * default serializer cannot bind, so the object is read member by member: "packageId" and
 * "version" are required, "releaseDate" and "releaseNotes" stay unset when absent and are written
 * only when set.
 */
#nullable enable

using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mivotra.PackageRepository.Client.Generated.Client;

namespace Mivotra.PackageRepository.Client.Generated.Model
{
    /// <summary>
    /// A Json converter for type <see cref="PackageSummary" />
    /// </summary>
    public class PackageSummaryJsonConverter : JsonConverter<PackageSummary>
    {
        /// <summary>
        /// Deserializes json to <see cref="PackageSummary"/>
        /// </summary>
        public override PackageSummary Read(ref Utf8JsonReader utf8JsonReader, Type typeToConvert, JsonSerializerOptions jsonSerializerOptions)
        {
            if (utf8JsonReader.TokenType != JsonTokenType.StartObject)
                throw new JsonException();

            int currentDepth = utf8JsonReader.CurrentDepth;
            Option<string?> packageId = default;
            Option<string?> varVersion = default;
            Option<DateTimeOffset?> releaseDate = default;
            Option<string?> releaseNotes = default;

            while (utf8JsonReader.Read() && !(utf8JsonReader.TokenType == JsonTokenType.EndObject && utf8JsonReader.CurrentDepth == currentDepth))
            {
                if (utf8JsonReader.TokenType != JsonTokenType.PropertyName || utf8JsonReader.CurrentDepth != currentDepth + 1)
                    continue;

                string? propertyName = utf8JsonReader.GetString();
                utf8JsonReader.Read();
                switch (propertyName)
                {
                    case "packageId":
                        packageId = new Option<string?>(utf8JsonReader.GetString());
                        break;
                    case "version":
                        varVersion = new Option<string?>(utf8JsonReader.GetString());
                        break;
                    case "releaseDate":
                        releaseDate = new Option<DateTimeOffset?>(JsonSerializer.Deserialize<DateTimeOffset>(ref utf8JsonReader, jsonSerializerOptions));
                        break;
                    case "releaseNotes":
                        releaseNotes = new Option<string?>(utf8JsonReader.GetString());
                        break;
                    default:
                        utf8JsonReader.Skip();
                        break;
                }
            }

            if (!packageId.IsSet || packageId.Value == null)
                throw new ArgumentException("Property is required for class PackageSummary.", nameof(packageId));

            if (!varVersion.IsSet || varVersion.Value == null)
                throw new ArgumentException("Property is required for class PackageSummary.", nameof(varVersion));

            return new PackageSummary(packageId.Value, varVersion.Value, releaseDate, releaseNotes);
        }

        /// <summary>
        /// Serializes a <see cref="PackageSummary" />
        /// </summary>
        public override void Write(Utf8JsonWriter writer, PackageSummary packageSummary, JsonSerializerOptions jsonSerializerOptions)
        {
            writer.WriteStartObject();
            writer.WriteString("packageId", packageSummary.PackageId);
            writer.WriteString("version", packageSummary.VarVersion);
            if (packageSummary.ReleaseDateOption.IsSet && packageSummary.ReleaseDate != null)
                writer.WriteString("releaseDate", packageSummary.ReleaseDate.Value);
            if (packageSummary.ReleaseNotesOption.IsSet && packageSummary.ReleaseNotes != null)
                writer.WriteString("releaseNotes", packageSummary.ReleaseNotes);
            writer.WriteEndObject();
        }
    }
}
