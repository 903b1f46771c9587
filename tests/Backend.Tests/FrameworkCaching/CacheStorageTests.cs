using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Caching.Implementation;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Internal;
using Unity;
using Xunit;

namespace Backend.Tests.FrameworkCaching;

public class CacheStorageTests
{
    private sealed class ManualClock : ISystemClock
    {
        public DateTimeOffset UtcNow { get; set; } = DateTimeOffset.UtcNow;
    }

    private readonly ManualClock clock = new();
    private readonly IUnityContainer container = new UnityContainer();

    public CacheStorageTests()
    {
        // AddCacheStorage keeps a memory cache that is already registered.
        container.RegisterInstance<IMemoryCache>(new MemoryCache(new MemoryCacheOptions { Clock = clock }));
        container.AddCacheStorage();
    }

    [Fact]
    public void StoredValueExpiresAfterItsPeriod()
    {
        container.ConfigureCacheStorage("ApiClients", TimeSpan.FromMinutes(10), false);
        var storage = container.Resolve<ICacheStorage>("ApiClients");

        storage.StoreObject("client", "secret");
        clock.UtcNow += TimeSpan.FromMinutes(9);
        Assert.Equal("secret", storage.GetObject("client"));

        clock.UtcNow += TimeSpan.FromMinutes(2);
        Assert.Null(storage.GetObject("client"));
    }

    [Fact]
    public void SlidingExpiryIsRenewedByEachRead()
    {
        container.ConfigureCacheStorage("Sliding", TimeSpan.FromMinutes(10), true);
        var storage = container.Resolve<ICacheStorage>("Sliding");

        Assert.Equal(1, storage.GetOrCreate("k", _ => 1));
        clock.UtcNow += TimeSpan.FromMinutes(8);
        Assert.Equal(1, storage.GetOrCreate("k", _ => 2));
        clock.UtcNow += TimeSpan.FromMinutes(8);
        Assert.Equal(1, storage.GetOrCreate("k", _ => 3));
        clock.UtcNow += TimeSpan.FromMinutes(11);
        Assert.Equal(4, storage.GetOrCreate("k", _ => 4));
    }

    [Fact]
    public void ClearDropsOnlyTheEntriesOfThatStorage()
    {
        var factory = container.Resolve<ICacheStorageFactory>();
        var first = factory.Create("a", TimeSpan.FromMinutes(10), false);
        var second = factory.Create("b", TimeSpan.FromMinutes(10), false);
        first.StoreObject("k", 1);
        second.StoreObject("k", 2);

        first.Clear();

        Assert.Null(first.GetObject("k"));
        Assert.Equal(2, second.GetObject("k"));
    }

    [Fact]
    public void CleanerDropsTheKeysItWasGiven()
    {
        container.AddCacheCleanerForKey("McUriCache");
        var memoryCache = container.Resolve<IMemoryCache>();
        memoryCache.Set("McUriCache", "https://mc/");
        memoryCache.Set("Other", "kept");

        container.Resolve<ICacheCleaner>().Clean();

        Assert.False(memoryCache.TryGetValue("McUriCache", out _));
        Assert.Equal("kept", memoryCache.Get("Other"));
    }
}
