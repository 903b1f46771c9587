using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Extensions;

public class ChatMessageDataWithAttachment : ChatMessageData
{
    public ChatAttachment? Attachment { get; set; }
}
