/*
 * Envelope for routed messages: an integer id, a registered message name, a kind, sender and
 * receiver endpoints, an optional status and a typed Body. Validate checks the attributes, then
 * the kind, then looks up the name's content metadata to decide whether a destination user is
 * needed and whether a body must be present. ShallowCopy duplicates the envelope while sharing its
 * referenced objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using AutoMapper;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using Dratavo.Mellerex.Share.Utils.UnifiedMessages;
using System.Text.Json.Serialization;


namespace Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages
{
    public class UnifiedMessage<T> : IUnifiedMessage, IMessageValidator where T : RequestBody
    {
        /// <summary>
        /// Unique message ID
        /// </summary>
        [Required]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Message name
        /// </summary>
        [Required]
        [JsonPropertyName("typ")]
        public string MessageName { get; set; }

        /// <summary>
        /// Message type (request, response, event)
        /// </summary>
        [Required]
        [JsonPropertyName("knd")]
        public MessageType MessageType { get; set; }

        /// <summary>
        /// Sender information
        /// </summary>
        [JsonPropertyName("src")]
        public MessageEndPoint Src { get; set; }

        /// <summary>
        /// Receiver information
        /// </summary>
        [JsonPropertyName("dst")]
        public MessageEndPoint Dst { get; set; }

        /// <summary>
        /// Response status
        /// </summary>
        [JsonPropertyName("status")]
        public int? Status { get; set; }

        /// <summary>
        /// Actual message.
        /// </summary>
        [JsonPropertyName("body")]
        [IgnoreMap]
        public T Body { get; set; }
        
        /// <summary>
        /// Original body that need to be serialized. Used by json string to avoid deserialize overhead.
        /// </summary>
        [JsonIgnore]
        [IgnoreMap]
        public object OriginalBody { get; set; }

        /// <summary>
        /// Type of the object contained in Body property
        /// </summary>
        [JsonIgnore]
        [IgnoreMap]
        public Type ObjectType => Body?.GetType() ?? typeof(MellerexMessage);

        [JsonIgnore]
        [IgnoreMap]
        public UnifiedMessageHeader OriginalMessage { get; set; }

        /// <summary>
        /// Returns Body as its RequestBody base type, for code that does not know T.
        /// </summary>
        public RequestBody GetBody()
        {
            return Body;
        }

        /// <summary>
        /// Results come lazily through yield, so nothing is checked until the sequence is
        /// enumerated.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext parentContext = null)
        {
            var results = new List<ValidationResult>();
            // first validate with attributes
            var contextInstance = new ValidationContext(this, null, null);
            // Passing true checks all attributes, not only Required ones; Body and the endpoints
            // are not validated recursively.
            if (!Validator.TryValidateObject(contextInstance.ObjectInstance, contextInstance, results, true))
            {
                foreach (var result in results)
                {
                    yield return result;
                }
            }

            // Catches numbers cast to MessageType that match no member, which the attributes above
            // do not reject.
            if (!Enum.IsDefined(typeof(MessageType), MessageType))
            {
                yield return new ValidationResult($"{nameof(MessageType)} has wrong value {MessageType}", new[] { "Type", nameof(MessageType) });
            }

            // For example, MessageType Response with Status null yields one error naming Status.
            if (MessageType == MessageType.Response && Status == null)
            {
                yield return new ValidationResult($"{MessageType.Response} type requires status", new[] { "Type", nameof(Status) });
            }

            // Metadata is looked up by MessageName; a null result ends validation, because the
            // remaining checks need it.
            var contentMetadata = UnifiedMessageContentRegistrar.GetContentMetadata(MessageName);
            if (contentMetadata == null)
            {
                yield return new ValidationResult("Unable to find message corresponding to name " + MessageName, new[] { nameof(MessageName) });
                yield break;
            }

            // A user-targeted type needs Dst.UserId unless it also targets a server and Dst.Server
            // is non-empty: with UserId null it fails, but with Dst.Server set on a
            // server-targeted type it passes.
            if (contentMetadata.TargetUser() && (Dst == null || Dst.UserId == null) && !(contentMetadata.TargetServer() && !string.IsNullOrEmpty(Dst?.Server)))
            {
                yield return new ValidationResult("Dst cannot be null or empty for type " + MessageName, new[] { nameof(Dst) });
            }

            // Types with no content for this MessageType skip the Body check.
            if (contentMetadata.IsContentLess(MessageType))
            {
                yield break;
            }

            if (Body == null)
            {
                yield return new ValidationResult($"Unable to find message corresponding to name {Body}", new[] { nameof(Body) });
            }
        }

        /// <summary>
        /// MemberwiseClone copies only the envelope fields; Body, OriginalBody, Src, Dst and
        /// OriginalMessage still refer to the same objects, so changes to them show in both copies.
        /// </summary>
        public UnifiedMessage<T> ShallowCopy()
        {
            return (UnifiedMessage<T>)this.MemberwiseClone();
        }
    }
}
