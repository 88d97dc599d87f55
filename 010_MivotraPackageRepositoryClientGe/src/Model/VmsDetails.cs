/*
 * The video-management-system part of a camera fingerprint. Nothing in the program fills or reads
 * its members, so it carries the JSON members as they come.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mivotra.PackageRepository.Client.Generated.Model
{
    /// <summary>
    /// VmsDetails
    /// </summary>
    public class VmsDetails
    {
        /// <summary>The members of the JSON object</summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement> AdditionalProperties { get; set; } = new Dictionary<string, JsonElement>();
    }
}
