/*
 * Adds a watcher on behalf of a user and returns an integer result.
 */
namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

using System;

using Dratavo.DorriRo.Service.Ticket.Model;

internal interface ITicketWatcherProvider
{
    int AddWatcher(Guid userId, WatcherUser watcherUser);
}
