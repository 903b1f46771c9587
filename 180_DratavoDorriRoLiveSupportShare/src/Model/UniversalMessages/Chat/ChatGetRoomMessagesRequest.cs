namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System;

/// <summary>
/// Get Chat Room Messages Request
/// </summary>
public class ChatGetRoomMessagesRequest : MellerexMessage
{
    /// <summary>
    /// Target Id (Privous Name is Room Id)
    /// </summary>
    public Guid TargetId { get; set; }

    /// <summary>
    /// Message Id
    /// </summary>
    public string? MessageId { get; set; } = null;

    /// <summary>
    /// Batch Size
    /// </summary>
    public int? BatchSize { get; set; }

    /// <summary>
    /// Indicate that we are fetching past messages (Optional)
    /// </summary>
    public bool? IsFetchingPastMessages { get; set; } = null;
}
