using Dratavo.DorriRo.LocationService.Framework.Core.Caching;
using EasyCaching.Core;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests.Location;

[Collection(CachingCollection.Name)]
public class InMemoryCacheTests
{
    [Fact]
    public async Task Registered_cache_gives_back_what_was_set_until_it_expires()
    {
        var services = new ServiceCollection();
        // No random extra lifetime, so the entry expires when its own lifetime ends.
        services.RegisterCache(options => options.UseInMemory(memory => memory.MaxRdSecond = 0, "positions"));
        services.AddInMemoryCache();
        var factory = services.BuildServiceProvider().GetRequiredService<IEasyCachingProviderFactory>();
        var cache = factory.GetCachingProvider("positions");

        await cache.SetAsync("device:1", "floor-A", TimeSpan.FromMilliseconds(200));
        Assert.Equal("floor-A", (await cache.GetAsync<string>("device:1")).Value);
        Assert.NotNull(factory.GetDefaultCacheProvider());

        await Task.Delay(400);
        Assert.False((await cache.GetAsync<string>("device:1")).HasValue);
    }
}
