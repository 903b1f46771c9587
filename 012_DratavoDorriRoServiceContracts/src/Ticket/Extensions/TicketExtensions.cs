namespace Dratavo.DorriRo.Service.Contracts.Ticket.Extensions;

public static class TicketExtensions
{
    /// <summary>
    /// True when the ticket, as read by the current user, allows every one of the actions.
    /// </summary>
    public static bool HasAccess(this ExtendedTicketModel ticket, params string[] actions)
    {
        return ticket?.AllowedActions != null && actions.All(action => ticket.AllowedActions.Contains(action, StringComparer.OrdinalIgnoreCase));
    }
}
