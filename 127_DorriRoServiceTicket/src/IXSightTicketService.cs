/*
 * Declares the ticket service contract. It covers dashboard and single-ticket queries, ticket
 * searches for linking, export and devices, and activity reads and writes. It also covers device
 * association, sync status updates, watchers and attachment lookup. Most members return tasks, but
 * DeleteActivity, DisassociateDevice, SearchTicketsForDevice, AddWatcher and
 * GetActivityAttachments are synchronous.
 */
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using DorriRo.Service.Ticket.Model;

namespace DorriRo.Service.Ticket
{
    public interface IXSightTicketService
    {
        Task<TicketDashboard> GetTicketDashboardData(Guid userId, TicketsParameters parameters, bool isSsp);

        Task<ExtendedTicketModel> GetTicket(int ticketId, Guid userId, bool isWfsRole);

        Task<ExtendedTicketModel> GetTicketUpdateDevices(int ticketId, ClaimsIdentity claimsIdentity, bool isWfsRole);

        Task<IEnumerable<TicketSearch>> SearchTicketsForLink(Guid userId, int ticketId, string groupList, string searchString);

        Task<string> SearchTicketsForExport(Guid userId, CsvSearch search);

        /// <summary>
        /// Both ids are nullable here, unlike GetActivities and GetActivityWithNoTicketId, which
        /// each take one required id.
        /// </summary>
        Task<IEnumerable<ActivityEntity>> GetActivity(int? ticketId, int? activityId);

        Task<IEnumerable<ActivityEntity>> GetActivities(int ticketId);

        Task<IEnumerable<ActivityEntity>> GetActivitiesByReferenceIds(int ticketId, IEnumerable<Guid> activityIds);

        Task<ActivityEntity> GetActivityWithNoTicketId(int activityId);

        Task<ActivityModel> CreateOrUpdateActivity(Guid userId, int ticketId, ActivityModel activity);

        void DeleteActivity(Guid userId, int activityId);

        /// <summary>
        /// SyncStatus has only Created and Synced, so this method and UpdateTicketDeviceSyncStatus
        /// can only set items to one of those two states.
        /// </summary>
        Task<int> UpdateActivitySyncStatus(IEnumerable<Guid> activityIds, SyncStatus syncStatus);

        Task<bool> AcquireTicketSyncLock(int ticketId);

        Task<int> AssociateDevices(Guid userId, int ticketId, IReadOnlyCollection<string> deviceIds);

        int DisassociateDevice(Guid userId, int ticketId, string deviceId);

        Task<IEnumerable<AssociatedDevice>> GetAssociatedDevices(int ticketId);

        Task<int> UpdateTicketDeviceSyncStatus(int ticketId, IEnumerable<int> deviceIds, SyncStatus syncStatus);

        /// <summary>
        /// skip and take select a page of results, and order is passed as a plain string.
        /// </summary>
        SearchResult<ExtendedTicketModel> SearchTicketsForDevice(string deviceId, string filter, bool wfs, Guid userId, string order, int skip, int take);

        int AddWatcher(Guid userId, WatcherUser watcherUser);

        /// <summary>
        /// The result is keyed by Guid, so callers look up attachments by a Guid rather than an int
        /// id.
        /// </summary>
        Dictionary<Guid, Attachment> GetActivityAttachments(IReadOnlyCollection<ActivityEntity> activities);
    }
}
