using System;
using System.Collections;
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
    /// DownloadJob
    /// </summary>
    public partial class DownloadJob : IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadJob" /> class.
        /// </summary>
        /// <param name="downloadId"></param>
        /// <param name="status"></param>
        /// <param name="progressPercent"></param>
        /// <param name="fileJobs"></param>
        /// <param name="createdAt"></param>
        /// <param name="updatedAt"></param>
        [JsonConstructor]
        public DownloadJob(Guid downloadId, DownloadStatus status, float progressPercent, Dictionary<string, FileJob> fileJobs, Option<DateTimeOffset?> createdAt = default, Option<DateTimeOffset?> updatedAt = default)
        {
            DownloadId = downloadId;
            Status = status;
            ProgressPercent = progressPercent;
            FileJobs = fileJobs;
            CreatedAtOption = createdAt;
            UpdatedAtOption = updatedAt;
        }

        /// <summary>
        /// Gets or Sets Status
        /// </summary>
        [JsonPropertyName("status")]
        public DownloadStatus Status { get; set; }

        /// <summary>
        /// Gets or Sets DownloadId
        /// </summary>
        [JsonPropertyName("downloadId")]
        public Guid DownloadId { get; set; }

        /// <summary>
        /// Gets or Sets ProgressPercent
        /// </summary>
        [JsonPropertyName("progressPercent")]
        public float ProgressPercent { get; set; }

        /// <summary>
        /// Gets or Sets FileJobs
        /// </summary>
        [JsonPropertyName("fileJobs")]
        public Dictionary<string, FileJob> FileJobs { get; set; }

        /// <summary>
        /// Used to track if the property is set in the request.
        /// </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<DateTimeOffset?> CreatedAtOption { get; private set; }

        /// <summary>
        /// Gets or Sets CreatedAt
        /// </summary>
        [JsonPropertyName("createdAt")]
        public DateTimeOffset? CreatedAt { get { return this.CreatedAtOption.Value; } set { this.CreatedAtOption = new Option<DateTimeOffset?>(value); } }

        /// <summary>
        /// Used to track if the property is set in the request.
        /// </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<DateTimeOffset?> UpdatedAtOption { get; private set; }

        /// <summary>
        /// Gets or Sets UpdatedAt
        /// </summary>
        [JsonPropertyName("updatedAt")]
        public DateTimeOffset? UpdatedAt { get { return this.UpdatedAtOption.Value; } set { this.UpdatedAtOption = new Option<DateTimeOffset?>(value); } }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("class DownloadJob {\n");
            sb.Append("  DownloadId: ").Append(DownloadId).Append("\n");
            sb.Append("  Status: ").Append(Status).Append("\n");
            sb.Append("  ProgressPercent: ").Append(ProgressPercent).Append("\n");
            sb.Append("  FileJobs: ").Append(FileJobs).Append("\n");
            sb.Append("  CreatedAt: ").Append(CreatedAt).Append("\n");
            sb.Append("  UpdatedAt: ").Append(UpdatedAt).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // ProgressPercent (float) maximum
            if(this.ProgressPercent > (float)100)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for ProgressPercent, must be a value less than or equal to 100.", new [] { "ProgressPercent" });
            }

            // ProgressPercent (float) minimum
            if(this.ProgressPercent < (float)0)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for ProgressPercent, must be a value greater than or equal to 0.", new [] { "ProgressPercent" });
            }

        }
    }
}
