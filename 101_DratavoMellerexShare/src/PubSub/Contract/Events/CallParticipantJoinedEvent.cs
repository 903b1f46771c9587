/*
 * Event tying a call id to the connection id that joined it.
 */
using System;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class CallParticipantJoinedEvent : BaseEvent
{
    public Guid CallId { get; set; }

    public Guid ConnectionId { get; set; }
}
