using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.Service.Device.RestApi.Models;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// External syncing item structure.
/// </summary>
public record WorkbenchSyncResponseWeb
{
    /// <summary>
    /// Sync mode
    /// </summary>
    public required string SyncMode { get; init; }

    /// <summary>
    /// Workbench Id
    /// </summary>
    public required Guid WorkbenchId { get; init; }

    /// <summary>
    /// Last sync time
    /// </summary>
    public DateTime? LastSyncTime { get; init; }

    /// <summary>
    /// Sync status
    /// </summary>
    public required string SyncStatus { get; init; }

    /// <summary>
    /// Device list
    /// </summary>
    public required IReadOnlyCollection<ExternalDeviceModelWeb> Devices { get; set; }

    /// <summary>
    /// Activity list
    /// </summary>
    public required IReadOnlyCollection<ExternalActivityWeb> Activities { get; set; }
}
