using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// Represents the settings for the external incident feature.
/// </summary>
public record ExternalIncidentSettingsWeb
{
    /// <summary>
    /// Indicates whether the external incident feature is enabled.
    /// </summary>
    [Required]
    public bool Enabled { get; init; }
}
