namespace Dratavo.DorriRo.Service.Contracts.Ticket;

/// <summary>
/// A ticket as the ticket service returns and publishes it.
/// </summary>
public class TicketModel
{
    public string TicketId { get; set; }

    public int GroupId { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public string Status { get; set; }

    public string Priority { get; set; }

    public Guid? ReporterId { get; set; }

    public Guid? ReporterPublicId { get; set; }

    public string ReportedMethod { get; set; }

    public bool IsReporterSubscribed { get; set; }

    public Guid? AssigneeId { get; set; }

    public Guid? AssigneePublicId { get; set; }

    public bool IsAssigneeSubscribed { get; set; }

    public Guid? ResolutionUserPublicId { get; set; }

    public string CreationUser { get; set; }

    public Guid? CreationUserId { get; set; }

    public Guid? CreationUserPublicId { get; set; }

    public DateTime? CreationDate { get; set; }

    public DateTime? UpdateDate { get; set; }

    public bool? IsDeleted { get; set; }
}
