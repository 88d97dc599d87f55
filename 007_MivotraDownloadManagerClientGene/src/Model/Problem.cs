using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mivotra.DownloadManager.Client.Generated.Client;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// Class Problem.
    /// Implements the <see cref="IValidatableObject" />
    /// </summary>
    public class Problem : IValidatableObject
    {
        /// <summary>
        /// Gets or Sets additional properties
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement> AdditionalProperties { get; } = new Dictionary<string, JsonElement>();
        /// <summary>
        /// Initializes a new instance of the <see cref="Problem" /> class.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="type"></param>
        /// <param name="status"></param>
        /// <param name="detail"></param>
        /// <param name="instance"></param>
        [JsonConstructorAttribute]
        public Problem(string title, Option<string?> type = default, Option<int?> status = default, Option<string?> detail = default, Option<string?> instance = default)
        {
            Title = title;
            TypeOption = type;
            StatusOption = status;
            DetailOption = detail;
            InstanceOption = instance;
        }

        /// <summary>
        /// Gets or Sets Title
        /// </summary>
        [JsonPropertyName("title")]
        public string Title { get; set; }

        /// <summary>
        /// Used to track the state of Type
        /// </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<string?> TypeOption { get; private set; }

        /// <summary>
        /// Gets or Sets Type
        /// </summary>
        [JsonPropertyName("type")]
        public string? Type { get { return this.TypeOption.Value; } set { this.TypeOption = new Option<string?>(value); } }

        /// <summary>
        /// Used to track the state of Status
        /// </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<int?> StatusOption { get; private set; }

        /// <summary>
        /// Gets or Sets Status
        /// </summary>
        [JsonPropertyName("status")]
        public int? Status { get { return this.StatusOption.Value; } set { this.StatusOption = new Option<int?>(value); } }

        /// <summary>
        /// Used to track the state of Detail
        /// </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<string?> DetailOption { get; private set; }

        /// <summary>
        /// Gets or Sets Detail
        /// </summary>
        [JsonPropertyName("detail")]
        public string? Detail { get { return this.DetailOption.Value; } set { this.DetailOption = new Option<string?>(value); } }

        /// <summary>
        /// Used to track the state of Instance
        /// </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<string?> InstanceOption { get; private set; }

        /// <summary>
        /// Gets or Sets Instance
        /// </summary>
        [JsonPropertyName("instance")]
        public string? Instance { get { return this.InstanceOption.Value; } set { this.InstanceOption = new Option<string?>(value); } }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class Problem {\n");
            sb.Append("  Title: ").Append(Title).Append("\n");
            sb.Append("  Type: ").Append(Type).Append("\n");
            sb.Append("  Status: ").Append(Status).Append("\n");
            sb.Append("  Detail: ").Append(Detail).Append("\n");
            sb.Append("  Instance: ").Append(Instance).Append("\n");
            sb.Append("  AdditionalProperties: ").Append(AdditionalProperties).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            if (this.Title != null && this.Title.Length > 1024)
            {
                yield return new ValidationResult("Invalid value for Title, length must be less than 1024.", new string[] { "Title" })
                ;
            }

            if (this.Type != null && this.Type.Length > 1024)
            {
                yield return new ValidationResult("Invalid value for Type, length must be less than 1024.", new string[] { "Type" })
                ;
            }

            if (this.StatusOption.IsSet && this.StatusOption.Value > 600)
            {
                yield return new ValidationResult("Invalid value for Status, must be a value less than or equal to 600.", new string[] { "Status" })
                ;
            }

            if (this.StatusOption.IsSet && this.StatusOption.Value < 400)
            {
                yield return new ValidationResult("Invalid value for Status, must be a value greater than or equal to 400.", new string[] { "Status" })
                ;
            }

            if (this.Detail != null && this.Detail.Length > 4096)
            {
                yield return new ValidationResult("Invalid value for Detail, length must be less than 4096.", new string[] { "Detail" })
                ;
            }

            if (this.Instance != null && this.Instance.Length > 1024)
            {
                yield return new ValidationResult("Invalid value for Instance, length must be less than 1024.", new string[] { "Instance" })
                ;
            }

            yield break;
        }
    }
}
