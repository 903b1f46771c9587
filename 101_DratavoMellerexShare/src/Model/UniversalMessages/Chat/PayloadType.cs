/*
 * Chat payload kinds, numbered 0 to 2 in declared order.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public enum PayloadType
    {
        TextMessage = 0,
        Attachment,
        Recording,
    }
}
