using System.Data;
using Microsoft.Extensions.Logging.Abstractions;
using Backend.Tests.SelfHost;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;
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

    [Fact]
    public async Task Imported_access_point_without_placement_is_sent_with_no_position_or_floor_image()
    {
        DataTable import = null;
        var parameters = FakeOf.Create<IParameterCollection>(("Add", (_, args) => import = args[1] as DataTable ?? import));
        var command = FakeOf.Create<ICommand>(("get_Parameters", (_, _) => parameters));
        var database = FakeOf.Create<IDatabase>(("get_StoredProcedures", (_, _) => FakeOf.Create<IStoredProcedureCollection>(("get_Item", (_, _) => command))));
        var accessPoint = new AccessPointDataModel { Name = "AP-1", BaseMacAddress = [0, 1, 2, 3, 4, 5], BssIds = [new BssIdDataModel { BssId = [0, 1, 2, 3, 4, 6], SsId = "Guest" }] };

        await new AccessPointDataProvider(database, NullLogger<IDatabase>.Instance).ResolveConflictsForImportedAccessPoints([accessPoint]);

        var row = Assert.Single(import.Rows.Cast<DataRow>());
        Assert.Equal(new object[] { DBNull.Value, DBNull.Value }, new[] { row["Position"], row["FloorImageId"] });
    }
}
