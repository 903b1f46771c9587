/*
 * Declares how devices are tied to tickets: associating and disassociating string device ids for a
 * ticket on behalf of a user, listing the associated devices, and setting sync status for device
 * ids given as integers. SearchTicketsForDevice is the only synchronous member, and it pages its
 * results with skip and take.
 */
namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Ticket.Model;
using Dratavo.DorriRo.Service.Ticket.RestApi.Models;

internal interface ITicketDeviceProvider
{
    Task<int> AssociateDevices(
        Guid userId,
        int ticketId,
        IReadOnlyCollection<string> deviceIds);

    Task<DevicesAssociationResult> DisassociateDevices(Guid userId, int ticketId, IReadOnlyCollection<string> deviceIds);

    SearchResult<ExtendedTicketModel> SearchTicketsForDevice(
        string deviceId,
        string filter,
        bool wfs,
        Guid userId,
        string order,
        int skip,
        int take);

    Task<IReadOnlyCollection<AssociatedDeviceEntity>> GetAssociatedDevices(int ticketId);

    Task<int> UpdateTicketDeviceSyncStatus(int ticketId, IEnumerable<int> deviceIds, SyncStatus syncStatus);
}
