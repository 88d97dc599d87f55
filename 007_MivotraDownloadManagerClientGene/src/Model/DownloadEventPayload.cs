using System;
using System.Runtime.CompilerServices;
using Mivotra.DownloadManager.Client.Generated.Client;
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// Payload emitted for download events.
    /// </summary>
  [JsonConverter(typeof(DownloadEventPayloadJsonConverter))]
    public class DownloadEventPayload : IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadEventPayload" /> class.
        /// </summary>
        /// <param name="eventType">eventType (required).</param>
        /// <param name="downloadId">downloadId.</param>
        /// <param name="fileId">fileId.</param>
        /// <param name="bytesDownloaded">Bytes downloaded so far for the file or batch (depending on event type).</param>
        /// <param name="totalBytes">Total number of bytes expected for the operation (may be null when unknown).</param>
        /// <param name="progressPercent">Progress percentage between 0 and 100.</param>
        /// <param name="state">state.</param>
        /// <param name="timestamp">Timestamp when the event was produced. (required).</param>
        [JsonConstructor]
        public DownloadEventPayload(DownloadEventType eventType, DateTimeOffset timestamp, Option<Guid?> downloadId = default, Option<Guid?> fileId = default, Option<long?> bytesDownloaded = default, Option<long?> totalBytes = default, Option<float?> progressPercent = default, Option<GlobalState?> state = default)
        {
            EventType = eventType;
            Timestamp = timestamp;
            DownloadIdOption = downloadId;
            FileIdOption = fileId;
            BytesDownloadedOption = bytesDownloaded;
            TotalBytesOption = totalBytes;
            ProgressPercentOption = progressPercent;
            StateOption = state;
        }
        
        /// <summary>
        /// Gets or Sets EventType
        /// </summary>
        [JsonPropertyName("eventType")]
        public DownloadEventType EventType { get; set; }

        /// <summary>
        /// Used to track the state of State
        /// </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<GlobalState?> StateOption { get; private set; }

        /// <summary>
        /// Gets or Sets State
        /// </summary>
        [JsonPropertyName("state")]
        public GlobalState? State { get { return this.StateOption.Value; } set { this.StateOption = new Option<GlobalState?>(value); } }
        
        /// <summary>
        /// Timestamp when the event was produced.
        /// </summary>
        /// <value>Timestamp when the event was produced.</value>
        [JsonPropertyName("timestamp")]
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Used to track the state of DownloadId
        /// </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<Guid?> DownloadIdOption { get; private set; }

        /// <summary>
        /// Gets or Sets DownloadId
        /// </summary>
        [JsonPropertyName("downloadId")]
        public Guid? DownloadId { get { return this.DownloadIdOption.Value; } set { this.DownloadIdOption = new Option<Guid?>(value); } }

        /// <summary>
        /// Used to track the state of FileId
        /// </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<Guid?> FileIdOption { get; private set; }

        /// <summary>
        /// Gets or Sets FileId
        /// </summary>
        [JsonPropertyName("fileId")]
        public Guid? FileId { get { return this.FileIdOption.Value; } set { this.FileIdOption = new Option<Guid?>(value); } }

        /// <summary>
        /// Bytes downloaded so far for the file or batch (depending on event type).
        /// </summary>
        /// <value>Bytes downloaded so far for the file or batch (depending on event type).</value>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<long?> BytesDownloadedOption { get; private set; }

        /// <summary>
        /// Gets or Sets BytesDownloaded
        /// </summary>
        [JsonPropertyName("bytesDownloaded")]
        public long? BytesDownloaded { get { return this.BytesDownloadedOption.Value; } set { this.BytesDownloadedOption = new Option<long?>(value); } }

        /// <summary>
        /// Total number of bytes expected for the operation (may be null when unknown).
        /// </summary>
        /// <value>Total number of bytes expected for the operation (may be null when unknown).</value>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<long?> TotalBytesOption { get; private set; }

        /// <summary>
        /// Gets or Sets TotalBytes
        /// </summary>
        [JsonPropertyName("totalBytes")]
        public long? TotalBytes { get { return this.TotalBytesOption.Value; } set { this.TotalBytesOption = new Option<long?>(value); } }

        /// <summary>
        /// Progress percentage between 0 and 100.
        /// </summary>
        /// <value>Progress percentage between 0 and 100.</value>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Option<float?> ProgressPercentOption { get; private set; }

        /// <summary>
        /// Gets or Sets ProgressPercent
        /// </summary>
        [JsonPropertyName("progressPercent")]
        public float? ProgressPercent { get { return this.ProgressPercentOption.Value; } set { this.ProgressPercentOption = new Option<float?>(value); } }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("class DownloadEventPayload {\n");
            
            sb.Append("  EventType: ").Append(EventType).Append("\n");
            sb.Append("  Timestamp: ").Append(Timestamp).Append("\n");
            sb.Append("  DownloadId: ").Append(DownloadId).Append("\n");
            sb.Append("  FileId: ").Append(FileId).Append("\n");
            sb.Append("  BytesDownloaded: ").Append(BytesDownloaded).Append("\n");
            sb.Append("  TotalBytes: ").Append(TotalBytes).Append("\n");
            sb.Append("  ProgressPercent: ").Append(ProgressPercent).Append("\n");
            sb.Append("  State: ").Append(State).Append("\n");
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
            // BytesDownloaded (long?) minimum
            if (this.BytesDownloadedOption.IsSet && this.BytesDownloaded < (long?)0)
            {
                yield return new ValidationResult("Invalid value for BytesDownloaded, must be a value greater than or equal to 0.", new [] { "BytesDownloaded" });
            }

            // TotalBytes (long?) minimum
            if (this.TotalBytesOption.IsSet && this.TotalBytes < (long?)0)
            {
                yield return new ValidationResult("Invalid value for TotalBytes, must be a value greater than or equal to 0.", new [] { "TotalBytes" });
            }

            // ProgressPercent (float?) maximum
            if (this.ProgressPercentOption.IsSet && this.ProgressPercent > (float?)100)
            {
                yield return new ValidationResult("Invalid value for ProgressPercent, must be a value less than or equal to 100.", new [] { "ProgressPercent" });
            }

            // ProgressPercent (float?) minimum
            if (this.ProgressPercentOption.IsSet && this.ProgressPercent < (float?)0)
            {
                yield return new ValidationResult("Invalid value for ProgressPercent, must be a value greater than or equal to 0.", new [] { "ProgressPercent" });
            }
        }
    }
}
