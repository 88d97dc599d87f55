/*
 * The result for one system of ListPackageSummaries. Nothing in the program reads its members, so
 * it carries the JSON members as they come.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mivotra.PackageRepository.Client.Generated.Model
{
    /// <summary>
    /// SystemPackageResult
    /// </summary>
    public class SystemPackageResult
    {
        /// <summary>The members of the JSON object</summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement> AdditionalProperties { get; set; } = new Dictionary<string, JsonElement>();
    }
}
