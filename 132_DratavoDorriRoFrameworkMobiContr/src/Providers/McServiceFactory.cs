/*
 * Builds MobiControl public and private API clients. Each client gets a license-check delegate,
 * and only when a client invokes that delegate does it call the injected ILicenseDataProvider.
 */
using Microsoft.Extensions.Caching.Memory;

using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.MobiControl.Providers
{
    /// <summary>
    /// Factory that instantiate client for MobiControl private and public API.
    /// </summary>
    public class McServiceFactory : IMcServiceFactory
    {
        private readonly ILicenseDataProvider licenseDataProvider;
        private readonly IMemoryCache memoryCache;
        private readonly IMobiControlInfoService infoService;

        public McServiceFactory(
            ILicenseDataProvider licenseDataProvider,
            IMemoryCache memoryCache,
            IMobiControlInfoService infoService)
        {
            this.memoryCache = memoryCache;
            this.licenseDataProvider = licenseDataProvider;
            this.infoService = infoService;
        }

        /// <inheritdoc />
        public IMcPublicService CreateMcPublicService(IRestApiConfig mcApiConfig, int? mcConnectionId, bool skipLicenseCheck = false)
        {
            // A null connection id falls back to 1. For example, null fetches the version of
            // connection 1, but CheckLicense below still receives the original null.
            int id = mcConnectionId ?? 1;
            var version = this.infoService.GetVersion(id);

            // With skipLicenseCheck set, the delegate always returns true and the license provider
            // is never consulted.
            return skipLicenseCheck ?
                new McPublicServiceClient(id, version, mcApiConfig, () => true, this.memoryCache) :
                new McPublicServiceClient(id, version, mcApiConfig, () => CheckLicense(mcConnectionId), this.memoryCache);
        }

        /// <inheritdoc />
        public IMcPrivateService CreateMcPrivateService(IRestApiConfig mcApiConfig, int? mcConnectionId)
        {
            return new McPrivateServiceClient(mcApiConfig, () => CheckLicense(mcConnectionId));
        }

        private bool CheckLicense(int? mcConnectionId)
        {
            // .Result blocks the calling thread until the asynchronous check completes, and any
            // exception arrives wrapped in an AggregateException.
            return this.licenseDataProvider.CheckLicenseAsync(mcConnectionId).Result;
        }
    }
}
