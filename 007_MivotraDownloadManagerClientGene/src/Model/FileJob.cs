#nullable enable

using Mivotra.DownloadManager.Client.Generated.Client;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// FileJob
    /// </summary>
    public class FileJob : IValidatableObject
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
            Sha256 = 2,
        }

        /// <summary>
        /// Returns a <see cref="HashAlgorithmEnum"/>
        /// </summary>
        /// <param name="value"></param>
        /// <returns><see cref="HashAlgorithmEnum"/></returns>
        public static HashAlgorithmEnum HashAlgorithmEnumFromString(string value)
        {
            if (value.Equals("sha1"))
                return HashAlgorithmEnum.Sha1;

            if (value.Equals("sha256"))
                return HashAlgorithmEnum.Sha256;

            throw new NotImplementedException($"Could not convert value to type HashAlgorithmEnum: '{value}'");
        }

        /// <summary>
        /// Returns a <see cref="HashAlgorithmEnum"/>
        /// </summary>
        /// <param name="value"></param>
        /// <returns><see cref="HashAlgorithmEnum"/></returns>
        public static HashAlgorithmEnum? HashAlgorithmEnumFromStringOrDefault(string value)
        {
            if (value.Equals("sha1"))
                return HashAlgorithmEnum.Sha1;

            if (value.Equals("sha256"))
                return HashAlgorithmEnum.Sha256;

            return null;
        }

        /// <summary>
        /// Converts the <see cref="HashAlgorithmEnum"/> to the json value
        /// </summary>
        /// <param name="value"></param>
        /// <returns><see cref="HashAlgorithmEnum"/></returns>
        public static string HashAlgorithmEnumToJsonValue(HashAlgorithmEnum? value)
        {
            if (value == HashAlgorithmEnum.Sha1)
                return "sha1";

            if (value == HashAlgorithmEnum.Sha256)
                return "sha256";

            throw new NotImplementedException($"Value could not be handled: '{value}'");
        }

        /// <summary>
        /// Gets or Sets HashAlgorithm
        /// </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<HashAlgorithmEnum?> HashAlgorithmOption { get; private set; }

        /// <summary>
        /// Gets or Sets HashAlgorithm
        /// </summary>
        [JsonPropertyName("hashAlgorithm")]
        public HashAlgorithmEnum? HashAlgorithm { get { return this.HashAlgorithmOption.Value; } set { this.HashAlgorithmOption = new Option<HashAlgorithmEnum?>(value); } }
        /// <summary>
        /// Gets or Sets FileId
        /// </summary>
        [JsonPropertyName("fileId")]
        public Guid FileId { get; set; }

        /// <summary>
        /// Gets or Sets Status
        /// </summary>
        [JsonPropertyName("status")]
        public DownloadStatus Status { get; set; }

        /// <summary>
        /// Gets or Sets BytesDownloaded
        /// </summary>
        [JsonPropertyName("bytesDownloaded")]
        public long BytesDownloaded { get; set; }

        /// <summary>
        /// Gets or Sets TotalBytes
        /// </summary>
        [JsonPropertyName("totalBytes")]
        public long TotalBytes { get; set; }

        /// <summary>
        /// Gets or Sets SourceUrl
        /// </summary>
        [JsonPropertyName("sourceUrl")]
        public string SourceUrl { get; set; }

        /// <summary>
        /// Gets or Sets DestinationPath
        /// </summary>
        [JsonPropertyName("destinationPath")]
        public string DestinationPath { get; set; }

        /// <summary>
        /// Gets or Sets CanRetry
        /// </summary>
        [JsonPropertyName("canRetry")]
        public bool CanRetry { get; set; }

        /// <summary>
        /// Gets or Sets Hash
        /// </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<string?> HashOption { get; private set; }

        /// <summary>
        /// Gets or Sets Hash
        /// </summary>
        [JsonPropertyName("hash")]
        public string? Hash { get { return this.HashOption.Value; } set { this.HashOption = new Option<string?>(value); } }
        /// <summary>
        /// Gets or Sets LastError
        /// </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<string?> LastErrorOption { get; private set; }

        /// <summary>
        /// Gets or Sets LastError
        /// </summary>
        [JsonPropertyName("lastError")]
        public string? LastError { get { return this.LastErrorOption.Value; } set { this.LastErrorOption = new Option<string?>(value); } }
        /// <summary>
        /// Initializes a new instance of the <see cref="FileJob" /> class.
        /// </summary>
        [JsonConstructor]
        public FileJob(Guid fileId, DownloadStatus status, long bytesDownloaded, long totalBytes, string sourceUrl, string destinationPath, bool canRetry, Option<string?> hash = default, Option<HashAlgorithmEnum?> hashAlgorithm = default, Option<string?> lastError = default)
        {
            FileId = fileId;
            Status = status;
            BytesDownloaded = bytesDownloaded;
            TotalBytes = totalBytes;
            SourceUrl = sourceUrl;
            DestinationPath = destinationPath;
            CanRetry = canRetry;
            HashOption = hash;
            HashAlgorithmOption = hashAlgorithm;
            LastErrorOption = lastError;
        }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("class FileJob {\n");
            sb.Append("  FileId: ").Append(FileId).Append("\n");
            sb.Append("  Status: ").Append(Status).Append("\n");
            sb.Append("  BytesDownloaded: ").Append(BytesDownloaded).Append("\n");
            sb.Append("  TotalBytes: ").Append(TotalBytes).Append("\n");
            sb.Append("  SourceUrl: ").Append(SourceUrl).Append("\n");
            sb.Append("  DestinationPath: ").Append(DestinationPath).Append("\n");
            sb.Append("  CanRetry: ").Append(CanRetry).Append("\n");
            sb.Append("  Hash: ").Append(Hash).Append("\n");
            sb.Append("  HashAlgorithm: ").Append(HashAlgorithm).Append("\n");
            sb.Append("  LastError: ").Append(LastError).Append("\n");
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
            if (this.BytesDownloaded < 0)
            {
                yield return new ValidationResult("Invalid value for BytesDownloaded, must be a value greater than or equal to 0.", new [] { "BytesDownloaded" });
            }

            if (this.TotalBytes < 0)
            {
                yield return new ValidationResult("Invalid value for TotalBytes, must be a value greater than or equal to 0.", new [] { "TotalBytes" });
            }

            // Hash (string) pattern
            if (this.HashOption.Value != null)
            {
                Regex regexHash = new Regex(this.HashAlgorithmOption.Value == HashAlgorithmEnum.Sha1 ? "^[A-Fa-f0-9]{40}$" : "^[A-Fa-f0-9]{64}$", RegexOptions.CultureInvariant);
                if (false == regexHash.Match(this.HashOption.Value).Success)
                {
                    yield return new ValidationResult("Invalid value for Hash, must match a pattern of " + regexHash, new [] { "Hash" });
                }
            }
        }
    }
}
