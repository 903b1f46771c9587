/*
 * Resolves a MobiControl installation GUID to its connection ID. It checks the named in-memory
 * cache first and otherwise queries the repository. The repository result is stored under the
 * GUID's string form for one day.
 */
using EasyCaching.Core;
using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;

namespace Dratavo.DorriRo.LocationService.DataAdapters.MobiControl.Position.Connections;

internal class MobiControlConnectionService : IMobiControlConnectionService
{
    private readonly IEasyCachingProvider _cache;
    private readonly IXSightCookRepository _repository;

    public MobiControlConnectionService(IEasyCachingProviderFactory factory, IXSightCookRepository repository)
    {
        _cache = factory.GetCachingProvider("DefaultInMemoryCache");
        _repository = repository;
    }

    public async Task<int?> GetMcConnectionId(Guid mcInstallationId, CancellationToken token)
    {
        var cachedConnectionId = await _cache.GetAsync<int?>(mcInstallationId.ToString(), token);

        // Only a cache entry that holds a value returns early; anything else goes to the
        // repository.
        if (cachedConnectionId?.HasValue is true)
        {
            return cachedConnectionId.Value;
        }

        var connectionId = await _repository.GetMcConnectionIdByMcInstallationId(mcInstallationId, token);

        await _cache.SetAsync(mcInstallationId.ToString(), connectionId, TimeSpan.FromDays(1), token);

        return connectionId;
    }
}
