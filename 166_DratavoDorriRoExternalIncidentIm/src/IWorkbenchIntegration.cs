using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.ExternalIncident.Implementation;

/// <summary>
/// Defines the interface for an DorriRo Incident Bridge Integration
/// </summary>
public interface IWorkbenchIntegration
{
    /// <summary>
    /// Returns the Type of this Workbench Integration
    /// </summary>
    IntegrationType Type { get; }

    /// <summary>
    /// Returns the watermark of an external incident. -1 if not found.
    /// </summary>
    /// <param name="externalServer">External server record where the incident originates from.</param>
    /// <param name="externalIncidentId">The incident id; could be the same as Name property.</param>
    Task<int> GetIncidentWatermark(ExternalIncidentServer externalServer, string externalIncidentId);

    /// <summary>
    /// Fetches a session.
    /// </summary>
    /// <param name="server">Server record.</param>
    /// <param name="externalSessionId">External Session Id.</param>
    Task<ExternalSessionDetails?> FetchExternalSession(ExternalIncidentServer server, string externalSessionId);

    /// <summary>
    /// Gets the ids of the devices associated to the external incident
    /// </summary>
    /// <param name="server">Server record.</param>
    /// <param name="externalIncidentId">The incident id; could be the same as Name property.</param>
    /// <returns>Collection of associated device ids</returns>
    Task<IReadOnlyCollection<string>> GetAssociatedDeviceIds(ExternalIncidentServer server, string externalIncidentId);
    /// <summary>
    /// Fetches the minimal supported dorriro version.
    /// </summary>
    /// <param name="server">Server record.</param>
    Task<string?> GetMinimalSupportedXs(ExternalIncidentServer server);

    /// <summary>
    /// Builds an external ticket URL.
    /// </summary>
    /// <param name="externalHostname">External Hostname</param>
    /// <param name="externalTicketId">External Ticket Id</param>
    string BuildExternalUrl(string externalHostname, string externalTicketId);

    /// <summary>
    /// Push Activities to external system as external activities
    /// </summary>
    /// <param name="server">Server instance</param>
    /// <param name="externalIncidentId">External Incident Id</param>
    /// <param name="activities">Activities to push</param>
    /// <param name="syncFiles">True if sync activities</param>
    /// <param name="individualSyncOptions">Key-value pairs, key: file name, value: should sync</param>
    /// <param name="externalSessionId">External session id.</param>
    Task<BulkSyncResult> PushActivitiesAsync(
        ExternalIncidentServer server,
        string externalIncidentId,
        ActivityEntity[] activities,
        bool syncFiles,
        Dictionary<string, bool> individualSyncOptions,
        string externalSessionId);

    /// <summary>
    /// Pushes devices to external system as external device.
    /// </summary>
    /// <param name="server">Server instance</param>
    /// <param name="externalIncidentId">External Incident Id</param>
    /// <param name="devices">Devices to push</param>
    /// <param name="externalSessionId">External session id.</param>
    Task<BulkSyncResult> PushDevicesAsync(
        ExternalIncidentServer server,
        string externalIncidentId,
        DeviceModel[] devices,
        string externalSessionId);

    /// <summary>
    /// Push an activity to be deleted from remote.
    /// </summary>
    /// <param name="server">Server instance.</param>
    /// <param name="externalIncidentId">External incident id.</param>
    /// <param name="activity">Activity record to be deleted.</param>
    /// <param name="externalSessionId">External session id.</param>
    Task PushActivityDeletionAsync(ExternalIncidentServer server,
        string externalIncidentId, ActivityEntity activity, string externalSessionId);

    /// <summary>
    /// Get external activities of the incident.
    /// </summary>
    /// <param name="server">Server instance.</param>
    /// <param name="externalIncidentId">External incident id.</param>
    Task<IReadOnlyList<ExternalActivityRecord>> GetRemoteActivitiesAsync(ExternalIncidentServer server, string externalIncidentId);

    /// <summary>
    /// Gets the external devices of the incident.
    /// </summary>
    /// <param name="server">Server instance.</param>
    /// <param name="externalIncidentId">The external incident reference Id.</param>
    /// <returns>The external device records of the incident.</returns>
    Task<IReadOnlyList<ExternalDeviceRecord>> GetIncidentDevicesAsync(ExternalIncidentServer server, string externalIncidentId);

    /// <summary>
    /// Disassociate devices from the incident.
    /// </summary>
    /// <param name="server">Server instance.</param>
    /// <param name="externalIncidentId">The external incident reference Id.</param>
    /// <param name="device">The disassociated device.</param>
    /// <param name="externalSessionId">The external session reference Id.</param>
    Task PushDeviceDisassociationAsync(ExternalIncidentServer server,
        string externalIncidentId, AssociatedDevice device, string externalSessionId);
}
