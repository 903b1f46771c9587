/*
 * Chat payload kinds. TextMessage is 0, and Text is a separate value, 5.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat
{
    public enum PayloadType
    {
        TextMessage,
        Attachment,
        Recording,
        Event,
        RoomEvent,
        Text
    }
}
