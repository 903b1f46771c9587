/*
 * Launch session result; only SessionReferenceId is required, so an omitted Watermark stays zero
 * and the parameter null.
 */
namespace Dratavo.DorriRo.ExternalIncident.Model;

public record WorkbenchSessionCreationResult
{
    public required Guid SessionReferenceId { get; init; }

    public WorkbenchActionType WorkbenchActionType { get; init; }

    public string? WorkbenchActionParameter { get; init; }

    public int Watermark { get; init; }
}
