/*
 * Event reusing the invite response's shape: just the RoomId, with nothing added.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

public class ChatInviteEvent : ChatInviteResponse
{
}
