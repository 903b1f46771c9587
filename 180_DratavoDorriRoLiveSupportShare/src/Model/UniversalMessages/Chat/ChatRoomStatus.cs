/*
 * Active 0, Closed 1; Normal and OPENED follow at 2 and 3.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat
{
    public enum ChatRoomStatus
    {
        Active=0,
        Closed=1,
        Normal,
        OPENED
    }
}
