/*
 * A status stored as a byte, with two values: Created and Synced.
 */
namespace DorriRo.Service.Ticket.Model;

public enum SyncStatus : byte
{
    Created = 0,

    Synced = 1
}
