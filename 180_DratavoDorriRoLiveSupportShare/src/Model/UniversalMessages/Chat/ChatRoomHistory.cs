namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

/// <summary>
/// Chat Room
/// </summary>
public class ChatRoomHistory
{
    /// <summary>
    /// RoomId
    /// </summary>
    [JsonPropertyName("id")]
    public Guid RoomId { get; set; }

    /// <summary>
    /// Room Name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// RoomType
    /// </summary>
    [JsonPropertyName("rt")]
    public RoomType RoomType { get; set; }

    /// <summary>
    /// Display Message
    /// </summary>
    [JsonPropertyName("dm")]
    public ChatMessage DisplayMessage { get; set; }

    /// <summary>
    /// Message Info
    /// </summary>
    [JsonPropertyName("mi")]
    public MessageInfo MessageInfo { get; set; }

    /// <summary>
    /// Chat Status
    /// </summary>
    [JsonPropertyName("st")]
    public ChatRoomStatus ChatRoomStatus { get; set; }

    /// <summary>
    /// User Status
    /// </summary>
    [JsonPropertyName("us")]
    public UserStatus UserStatus { get; set; }

    /// <summary>
    /// SupportChannel
    /// </summary>
    [JsonPropertyName("sc")]
    public SupportChannel SupportChannel { get; set; }

    /// <summary>
    /// Participants
    /// </summary>
    [JsonPropertyName("pcts")]
    public IEnumerable<Guid> Participants { get; set; } = new List<Guid>();
}
