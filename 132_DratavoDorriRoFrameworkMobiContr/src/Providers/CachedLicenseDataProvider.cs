using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Security;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.MobiControl.Providers
{
    /// <summary>
    /// This type implements the <see cref="ILicenseDataProvider"/> interface.
    /// </summary>
    /// <remarks>This type adds a level of caching to the licensing provider.</remarks>
    public class CachedLicenseDataProvider : ILicenseDataProvider
    {
        private readonly IMcConnectionsDataProvider _mcConnectionDataProvider;

        private readonly ICacheStorage _cacheStorage;

        private readonly IRsaKey _asymmetricKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedLicenseDataProvider"/> class.
        /// </summary>
        /// <param name="mcConnectionDataProvider"> An instance of <see cref="IMcConnectionsDataProvider"/> </param>
        /// <param name="cacheStorage"> An instance of <see cref="ICacheStorage"/>. </param>
        /// <param name="asymmetricKey"> An instance of <see cref="IRsaKey"/>.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when any of the arguments is null.
        /// </exception>
        public CachedLicenseDataProvider(IMcConnectionsDataProvider mcConnectionDataProvider, ICacheStorage cacheStorage, IRsaKey asymmetricKey)
        {
            _mcConnectionDataProvider = mcConnectionDataProvider ?? throw new System.ArgumentNullException(nameof(mcConnectionDataProvider));
            _cacheStorage = cacheStorage ?? throw new System.ArgumentNullException(nameof(cacheStorage));
            _asymmetricKey = asymmetricKey ?? throw new System.ArgumentNullException(nameof(asymmetricKey));
        }

        /// <summary>
        /// Gets the license details for how many connections the DorriRo can support asynchronously.
        /// </summary>
        /// <param name="mcConnectionId"> The optional MobiControl connection identifier.</param>
        /// <returns> A task object representing the asynchronous task operation.</returns>
        /// <remarks>
        /// If MobiControl Connection Id is provided, the license details for that given MobiControl connection will be returned.
        /// If MobiControl Connection Id is not provided, the license details for the default MobiControl connection will be returned.
        /// </remarks>
        public async Task<LicenseDetails> GetLicenseDetailsAsync(int? mcConnectionId = null)
        {
            const string licenseCachePrefix = "LicenseDetails-";

            var cachedLicense = await _cacheStorage.GetOrCreateAsync(GetCacheKey(mcConnectionId), key => _mcConnectionDataProvider.GetLicenseAsync(mcConnectionId));

            // The cache holds a shared instance, so callers get a clone and changes they make
            // never reach the cached copy; null from the cache or provider passes through as null.
            var license = cachedLicense?.GetClone();

            // The result is still returned, but the entry is evicted so the next call reads the
            // provider again and sees the end of the transfer rather than a stale transferring
            // state.
            if (license?.ErrorStatus == LicenseDetailErrorStatus.TransferingLicense)
            {
                //We don't want to cache this status.
                _cacheStorage.RemoveObject(GetCacheKey(mcConnectionId));
            }

            return license;


            //Local static function
            static string GetCacheKey(int? mcConnectionId1)
            {
                // A null connection id maps to key suffix 0, so the default connection and an
                // explicit id of 0 share one cache entry, for example "LicenseDetails-0".
                return $"{licenseCachePrefix}{mcConnectionId1 ?? 0}";
            }
        }

        /// <summary>
        /// Updates the license details in MobiControl database asynchronously.
        /// </summary>
        /// <param name="licenseDetails"> An instance of <see cref="LicenseDetails"/>. </param>
        /// <param name="mcConnectionId">The MobiControl connection id for the database to search from.</param>
        /// <returns> A task object representing the asynchronous task operation.</returns>
        /// <remarks>
        /// If MobiControl Connection Id is provided, the license details for that given MobiControl connection will be updated.
        /// If MobiControl Connection Id is not provided, the license details for the default MobiControl connection will be updated.
        /// </remarks>
        public async Task UpdateLicenseDetailsAsync(LicenseDetails licenseDetails, int? mcConnectionId = null)
        {
            // The database is written first; if that call throws, the cache is left untouched
            // rather than holding details the database never saved.
            await _mcConnectionDataProvider.UpdateLicenseAsync(mcConnectionId, licenseDetails);
            // Stores the caller's own instance, so later changes to it by the caller also change
            // the cached entry until it is replaced.
            _cacheStorage.StoreObject(GetCacheKey(mcConnectionId), licenseDetails);

            //Local static function
            static string GetCacheKey(int? mcConnectionId1)
            {
                const string licenseCachePrefix = "LicenseDetails-";
                // Must build the same key as GetLicenseDetailsAsync, or the refreshed entry would
                // be stored where readers never look.
                return $"{licenseCachePrefix}{mcConnectionId1 ?? 0}";
            }
        }

        /// <summary>
        /// Asynchronously check if the license has all the required details.
        /// </summary>
        /// <param name="mcConnectionId">The MobiControl connection id.</param>
        /// <returns>true is the license is ready, otherwise false</returns>
        public async Task<bool> CheckLicenseAsync(int? mcConnectionId = null)
        {
            // A specific connection is usable only if the default connection's license allows it,
            // so the default license is checked first.
            if (mcConnectionId is not null) 
            {
                // The default license must be present, valid and correctly signed; otherwise every
                // connection is refused.
                var defaultLicenseDetails = await GetLicenseDetailsAsync();
                
                //Case 1: Default connection license is invalid, no connection should be used.
                if (defaultLicenseDetails == null || defaultLicenseDetails.Status != LicenseStatus.Valid || !defaultLicenseDetails.Verify(_asymmetricKey))
                    return false;
                
                //Case 2: Default connection license is a federal license, all connections should be used.
                if (defaultLicenseDetails.LicenseType == LicenseType.FederalKey)
                    return true;

            }

            // Reached for the default connection itself, or for a specific connection when the
            // default license is not a federal one; that connection's own license must then pass
            // the same checks.
            var licenseDetails = await GetLicenseDetailsAsync(mcConnectionId);
            return licenseDetails is not null && licenseDetails.Status == LicenseStatus.Valid && licenseDetails.Verify(_asymmetricKey);
        }
    }
}
