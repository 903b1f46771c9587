/*
 * Pairs a ticket id with a watcher's Guid, with no serialization attributes.
 */
using System.ComponentModel.DataAnnotations;

namespace DorriRo.Service.Ticket.Model;

public class WatcherUser
{
    public int TicketId {  get; set; }

    public Guid WatcherId {  get; set; }
}
