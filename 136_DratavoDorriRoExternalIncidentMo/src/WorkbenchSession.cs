/*
 * Immutable record linking a workbench session to its ticket and users, holding internal Guids and
 * an int ticket id beside external string ids. Only ExternalTicketId and ExternalUrl may be
 * omitted; every other property is required at initialization.
 */
namespace Dratavo.DorriRo.ExternalIncident.Model;

public record WorkbenchSession
{
    public required Guid SessionId { get; init; }

    public required Guid ReferenceId { get; init; }

    public required Guid TicketReferenceId { get; init; }

    public required string ExternalSessionId { get; init; }

    public required int TicketId { get; init; }

    public required string ExternalUserId { get; init; }

    public required Guid UserId { get; init; }

    public string? ExternalTicketId { get; init; }

    public required int TicketGroup { get; init; }

    public required int ExternalWatermark { get; init; }

    public required DateTime CreationTime { get; init; }

    public string? ExternalUrl { get; init; }
}
