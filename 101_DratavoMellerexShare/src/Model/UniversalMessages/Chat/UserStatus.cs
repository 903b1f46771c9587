/*
 * Chat user states; Active is 0 and Kicked is 1.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public enum UserStatus
    {
        Active = 0,
        Kicked,
    }
}
