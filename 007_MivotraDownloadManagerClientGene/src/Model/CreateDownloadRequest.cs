using System;
using System.Runtime.CompilerServices;
using Mivotra.DownloadManager.Client.Generated.Client;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// Body supplied to create a batch download.
    /// </summary>
  [JsonConverter(typeof(CreateDownloadRequestJsonConverter))]
    public class CreateDownloadRequest : IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateDownloadRequest" /> class.
        /// </summary>
        /// <param name="files">Files that should be downloaded. (required)</param>
        [JsonConstructor]
        public CreateDownloadRequest(List<DownloadFileRequest> files)
        {
            Files = files;
        }
        
        /// <summary>
        /// Files that should be downloaded.
        /// </summary>
        /// <value>Files that should be downloaded.</value>
        [JsonPropertyName("files")]
        public List<DownloadFileRequest> Files { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("class CreateDownloadRequest {\n");
            
            sb.Append("  Files: ").Append(Files).Append("\n");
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
