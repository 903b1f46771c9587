/*
 * Carries password hashing parameters under short JSON names, defaulting to 300,000 iterations and
 * 64 for HI, with empty hash, salt and algorithm.
 */
using System.Text.Json.Serialization;

namespace Application.Core.Options.ServerConfigs;

public record PasswordConfig
{
    [JsonPropertyName("Nf")]
    public string Hash { get; set; } = string.Empty;

    [JsonPropertyName("Uu")]
    public string Salt { get; set; } = string.Empty;

    [JsonPropertyName("O")]
    public int Iteration { get; set; } = 300_000;

    [JsonPropertyName("Kxq")]
    public int HI { get; set; } = 64;

    [JsonPropertyName("Algo")]
    public string Algorithm { get; set; } = string.Empty;
}
