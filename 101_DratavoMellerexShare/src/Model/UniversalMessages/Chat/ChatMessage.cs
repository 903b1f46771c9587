using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dratavo.Mellerex.Share.Interfaces;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatMessage : IMessageValidator
    {
        /// <summary>
        /// Conversation type, 1:1 Person to Person or 1: Group message
        /// </summary>
        [Required]
        public GroupType Type { get; set; }
        
        /// <summary>
        /// Unique id for this message 
        /// </summary>
        public Guid MessageId { get; set; }

        /// <summary>
        /// Message sender
        /// </summary>
        [Required]
        public Guid Src { get; set; }

        /// <summary>
        /// Message receiver 
        /// </summary>
        public Guid? Dst { get; set; }

        /// <summary>
        /// Room id for this message
        /// </summary>
        public Guid RoomId { get; set; }

        /// <summary>
        /// Payload type of this message
        /// </summary>
        public PayloadType PayloadType { get; set; }

        /// <summary>
        /// Message content, Max length is limited by database
        /// </summary>
        [Required]
        [MaxLength(4000)]
        public string Content { get; set; }

        /// <summary>
        /// Timestamp of this message creation time 
        /// </summary>
        [Required]
        public long Timestamp { get; set; }

        public Dictionary<string, ChatMessageStatus> MessageStatuses { get; set; } = new Dictionary<string, ChatMessageStatus>();

        public bool? Echo { get; set; }

        public string FileName { get; set; }

        public long? FileSize { get; set; }

        public string FileHash { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext parentContext = null)
        {
            var results = new List<ValidationResult>();
            // first validate with attributes
            var contextInstance = new ValidationContext(this, null, null);
            if (!Validator.TryValidateObject(contextInstance.ObjectInstance, contextInstance, results, true))
            {
                foreach (var result in results)
                {
                    yield return result;
                }
            }
        }
    }
}
