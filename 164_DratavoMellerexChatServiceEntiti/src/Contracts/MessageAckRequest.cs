/*
 * Pairs message Ids with one acknowledgement status; MessageIds may be null.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;

namespace Dratavo.Mellerex.ChatService.Entities.Contracts;

public class MessageAckRequest
{
    public IEnumerable<string>? MessageIds { get; set; }

    public MessageAckStatus MessageAckStatus { get; set; }
}
