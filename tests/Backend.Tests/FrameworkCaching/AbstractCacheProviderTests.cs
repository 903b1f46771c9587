using Dratavo.DorriRo.Framework.Caching;
using Xunit;

namespace Backend.Tests.FrameworkCaching;

public class AbstractCacheProviderTests
{
    private sealed class CountingCache : AbstractCacheProvider<int, int>
    {
        public CountingCache(TimeSpan refreshTimeout)
            : base(refreshTimeout)
        {
        }

        public int Loads { get; private set; }

        protected override void PopulateItems() => CachedItems[++Loads] = Loads;
    }

    [Fact]
    public void ItemsAreReloadedOnceTheRefreshTimeoutHasPassed()
    {
        using var cache = new CountingCache(TimeSpan.FromMilliseconds(300));

        cache.GetItems();
        Assert.Equal(new[] { 1 }, cache.GetItems().Keys);

        Thread.Sleep(400);
        Assert.Equal(new[] { 2 }, cache.GetItems().Keys);
    }
}
