
namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// Workbench session creation result.
/// </summary>
public record WorkbenchSessionCreationResultWeb
{
    /// <summary>
    /// Unique identifier for the workbench session.
    /// </summary>
    public required Guid SessionReferenceId { get; init; }

    /// <summary>
    /// Type of action performed.
    /// </summary>
    public WorkbenchActionTypeWeb WorkbenchActionType { get; init; }

    /// <summary>
    /// Action parameters associated with the system process execution.
    /// </summary>
    public string? WorkbenchActionParameter { get; init; }
}
