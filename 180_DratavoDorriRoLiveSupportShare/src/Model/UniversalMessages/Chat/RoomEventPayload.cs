/*
 * Holds the same event fields as EventChatMessage, without the chat message base.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat
{

    public class RoomEventPayload
    {
        public InLineSessionEvent EventType { get; set; }
        public Guid? TargetId { get; set; }
        public long? Duration { get; set; }
        public string ResourceId { get; set; }
    }
}
