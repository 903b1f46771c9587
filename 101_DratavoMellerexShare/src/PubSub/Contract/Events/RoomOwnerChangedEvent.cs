/*
 * Event giving a room and the user id now set as its owner.
 */
using System;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class RoomOwnerChangedEvent : BaseEvent
{
    public Guid UserId { get; set; }

    public Guid RoomId { get; set; }
}
