using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.MobiControl
{
    /// <summary>
    /// Supplies tokens, sessions, connections and service clients per MobiControl connection. A
    /// null connection id stands for the default connection.
    /// </summary>
    public interface IMobiControlClientProvider
    {
        int GetDefaultConnectionId();

        /// <summary>
        /// Gets a service token for the connection. The result is null when none could be obtained.
        /// </summary>
        Task<JsonWebTokenResponse?> GetMcServiceToken(int? connectionId);
        Task<McPrivateApiSession> GetMcServiceSessionId(int? connectionId);
        Task<McConnectionModel?> GetMConnection(int? connectionId);
        Task<IEnumerable<McConnectionModel>> GetAllMConnections();

        /// <summary>
        /// Gets a public service associated with the default mobi control connection
        /// </summary>
        Task<IMcPublicService> GetDefaultMcPublicServiceClient();

        /// <summary>
        /// Gets a public service associated with the default mobi control connection
        /// </summary>
        Task<IMcPublicService> GetDefaultMcPublicServiceClientNoLicenseCheck();

        /// <summary>
        /// Returns one public service per connection, each paired with its connection id, without
        /// checking the license.
        /// </summary>
        Task<IEnumerable<(int connectionId, IMcPublicService service)>> GetMcPublicServicesNoLicenseCheckAsync();

        /// <summary>
        /// Gets a public service associated with the mobi control connection with the specified id.
        /// </summary>
        /// <param name="connectionId">
        /// The id of the mobi control connection the service is associated with
        /// </param>
        Task<IMcPublicService> GetMcPublicServiceClient(int? connectionId = null, bool bypassLocalAccessUrl = false);

        /// <summary>
        /// Gets a public service associated with the mobi control connection with the specified id.
        /// </summary>
        /// <param name="connectionId">
        /// The id of the mobi control connection the service is associated with
        /// </param>
        Task<IMcPublicService> GetMcPublicServiceNoLicenseCheck(int? connectionId);

        /// <summary>
        /// Gets public services for each configured mobicontrol connection
        /// </summary>
        Task<IEnumerable<(int connectionId, IMcPublicService client)>> GetAllMcPublicServiceClients();

        /// <summary>
        /// Gets a private service associated with the default mobi control connection
        /// </summary>
        Task<IMcPrivateService> GetDefaultMcPrivateServiceClient();

        /// <summary>
        /// Gets a private service associated with the mobi control connection with the specified id.
        /// </summary>
        /// <param name="connectionId">
        /// The id of the mobi control connection the service is associated with
        /// </param>
        Task<IMcPrivateService> GetMcPrivateServiceClient(int? connectionId);

        /// <summary>
        /// Gets private services for each configured mobicontrol connection
        /// </summary>
        Task<IEnumerable<(int connectionId, IMcPrivateService service)>> GetAllMcPrivateServiceClients();

        /// <summary>
        /// Gets all the available MC servers,
        /// not just the ones that have been connected to via integrate.
        /// </summary>
        Task<IEnumerable<McDeploymentServerAddressModel>> GetAllMcDeploymentServers();
        /// <summary>
        /// Reacts to a message that a connection changed. The message payload is the connection id.
        /// </summary>
        void HandleMcConnectionChange(IMessage<int> message);
    }
}
