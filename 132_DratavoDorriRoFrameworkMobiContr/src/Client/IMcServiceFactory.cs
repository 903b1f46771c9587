using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.MobiControl.Client
{
    /// <summary>
    /// Represents a service implementation for generating a <see cref="IMcService"/> instance.
    /// </summary>
    public interface IMcServiceFactory
    {
        /// <summary>
        /// Creates an instance of <see cref="IMcPublicService"/>.
        /// </summary>
        /// <param name="mcApiConfig">The configuration for McApiService.</param>
        /// <param name="mcConnectionId">Mc connection id</param>
        /// <param name="skipLicenseCheck">Whether to skip the license check during service creation.
        /// When true, the connection is established without validating the Mc license first, 
        /// which avoids an additional service call.
        /// When false, Mc license verification is performed before the connection is established.</param>
        /// <returns>An instance of <see cref="IMcPublicService"/> with specified configuration.</returns>
        IMcPublicService CreateMcPublicService(IRestApiConfig mcApiConfig, int? mcConnectionId, bool skipLicenseCheck = false);

        /// <summary>
        /// Creates an instance of <see cref="IMcPrivateService"/>.
        /// </summary>
        /// <param name="mcApiConfig">The configuration for McApiService.</param>
        /// <param name="mcConnectionId">Mc connection id</param>
        /// <returns>An instance of <see cref="IMcPrivateService"/> usefull for agent configuration.</returns>
        IMcPrivateService CreateMcPrivateService(IRestApiConfig mcApiConfig, int? mcConnectionId);
    }
}
