/*
 * Event listing the user ids removed from one room.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class RoomParticipantsRemovedEvent : BaseEvent
{
    public Guid RoomId { get; set; }

    public IList<Guid> Participants { get; set; }
}
