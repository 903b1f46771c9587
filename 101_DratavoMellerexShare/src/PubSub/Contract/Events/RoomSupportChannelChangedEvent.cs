/*
 * Event giving one SupportChannel number for all rooms listed in RoomIds.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class RoomSupportChannelChangedEvent : BaseEvent
{
    public List<Guid> RoomIds { get; set; }

    public int SupportChannel { get; set; }
}
