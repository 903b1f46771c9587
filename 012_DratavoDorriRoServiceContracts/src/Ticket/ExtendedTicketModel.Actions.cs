namespace Dratavo.DorriRo.Service.Contracts.Ticket;

public partial class ExtendedTicketModel
{
    /// <summary>
    /// The ticket actions (TicketActions) the reading user may take on the ticket.
    /// </summary>
    public IEnumerable<string> AllowedActions { get; set; }
}
