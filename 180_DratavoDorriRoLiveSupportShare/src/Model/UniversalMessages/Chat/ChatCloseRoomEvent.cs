/*
 * Event reusing the close-room request's shape: RoomId only, with no fields added.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

public class ChatCloseRoomEvent : ChatCloseRoomRequest
{
}
