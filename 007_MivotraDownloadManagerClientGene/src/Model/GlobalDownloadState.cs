using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// Class GlobalDownloadState.
    /// Implements the <see cref="IValidatableObject" />
    /// </summary>
    public class GlobalDownloadState : IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalDownloadState" /> class.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="missingFiles"></param>
        /// <param name="activeDownloads"></param>
        [JsonConstructorAttribute]
        public GlobalDownloadState(GlobalState state, List<Guid> missingFiles, List<Guid> activeDownloads)
        {
            State = state;
            MissingFiles = missingFiles;
            ActiveDownloads = activeDownloads;
        }

        /// <summary>
        /// Gets or Sets State
        /// </summary>
        [JsonPropertyName("state")]
        public GlobalState State { get; set; }

        /// <summary>
        /// Gets or Sets MissingFiles
        /// </summary>
        [JsonPropertyName("missingFiles")]
        public List<Guid> MissingFiles { get; set; }

        /// <summary>
        /// Gets or Sets ActiveDownloads
        /// </summary>
        [JsonPropertyName("activeDownloads")]
        public List<Guid> ActiveDownloads { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class GlobalDownloadState {\n");
            sb.Append("  State: ").Append(State).Append("\n");
            sb.Append("  MissingFiles: ").Append(MissingFiles).Append("\n");
            sb.Append("  ActiveDownloads: ").Append(ActiveDownloads).Append("\n");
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
            yield break;
        }
    }
}
