using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// Represents the sync settings for the external incident feature.
/// </summary>
public record ExternalIncidentSyncSettingsWeb
{
    /// <summary>
    /// Indicates whether to sync all activities
    /// </summary>
    [Required]
    public bool SyncActivitiesAndDevices { get; init; }

    /// <summary>
    /// Indicates whether to sync or remove activity files.
    /// </summary>
    [Required]
    public bool SyncFiles { get; init; }

    /// <summary>
    /// Indicates whether to selectively sync individual activity types
    /// </summary>
    [Required]
    public required Dictionary<string, bool> IndividualSyncOptions { get; init; }
}
