namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

/// <summary>
/// Join (Create) Chat Room Response
/// </summary>
public class ChatJoinRoomResponse : MellerexMessage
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
    /// Message Info
    /// </summary>
    [JsonPropertyName("mi")]
    public MessageInfo MessageInfo { get; set; }

    /// <summary>
    /// Status of Chat Room
    /// </summary>
    [JsonPropertyName("st")]
    public ChatRoomStatus ChatRoomStatus { get; set; }

    /// <summary>
    /// SupportChannel
    /// </summary>
    [JsonPropertyName("sc")]
    public SupportChannel SupportChannel { get; set; }

    /// <summary>
    /// Chat Messages
    /// </summary>
    [JsonPropertyName("cm")]
    public IEnumerable<ChatMessage> ChatMessages { get; set; } = new List<ChatMessage>();

    /// <summary>
    /// Participants
    /// </summary>
    [JsonPropertyName("pcts")]
    public IEnumerable<Guid> Participants { get; set; } = new List<Guid>();
}
