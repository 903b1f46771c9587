/*
 * Acknowledgement level of a chat message: None 0, Received 1, Read 2.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat
{
    public enum MessageAckStatus
    {
        None,
        Received,
        Read
    }
}
