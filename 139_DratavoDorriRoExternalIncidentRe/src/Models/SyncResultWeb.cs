using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// Sync result of a single item
/// </summary>
public record SyncResultWeb
{
    /// <summary>
    /// Sync item Id
    /// </summary>
    public required string ItemId { get; init; }

    /// <summary>
    /// Sync result of the activity. 'true' indicates succeeded.
    /// </summary>
    public required bool Success { get; init; }

    /// <summary>
    /// If sync failed, error detail is in this field.
    /// </summary>
    public SyncErrorWeb? Error { get; init; }
}
