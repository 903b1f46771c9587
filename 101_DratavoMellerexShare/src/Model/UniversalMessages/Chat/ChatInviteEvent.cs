/*
 * Event form of the invite response, carrying the same RoomId field.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatInviteEvent : ChatInviteResponse
    {
    }
}
