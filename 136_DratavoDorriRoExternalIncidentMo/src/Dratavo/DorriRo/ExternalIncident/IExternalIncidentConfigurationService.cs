/*
 * Declares the contract for the external incident integration's configuration. The on/off flag,
 * the sync settings and EnsureFeatureEnabled are synchronous. Server entries are looked up,
 * inserted, updated and deleted asynchronously, keyed by reference id, integration type or
 * workbench id. The calls that change the flag, generate custom credentials or delete a custom
 * instance take the caller's ClaimsIdentity.
 */
using System.Security.Claims;
using Dratavo.DorriRo.ExternalIncident.Model;

namespace Dratavo.DorriRo.ExternalIncident;

public interface IExternalIncidentConfigurationService
{
    void ConfigSetEnabled(bool enabled, ClaimsIdentity identity);

    bool ConfigIsEnabled();

    Task<IEnumerable<ExternalIncidentServer>> GetActiveByType(IntegrationType type);

    Task<ExternalIncidentServer> GetActiveById(Guid serverReferenceId);

    Task InsertSetId(ExternalIncidentServer server);

    Task<bool> UpdateByReferenceId(Guid serverReferenceId, ExternalIncidentServerUpdatable server);

    Task VerifyClientCredentials(IntegrationType serverType, string hostname, string clientId, string clientSecret);

    Task<CustomGenerateCredentialsResponse> GenerateCustomCredentials(CustomGenerateCredentialsRequest serverReferenceId, ClaimsIdentity ci);

    Task<IEnumerable<ExternalIncidentServer>> GetAllActive();

    Task<ExternalIncidentServer> GetActiveByWorkbenchId(Guid workbenchReferenceId);

    Task DeleteCustomInstance(Guid referenceId, ClaimsIdentity identity);

    /// <summary>
    /// Sync settings are read and written synchronously, unlike the server lookups.
    /// </summary>
    ExternalIncidentSyncSettings ConfigGetSyncSettings();

    void ConfigSetSyncSettings(ExternalIncidentSyncSettings syncSettings);

    void EnsureFeatureEnabled();
}
