using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Backend.Tests.SelfHost;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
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

    [Fact]
    public async Task Image_cleanup_removes_unused_images_past_the_first_hundred()
    {
        using var context = CreateImageContext();
        context.AddRange(Enumerable.Range(0, 150).Select(i => new LocationImageSource { Name = $"Floor {i}" }));
        await context.SaveChangesAsync();
        var cleanup = Access.GetType("Dratavo.DorriRo.LocationService.Database.Access.LocationImages.LocationImageExtensions").GetMethod("CleanupImages");

        Assert.Equal(150, await (Task<int>)cleanup.Invoke(null, [context, CancellationToken.None]));
    }

    [Fact]
    public async Task Image_cleanup_removes_an_unused_image_on_the_page_of_one_used_by_a_named_and_an_unnamed_floor()
    {
        using var context = CreateImageContext();
        var used = new LocationImageSource { Name = "Used" };
        context.AddRange(used, new LocationImageSource { Name = "Unused" });
        // Floors without building or data provider, whose tables are not made here.
        context.Database.ExecuteSqlRaw("PRAGMA foreign_keys = OFF");
        var floorType = Access.GetType("Dratavo.DorriRo.LocationService.Database.Access.Locations.LocationDataModel");
        foreach (var name in new[] { "Floor 1", null })
        {
            var floor = Activator.CreateInstance(floorType, true);
            floorType.GetProperty("Name").SetValue(floor, name);
            floorType.GetProperty("LocationImageId").SetValue(floor, used.Id);
            floorType.GetProperty("Building").SetValue(floor, null);
            context.Add(floor);
        }
        await context.SaveChangesAsync();
        var cleanup = Access.GetType("Dratavo.DorriRo.LocationService.Database.Access.LocationImages.LocationImageExtensions").GetMethod("CleanupImages");

        Assert.Equal(1, await (Task<int>)cleanup.Invoke(null, [context, CancellationToken.None]));
    }

    private static readonly System.Reflection.Assembly Access = typeof(AccessPointDataProvider).Assembly;

    private static DbContext CreateImageContext()
    {
        var options = (DbContextOptionsBuilder)Activator.CreateInstance(typeof(DbContextOptionsBuilder<>).MakeGenericType(Access.GetType("Dratavo.DorriRo.LocationService.Database.Access.Framework.LocationServiceContext")));
        var context = (DbContext)Activator.CreateInstance(options.Options.ContextType, options.UseSqlite("Data Source=:memory:").Options);
        // Only the two tables the cleanup reads; the database fills the period columns, as SQL Server does.
        context.Database.OpenConnection();
        foreach (var table in context.Database.GenerateCreateScript().Split(';').Where(s => s.Contains("TABLE \"LocationImages\"") || s.Contains("TABLE \"Locations\"")))
        {
            context.Database.ExecuteSqlRaw(table.Replace("datetime2 NOT NULL", "datetime2 NOT NULL DEFAULT CURRENT_TIMESTAMP"));
        }
        return context;
    }
}
