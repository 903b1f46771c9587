/*
 * Notification threshold settings stored in JSON under short keys; a key missing from the JSON
 * keeps its default of 3, 15 or 3.
 */
using System.Text.Json.Serialization;

namespace Application.Features.FMD.Models;

public record FdNotificationThreshold
{
    [JsonPropertyName("sc")]
    public int Sc { get; set; } = 3;

    [JsonPropertyName("fr")]
    public int Frequency { get; set; } = 15;

    [JsonPropertyName("max")]
    public int Maximum { get; set; } = 3;
}
