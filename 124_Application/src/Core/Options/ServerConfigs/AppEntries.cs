using System.Text.Json.Serialization;

namespace Application.Core.Options.ServerConfigs;

/// <summary>
/// Represents an entry for an application, including its package identifier, app identifier, and usage indicator.
/// </summary>
/// <remarks>This record is used to store information about an application, which can be serialized to and
/// deserialized from JSON format. The properties of this record map to their JSON counterparts using the specified
/// JSON property names.</remarks>
public record AppEntries
{
    /// <summary>
    /// Gets the package ID.
    /// </summary>
    [JsonPropertyName("packageId")]
    public required string PackageId { get; set; }
        
    /// <summary>
    /// Gets the app ID.
    /// </summary>
    [JsonPropertyName("appId")]
    public required int AppId { get; set; }
        
    /// <summary>
    /// Gets a value indicating whether app usage is allowed.
    /// </summary>
    [JsonPropertyName("usage")]
    public required bool Usage { get; set; }
        
    /// <summary>
    /// Gets a value indicating whether activity access is allowed.
    /// </summary>
    [JsonPropertyName("activity")]
    public required bool Activity { get; set; }
}
