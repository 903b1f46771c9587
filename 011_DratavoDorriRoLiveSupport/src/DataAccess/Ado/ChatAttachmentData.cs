/*
 * Holds attachment rows for a message, with a subtype that also carries an optional room id. Both
 * types map to the shared ChatAttachment model.
 */
using System;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    public class ChatAttachmentDataExt : ChatAttachmentData
    {
        public Guid? RoomId { get; set; }
    }

    public class ChatAttachmentData
    {
        public Guid MessageId { get; set; }
        public string Name { get; set; } = null!;
        public long Size { get; set; }
        public string? Hash { get; set; }

        /// <summary>
        /// Only Name, Size and Hash are copied, so MessageId and RoomId do not appear in the model.
        /// </summary>
        public ChatAttachment ToModel() => new ChatAttachment
        {
            Name = Name,
            Size = Size,
            Hash = Hash
        };
    }
}
