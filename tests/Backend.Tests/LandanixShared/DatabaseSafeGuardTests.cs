using System.Data.Common;
using Landanix.Shared;
using Xunit;

namespace Backend.Tests.LandanixShared;

public class DatabaseSafeGuardTests
{
    private sealed class FakeDbException : DbException
    {
    }

    public DatabaseSafeGuardTests()
    {
        DatabaseSafeGuard.Initialize(2, TimeSpan.Zero);
    }

    [Fact]
    public void RetriesOnDbExceptionUntilCallSucceeds()
    {
        var calls = 0;

        var result = DatabaseSafeGuard.WaitAndRetry(() => ++calls < 3 ? throw new FakeDbException() : "done");

        Assert.Equal("done", result);
        Assert.Equal(3, calls);
    }

    [Fact]
    public async Task GivesUpAfterRetryLimitAndDoesNotRetryOtherErrors()
    {
        var calls = 0;
        await Assert.ThrowsAsync<FakeDbException>(() => DatabaseSafeGuard.WaitAndRetryAsync(() => { calls++; throw new FakeDbException(); }));
        Assert.Equal(3, calls);

        calls = 0;
        Assert.Throws<InvalidOperationException>(() => DatabaseSafeGuard.WaitAndRetry(() => { calls++; throw new InvalidOperationException(); }));
        Assert.Equal(1, calls);
    }
}
