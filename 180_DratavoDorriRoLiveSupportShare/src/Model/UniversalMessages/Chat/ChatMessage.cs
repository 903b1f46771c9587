namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;

/// <summary>
/// Chat message model
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "payloadType")]
[JsonDerivedType(typeof(TextChatMessage), typeDiscriminator: 0)]
[JsonDerivedType(typeof(AttachmentChatMessage), typeDiscriminator: 1)]
[JsonDerivedType(typeof(EventChatMessage), typeDiscriminator: 3)]
public abstract class ChatMessage : IMessageValidator
{
    /// <summary>
    /// Message Id
    /// </summary>
    public Guid MessageId { get; set; }

    /// <summary>
    /// Obsolete for XS-44718; keeping for old devices
    /// </summary>
    [Obsolete("XS-44718; keeping for old devices (version < 2026.1.0)")]
    public int Type { get; set; } = 1;

    /// <summary>
    /// Source of message (May be Null if not accurate)
    /// </summary>
    public Guid? Src { get; set; }

    /// <summary>
    /// Destination (Must not be Null)
    /// only required for module-to-module
    /// </summary>
    public Guid? Dst { get; set; }

    /// <summary>
    /// Room Id
    /// </summary>
    public Guid RoomId { get; set; }

    /// <summary>
    /// Timestamp of chat message
    /// </summary>
    [Required]
    public long Timestamp { get; set; }

    /// <summary>
    /// Delivery confirmation that goes back to the sender
    /// </summary>
    public bool? Echo { get; set; }

    /// <summary>
    /// Message status
    /// A dictionary of each participant status key: pid, value: ChatMessageStatus
    /// </summary>
    public Dictionary<string, ChatMessageStatus> MessageStatuses { get; set; } = new Dictionary<string, ChatMessageStatus>();

    /// <summary>
    /// Runs only this object's attribute checks. Timestamp is a long, so [Required] can never fail
    /// on it. The payloadType discriminators 0, 1 and 3 are fixed on the wire, and changing them
    /// breaks payloads already in circulation.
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
    }
}
