/*
 * Declares asynchronous ticket reads for a user: one ticket shaped by a role flag and group type,
 * dashboard data from query parameters, tickets to link found from a group list and search text,
 * and a string result for a CsvSearch.
 */
namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.DorriRo.Service.Contracts.Group;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Ticket.Model;

internal interface ITicketProvider
{
    Task<ExtendedTicketModel> GetTicket(
        int ticketId,
        Guid userId,
        bool isWfsRole,
        GroupTypeId groupTypeId);

    Task<TicketDashboard> GetTicketDashboardData(Guid userId, TicketsParameters parameters, bool isSsp);

    Task<IEnumerable<TicketSearch>> SearchTicketsForLink(Guid userId, int ticketId, string groupList, string searchString);

    Task<string> SearchTicketsForExport(Guid userId, CsvSearch search);
}
