using System;
using System.Runtime.CompilerServices;
using Mivotra.DownloadManager.Client.Generated.Client;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// Acknowledgement returned when the service accepts a batch download request.
    /// </summary>
  [JsonConverter(typeof(CreateDownloadAcceptedJsonConverter))]
    public class CreateDownloadAccepted : IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateDownloadAccepted" /> class.
        /// </summary>
        /// <param name="downloadId"></param>
        /// <param name="status"></param>
        [JsonConstructor]
        public CreateDownloadAccepted(Guid downloadId, DownloadStatus status)
        {
            DownloadId = downloadId;
            Status = status;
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
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("class CreateDownloadAccepted {\n");
            
            sb.Append("  DownloadId: ").Append(DownloadId).Append("\n");
            sb.Append("  Status: ").Append(Status).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
        
        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        System.Collections.Generic.IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            yield break;
        }
    }
}
