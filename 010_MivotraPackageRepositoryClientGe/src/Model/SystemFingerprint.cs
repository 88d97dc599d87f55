/*
 * The base of the fingerprints a system is identified by (CameraFingerprint,
 * CameraCommercialTypeName): the optional current firmware version and the discriminator
 * "fingerprintType", which names the subclass. SystemFingerprintJsonConverter writes a fingerprint
 * held as SystemFingerprint with the members of its subclass, and reads one back by the
 * discriminator.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using Mivotra.PackageRepository.Client.Generated.Client;

namespace Mivotra.PackageRepository.Client.Generated.Model
{
    /// <summary>
    /// SystemFingerprint
    /// </summary>
    public abstract class SystemFingerprint : IValidatableObject
    {
        /// <summary>
        /// Initializes the members of the base
        /// </summary>
        /// <param name="currentVersion">The firmware version the system runs</param>
        protected SystemFingerprint(Option<string?> currentVersion = default)
        {
            CurrentVersionOption = currentVersion;
            FingerprintType = GetType().Name;
        }

        /// <summary>
        /// The discriminator: the name of the fingerprint's class
        /// </summary>
        [JsonPropertyName("fingerprintType")]
        public string FingerprintType { get; }

        /// <summary>
        /// Used to track the state of CurrentVersion
        /// </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<string?> CurrentVersionOption { get; private set; }

        /// <summary>
        /// The firmware version the system runs
        /// </summary>
        [JsonPropertyName("currentVersion")]
        public string? CurrentVersion { get { return this.CurrentVersionOption.Value; } set { this.CurrentVersionOption = new Option<string?>(value); } }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class SystemFingerprint {\n");
            sb.Append("  FingerprintType: ").Append(FingerprintType).Append("\n");
            sb.Append("  CurrentVersion: ").Append(CurrentVersion).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// To validate all properties of the instance (the subclasses add no rules)
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            yield break;
        }
    }

    /// <summary>
    /// A Json converter for <see cref="SystemFingerprint"/>: dispatches on "fingerprintType"
    /// </summary>
    public class SystemFingerprintJsonConverter : JsonConverter<SystemFingerprint>
    {
        /// <summary>
        /// Reads the fingerprint as the subclass its discriminator names
        /// </summary>
        public override SystemFingerprint Read(ref Utf8JsonReader utf8JsonReader, Type typeToConvert, JsonSerializerOptions jsonSerializerOptions)
        {
            using (JsonDocument document = JsonDocument.ParseValue(ref utf8JsonReader))
            {
                if (!document.RootElement.TryGetProperty("fingerprintType", out JsonElement fingerprintType))
                    throw new JsonException("Property fingerprintType is required for class SystemFingerprint.");

                string json = document.RootElement.GetRawText();
                switch (fingerprintType.GetString())
                {
                    case nameof(CameraFingerprint):
                        return JsonSerializer.Deserialize<CameraFingerprint>(json, jsonSerializerOptions)!;
                    case nameof(CameraCommercialTypeName):
                        return JsonSerializer.Deserialize<CameraCommercialTypeName>(json, jsonSerializerOptions)!;
                    default:
                        throw new JsonException($"Unknown fingerprintType '{fingerprintType.GetString()}' for class SystemFingerprint.");
                }
            }
        }

        /// <summary>
        /// Writes the fingerprint with the members of its subclass
        /// </summary>
        public override void Write(Utf8JsonWriter writer, SystemFingerprint systemFingerprint, JsonSerializerOptions jsonSerializerOptions)
        {
            JsonSerializer.Serialize(writer, systemFingerprint, systemFingerprint.GetType(), jsonSerializerOptions);
        }
    }
}
