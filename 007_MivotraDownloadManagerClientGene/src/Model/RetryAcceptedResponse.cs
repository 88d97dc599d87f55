/*
 * Holds the body of a retry confirmation for one file: the file id, the action taken and whether
 * it was accepted. The nested ActionEnum has the single member RETRY, and three static helpers map
 * it to and from the JSON string "RETRY" for the converter to use. The strict helper throws on any
 * other value, while the lenient one returns null so that its caller can pick the error. The
 * constructor is the one System.Text.Json uses when building the object. Validation adds no rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using Mivotra.DownloadManager.Client.Generated.Client;

namespace Mivotra.DownloadManager.Client.Generated.Model
{
    /// <summary>
    /// RetryAcceptedResponse
    /// </summary>
    public class RetryAcceptedResponse : IValidatableObject
    {
        /// <summary>
        /// Defines Action
        /// </summary>
        public enum ActionEnum
        {
            /// <summary>
            /// Enum RETRY for value: RETRY
            /// </summary>
            RETRY = 1,
        }

        /// <summary>
        /// Converts a string to a ActionEnum
        /// </summary>
        /// <param name="value">The value to convert.</param>
        public static ActionEnum ActionEnumFromString(string value)
        {
            // The match is exact and case-sensitive, so "retry" throws, and a null value throws
            // NullReferenceException at the Equals call.
            if (value.Equals("RETRY"))
                return ActionEnum.RETRY;

            throw new NotImplementedException($"Could not convert value to type ActionEnum: '{value}'");
        }

        /// <summary>
        /// Converts a string to a nullable ActionEnum
        /// </summary>
        /// <param name="value">The value to convert.</param>
        public static ActionEnum? ActionEnumFromStringOrDefault(string value)
        {
            // An unknown string gives null rather than an exception, which lets the JSON converter
            // raise JsonException for it.
            if (value.Equals("RETRY"))
                return ActionEnum.RETRY;

            return null;
        }

        /// <summary>
        /// Converts the ActionEnum to the json value
        /// </summary>
        /// <param name="value">The value to convert.</param>
        public static string ActionEnumToJsonValue(ActionEnum value)
        {
            // Any value cast from a number other than 1 falls through to the exception below.
            if (value == ActionEnum.RETRY)
                return "RETRY";

            throw new NotImplementedException($"Value could not be handled: '{value}'");
        }

        /// <summary>
        /// Gets or Sets Action
        /// </summary>
        [JsonPropertyName("action")]
        public ActionEnum Action { get; set; }

        /// <summary>
        /// Gets or Sets FileId
        /// </summary>
        [JsonPropertyName("fileId")]
        public Guid FileId { get; set; }

        /// <summary>
        /// Gets or Sets Accepted
        /// </summary>
        [JsonPropertyName("accepted")]
        public bool Accepted { get; set; }

        /// <summary>
        /// RetryAcceptedResponse
        /// </summary>
        [JsonConstructorAttribute]
        public RetryAcceptedResponse(Guid fileId, ActionEnum action, bool accepted)
        {
            // The parameters come in the order fileId, action, accepted, which differs from the
            // order in which the properties are declared.
            FileId = fileId;
            Action = action;
            Accepted = accepted;
        }
        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // The output has one line per property between class braces and ends with a newline.
            StringBuilder sb = new StringBuilder();
            sb.Append("class RetryAcceptedResponse {\n");
            sb.Append("  FileId: ").Append(FileId).Append("\n");
            sb.Append("  Action: ").Append(Action).Append("\n");
            sb.Append("  Accepted: ").Append(Accepted).Append("\n");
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
            // No property has a validation rule, so the result is always empty.
            yield break;
        }
    }
}
