using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    /// <summary>
    /// Chat file attachment, meta included file id, name, size and so on.
    /// </summary>
    public class ChatAttachment
    {
        public Guid Id { get; set; }
        public Guid MessageId { get; set; }
        public string Name { get; set; }
        public ulong Size { get; set; }
        public string Hash { get; set; }
    }
}
