namespace Dratavo.DorriRo.ExternalIncident.Implementation;

/// <summary>
/// A rule of the external incident integration that a request broke; the message says which.
/// </summary>
public class ExternalIncidentBusinessLogicException : Exception
{
    public ExternalIncidentBusinessLogicException(string message)
        : base(message)
    {
    }

    public static ExternalIncidentBusinessLogicException DuplicateActiveUrl(string url) =>
        new($"An active external incident server already uses {url}.");

    public static ExternalIncidentBusinessLogicException ExternalIncidentIntegrationIsDisabled() =>
        new("The external incident integration is disabled.");

    public static ExternalIncidentBusinessLogicException ExternalServerNotFound() =>
        new("The external incident server was not found.");

    public static ExternalIncidentBusinessLogicException ExternalSessionExpired(string externalSessionId, DateTime requestTime, DateTime now) =>
        new($"External session {externalSessionId} requested at {requestTime:O} has expired ({now:O}).");

    public static ExternalIncidentBusinessLogicException ExternalSessionReused(string externalSessionId) =>
        new($"External session {externalSessionId} has already been used.");

    public static ExternalIncidentBusinessLogicException InvalidCredentials(string hostname) =>
        new($"The credentials for {hostname} were refused.");

    public static ExternalIncidentBusinessLogicException ItemNotAssociated(Guid workbenchReferenceId, string itemIds) =>
        new($"Items {itemIds} are not associated with workbench {workbenchReferenceId}.");

    public static ExternalIncidentBusinessLogicException NoSuchObject(string id, string name, string objectType) =>
        new($"{objectType} {name} ({id}) was not found.");

    public static ExternalIncidentBusinessLogicException OutdatedWatermark(int watermark) =>
        new($"Watermark {watermark} is outdated.");

    public static ExternalIncidentBusinessLogicException SyncDisabled() =>
        new("Syncing with the external system is disabled.");

    public static ExternalIncidentBusinessLogicException TicketIsLocked(string ticketTitle) =>
        new($"Ticket {ticketTitle} is locked.");

    public static ExternalIncidentBusinessLogicException UnsupportedAppVersion(string actualVersion, string minimumSupportedVersion) =>
        new($"Version {actualVersion} is older than the lowest supported version {minimumSupportedVersion}.");
}
