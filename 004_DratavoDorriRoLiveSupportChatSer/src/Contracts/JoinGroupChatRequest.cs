/*
 * Identifies, by id, the room that a join request targets.
 */
namespace Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts
{
    public class JoinGroupChatRequest
    {
        public Guid RoomId { get; set; }
    }
}
