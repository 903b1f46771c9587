/*
 * Supplies license info through a cache. GetLicenseInfo returns the cached McLicenseInfo unless a
 * refresh is forced. Otherwise it loads the raw data from IMcLicenseDataProvider, nests the
 * installation id and registration code inside a new McLicenseInfo, and stores that under one
 * fixed key.
 */
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class McLicenseProvider : IMcLicenseProvider
    {
        /// <summary>
        /// nameof yields "McLicenseInfo", which is the only cache key this class reads, removes or
        /// stores.
        /// </summary>
        private const string CacheObjectId = nameof(McLicenseInfo);

        private static readonly ILog Log = LogManager.GetLogger(typeof(McLicenseProvider));

        private readonly IMcLicenseDataProvider _mcLicenseDataProvider;
        private readonly ICacheStorage _cacheStorage;

        public McLicenseProvider(IMcLicenseDataProvider mcLicenseDataProvider, ICacheStorage cacheStorage)
        {
            _mcLicenseDataProvider = mcLicenseDataProvider ?? throw new System.ArgumentNullException(nameof(mcLicenseDataProvider));
            _cacheStorage = cacheStorage ?? throw new System.ArgumentNullException(nameof(cacheStorage));
        }

        /// <summary>
        /// With forceRefresh, the entry is removed before loading, so a failing load leaves no
        /// cached value. Without it, an entry that is missing or is not a McLicenseInfo causes a
        /// fresh load.
        /// </summary>
        public async Task<McLicenseInfo> GetLicenseInfo(bool forceRefresh)
        {
            McLicenseInfo licenseInfo = null;
            if (forceRefresh)
            {
                _cacheStorage.RemoveObject(CacheObjectId);
            }
            else
            {
                licenseInfo = _cacheStorage.GetObject(CacheObjectId) as McLicenseInfo;
                if (licenseInfo != null)
                {
                    return licenseInfo;
                }
            }

            McLicenseData mcLicenseData = await _mcLicenseDataProvider.GetMcLicenseAsync();

            licenseInfo = new McLicenseInfo
            {
                ActivationState = new McLicenseActivationState
                {
                    LicensingState = new McLicensingState
                    {
                        LicenseAttributes = new McLicenseAttributes
                        {
                            InstallationId = mcLicenseData.McGuid,
                            RegistrationCode = mcLicenseData.McRegCode
                        }
                    }
                }
            };

            McLicenseAttributes attributes = licenseInfo.ActivationState.LicensingState.LicenseAttributes;
            Log.Debug("Got and decrypted MobiControl license info: " + attributes.InstallationId);
            // Stored after every load, with no expiry argument given here.
            _cacheStorage.StoreObject(CacheObjectId, licenseInfo);

            return licenseInfo;
        }
    }
}
