using System;
using System.Runtime.CompilerServices;
using Mivotra.DownloadManager.Client.Generated.Client;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// Response indicating whether the cancellation was accepted.  The boolean semantics are &lt;c&gt;true&lt;/c&gt; = accepted, &lt;c&gt;false&lt;/c&gt; = rejected.
    /// </summary>
  [JsonConverter(typeof(CancelDownloadResponseJsonConverter))]
    public class CancelDownloadResponse : IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CancelDownloadResponse" /> class.
        /// </summary>
        /// <param name="downloadId"></param>
        /// <param name="accepted"></param>
        [JsonConstructor]
        public CancelDownloadResponse(Guid downloadId, bool accepted)
        {
            DownloadId = downloadId;
            Accepted = accepted;
        }
        
        /// <summary>
        /// Gets or Sets DownloadId
        /// </summary>
        [JsonPropertyName("downloadId")]
        public Guid DownloadId { get; set; }

        /// <summary>
        /// Gets or Sets Accepted
        /// </summary>
        [JsonPropertyName("accepted")]
        public bool Accepted { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("class CancelDownloadResponse {\n");
            
            sb.Append("  DownloadId: ").Append(DownloadId).Append("\n");
            sb.Append("  Accepted: ").Append(Accepted).Append("\n");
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
