/*
 * Byte-backed sync states numbered 0 (Created) through 7 (UpToDate) in declaration order.
 */
namespace Dratavo.DorriRo.Service.Ticket.Model
{
    public enum SyncStatus : byte
    {
        Created,
        Synced,
        Updated,
        Pending,
        Modified,
        Synchronized,
        None,
        UpToDate,
    }
}
