namespace Dratavo.DorriRo.Service.Ticket.Model;

/// <summary>
/// The MobiControl device ids an associate/disassociate call changed, left as they were, or could
/// not reach for the caller.
/// </summary>
public record DevicesAssociationResult
{
    public required IReadOnlyCollection<string> Updated { get; init; }

    public required IReadOnlyCollection<string> NotUpdated { get; init; }

    public required IReadOnlyCollection<string> NotAccessible { get; init; }
}
