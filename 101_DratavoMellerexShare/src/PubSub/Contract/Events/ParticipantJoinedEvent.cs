/*
 * Event for a room join; UserId may be null, and JoinType gives the kind.
 */
using System;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class ParticipantJoinedEvent : BaseEvent
{
    public Guid RoomId { get; set; }

    public Guid? UserId { get; set; }

    public JoinType JoinType { get; set; }
}
