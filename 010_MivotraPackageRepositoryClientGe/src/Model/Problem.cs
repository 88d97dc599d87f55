/*
 * A problem-details document (RFC 7807) as the package repository sends it with an error status;
 * members it does not declare are kept in AdditionalProperties.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mivotra.PackageRepository.Client.Generated.Model
{
    /// <summary>
    /// Problem details
    /// </summary>
    public class Problem
    {
        /// <summary>A short summary of the problem</summary>
        [JsonPropertyName("title")]
        public string Title { get; set; }

        /// <summary>A URI that names the problem type</summary>
        [JsonPropertyName("type")]
        public string Type { get; set; }

        /// <summary>The HTTP status code</summary>
        [JsonPropertyName("status")]
        public int? Status { get; set; }

        /// <summary>An explanation of this occurrence</summary>
        [JsonPropertyName("detail")]
        public string Detail { get; set; }

        /// <summary>A URI of this occurrence</summary>
        [JsonPropertyName("instance")]
        public string Instance { get; set; }

        /// <summary>Members the document carries beyond the declared ones</summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement> AdditionalProperties { get; set; } = new Dictionary<string, JsonElement>();

        /// <summary>Returns the string presentation of the object</summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class Problem {\n");
            sb.Append("  Title: ").Append(Title).Append("\n");
            sb.Append("  Type: ").Append(Type).Append("\n");
            sb.Append("  Status: ").Append(Status).Append("\n");
            sb.Append("  Detail: ").Append(Detail).Append("\n");
            sb.Append("  Instance: ").Append(Instance).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
    }
}
