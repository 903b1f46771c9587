/*
 * Holds a JSON array string from configuration and parses it into a new list on each AppEntries
 * read, empty when the JSON is null.
 */
using Microsoft.Extensions.Configuration;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Application.Core.Options.ServerConfigs;

public record AppWhitelistConfig
{
    public const string NAME = "appList";

    [ConfigurationKeyName("arr")]
    [JsonIgnore]
    private string AppEntriesStr { get; init; } = "[]";

    public List<AppEntries> AppEntries => JsonSerializer.Deserialize<List<AppEntries>>(AppEntriesStr) ?? [];

}
