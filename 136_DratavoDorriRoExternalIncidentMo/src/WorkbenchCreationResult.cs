
namespace Dratavo.DorriRo.ExternalIncident.Model;

/// <summary>
/// Response data for connecting to a workbench session
/// </summary>
public record WorkbenchCreationResult
{
    /// <summary>
    /// Workbench session id to store in the database
    /// </summary>
    public Guid WorkbenchId { get; init; }

    /// <summary>
    /// Workbench action
    /// </summary>
    public WorkbenchActionType WorkbenchActionType { get; init; }

    /// <summary>
    /// Parameter of the workbench action
    /// </summary>
    public string? WorkbenchActionParameter { get; init; }

    /// <summary>
    /// Version number of external incidents that get synced with DorriRo
    /// </summary>
    public int Watermark { get; init; }
}
