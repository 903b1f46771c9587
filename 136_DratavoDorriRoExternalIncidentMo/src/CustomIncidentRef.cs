namespace Dratavo.DorriRo.ExternalIncident.Model;

/// <summary>
/// The external ticket a workbench launched from a custom integration belongs to.
/// </summary>
public record CustomIncidentRef
{
    public string? ExternalTicketId { get; set; }

    public string? ExternalTicketName { get; set; }

    public string? ExternalTicketUrl { get; set; }
}
