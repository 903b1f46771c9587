using Dratavo.DorriRo.ExternalIncident.Model;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.Providers
{
    /// <summary>
    /// Defines methods for the connections available for the DorriRo Workbench Incident Bridge.
    /// </summary>
    internal interface IAuthorizationServersProvider
    {
        /// <summary>
        /// Inserts a new authorization server.
        /// </summary>
        Task<int> Insert(ExternalIncidentServer server);

        /// <summary>
        /// Updates an existing authorization server.
        /// </summary>
        Task<ExternalIncidentServer> UpdateByReferenceId(Guid referenceId, ExternalIncidentServerUpdatable server);

        /// <summary>
        /// Returns the records associated to the provided type
        /// </summary>
        Task<IReadOnlyCollection<ExternalIncidentServer>> GetByType(IntegrationType type);

        /// <summary>
        /// Gets the Authorization Server associated to the given ticket reference id.
        /// </summary>
        public Task<ExternalIncidentServer> GetAuthorizationServerByTicketReferenceId(Guid ticketReferenceId);

        /// <summary>
        /// Gets the Authorization Server associated to the provided reference id
        /// </summary>
        Task<ExternalIncidentServer> GetByReferenceId(Guid referenceId);

        /// <summary>
        /// Retrieves a record by Id
        /// </summary>
        Task<ExternalIncidentServer?> GetById(int id);

        /// <summary>
        /// Sets the Custom Api Client ID
        /// </summary>
        Task SetCustomApiClientId(Guid referenceId, string customApiClientId, Guid updateUserId);

        /// <summary>
        /// Gets all servers
        /// </summary>
        Task<IReadOnlyCollection<ExternalIncidentServer>> GetAll();
    }
}
