/*
 * Pairs a ticket id with a watcher's user GUID for AddWatcher.
 */
using System;

namespace Dratavo.DorriRo.Service.Ticket.Model
{
    public class WatcherUser
    {
        public int TicketId { get; set; }

        public Guid WatcherId { get; set; }
    }
}
