/*
 * Holds one proxy exclusion, read from a JSON object's domainName field.
 */
using System.Text.Json.Serialization;

namespace Application.Core.MobiControl;

public record Exclusion
{
    [JsonPropertyName("domainName")]
    public string Domain { get; set; } = string.Empty;
}
