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

        public bool SourceDown { get; set; }

        protected override void PopulateItems() => CachedItems[++Loads] = SourceDown ? throw new InvalidOperationException("source down") : Loads;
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

    [Fact]
    public async Task AFailedLoadDoesNotBlockLaterLoadsOnOtherThreads()
    {
        var cache = new CountingCache(TimeSpan.FromMinutes(5)) { SourceDown = true };
        Assert.Throws<InvalidOperationException>(() => cache.GetItems());

        cache.SourceDown = false;
        var load = Task.Factory.StartNew(() => cache.GetItems().Count, TaskCreationOptions.LongRunning); // on a thread of its own

        Assert.Same(load, await Task.WhenAny(load, Task.Delay(5000)));
        Assert.Equal(1, await load);
    }
}
