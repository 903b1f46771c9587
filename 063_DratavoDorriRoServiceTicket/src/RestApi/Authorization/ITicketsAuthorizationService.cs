/*
 * Declares the checks the ticket REST API runs before ticket actions. Each takes a ticket id or
 * request data and resolves asynchronously to whether the current user may go ahead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Ticket.RestApi.Models;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Authorization;

public interface ITicketsAuthorizationService
{
    /// <summary>
    /// resourceType defaults to Group, so callers that omit it check the permissions against the
    /// ticket's group.
    /// </summary>
    Task<bool> IsUserAllowedFeature(int ticketId, IEnumerable<string> permissions, ResourceType resourceType = ResourceType.Group);
    Task<bool> ViewIncidentOrIsReporter(int ticketId);
    Task<bool> RemoveWatcherPermission(int ticketId, Guid watcherId);
    Task<bool> DeleteTicketPermission(int ticketId, ExtendedTicketModel ticket);
    Task<bool> LinkTicketPermission(int ticketId);
    Task<bool> UpdateTicketPermission(SubmitTicket body);
    Task<bool> SubmitTicketPermission(int ticketId, string newStatus, ExtendedTicketModel ticket);
}
