/*
 * Declares the ticket service contract, covering dashboard data, single-ticket reads, link and CSV
 * searches, activity reads and writes with their sync status, device association, device
 * snapshots, watchers and activity attachments. Most members return tasks, but
 * SearchTicketsForDevice, AddWatcher and GetActivityAttachments are synchronous. Identity reaches
 * the members either as a user GUID or as a ClaimsIdentity, and two read members also take a flag
 * for the WFS role.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Contracts.Snapshot;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.Service.Ticket
{
    public interface IXSightTicketService
    {
        /// <summary>
        /// isSspCall defaults to false, so existing callers that omit it take the non-SSP path.
        /// </summary>
        Task<TicketDashboard> GetTicketDashboardData(Guid userId, TicketsParameters parameters, bool isSspCall = false);

        Task<ExtendedTicketModel> GetTicket(int ticketId, Guid userId, bool isWfsRole);

        Task<ExtendedTicketModel> GetTicketUpdateDevices(int ticketId, ClaimsIdentity claimsIdentity, bool isWfsRole);

        Task<IEnumerable<TicketSearch>> SearchTicketsForLink(Guid userId, int ticketId, string groupList, string searchString);

        Task<string> SearchTicketsForExport(Guid userId, CsvSearch search);

        /// <summary>
        /// Both ids are optional and default to null, so a caller can filter by ticket, by
        /// activity, by both or by neither.
        /// </summary>
        Task<IEnumerable<ActivityEntity>> GetActivity(int? ticketId = null, int? activityId = null);

        Task<IEnumerable<ActivityEntity>> GetActivities(int ticketId);

        Task<IEnumerable<ActivityEntity>> GetActivitiesByReferenceIds(int ticketId, IEnumerable<Guid> activityIds);

        Task<ActivityEntity> GetActivityWithNoTicketId(int activityId);

        /// <summary>
        /// userId is nullable here, unlike in DeleteActivities, so an activity can be written
        /// without a user id.
        /// </summary>
        Task<ActivityModel> CreateOrUpdateActivity(Guid? userId, int ticketId, ActivityModel activity);

        Task DeleteActivities(Guid userId, IEnumerable<int> activityIds);

        Task<int> UpdateActivitySyncStatus(IEnumerable<Guid> activityIds, SyncStatus syncStatus);

        Task<bool> AcquireTicketSyncLock(int ticketId);

        Task<int> AssociateDevices(Guid userId, int ticketId, IReadOnlyCollection<string> deviceIds);

        Task<DevicesAssociationResult> DisassociateDevices(Guid userId, int ticketId, IReadOnlyCollection<string> deviceIds);

        Task<IEnumerable<AssociatedDevice>> GetAssociatedDevices(int ticketId);

        Task<int> UpdateTicketDeviceSyncStatus(int ticketId, IEnumerable<int> deviceIds, SyncStatus syncStatus);

        Task<SnapshotModel> CreateDeviceSnapshot(string deviceId, int ticketId, ClaimsIdentity identity);

        /// <summary>
        /// Paging is expressed as skip and take, with ordering passed as a string and wfs passed as
        /// a plain flag.
        /// </summary>
        SearchResult<ExtendedTicketModel> SearchTicketsForDevice(string deviceId, string filter, bool wfs, Guid userId, string order, int skip, int take);

        int AddWatcher(Guid userId, WatcherUser watcherUser);

        /// <summary>
        /// Results are keyed by GUID, and SHA-256 data is requested only when includeSha256 is set,
        /// which it is not by default.
        /// </summary>
        Dictionary<Guid, Attachment> GetActivityAttachments(IReadOnlyCollection<ActivityEntity> activities, bool includeSha256 = false);
    }
}
