using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Ticket;

/// <summary>
/// REST client of the ticket service's tickets controller.
/// </summary>
[ServiceClient("ticket")]
[RoutePrefix("")]
public interface ITicketService : IBasicConnection
{
    [HttpGet]
    [Route("{ticketId}")]
    Task<ExtendedTicketModel> GetTicket(string ticketId);

    [HttpGet]
    [Route("data/overdue")]
    Task<IEnumerable<TicketOverdueModel>> GetOverdueTickets();

    [HttpPost]
    [Route("send/overdue/notification")]
    Task SendOverdueNotification([FromBody] TicketOverdueModel ticket);
}
