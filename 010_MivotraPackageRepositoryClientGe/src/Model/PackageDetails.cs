/*
 * Models the full description of one package release: id, version and a required nested
 * PackageArtifact, with optional release date, notes and a list of dependency summaries. Each
 * optional value sits in an Option so that an omitted value and an assigned one stay distinct; the
 * public properties read and assign through those Options. The converter's Write checks required
 * members before writing anything. It writes the artifact and dependencies through JsonSerializer
 * with the caller's options, and writes the date as text in ReleaseDateFormat.
 */
namespace Mivotra.PackageRepository.Client.Generated.Model
{
    /// <summary>
    /// PackageDetails
    /// </summary>
    public class PackageDetails : System.ComponentModel.DataAnnotations.IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageDetails" /> class.
        /// </summary>
        /// <param name="packageId">packageId.</param>
        /// <param name="varVersion">version.</param>
        /// <param name="artifact">artifact.</param>
        /// <param name="releaseDate">releaseDate.</param>
        /// <param name="releaseNotes">releaseNotes.</param>
        /// <param name="dependencies">dependencies.</param>
        [System.Text.Json.Serialization.JsonConstructor]
        public PackageDetails(string packageId, string varVersion, PackageArtifact artifact, Mivotra.PackageRepository.Client.Generated.Client.Option<System.DateTimeOffset?> releaseDate = default, Mivotra.PackageRepository.Client.Generated.Client.Option<string?> releaseNotes = default, Mivotra.PackageRepository.Client.Generated.Client.Option<System.Collections.Generic.List<PackageSummary>?> dependencies = default)
        {
            // Values are stored without checks. Leaving the last three at default keeps them
            // unset, so WriteProperties omits them.
            PackageId = packageId;
            VarVersion = varVersion;
            Artifact = artifact;
            ReleaseDateOption = releaseDate;
            ReleaseNotesOption = releaseNotes;
            DependenciesOption = dependencies;
        }

        /// <summary>
        /// Gets the packageId.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("packageId")]
        public string PackageId { get; set; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("version")]
        public string VarVersion { get; set; }

        /// <summary>
        /// Gets the artifact.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("artifact")]
        public PackageArtifact Artifact { get; set; }

        /// <summary>
        /// Used to track the state of ReleaseDate
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public Mivotra.PackageRepository.Client.Generated.Client.Option<System.DateTimeOffset?> ReleaseDateOption { get; private set; }

        /// <summary>
        /// Gets the releaseDate.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("releaseDate")]
        public System.DateTimeOffset? ReleaseDate { get => ReleaseDateOption.Value; set => ReleaseDateOption = new Mivotra.PackageRepository.Client.Generated.Client.Option<System.DateTimeOffset?>(value); }

        /// <summary>
        /// Used to track the state of ReleaseNotes
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public Mivotra.PackageRepository.Client.Generated.Client.Option<string?> ReleaseNotesOption { get; private set; }

        /// <summary>
        /// Gets the releaseNotes.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("releaseNotes")]
        public string? ReleaseNotes { get => ReleaseNotesOption.Value; set => ReleaseNotesOption = new Mivotra.PackageRepository.Client.Generated.Client.Option<string?>(value); }

        /// <summary>
        /// Used to track the state of Dependencies
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public Mivotra.PackageRepository.Client.Generated.Client.Option<System.Collections.Generic.List<PackageSummary>?> DependenciesOption { get; private set; }

        /// <summary>
        /// Gets the dependencies.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("dependencies")]
        public System.Collections.Generic.List<PackageSummary>? Dependencies { get => DependenciesOption.Value; set => DependenciesOption = new Mivotra.PackageRepository.Client.Generated.Client.Option<System.Collections.Generic.List<PackageSummary>?>(value); }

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
            // Artifact is appended through its own ToString, so its block appears nested.
            // Dependencies and AdditionalProperties print as their collection type names, and an
            // unset date or notes appends nothing.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("class PackageDetails {\n");
            sb.Append("  PackageId: ").Append(PackageId).Append("\n");
            sb.Append("  VarVersion: ").Append(VarVersion).Append("\n");
            sb.Append("  Artifact: ").Append(Artifact).Append("\n");
            sb.Append("  ReleaseDate: ").Append(ReleaseDate).Append("\n");
            sb.Append("  ReleaseNotes: ").Append(ReleaseNotes).Append("\n");
            sb.Append("  Dependencies: ").Append(Dependencies).Append("\n");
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
            // Nothing is yielded for any instance, so validating a PackageDetails always succeeds,
            // and the Artifact's checksum rules are not applied from here.
            yield break;
        }
    }

    /// <summary>
    /// A Json converter for type <see cref="PackageDetails" />
    /// </summary>
    public partial class PackageDetailsJsonConverter : System.Text.Json.Serialization.JsonConverter<PackageDetails>
    {
        /// <summary>
        /// The format to use to serialize ReleaseDate
        /// </summary>
        public string ReleaseDateFormat { get; private set; } = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffK";

        /// <summary>
        /// Serializes <see cref="PackageDetails"/> as JSON.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="packageDetails"></param>
        /// <param name="jsonSerializerOptions"></param>
        public override void Write(System.Text.Json.Utf8JsonWriter writer, PackageDetails packageDetails, System.Text.Json.JsonSerializerOptions jsonSerializerOptions)
        {
            // The opening brace is written before WriteProperties checks anything, so a failed
            // check leaves an unfinished object in the writer.
            writer.WriteStartObject();

            WriteProperties(writer, packageDetails, jsonSerializerOptions);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Serializes the properties of <see cref="PackageDetails"/>
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="packageDetails"></param>
        /// <param name="jsonSerializerOptions"></param>
        public void WriteProperties(System.Text.Json.Utf8JsonWriter writer, PackageDetails packageDetails, System.Text.Json.JsonSerializerOptions jsonSerializerOptions)
        {
            // Required members are checked before anything is written. A null here means the
            // instance was built or later changed with null, since the constructor does not check.
            if (packageDetails.PackageId == null)
                throw new System.ArgumentNullException("PackageId", "Property is required for class PackageDetails.");

            if (packageDetails.VarVersion == null)
                throw new System.ArgumentNullException("VarVersion", "Property is required for class PackageDetails.");

            if (packageDetails.Artifact == null)
                throw new System.ArgumentNullException("Artifact", "Property is required for class PackageDetails.");

            // An optional assigned null through its property counts as set, so it fails here
            // instead of being omitted. To leave ReleaseNotes or Dependencies out, construct the
            // instance without that argument.
            if (packageDetails.ReleaseNotesOption.IsSet && packageDetails.ReleaseNotes == null)
                throw new System.ArgumentNullException("ReleaseNotes", "Property is required for class PackageDetails.");

            if (packageDetails.DependenciesOption.IsSet && packageDetails.Dependencies == null)
                throw new System.ArgumentNullException("Dependencies", "Property is required for class PackageDetails.");

            // The C# name VarVersion maps to the JSON key "version", and the writer escapes both
            // strings.
            writer.WriteString("packageId", packageDetails.PackageId);
            writer.WriteString("version", packageDetails.VarVersion);

            // The artifact goes through JsonSerializer with the same options. Whichever
            // PackageArtifact converter those options carry writes it, along with that converter's
            // own required checks.
            writer.WritePropertyName("artifact");
            System.Text.Json.JsonSerializer.Serialize(writer, packageDetails.Artifact, jsonSerializerOptions);
            // The date is formatted here rather than by the serializer. ReleaseDateFormat gives
            // seven fractional-second digits and the offset through K, so the written text keeps
            // full tick precision and the offset.
            if (packageDetails.ReleaseDateOption.IsSet)
                writer.WriteString("releaseDate", packageDetails.ReleaseDateOption.Value!.Value.ToString(ReleaseDateFormat));

            // ReleaseNotes is known to be non-null here, since a set null was rejected above.
            if (packageDetails.ReleaseNotesOption.IsSet)
                writer.WriteString("releaseNotes", packageDetails.ReleaseNotes);

            // An unset list is omitted, while an empty list that was set is written as []. The
            // list and each PackageSummary in it are written by JsonSerializer with the caller's
            // options, in list order.
            if (packageDetails.DependenciesOption.IsSet)
            {
                writer.WritePropertyName("dependencies");
                System.Text.Json.JsonSerializer.Serialize(writer, packageDetails.Dependencies, jsonSerializerOptions);
            }
        }
    }
}
