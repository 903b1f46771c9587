/*
 * Carries a set of message ids, paired with a single acknowledgement status for the request.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts
{
    public class MessageAckRequest
    {
        public IEnumerable<string> MessageIds { get; set; }
        
        public MessageAckStatus MessageAckStatus { get; set; }
    }
}
