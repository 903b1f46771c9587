/*
 * Event giving a user's call status within one room.
 */
using System;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class UserCallStatusEvent : BaseEvent
{
    public Guid UserId { get; set; }

    public Guid RoomId { get; set; }

    public UserCallStatus CallStatus { get; set; }
}
