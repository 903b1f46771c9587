/*
 * Message acknowledgement states, from None at 0 to Read at 2.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public enum MessageAckStatus
    {
        None = 0,
        Received,
        Read,
    }
}
