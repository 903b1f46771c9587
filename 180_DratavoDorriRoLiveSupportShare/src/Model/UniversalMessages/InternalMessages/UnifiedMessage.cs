/*
 * Generic envelope that pairs header fields (id, name, kind, endpoints, status) with a typed
 * RequestBody and serializes them under short JSON names. Validate checks data annotations first,
 * then that MessageType is a defined value, then that a response carries a status. It then looks
 * up metadata by MessageName to apply the destination rules and decide whether a body is required.
 * ShallowCopy clones the envelope but leaves the body shared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages
{
    public class UnifiedMessage<T> : IUnifiedMessage, IMessageValidator where T : RequestBody
    {
        [Required]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [Required]
        [JsonPropertyName("typ")]
        public string MessageName { get; set; }

        [Required]
        [JsonPropertyName("knd")]
        public MessageType MessageType { get; set; }

        [JsonPropertyName("src")] public MessageEndPoint Src { get; set; }

        [JsonPropertyName("dst")] public MessageEndPoint Dst { get; set; }

        [JsonPropertyName("status")] public int? Status { get; set; }

        /// <summary>
        /// Body is left out of AutoMapper mapping (UnifiedMessageProfile). It can be set separately
        /// through ContentAssigner.
        /// </summary>
        [JsonPropertyName("body")]
        public T Body { get; set; }

        [JsonIgnore]
        public object OriginalBody { get; set; }

        /// <summary>
        /// Falls back to MellerexMessage while Body is null.
        /// </summary>
        [JsonIgnore]
        public Type ObjectType => this.Body?.GetType() ?? typeof(MellerexMessage);

        [JsonIgnore]
        public UnifiedMessageHeader OriginalMessage { get; set; }

        /// <summary>
        /// Returns Body as the base RequestBody type, or null when no body was set.
        /// </summary>
        public RequestBody GetBody()
        {
            return this.Body;
        }

        /// <summary>
        /// Yields errors lazily: no check runs until the result is enumerated, and a caller that
        /// stops at the first result skips the later checks.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext parentContext = null)
        {
            var validationResults = new List<ValidationResult>();
            var context = new ValidationContext(this, serviceProvider: null, items: null);
            if (!Validator.TryValidateObject(context.ObjectInstance, context, validationResults, true))
            {
                foreach (var validationResult in validationResults)
                {
                    yield return validationResult;
                }
            }

            // Catches numeric values cast into MessageType that match no named member, such as an
            // unknown number read from JSON.
            if (!Enum.IsDefined(typeof(MessageType), this.MessageType))
            {
                yield return new ValidationResult($"{nameof(this.MessageType)} has wrong value {this.MessageType}",
                    new[] { nameof(Type), nameof(MessageType) });
            }

            // A Response without a Status is reported, but the checks after it still run.
            if (this.MessageType == MessageType.Response && this.Status == null)
            {
                yield return new ValidationResult($"{nameof(MessageType.Response)} type requires status",
                    new[] { nameof(Type), nameof(Status) });
            }

            // An unknown name ends validation here, because the destination and body rules below
            // depend on the metadata.
            var contentMetadata = UnifiedMessageContentRegistrar.GetContentMetadata(this.MessageName);
            if (contentMetadata == null)
            {
                yield return new ValidationResult("Unable to find message corresponding to name " + this.MessageName,
                    new[] { nameof(this.MessageName) });
                yield break;
            }

            // A user-targeted message fails when Dst has no UserId, unless its type also targets a
            // server and Dst names one. For example, a Dst with Server set and UserId null passes
            // only when TargetServer() is true.
            if (contentMetadata.TargetUser() && (this.Dst == null || this.Dst.UserId == null) &&
                (!contentMetadata.TargetServer() || string.IsNullOrEmpty(this.Dst?.Server)))
            {
                yield return new ValidationResult("Dst cannot be null or empty for type " + this.MessageName,
                    new[] { nameof(this.Dst) });
                yield break;
            }

            // Types that carry no content for this MessageType skip the body check.
            if (contentMetadata.IsContentLess(this.MessageType))
            {
                yield break;
            }

            if (this.Body == null)
            {
                yield return new ValidationResult($"Unable to find message corresponding to name {this.Body}",
                    new[] { nameof(Body) });
            }
        }

        /// <summary>
        /// MemberwiseClone copies references, so the copy shares Body and Dst with the original.
        /// </summary>
        public UnifiedMessage<T> ShallowCopy()
        {
            return (UnifiedMessage<T>)this.MemberwiseClone();
        }
    }
}
