namespace Dratavo.DorriRo.Service.Contracts.Ticket;

/// <summary>
/// Paging, sorting and filtering of the ticket dashboard.
/// </summary>
public class TicketsParameters
{
    public int Skip { get; set; }

    public int Take { get; set; }

    public string Order { get; set; }

    public string Filter { get; set; }

    public int[] Groups { get; set; }
}

/// <summary>
/// What a CSV export of tickets covers.
/// </summary>
public class CsvSearch
{
    public string SearchString { get; set; }

    public string[] Fields { get; set; }

    public TicketsParameters Parameters { get; set; }
}

public class TagModel
{
    public int Id { get; set; }

    public string Name { get; set; }
}

public record DeviceAssociationModel(string DeviceId, string TicketId);

public class DraftTicketModel
{
    public int? GroupId { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public string Priority { get; set; }

    public Guid? ReporterId { get; set; }
}

/// <summary>
/// A draft created from the portal; the property names are those of its JSON.
/// </summary>
public class DraftTicket
{
    public int groupId { get; set; }

    public string title { get; set; }

    public string description { get; set; }
}

public class TicketUpdateData
{
    public string Property { get; set; }

    public string Value { get; set; }
}

public class SubmitTicket
{
    public int TicketId { get; set; }

    public List<TicketUpdateData> TicketData { get; set; } = [];
}

public class LinkTicket
{
    public int TicketId { get; set; }

    public int LinkedTicketId { get; set; }
}

public class TicketOverdueModel
{
    public string TicketId { get; set; }

    public int GroupId { get; set; }

    public string Title { get; set; }

    public Guid CreationUserId { get; set; }

    public DateTime? DueDate { get; set; }
}

public class EmailAttachmentFileModel
{
    public string FileId { get; set; }

    public string FileName { get; set; }

    public long FileSize { get; set; }
}
