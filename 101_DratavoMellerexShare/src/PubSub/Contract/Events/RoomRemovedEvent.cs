/*
 * Event announcing that the room with this id was removed.
 */
using System;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class RoomRemovedEvent : BaseEvent
{
    public Guid RoomId { get; set; }
}
