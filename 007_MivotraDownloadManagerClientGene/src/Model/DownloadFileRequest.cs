using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// DownloadFileRequest
    /// </summary>
    public partial class DownloadFileRequest : IValidatableObject
    {
        /// <summary>
        /// Defines HashAlgorithm
        /// </summary>
        public enum HashAlgorithmEnum
        {
            /// <summary>
            /// Enum Sha1 for value: sha1
            /// </summary>
            Sha1 = 1,

            /// <summary>
            /// Enum Sha256 for value: sha256
            /// </summary>
            Sha256 = 2
        }

        /// <summary>
        /// Creates a <see cref="HashAlgorithmEnum" /> from a string value.
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="NotImplementedException"></exception>
        /// <returns><see cref="HashAlgorithmEnum" /></returns>
        public static HashAlgorithmEnum HashAlgorithmEnumFromString(string value)
        {
            if (value.Equals("sha1"))
                return HashAlgorithmEnum.Sha1;

            if (value.Equals("sha256"))
                return HashAlgorithmEnum.Sha256;

            throw new NotImplementedException($"Could not convert value to type HashAlgorithmEnum: '{value}'");
        }

        /// <summary>
        /// Creates a <see cref="HashAlgorithmEnum" /> from a string value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns><see cref="HashAlgorithmEnum" /></returns>
        public static HashAlgorithmEnum? HashAlgorithmEnumFromStringOrDefault(string value)
        {
            if (value.Equals("sha1"))
                return HashAlgorithmEnum.Sha1;

            if (value.Equals("sha256"))
                return HashAlgorithmEnum.Sha256;

            return null;
        }

        /// <summary>
        /// Converts the <see cref="HashAlgorithmEnum" /> to the json value
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="NotImplementedException"></exception>
        /// <returns><see cref="string" /></returns>
        public static string HashAlgorithmEnumToJsonValue(HashAlgorithmEnum value)
        {
            if (value == HashAlgorithmEnum.Sha1)
                return "sha1";

            if (value == HashAlgorithmEnum.Sha256)
                return "sha256";

            throw new NotImplementedException($"Value could not be handled: '{value}'");
        }

        /// <summary>
        /// Defines HashAlgorithm
        /// </summary>
        [JsonPropertyName("hashAlgorithm")]
        public HashAlgorithmEnum HashAlgorithm { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadFileRequest" /> class.
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="sourceUrl"></param>
        /// <param name="hash"></param>
        /// <param name="hashAlgorithm"></param>
        [JsonConstructor]
        public DownloadFileRequest(Guid fileId, string sourceUrl, string hash, HashAlgorithmEnum hashAlgorithm)
        {
            FileId = fileId;
            SourceUrl = sourceUrl;
            Hash = hash;
            HashAlgorithm = hashAlgorithm;
        }

        /// <summary>
        /// Gets or Sets FileId
        /// </summary>
        [JsonPropertyName("fileId")]
        public Guid FileId { get; set; }

        /// <summary>
        /// Gets or Sets SourceUrl
        /// </summary>
        [JsonPropertyName("sourceUrl")]
        public string SourceUrl { get; set; }

        /// <summary>
        /// Gets or Sets Hash
        /// </summary>
        [JsonPropertyName("hash")]
        public string Hash { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("class DownloadFileRequest {\n");
            sb.Append("  FileId: ").Append(FileId).Append("\n");
            sb.Append("  SourceUrl: ").Append(SourceUrl).Append("\n");
            sb.Append("  Hash: ").Append(Hash).Append("\n");
            sb.Append("  HashAlgorithm: ").Append(HashAlgorithm).Append("\n");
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
            // Hash (string) pattern
            Regex regexHash = new Regex(@"^(?:[A-Fa-f0-9]{40}|[A-Fa-f0-9]{64})$", RegexOptions.CultureInvariant);
            if (Hash != null && !regexHash.Match(Hash).Success)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for Hash, must match a pattern of " + regexHash, new [] { "Hash" });
            }
        }
    }
}
