/*
 * Event for an added route; the lowercase property names are used as they stand as JSON names, and
 * pid is not nullable here.
 */
using System;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class RouteAddedEvent : BaseEvent
{
    /// <summary>
    ///     "Producer's Socket ID"
    /// </summary>
    public string sid { get; set; }

    /// <summary>
    /// RoomId
    /// </summary>
    public Guid pid { get; set; }

    /// <summary>
    /// client Id i.e. the wsid of the client
    /// </summary>
    public Guid cid { get; set; }
}
