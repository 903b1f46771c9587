/*
 * Asks for a target's message history, with an optional anchor message id, batch size and
 * past-messages flag.
 */
namespace Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts
{
    public class RoomMessagesHistoryRequest
    {
        public Guid TargetId { get; set; }

        public Guid? MessageId { get; set; }

        public int? BatchSize { get; set; }

        public bool? IsFetchingPastMessages { get; set; }
    }
}
