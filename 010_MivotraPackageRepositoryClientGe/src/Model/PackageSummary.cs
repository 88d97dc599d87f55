/*
 * Models a short description of one package release: a required id and version, an optional
 * release date and notes, and a bag for undeclared JSON properties. The optional values sit in
 * Options so an omitted value stays distinct from one that was assigned; the public properties
 * read and assign through them. It appears as the element type of the package lists and dependency
 * lists, which JsonSerializer reads and writes with the caller's options. Validation adds no rules
 * of its own.
 */
namespace Mivotra.PackageRepository.Client.Generated.Model
{
    /// <summary>
    /// PackageSummary
    /// </summary>
    public class PackageSummary : System.ComponentModel.DataAnnotations.IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageSummary" /> class.
        /// </summary>
        /// <param name="packageId">packageId.</param>
        /// <param name="varVersion">version.</param>
        /// <param name="releaseDate">releaseDate.</param>
        /// <param name="releaseNotes">releaseNotes.</param>
        [System.Text.Json.Serialization.JsonConstructor]
        public PackageSummary(string packageId, string varVersion, Mivotra.PackageRepository.Client.Generated.Client.Option<System.DateTimeOffset?> releaseDate = default, Mivotra.PackageRepository.Client.Generated.Client.Option<string?> releaseNotes = default)
        {
            // Arguments are stored without null checks, so a null id or version is kept as it is.
            PackageId = packageId;
            VarVersion = varVersion;
            // Leaving the last two arguments at default keeps them unset. Assigning through
            // ReleaseDate or ReleaseNotes later, even with null, marks that member set.
            ReleaseDateOption = releaseDate;
            ReleaseNotesOption = releaseNotes;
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
            // A null id, version or notes and an unset date append nothing. AdditionalProperties
            // prints as the dictionary's type name, not its entries, and the date uses
            // DateTimeOffset's default text for the current culture.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("class PackageSummary {\n");
            sb.Append("  PackageId: ").Append(PackageId).Append("\n");
            sb.Append("  VarVersion: ").Append(VarVersion).Append("\n");
            sb.Append("  ReleaseDate: ").Append(ReleaseDate).Append("\n");
            sb.Append("  ReleaseNotes: ").Append(ReleaseNotes).Append("\n");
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
            // Yields nothing, so every instance passes validation, including one with a null id or
            // version.
            yield break;
        }
    }
}
