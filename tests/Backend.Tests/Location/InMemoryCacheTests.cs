using Dratavo.DorriRo.LocationService.Framework.Core.Caching;
using EasyCaching.Core;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests.Location;

public class InMemoryCacheTests
{
    [Fact]
    public async Task Default_cache_gives_back_what_was_set_until_it_expires()
    {
        var services = new ServiceCollection();
        services.AddInMemoryCache();
        var cache = services.BuildServiceProvider().GetRequiredService<IEasyCachingProviderFactory>().GetDefaultCacheProvider();

        await cache.SetAsync("device:1", "floor-A", TimeSpan.FromMilliseconds(200));
        Assert.Equal("floor-A", (await cache.GetAsync<string>("device:1")).Value);

        await Task.Delay(400);
        Assert.False((await cache.GetAsync<string>("device:1")).HasValue);
    }
}
