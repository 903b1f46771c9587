/*
 * Stores and reads per-user credential lookups in an EasyCaching provider, under keys built from a
 * shared prefix, the provider type and the user name. Successful lookups are kept for an hour and
 * failed ones for a minute, so a missing or misconfigured provider is retried soon while valid
 * users skip the repository. ResetAuthorizationCache scans every key with the prefix and evicts
 * the entries that belong to the given provider ids.
 */
using EasyCaching.Core;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;

internal static class AuthorizationCachingExtensions
{
    internal static readonly TimeSpan SuccessCacheTimeOut = TimeSpan.FromHours(1);

    internal static readonly TimeSpan FailedCacheTimeOut = TimeSpan.FromMinutes(1);

    internal const string AuthorizationCacheKeyPrefix = "Authorization_";

    /// <summary>
    /// For provider type X and user name "user1" this yields "Authorization_X_user1"; the prefix
    /// must stay in front because the reset scans by it.
    /// </summary>
    internal static string GetAuthorizationCacheKey(DataProviderType providerType, string value) =>
           $"{AuthorizationCacheKeyPrefix}{providerType}_{value}";

    internal static async Task<AuthorizationCacheCredentials?> GetFromCache(
        this IEasyCachingProvider cache,
        DataProviderType providerType,
        string userName)
    {
        var cacheKey = GetAuthorizationCacheKey(providerType, userName);
        var cacheValue = await cache.GetAsync<AuthorizationCacheCredentials>(cacheKey);
        // Returns null only on a miss, so a cached failure comes back as an entry with an empty
        // dictionary, not as null.
        return cacheValue.HasValue ? cacheValue.Value : null;
    }

    internal static async Task<AuthorizationCacheCredentials> AddFailToCache(
        this IEasyCachingProvider cache,
        Guid? dataProviderId,
        DataProviderType providerType,
        string userName)
    {
        var cacheKey = GetAuthorizationCacheKey(providerType, userName);
        // With a null id the entry gets Guid.Empty, so a reset by real provider ids never matches
        // it and it lives until the one-minute timeout.
        var cacheValue = AuthorizationCacheCredentials.Empty(dataProviderId);
        await cache.SetAsync(cacheKey, cacheValue, FailedCacheTimeOut);
        return cacheValue;
    }

    internal static async Task<AuthorizationCacheCredentials> AddSuccessToCache(
        this IEasyCachingProvider cache,
        Dictionary<CredentialType, DataProviderCredential> credentials,
        Guid dataProviderId,
        DataProviderType providerType,
        string userName)
    {
        var cacheKey = GetAuthorizationCacheKey(providerType, userName);
        var cacheValue = new AuthorizationCacheCredentials(credentials, dataProviderId);
        await cache.SetAsync(cacheKey, cacheValue, SuccessCacheTimeOut);
        return cacheValue;
    }

    internal static async Task ResetAuthorizationCache(this IEasyCachingProvider cache, Guid[] dataProviderIds, ILogger logger, CancellationToken cancellationToken)
    {
        var recordsToCheck = await cache.GetByPrefixAsync<AuthorizationCacheCredentials>(AuthorizationCacheKeyPrefix, cancellationToken);

        var keysToRemove = recordsToCheck
           .Where(pair => pair.Value.HasValue && dataProviderIds.Contains(pair.Value.Value.ProviderId))
           .Select(pair => pair.Key)
           .ToList();

        if (keysToRemove.Count == 0)
        {
            logger.LogDebug("No Authorization cache keys to remove");
            return;
        }

        await cache.RemoveAllAsync(keysToRemove, cancellationToken);
        logger.LogDebug("Authorization cache keys are removed: {KeysToRemove}", keysToRemove);
    }
}
