using Dratavo.Mellerex.DataAccess.Ado;

namespace Dratavo.Mellerex.ChatService.Implementation.DataAccess.Extensions;

public class ChatMessageDataWithAttachment : ChatMessageData
{
    public string? FileName { get; set; }
    public long? FileSize { get; set; }
    public string? FileHash { get; set; }
}
