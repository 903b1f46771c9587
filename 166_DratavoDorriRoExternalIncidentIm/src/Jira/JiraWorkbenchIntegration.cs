/*
 * Jira adapter for the integration contract: Type reports Jira so callers can select it by
 * integration type, and every other member throws NotSupportedException. Because none of these
 * methods is marked async, the exception is thrown at the moment of the call rather than stored in
 * a returned Task, so callers must pick a different integration or guard the call before awaiting.
 */
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Ticket.Model;
using System.Net.Http;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.Jira
{
    /// <summary>
    /// Jira integration for DorriRo Incident Bridge.
    /// </summary>
    public class JiraWorkbenchIntegration : IWorkbenchIntegration
    {
        /// <inheritdoc />
        public IntegrationType Type => IntegrationType.Jira;

        /// <inheritdoc />
        public Task<int> GetIncidentWatermark(ExternalIncidentServer externalServer, string externalIncidentId)
        {
            // No watermark is looked up, so the -1 "not found" result of the contract is never
            // returned here.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<BulkSyncResult> PushActivitiesAsync(ExternalIncidentServer server, string externalIncidentId,
            ActivityEntity[] activities, bool syncFiles, Dictionary<string, bool> individualSyncOptions,
            string externalSessionId)
        {
            // The activities, sync flags and per-file options are never read, and no
            // BulkSyncResult is built.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task PushActivityDeletionAsync(ExternalIncidentServer server, string externalIncidentId,
            ActivityEntity activity, string externalSessionId)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<IReadOnlyList<ExternalActivityRecord>> GetRemoteActivitiesAsync(ExternalIncidentServer server, string externalIncidentId)
        {
            // No remote activity list is returned, not even an empty one.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<IReadOnlyList<ExternalDeviceRecord>> GetIncidentDevicesAsync(ExternalIncidentServer server, string externalIncidentId)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<BulkSyncResult> PushDevicesAsync(ExternalIncidentServer server, string externalIncidentId,
            DeviceModel[] devices, string externalSessionId)
        {
            // The device array is ignored; nothing is pushed or counted.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task PushDeviceDisassociationAsync(ExternalIncidentServer server, string externalIncidentId,
            AssociatedDevice device, string externalSessionId)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<ExternalSessionDetails> FetchExternalSession(ExternalIncidentServer server, string externalSessionId)
        {
            // Returns neither null nor details; callers expecting a nullable "not found" get an
            // exception instead.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<IReadOnlyCollection<string>> GetAssociatedDeviceIds(ExternalIncidentServer server, string externalIncidentId)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<string> GetMinimalSupportedXs(ExternalIncidentServer server)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public string BuildExternalUrl(string externalHostname, string externalTicketId)
        {
            // No URL is built, so hostname and ticket id are not checked.
            throw new NotSupportedException();
        }
    }
}
