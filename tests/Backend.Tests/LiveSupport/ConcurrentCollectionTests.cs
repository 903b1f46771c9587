using Dratavo.DorriRo.LiveSupport.Share.Collections;
using Xunit;

namespace Backend.Tests.LiveSupport;

public class ConcurrentCollectionTests
{
    [Fact]
    public void AddsFromManyThreadsAreAllKept()
    {
        ConcurrentCollection<int> invited = [];

        Parallel.For(0, 2000, i => invited.Add(i));

        Assert.Equal(Enumerable.Range(0, 2000), invited.OrderBy(i => i));
    }
}
