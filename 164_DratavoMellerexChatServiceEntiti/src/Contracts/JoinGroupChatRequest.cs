/*
 * Request holding just a room Id.
 */
namespace Dratavo.Mellerex.ChatService.Entities.Contracts;

public class JoinGroupChatRequest
{
    public Guid RoomId { get; set; }
}
