namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

/// <summary>
/// Delivery state for one participant. Each time field pairs with the flag above it.
/// </summary>
public class ChatMessageStatus
{
    /// <summary>
    /// Indicates whether the message was received?
    /// </summary>
    public bool Received { get; set; }

    /// <summary>
    /// The timestamp of the message received
    /// </summary>
    public long ReceivedTime { get; set; }

    /// <summary>
    /// Indicates whether the message was read?
    /// </summary>
    public bool Read { get; set; }

    /// <summary>
    /// The timestamp of the message read
    /// </summary>
    public long ReadTime { get; set; }
}
