/*
 * Publishes text-chat activity as EventSource events and keeps running totals of opened and closed
 * rooms that two polling counters report. Callers use the static methods ending in Event, which
 * forward to one private shared instance. The room methods also increment the totals that the
 * counter lambdas read.
 */
using System;
using System.Diagnostics.Tracing;
using System.Threading;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Tracing
{
    /// <summary>
    /// Listeners subscribe to these events and counters by this source name.
    /// </summary>
    [EventSource(Name = "Dratavo.DorriRo.Chat.Text")]
    public class TextChatEvents : EventSource
    {
        PollingCounter _createdTextChatsCounter;
        PollingCounter _closedTextChatsCounter;

        /// <summary>
        /// These are written only through Interlocked.Increment in the static room methods, and the
        /// counters read them on each poll.
        /// </summary>
        private long _roomsOpened;
        private long _roomsClosed;

        /// <summary>
        /// Only this instance exists because the constructor is private, so every static helper
        /// writes to the same source and the same totals.
        /// </summary>
        private static TextChatEvents Log { get; } = new TextChatEvents();

        private TextChatEvents() : base()
        {
            // Each counter's lambda captures this instance and reads the current total whenever a
            // listener polls the counters.
            _createdTextChatsCounter = new PollingCounter("CreatedTextChatsCount", this, () => _roomsOpened)
            { DisplayName = "Created text chats count " };

            _closedTextChatsCounter = new PollingCounter("ClosedTextChatsCount", this, () => _roomsClosed)
            { DisplayName = "Closed text chats count " };
        }

        [Event(1)]
        public void TextMessageReceived(Guid roomId, Guid participant) => WriteEvent(1, roomId, participant);

        [NonEvent]
        public static void TextMessageReceivedEvent(Guid roomId, Guid? participant) => Log.TextMessageReceived(roomId, participant ?? Guid.Empty);

        [Event(2)]
        public void TextMessageSent(Guid roomId, Guid participant) => WriteEvent(2, roomId, participant);

        [NonEvent]
        public static void TextMessageSentEvent(Guid roomId, Guid participant) => Log.TextMessageSent(roomId, participant);

        [Event(3)]
        public void RoomOpened(Guid roomId, Guid participant) => WriteEvent(3, roomId, participant);

        [NonEvent]
        public static void RoomOpenedEvent(Guid roomId, Guid participant)
        {
            Log.RoomOpened(roomId, participant);
            // The event is written before the total is incremented, so a poll made between the two
            // steps still shows the older count.
            Interlocked.Increment(ref Log._roomsOpened);
        }

        [Event(4)]
        public void RoomClosed(Guid roomId, Guid participant) => WriteEvent(4, roomId, participant);

        [NonEvent]
        public static void RoomClosedEvent(Guid roomId, Guid participant)
        {
            Log.RoomClosed(roomId, participant);
            Interlocked.Increment(ref Log._roomsClosed);
        }
    }
}
