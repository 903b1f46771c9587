using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

/// <summary>
/// Represents an analysis profile and all of its configuration.
/// </summary>
public class AnalysisProfileModel
{
    /// <summary>
    /// Gets or sets the id of the profile.
    /// </summary>
    [JsonPropertyName("profileId")] [Required] public short ProfileId { get; set; }

    /// <summary>
    /// Gets or sets the name of the profile.
    /// </summary>
    [JsonPropertyName("profileName")] [Required] public string ProfileName { get; set; }

    /// <summary>
    /// Gets or sets the description of the profile.
    /// </summary>
    [JsonPropertyName("profileDescription")] [Required] public string ProfileDescription { get; set; }

    /// <summary>
    /// Gets or sets whether the profile is enabled.
    /// </summary>
    [JsonPropertyName("isEnabled")] [Required] public bool IsEnabled { get; set; }

    /// <summary>
    /// Gets or sets the id of the operating system that the profile applies to.
    /// </summary>
    [JsonPropertyName("osId")] [Required] public int OsId { get; set; }

    /// <summary>
    /// Gets or sets the id of the mc instance that the trigger profile derives from.
    /// </summary>
    [JsonPropertyName("mcConnectionId")] [Required] public int McConnectionId { get; set; }

    /// <summary>
    /// Gets or sets the list of device group ids that the profile applies to.
    /// </summary>
    [JsonPropertyName("groupList")] [Required] public int[] GroupList { get; set; }

    /// <summary>
    /// Gets or sets the id of the collection mode.
    /// </summary>
    [JsonPropertyName("collectionModeId")] [Required] public int CollectionModeId { get; set; }

    /// <summary>
    /// Gets or sets the agent configuration.
    /// </summary>
    [JsonPropertyName("agentConfiguration")]
    [Required]
    public IList<AgentConfigurationPropertyModel> AgentConfiguration { get; set; }

    /// <summary>
    /// Gets or sets the watchlist item configuration.
    /// </summary>
    [JsonPropertyName("watchlist")] [Required] public WatchlistItemModel[] Watchlist { get; set; }

    /// <summary>
    /// Gets or sets the roles and their privileges.
    /// </summary>
    [JsonPropertyName("rolePermissions")]
    public IEnumerable<UpdateResourceRolesEntity> RolePermissions { get; set; }

    /// <summary>
    /// Tries to get the specified property value.
    /// </summary>
    /// <param name="propName">The name of the property.</param>
    /// <returns>The property value, or null if the property is not found.</returns>
    public string TryGetProperty(string propName)
    {
        // Null is returned both when AgentConfiguration is null and when no property has a
        // matching name, so callers cannot tell a missing list from a missing property. The name
        // match is ordinal and case-sensitive, and when several properties share a name only the
        // first in list order is returned. The trailing "?? null" changes nothing, because the
        // expression is already null in every miss case. The value comes back as raw text, so
        // callers parse booleans, integers and enum indexes themselves.
        return this.AgentConfiguration?.FirstOrDefault(a => a.Name == propName)?.Value ?? null;
    }
}
