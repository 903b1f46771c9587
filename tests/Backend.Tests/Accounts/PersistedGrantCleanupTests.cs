using Xunit;
using Backend.Tests.SystemManagement;

namespace Backend.Tests.Accounts;

[Collection(SystemServiceCollection.Name)]
public class PersistedGrantCleanupTests : IClassFixture<AccountServiceFixture>
{
    private readonly AccountServiceFixture _account;

    public PersistedGrantCleanupTests(AccountServiceFixture account)
    {
        _account = account;
    }

    /// <summary>
    /// With a grant store registered, the started account service deletes the grants that have
    /// expired as of now, at start.
    /// </summary>
    [Fact]
    public async Task StartedServiceDeletesGrantsExpiredAsOfNow()
    {
        var expiredBefore = await _account.GrantsExpiredBefore.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.InRange(expiredBefore, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow);
    }
}
