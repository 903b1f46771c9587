using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Xunit;

namespace Backend.Tests.LocationDatabase;

public class ServiceInstanceHistoryTests
{
    private static readonly DateTime From = new(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);

    [Fact]
    public void Online_instance_counts_as_offline_only_after_missing_one_and_a_half_updates()
    {
        var current = new ServiceInstanceHistory { IsOnline = true, UpdateFrequency = 20, ValidFrom = From, ValidTo = DateTime.MaxValue };
        var updatedInTime = current with { ValidTo = From.AddSeconds(20) };
        var offline = current with { IsOnline = false };

        Assert.False(current.CanBeConsideredOfflineAt(From.AddSeconds(29)));
        Assert.True(current.CanBeConsideredOfflineAt(From.AddSeconds(31)));
        Assert.False(updatedInTime.CanBeConsideredOfflineAt(From.AddMinutes(5)));
        Assert.True(offline.CanBeConsideredOfflineAt(From));
        Assert.Equal(From.AddSeconds(30), current.OfflineSince);
    }
}
