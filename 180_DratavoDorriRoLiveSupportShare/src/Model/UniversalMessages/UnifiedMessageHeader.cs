/*
 * Envelope for each exchanged message: a numeric id, a name and a kind, optional source and
 * destination endpoints, an optional status and a raw JSON body.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;

/// <summary>
/// The unified message structure that is exchanged between SignalingAppServer and Client.
/// </summary>
public class UnifiedMessageHeader
{
    [Required]
    [JsonPropertyName("id")]
    public int Id { get; set; }

    /// <summary>
    /// Of the three Required members, only this string can fail the check, because the int and the
    /// enum always hold a value.
    /// </summary>
    [Required]
    [JsonPropertyName("typ")]
    public string MessageName { get; set; }

    [Required]
    [JsonPropertyName("knd")]
    public MessageType MessageType { get; set; }

    [JsonPropertyName("src")]
    public MessageEndPoint Src { get; set; }

    [JsonPropertyName("dst")]
    public MessageEndPoint Dst { get; set; }

    [JsonPropertyName("status")]
    public int? Status { get; set; }

    /// <summary>
    /// Body stays an undeserialized JsonElement, so it must be converted to the matching body type
    /// after the header is read.
    /// </summary>
    [JsonPropertyName("body")]
    public JsonElement? Body { get; set; }
}
