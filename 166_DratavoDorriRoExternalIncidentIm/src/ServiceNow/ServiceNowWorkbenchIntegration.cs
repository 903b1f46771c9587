/*
 * Adapts the ServiceNow service to the workbench integration contract and keeps only the injected
 * service as state. Read methods fetch records and map them into workbench models.
 * FetchExternalSession loads the session record first, then uses its incident sys id to get the
 * watermark and the devices. Push and delete methods hand their arguments straight to the service
 * and return its task without awaiting it.
 */
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.ExternalIncident.Model.Integrations;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Ticket.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow
{
    /// <summary>
    /// integration with ServiceNow ITSM product, retrieves session and ticket metadata and pushes activities and devices.
    /// </summary>
    internal class ServiceNowWorkbenchIntegration : IWorkbenchIntegration
    {
        /// <summary>
        /// The single collaborator for every ServiceNow call, set once in the constructor.
        /// </summary>
        private readonly IServiceNowService serviceNowService;

        /// <inheritdoc />
        public IntegrationType Type => IntegrationType.ServiceNow;

        /// <summary>
        /// constructor of ServiceNow Integration.
        /// </summary>
        /// <param name="serviceNowService">the service to communicate with ServiceNow</param>
        public ServiceNowWorkbenchIntegration(IServiceNowService serviceNowService)
        {
            this.serviceNowService = serviceNowService;
        }


        public async Task<int> GetIncidentWatermark(ExternalIncidentServer externalServer, string externalIncidentId)
        {
            // Wraps the service call in its own async method so FetchExternalSession can reuse it.
            return await serviceNowService.GetIncidentWatermark(externalServer, externalIncidentId);
        }

        /// <inheritdoc/>
        public async Task<ExternalSessionDetails> FetchExternalSession(ExternalIncidentServer server, string externalSessionId)
        {
            // Only the URL authority (host and port if present) and the client credentials are
            // passed here, unlike the other calls, which take the whole server object.
            var session = await serviceNowService.GetSessionRecord(server.Url.Authority, server.ClientId, server.ClientSecret, externalSessionId);

            // The session record must be loaded first, because the watermark and device lookups
            // below both key on its incident sys id; the two are awaited one after the other.
            var externalWatermark = await GetIncidentWatermark(server, session.IncidentDetails.ExternalSysId);
            var devices = await GetAssociatedDeviceIds(server, session.IncidentDetails.ExternalSysId);

            // Copies session fields into the result, mapping the ServiceNow action through
            // ToWorkbenchActionType; the external ticket id and the watermark both come from the
            // same incident.
            return new ExternalSessionDetails
            {
                ExternalSessionId = externalSessionId,
                ExternalWatermark = externalWatermark,
                ExternalUserId = session.UserDetails.ExternalSysId,
                ExternalTicketId = session.IncidentDetails.ExternalSysId,
                UserAccessLevel = session.UserAccessLevel,
                Action = session.Action.ToWorkbenchActionType(),
                ActionParameter =session.ActionParameter,
                AssociatedDevices = devices,
                ExternalTicketName = session.IncidentName,
                RequestTime = session.RequestTime
            };
        }

        /// <inheritdoc/>
        public async Task<IReadOnlyCollection<string>> GetAssociatedDeviceIds(ExternalIncidentServer server, string externalIncidentId)
        {
            var devices = await serviceNowService.GetDevices(server, externalIncidentId);

            // Keeps only each device's id, in the order the service returned them, so the count is
            // unchanged.
            return devices.Select(ci => ci.DeviceId).ToArray();
        }

        /// <inheritdoc/>
        public async Task<string?> GetMinimalSupportedXs(ExternalIncidentServer server)
        {
            var appInfo = await serviceNowService.GetAppInformation(server.Url.Authority, server.ClientId, server.ClientSecret);

            // Returns whatever SupportedXs the app information carries, which may be null.
            return appInfo.SupportedXs;
        }

        /// <inheritdoc/>
        public string? BuildExternalUrl(string externalHostname, string externalTicketId)
        {
            return $"https://{externalHostname}/nav_to.do?uri=incident.do?sysparm_query=sys_id={externalTicketId}";
        }

        /// <inheritdoc/>
        public Task<BulkSyncResult> PushActivitiesAsync(ExternalIncidentServer server, string externalIncidentId, ActivityEntity[] activities, bool syncFiles, Dictionary<string, bool> individualSyncOptions, string externalSessionId)
        {
            // Returns the service task directly, so errors surface when the caller awaits it.
            return serviceNowService.PushActivityCreation(server, externalIncidentId, activities, syncFiles, individualSyncOptions, externalSessionId);
        }

        /// <inheritdoc/>
        public Task<BulkSyncResult> PushDevicesAsync(ExternalIncidentServer server, string externalIncidentId, DeviceModel[] devices, string externalSessionId)
        {
            // Devices and their incident mappings are pushed together in one service call.
            return serviceNowService.PushDevicesAndMappings(server, externalIncidentId, devices, externalSessionId);
        }

        /// <inheritdoc/>
        public Task PushActivityDeletionAsync(ExternalIncidentServer server, string externalIncidentId, ActivityEntity activity, string externalSessionId)
        {
            return serviceNowService.PushActivityDeletion(server, externalIncidentId, activity, externalSessionId);
        }

        /// <inheritdoc/>
        public Task PushDeviceDisassociationAsync(ExternalIncidentServer server, string externalIncidentId, AssociatedDevice device, string externalSessionId)
        {
            return serviceNowService.PushDeviceDisassociation(server, externalIncidentId, device, externalSessionId);
        }

        /// <inheritdoc/>
        public async Task<IReadOnlyList<ExternalDeviceRecord>> GetIncidentDevicesAsync(ExternalIncidentServer server, string externalIncidentId)
        {
            // Uses the same device lookup as GetAssociatedDeviceIds but keeps the full device
            // details.
            var devices = await serviceNowService.GetDevices(server, externalIncidentId);

            // Maps each device one to one, taking the MAC address from MacAddressObject.
            return devices.Select(d => new ExternalDeviceRecord
            {
                ExternalDeviceId = d.DeviceId,
                DeviceGroupPath = d.DeviceGroupPath,
                Name = d.Name,
                OsVersion = d.OsVersion,
                SerialNumber = d.SerialNumber,
                MacAddress = d.MacAddressObject
            }).ToList();
        }

        /// <inheritdoc/>
        public async Task<IReadOnlyList<ExternalActivityRecord>> GetRemoteActivitiesAsync(ExternalIncidentServer server, string externalIncidentId)
        {
            var records = await serviceNowService.GetActivitiesAndAttachments(server, externalIncidentId);

            // Keeps the records in service order and maps each activity row to one result.
            return records.Select(r =>
            {
                // Any one non-empty attachment field counts as an attachment; a row with only a
                // size of "2048" still yields HasAttachment true, with a null id, file name and
                // content type.
                var hasAttachment = !string.IsNullOrEmpty(r.AttachmentSysId) || !string.IsNullOrEmpty(r.AttachmentFileName) || !string.IsNullOrEmpty(r.AttachmentSize) || !string.IsNullOrEmpty(r.AttachmentType);

                // SizeBytes becomes 0 when the size is missing or not a whole number, so "2048"
                // gives 2048 but "" or "12kb" gives 0.
                return new ExternalActivityRecord
                {
                    CorrelationId = r.ActCorrelationId,
                    ExternalSysId = r.ActSysId,
                    Description = r.Description,
                    HasAttachment = hasAttachment,
                    Attachment = hasAttachment
                        ? new ExternalAttachmentMetadata
                        {
                            ExternalAttachmentId = r.AttachmentSysId,
                            FileName = r.AttachmentFileName,
                            SizeBytes = long.TryParse(r.AttachmentSize, out long size) ? size : default,
                            ContentType = r.AttachmentType
                        }
                        : null
                };
            }).ToList();
        }
    }
}
