namespace Dratavo.DorriRo.Service.Contracts.Ticket;

/// <summary>
/// The older ticket shape, whose id is a number.
/// </summary>
public class LegacyTicketModel
{
    public LegacyTicketModel()
    {
    }

    public LegacyTicketModel(TicketModel ticket)
    {
        ArgumentNullException.ThrowIfNull(ticket);
        TicketId = int.TryParse(ticket.TicketId, out var id) ? id : 0;
        GroupId = ticket.GroupId;
        Title = ticket.Title;
        Description = ticket.Description;
        Status = ticket.Status;
        Priority = ticket.Priority;
        ReporterId = ticket.ReporterId;
        CreationDate = ticket.CreationDate;
        UpdateDate = ticket.UpdateDate;
    }

    public int TicketId { get; set; }

    public int GroupId { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public string Status { get; set; }

    public string Priority { get; set; }

    public Guid? ReporterId { get; set; }

    public DateTime? CreationDate { get; set; }

    public DateTime? UpdateDate { get; set; }
}
