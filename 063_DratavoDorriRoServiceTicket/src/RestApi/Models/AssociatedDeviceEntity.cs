using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Models
{
    /// <summary>
    /// A row of a ticket's associated devices as stored.
    /// </summary>
    public class AssociatedDeviceEntity
    {
        public int DeviceId { get; set; }

        public string McDeviceId { get; set; }

        public SyncStatus SyncStatus { get; set; }

        public byte? McConnectionId { get; set; }

        public string DeviceName { get; set; }
    }
}
