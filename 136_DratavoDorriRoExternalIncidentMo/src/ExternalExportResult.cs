using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.ExternalIncident.Model;

/// <summary>
/// Contains information about the activities and devices to be created within the external integration.
/// </summary>
public sealed record ExternalExportResult
{
    /// <summary>
    /// External device models to be exported to the external provider.
    /// </summary>
    public required IReadOnlyCollection<ExternalDeviceModel> Devices { get; set; }

    /// <summary>
    /// Gets the activity entities to be exported to the external provider.
    /// </summary>
    public required IReadOnlyCollection<ActivityEntity> Activities { get; set; }

    /// <summary>
    /// Gets the computed sync summary.
    /// </summary>
    public required WorkbenchSyncSummary Summary { get; init; }
}
