using System;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Signaling;

/// <summary>
/// Request to get basic data from the server.
/// </summary>
public class SignalingSetupRequest : MellerexMessage
{
    /// <summary>
    /// Connection id the client already holds, if any.
    /// </summary>
    [JsonPropertyName("cid")]
    public Guid? ConnectionId { get; set; }
}
