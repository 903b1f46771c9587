namespace Dratavo.DorriRo.Service.Contracts.Ticket;

public partial class ExtendedTicketModel
{
    public string ReporterName { get; set; }
}
