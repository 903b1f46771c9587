/*
 * Participant reference holding only a user id, written to JSON as id.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class RoomParticipant
{
    [JsonPropertyName("id")]
    public Guid UserId { get; set; }
}
