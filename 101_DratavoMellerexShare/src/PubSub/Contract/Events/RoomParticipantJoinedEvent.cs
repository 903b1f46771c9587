/*
 * Event for a user joining a room, with the room configuration; ConnectionId is optional and may
 * be null.
 */
using System;
using Dratavo.Mellerex.Share.Model.Configuration;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class RoomParticipantJoinedEvent : BaseEvent
{
    public Guid RoomId { get; set; }

    public Guid UserId { get; set; }

    public Guid? ConnectionId { get; set; }

    public RoomConfigurations Configurations { get; set; }
}
