/*
 * Defines a JSON envelope that pairs a message kind string with an arbitrary data object.
 */
namespace Application.Core.PridaraBus.Models;

using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

public record IpcMessage
{
    [JsonPropertyName("kind")]
    public required string Kind { get; set; }

    [JsonPropertyName("data")]
    public required object Data { get; set; }
}
