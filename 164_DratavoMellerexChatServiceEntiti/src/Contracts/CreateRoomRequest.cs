/*
 * Carries optional room constraints; Constraints may be null.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;

namespace Dratavo.Mellerex.ChatService.Entities.Contracts;

public class CreateRoomRequest
{
    public RoomConstraints? Constraints { get; set; }
}
