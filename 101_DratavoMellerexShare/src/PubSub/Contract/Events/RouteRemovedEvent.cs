/*
 * Event for a removed route, with the same short JSON names as RouteAddedEvent, but pid is
 * nullable, so a removal can leave the room unset.
 */
using System;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class RouteRemovedEvent : BaseEvent
{
    /// <summary>
    /// Producer's Socket ID
    /// </summary>
    public string sid { get; set; }

    /// <summary>
    /// RoomId
    /// </summary>
    public Guid? pid { get; set; }

    /// <summary>
    /// The cid i.e. the wsid of the client
    /// </summary>
    public Guid cid { get; set; }
}
