/*
 * Chat user states: Active 0, Kicked 1, Joined 2.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat
{
    public enum UserStatus
    {
        Active,
        Kicked,
        Joined
    }
}
