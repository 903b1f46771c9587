using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

/// <summary>
/// Room data exchanged between clients and server. Id and RoomType carry no JsonPropertyName and so
/// keep their default names.
/// </summary>
public class RoomContract
{
    /// <summary>
    /// Unique Identifier of the Room
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Id of the user who owns the room.
    /// </summary>
    [JsonPropertyName("oid")]
    public Guid? OwnerId { get; set; }

    /// <summary>
    /// Name of the Room
    /// </summary>
    [JsonPropertyName("nm")]
    public string Name { get; set; }

    /// <summary>
    /// List of participants in the room
    /// At first, populated by the user that creates a room. When that user joins, the room contract is self-populated by the user while being passed to the server later to add other required participants.
    /// </summary>
    [JsonPropertyName("pcts")]
    public IList<RoomParticipant> Participants { get; set; }

    /// <summary>
    /// Creation timestamp of room.
    /// Stored as UTC time.
    /// </summary>
    [JsonPropertyName("ct")]
    public DateTime? CreationTime { get; set; }

    /// <summary>
    /// Last activity time on the room.
    /// Stored as UTC time.
    /// </summary>
    [JsonPropertyName("at")]
    public DateTime? ActivityTime { get; set; }

    /// <summary>
    /// Type of the room
    /// </summary>
    public RoomType RoomType { get; set; }

    /// <summary>
    /// Preferred support channel if any.
    /// </summary>
    [JsonPropertyName("sc")]
    public SupportChannel? SupportChannel { get; set; }
}
