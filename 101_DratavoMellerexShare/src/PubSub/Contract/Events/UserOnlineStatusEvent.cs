/*
 * Event giving whether a user is online or offline.
 */
using System;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class UserOnlineStatusEvent : BaseEvent
{
    public Guid UserId { get; set; }

    public bool IsOnline { get; set; }
}
