/*
 * Defines a JSON message carrying a MellerexMessageType and a string payload that defaults to
 * empty.
 */
namespace Application.Core.XacBus;

using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Domain.Enums;

public record MellerexMessage
{
    [JsonPropertyName("Type")]
    public required MellerexMessageType Type { get; set; }

    [JsonPropertyName("Payload")]
    public required string Payload { get; set; } = string.Empty;
}
