/*
 * Publishes room and participant lifecycle events for tracing tools and exposes polled counters of
 * created and closed rooms. Callers use the static wrappers, which forward to event methods on one
 * shared instance; the created total rises in its wrapper, the closed total inside the event
 * method.
 */
using System;
using System.Diagnostics.Tracing;
using System.Threading;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Implementation.Tracing;

[EventSource(Name = "Dratavo.DorriRo.Chat.Room")]
public class RoomEvents : EventSource
{
    /// <summary>
    /// Every static wrapper writes through this one instance, so all events and counters share one
    /// source.
    /// </summary>
    private static RoomEvents Log { get; } = new RoomEvents();

    private long _createdRooms;
    private long _closedRooms;
    private PollingCounter _createdRoomsCount;
    private PollingCounter _closedRoomsCount;

    private RoomEvents()
    {
        // Each counter reads its running total when a listener polls, and the fields only ever
        // grow.
        _createdRoomsCount = new PollingCounter("CreatedRoomsCount", this, metricProvider: () => _createdRooms)
        {
            DisplayName = "Created rooms count "
        };
        _closedRoomsCount = new PollingCounter("ClosedRoomsCount", this, metricProvider: () => _closedRooms)
        {
            DisplayName = "Closed rooms count "
        };
    }

    /// <summary>
    /// The Event number must match the first WriteEvent argument.
    /// </summary>
    [Event(1)]
    public void RoomCreated(Guid roomId, Guid owner) => WriteEvent(1, roomId, owner);

    [NonEvent]
    public static void RoomCreatedEvent(Guid roomId, Guid? owner)
    {
        // A missing owner is logged as Guid.Empty because the payload takes a non-nullable Guid.
        Log.RoomCreated(roomId, owner ?? Guid.Empty);
        // Interlocked keeps the total exact when rooms are created on several threads at once.
        Interlocked.Increment(ref Log._createdRooms);
    }

    [Event(2)]
    public void RoomRemoved(Guid roomId)
    {
        WriteEvent(2, roomId);
        Interlocked.Increment(ref Log._closedRooms);
    }

    [NonEvent]
    public static void RoomRemovedEvent(Guid roomId)
    {
        Log.RoomRemoved(roomId);
    }

    [Event(3)]
    public void ParticipantAdded(Guid roomId, Guid participantId) => WriteEvent(3, roomId, participantId);

    [NonEvent]
    public static void ParticipantAddedEvent(Guid roomId, Guid participantId)
    {
        Log.ParticipantAdded(roomId, participantId);
    }

    [Event(4)]
    public void ParticipantRemoved(Guid roomId, Guid participantId) => WriteEvent(4, roomId, participantId);

    [NonEvent]
    public static void ParticipantRemovedEvent(Guid roomId, Guid participantId)
    {
        Log.ParticipantRemoved(roomId, participantId);
    }

    [Event(5)]
    public void ParticipantJoined(Guid roomId, Guid participantId) => WriteEvent(5, roomId, participantId);

    [NonEvent]
    public static void ParticipantJoinedEvent(Guid roomId, Guid participantId)
    {
        Log.ParticipantJoined(roomId, participantId);
    }
}
