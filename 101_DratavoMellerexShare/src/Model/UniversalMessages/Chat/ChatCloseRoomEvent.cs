/*
 * Event form of the close-room request, with the same single RoomId field.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatCloseRoomEvent : ChatCloseRoomRequest
    {
    }
}
