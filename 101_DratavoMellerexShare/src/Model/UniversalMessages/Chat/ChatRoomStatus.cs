/*
 * Chat room states; Active is 0 and Closed is 1.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public enum ChatRoomStatus
    {
        Active = 0,
        Closed,
    }
}
