namespace Dratavo.DorriRo.ExternalIncident;

/// <summary>
/// An activity the external system creates or updates on a workbench: a note or a device snapshot.
/// </summary>
public record ExternalActivityUpsertRequest
{
    public Guid? ActivityReferenceId { get; set; }

    public required string Type { get; set; }

    public string? Description { get; set; }

    public string? DeviceId { get; set; }
}
