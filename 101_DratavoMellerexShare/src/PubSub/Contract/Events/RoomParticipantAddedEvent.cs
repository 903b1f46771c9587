/*
 * Event listing participants added to a room, each given by user id.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class RoomParticipantAddedEvent : BaseEvent
{
    public Guid RoomId { get; set; }

    public IEnumerable<RoomParticipant> Participants { get; set; }
}
