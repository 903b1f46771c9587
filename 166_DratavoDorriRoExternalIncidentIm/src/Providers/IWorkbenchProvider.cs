using Dratavo.DorriRo.ExternalIncident.Model;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.Providers
{
    /// <summary>
    /// Defines methods for the Workbench Incident Bridge
    /// </summary>
    internal interface IWorkbenchProvider
    {
        /// <summary>
        /// Creates or gets a ticket update name based on whether it exists or not.
        /// If found: The ID will be from an existing ticket and name from external system.
        /// If not: The ID will be from an external system and the name 'N/A'
        /// </summary>
        /// <param name="userId">The user Id.</param>
        /// <param name="groupId">The ticket group id.</param>
        /// <param name="serverType">The integration type.</param>
        /// <param name="ticketReferenceId">The ticket reference id; could be NULL/empty when creating a new ticket.</param>
        /// <param name="externalId">External Id.</param>
        /// <param name="externalName">External Name or Number.</param>
        Task<Guid> CreateOrGetTicketUpdateName(Guid userId, int groupId, IntegrationType serverType,
                                               Guid? ticketReferenceId,
                                               string externalId, string externalName);

        /// <summary>
        /// Get Ticket update name.
        /// </summary>
        /// <param name="groupId">The ticket group id.</param>
        /// <param name="serverType">The integration type.</param>
        /// <param name="ticketReferenceId">The ticket reference id; could be NULL/empty when creating a new ticket.</param>
        /// <param name="externalId">External Id.</param>
        /// <param name="externalName">External Name or Number.</param>
        Task<Guid> GetTicketUpdateName(int groupId, IntegrationType serverType, Guid? ticketReferenceId,
            string externalId, string externalName);

        /// <summary>
        /// Updates the watermark number.
        /// </summary>
        /// <param name="referenceId">Reference Id of workbench session record.</param>
        /// <param name="externalWatermark">Watermark number.</param>
        Task<WorkbenchSession> UpdateWorkbenchSessionWatermark(Guid referenceId, int externalWatermark);

        /// <summary>
        /// Fetches a session and returns null if not found.
        /// </summary>
        /// <param name="referenceId">Reference Id of the workbench session.</param>
        Task<WorkbenchSession?> GetWorkbenchSession(Guid referenceId);

        /// <summary>
        /// Creates a workbench session.
        /// </summary>
        /// <param name="userId">User id creating the session.</param>
        /// <param name="sessionId">DorriRo Session Id who's creating the session.</param>
        /// <param name="ticketReferenceId">The Session's ticket reference id.</param>
        /// <param name="externalSessionDetails">External session details.</param>
        /// <param name="externalUrl">External URL stored on the workbench session.</param>
        public Task<Guid> CreateWorkbenchSession(Guid userId, Guid sessionId, Guid ticketReferenceId,
                                              ExternalSessionDetails externalSessionDetails, string externalUrl);

        /// <summary>
        /// Gets the watermark number.
        /// </summary>
        /// <param name="ticketReferenceId">Ticket reference id.</param>
        Task<int> GetWatermark(Guid ticketReferenceId);

        /// <summary>
        /// Updates the watermark number and returns the latest watermark.
        /// </summary>
        /// <param name="ticketReferenceId">Ticket reference id.</param>
        Task<int> UpdateWatermark(Guid ticketReferenceId);

        /// <summary>
        /// Sync devices to DorriRo.
        /// </summary>
        /// <param name="userId">User id.</param>
        /// <param name="ticketReferenceId">Ticket Reference Id.</param>
        /// <param name="deviceIds">Device Ids.</param>
        /// <param name="setSync">Updates lastSyncTime, indicating the sync process was just completed</param>
        /// <param name="reconcileMode">What sessions to associate devices to.</param>
        /// <returns>
        /// DeviceReconcileResult containing Ids of recently added devices.
        /// </returns>
        Task<DeviceReconcileResult> SyncDevices(Guid userId, Guid ticketReferenceId, IReadOnlyCollection<string> deviceIds, ReconcileMode reconcileMode, bool setSync = true);

        /// <summary>
        /// Updates last sync time for workbench.
        /// </summary>
        /// <param name="workbenchId">Workbench reference id.</param>
        Task UpdateWorkbenchLastSyncTime(Guid workbenchId);

        /// <summary>
        /// Gets last sync time of workbench. Null if not Found.
        /// </summary>
        /// <param name="workbenchId">Workbench reference id.</param>
        Task<DateTime?> GetWorkbenchLastSyncTime(Guid workbenchId);

        /// <summary>
        /// Gets the group Id of <paramref name="workbenchId"/>
        /// </summary>
        /// <param name="workbenchId">The workbench reference id.</param>
        Task<int?> GetGroupIdByWorkbenchId(Guid workbenchId);

        /// <summary>
        /// Gets the ticket Id of <paramref name="workbenchId"/>
        /// </summary>
        /// <param name="workbenchId">The workbench reference id.</param>
        Task<int?> GetTicketIdByWorkbenchId(Guid workbenchId);
    }
}
