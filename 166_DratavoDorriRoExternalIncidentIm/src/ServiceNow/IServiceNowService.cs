using Dratavo.DorriRo.ExternalIncident.Implementation.Providers;
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Ticket.Model;
using System.Security.Claims;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow
{
    /// <summary>
    /// The connector class to ServiceNow.
    /// </summary>
    internal interface IServiceNowService
    {
        /// <summary>
        /// Gets the CIs associated to the SN ticket.
        /// </summary>
        /// <param name="externalServer">External server record where the incident originates from.</param>
        /// <param name="externalIncidentId">The incident id; could be the same as Name property.</param>
        Task<IReadOnlyCollection<IncidentCiHardwareRecord>> GetIncidentCis(
            ExternalIncidentServer externalServer, string externalIncidentId);

        /// <summary>
        /// Returns the watermark of an external incident. -1 if not found.
        /// </summary>
        /// <param name="externalServer">External server record where the incident originates from.</param>
        /// <param name="externalIncidentId">The incident id; could be the same as Name property.</param>
        Task<int> GetIncidentWatermark(
            ExternalIncidentServer externalServer, string externalIncidentId);

        /// <summary>
        /// Pushes the <paramref name="devices"/> and their mappings to the ticket pointed by <paramref name="externalIncidentId"/>.
        /// </summary>
        /// <param name="externalServer">The external server record</param>
        /// <param name="externalIncidentId">The external incident Id.</param>
        /// <param name="devices">The external devices</param>
        /// <param name="externalSessionId">The external session reference Id.</param>
        Task<BulkSyncResult> PushDevicesAndMappings(ExternalIncidentServer externalServer,
            string externalIncidentId, IReadOnlyCollection<DeviceModel> devices, string externalSessionId);

        /// <summary>
        /// Pushes the disassociation of a device from the incident to ServiceNow.
        /// </summary>
        /// <param name="externalServer">The external server record</param>
        /// <param name="externalIncidentId">The external incident Id.</param>
        /// <param name="devices">The disassociated device.</param>
        /// <param name="externalSessionId">The external session reference Id.</param>
        Task PushDeviceDisassociation(ExternalIncidentServer externalServer,
            string externalIncidentId, AssociatedDevice devices, string externalSessionId);

        /// <summary>
        /// Get session record
        /// </summary>
        /// <param name="snHostname">The ServiceNow Hostname.</param>
        /// <param name="clientId">The Client ID.</param>
        /// <param name="clientSecret">The Client Secret.</param>
        /// <param name="sessionId">The session id stored in the record</param>
        Task<SessionRecord?> GetSessionRecord(string snHostname, string clientId, string clientSecret, string sessionId);

        /// <summary>
        /// Verifies the <paramref name="clientId"/> and secret
        /// </summary>
        /// <param name="snHostname">The ServiceNow Hostname.</param>
        /// <param name="clientId">The Client Id</param>
        /// <param name="clientSecret">The Client Secret</param>
        /// <exception cref="UnauthorizedAccessException">Throws if a client credentials are incorrect.</exception>
        Task VerifyClientCredentials(string snHostname, string clientId, string clientSecret);

        /// <summary>
        /// Get DorriRo Application information from ServiceNow.
        /// </summary>
        /// <param name="snHostname">The ServiceNow Hostname.</param>
        /// <param name="clientId">The Client Id.</param>
        /// <param name="clientSecret">The Client Secret.</param>
        Task<DorriRoAppVersionResponse?> GetAppInformation(string snHostname, string clientId, string clientSecret);

        /// <summary>
        /// Gets devices records of the incident
        /// </summary>
        /// <param name="externalServer">External server record where the incident originates from.</param>
        /// <param name="externalIncidentId">The incident id; could be the same as Name property.</param>
        Task<IReadOnlyCollection<DeviceDetailsRecord>> GetDevices(ExternalIncidentServer externalServer,
            string externalIncidentId);

        /// <summary>
        /// Upserts activity records of a record according to the difference of <paramref name="activities"/> and activity information on ServiceNow.
        /// </summary>
        /// <param name="externalServer">External server record where the incident originates from.</param>
        /// <param name="externalIncidentId">The incident id; could be the same as Name property.</param>
        /// <param name="activities">The activities associated to the incident that are not yet present on ServiceNow.</param>
        /// <param name="syncFiles">Whether to upload files associated with the activities or not.</param>
        /// <param name="individualSyncOptions">Key: ActivityEntity.FileName, Value: Should upload file or not if not uploaded before. Inclusive with <paramref name="syncFiles"/> </param>
        /// <param name="externalSessionId">External session id.</param>
        Task<BulkSyncResult> PushActivityCreation(
            ExternalIncidentServer externalServer, string externalIncidentId,
            IReadOnlyCollection<ActivityEntity> activities, bool syncFiles, Dictionary<string, bool> individualSyncOptions,
            string externalSessionId);

        /// <summary>
        /// Pushes delete record of an activity to ServiceNow.
        /// </summary>
        /// <param name="externalServer">External server record where the incident originates from.</param>
        /// <param name="externalIncidentId">The incident id; could be the same as Name property.</param>
        /// <param name="activity">The activity to be deleted.</param>
        /// <param name="externalSessionId">External session id.</param>
        Task PushActivityDeletion(
            ExternalIncidentServer externalServer, string externalIncidentId,
            ActivityEntity activity, string externalSessionId);

        /// <summary>
        /// Pushes the attachments to ServiceNow.
        /// </summary>
        /// <param name="externalServer">External server record where the incident originates from.</param>
        /// <param name="attachments">Attachments to upload.</param>
        Task<BulkSyncResult> PushAttachments(
            ExternalIncidentServer externalServer, IReadOnlyCollection<AttachmentActivityUpload> attachments);

        /// <summary>
        /// Gets activities and attachments of the incident.
        /// </summary>
        /// <param name="externalServer">External server record where the incident originates from.</param>
        /// <param name="externalIncidentId">The incident id; could be the same as Name property.</param>
        Task<IReadOnlyCollection<ActivityQueryRecord>> GetActivitiesAndAttachments(ExternalIncidentServer externalServer, string externalIncidentId);
    }
}
