/*
 * Event announcing a new room with its owner, its initial participants, its configuration and the
 * IsP2P flag; each participant serializes its user id as id.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.Mellerex.Share.Model.Configuration;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class RoomCreatedEvent : BaseEvent
{
    public Guid RoomId { get; set; }

    public bool IsP2P { get; set; }

    public Guid OwnerId { get; set; }

    public IEnumerable<RoomParticipant> Participants { get; set; }

    public RoomConfigurations Configurations { get; set; }
}
