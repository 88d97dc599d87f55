/*
 * Models one downloadable artifact: its location, its byte size, a required SHA-1 checksum and an
 * optional SHA-256 checksum, plus a bag for undeclared JSON properties. The optional checksum is
 * kept in an Option so code can tell an omitted value from an assigned one; the public Sha256
 * property reads and assigns through that Option. Validate checks the checksum strings against hex
 * patterns. The converter's Write refuses missing required strings, then emits "url", "size" and
 * "sha1", and emits "sha256" only when it is set.
 */
namespace Mivotra.PackageRepository.Client.Generated.Model
{
    /// <summary>
    /// PackageArtifact
    /// </summary>
    public class PackageArtifact : System.ComponentModel.DataAnnotations.IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageArtifact" /> class.
        /// </summary>
        /// <param name="url">url.</param>
        /// <param name="size">size.</param>
        /// <param name="sha1">sha1.</param>
        /// <param name="sha256">sha256.</param>
        [System.Text.Json.Serialization.JsonConstructor]
        public PackageArtifact(string url, long size, string sha1, Mivotra.PackageRepository.Client.Generated.Client.Option<string?> sha256 = default)
        {
            // Arguments are stored as given, with no null checks, so a null url or sha1 is caught
            // only when WriteProperties runs. Leaving sha256 at default keeps it unset, so it is
            // not written.
            Url = url;
            Size = size;
            Sha1 = sha1;
            Sha256Option = sha256;
        }

        /// <summary>
        /// Gets the url.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("url")]
        public string Url { get; set; }

        /// <summary>
        /// Gets the size.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("size")]
        public long Size { get; set; }

        /// <summary>
        /// Gets the sha1.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("sha1")]
        public string Sha1 { get; set; }

        /// <summary>
        /// Used to track the state of Sha256
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public Mivotra.PackageRepository.Client.Generated.Client.Option<string?> Sha256Option { get; private set; }

        /// <summary>
        /// Gets the sha256.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("sha256")]
        public string? Sha256 { get => Sha256Option.Value; set => Sha256Option = new Mivotra.PackageRepository.Client.Generated.Client.Option<string?>(value); }

        /// <summary>
        /// A container for additional, undeclared properties.
        /// This is a holder for any undeclared properties as specified with
        /// the 'additionalProperties' keyword in the OAS document.
        /// </summary>
        [System.Text.Json.Serialization.JsonExtensionData]
        public System.Collections.Generic.Dictionary<string, System.Text.Json.JsonElement> AdditionalProperties { get; } = new System.Collections.Generic.Dictionary<string, System.Text.Json.JsonElement>();

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Null strings append nothing. AdditionalProperties prints as the dictionary's type
            // name rather than its entries.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("class PackageArtifact {\n");
            sb.Append("  Url: ").Append(Url).Append("\n");
            sb.Append("  Size: ").Append(Size).Append("\n");
            sb.Append("  Sha1: ").Append(Sha1).Append("\n");
            sb.Append("  Sha256: ").Append(Sha256).Append("\n");
            sb.Append("  AdditionalProperties: ").Append(AdditionalProperties).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        System.Collections.Generic.IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> System.ComponentModel.DataAnnotations.IValidatableObject.Validate(System.ComponentModel.DataAnnotations.ValidationContext validationContext)
        {
            // Sha1 (string) pattern
            if (Sha1 != null)
            {
                // Requires exactly 40 hex digits of either case. A 40-character value such as "a9"
                // repeated 20 times passes, while 39 digits or a "0x" prefix fails. A null Sha1
                // skips the check.
                System.Text.RegularExpressions.Regex regexSha1 = new System.Text.RegularExpressions.Regex(@"^[A-Fa-f0-9]{40}$", System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                if (!regexSha1.Match(this.Sha1).Success)
                {
                    yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for Sha1, must match a pattern of " + regexSha1, new[] { "Sha1" });
                }
            }

            // Sha256 (string) pattern
            if (Sha256Option.Value != null)
            {
                // Applies the same rule with 64 digits, and an unset or null Sha256 produces no
                // result. Only the two checksums are checked, so Url and Size are accepted as they
                // are.
                System.Text.RegularExpressions.Regex regexSha256 = new System.Text.RegularExpressions.Regex(@"^[A-Fa-f0-9]{64}$", System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                if (Sha256Option.Value != null && !regexSha256.Match(Sha256Option.Value ?? string.Empty).Success)
                {
                    yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for Sha256, must match a pattern of " + regexSha256, new[] { "Sha256" });
                }
            }

            yield break;
        }
    }

    /// <summary>
    /// A Json converter for type <see cref="PackageArtifact" />
    /// </summary>
    public partial class PackageArtifactJsonConverter : System.Text.Json.Serialization.JsonConverter<PackageArtifact>
    {
        /// <summary>
        /// Serializes <see cref="PackageArtifact"/> as JSON.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="packageArtifact"></param>
        /// <param name="jsonSerializerOptions"></param>
        public override void Write(System.Text.Json.Utf8JsonWriter writer, PackageArtifact packageArtifact, System.Text.Json.JsonSerializerOptions jsonSerializerOptions)
        {
            // Write brackets the properties itself, so WriteProperties can also add them into an
            // object that a caller has already opened.
            writer.WriteStartObject();

            WriteProperties(writer, packageArtifact, jsonSerializerOptions);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Serializes the properties of <see cref="PackageArtifact"/>
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="packageArtifact"></param>
        /// <param name="jsonSerializerOptions"></param>
        public void WriteProperties(System.Text.Json.Utf8JsonWriter writer, PackageArtifact packageArtifact, System.Text.Json.JsonSerializerOptions jsonSerializerOptions)
        {
            // All checks run before any property is written. Assigning null through the Sha256
            // property still marks it as set, so it fails here. An instance built without the
            // sha256 argument omits the property instead.
            if (packageArtifact.Url == null)
                throw new System.ArgumentNullException("Url", "Property is required for class PackageArtifact.");

            if (packageArtifact.Sha1 == null)
                throw new System.ArgumentNullException("Sha1", "Property is required for class PackageArtifact.");

            if (packageArtifact.Sha256Option.IsSet && packageArtifact.Sha256 == null)
                throw new System.ArgumentNullException("Sha256", "Property is required for class PackageArtifact.");

            // Size goes out as a JSON number and the writer escapes the strings. Property order is
            // fixed as url, size, sha1, sha256.
            writer.WriteString("url", packageArtifact.Url);
            writer.WriteNumber("size", packageArtifact.Size);
            writer.WriteString("sha1", packageArtifact.Sha1);

            // Unset means the key is absent from the output, not written as null.
            if (packageArtifact.Sha256Option.IsSet)
                writer.WriteString("sha256", packageArtifact.Sha256);
        }
    }
}
