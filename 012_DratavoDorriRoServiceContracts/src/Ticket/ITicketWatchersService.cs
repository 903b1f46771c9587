using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Service.Contracts.Watcher;

namespace Dratavo.DorriRo.Service.Contracts.Ticket;

/// <summary>
/// The watchers of tickets, as other services read and change them.
/// </summary>
[ServiceClient("ticket")]
[RoutePrefix("")]
public interface ITicketWatchersService : IBasicConnection
{
    [HttpGet]
    [Route("{ticketId}/watchers")]
    Task<IEnumerable<WatcherModel>> GetTicketWatchers(string ticketId, string action = null);

    [HttpPost]
    [Route("{ticketId}/watcher/{watcherId}")]
    Task AddTicketWatcher(string ticketId, Guid watcherId);

    [HttpDelete]
    [Route("{ticketId}/watcher/{watcherId}")]
    Task RemoveTicketWatcher(string ticketId, Guid watcherId);
}
