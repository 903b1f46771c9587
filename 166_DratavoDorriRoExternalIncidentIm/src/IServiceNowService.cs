/*
 * Higher-level operations keyed by an ExternalIncidentServer and an external incident id. They
 * read incident CIs, watermarks, devices and activities, and push device, activity and attachment
 * changes. The session, credential-check and app-information calls instead take a ServiceNow host
 * name with a client id and secret. Push methods that take a collection return a BulkSyncResult;
 * those for a single device association or activity return only a Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Service.Contracts.Device;
using Dratavo.DorriRo.ExternalIncident.Implementation.Models;
using Dratavo.DorriRo.ExternalIncident.Model;

namespace Dratavo.DorriRo.ExternalIncident.Implementation
{
    internal interface IServiceNowService
    {
        Task<IReadOnlyCollection<IncidentCiHardwareRecord>> GetIncidentCis(ExternalIncidentServer externalServer, string externalIncidentId);

        Task<int> GetIncidentWatermark(ExternalIncidentServer externalServer, string externalIncidentId);

        Task<BulkSyncResult> PushDevicesAndMappings(ExternalIncidentServer externalServer, string externalIncidentId, IReadOnlyCollection<DeviceModel> devices, string externalSessionId);

        Task PushDeviceDisassociation(ExternalIncidentServer externalServer, string externalIncidentId, global::DorriRo.Service.Ticket.Model.AssociatedDevice devices, string externalSessionId);

        Task<SessionRecord> GetSessionRecord(string snHostname, string clientId, string clientSecret, string sessionId);

        Task VerifyClientCredentials(string snHostname, string clientId, string clientSecret);

        Task<DorriRoAppVersionResponse> GetAppInformation(string snHostname, string clientId, string clientSecret);

        Task<IReadOnlyCollection<DeviceDetailsRecord>> GetDevices(ExternalIncidentServer externalServer, string externalIncidentId);

        /// <summary>
        /// syncFiles and the per-option dictionary are passed together. The dictionary maps option
        /// names to on/off flags.
        /// </summary>
        Task<BulkSyncResult> PushActivityCreation(ExternalIncidentServer externalServer, string externalIncidentId, IReadOnlyCollection<global::DorriRo.Service.Ticket.Model.ActivityEntity> activities, bool syncFiles, Dictionary<string, bool> individualSyncOptions, string externalSessionId);

        Task PushActivityDeletion(ExternalIncidentServer externalServer, string externalIncidentId, global::DorriRo.Service.Ticket.Model.ActivityEntity activity, string externalSessionId);

        /// <summary>
        /// Unlike the other push methods, this takes no incident id, only the server and the
        /// uploads.
        /// </summary>
        Task<BulkSyncResult> PushAttachments(ExternalIncidentServer externalServer, IReadOnlyCollection<AttachmentActivityUpload> attachments);

        Task<IReadOnlyCollection<ActivityQueryRecord>> GetActivitiesAndAttachments(ExternalIncidentServer externalServer, string externalIncidentId);
    }
}
