using Backend.Tests.TorreRel;
using Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.Internal;
using Xunit;

namespace Backend.Tests.LocationAdapters;

[Collection(Backend.Tests.Location.CachingCollection.Name)]
public class AccessPointsUpdateServiceTests : IDisposable
{
    private const string AccessPointsRoute = "/api/location/v1/accessPoints/list";

    private readonly VendorHttpServer _vendor = new(new Dictionary<string, string>
    {
        [AccessPointsRoute] = """
            [{"displayName":"AP-1","floorId":"f1","model":"C9120","radioMacAddress":"aa:bb:cc:00:00:10","mapCoordinates":{"x":10,"y":20,"unit":"METERS"}},
             {"displayName":"AP-2","floorId":"other","model":"C9120","radioMacAddress":"aa:bb:cc:00:00:20","mapCoordinates":{"x":1,"y":2,"unit":"METERS"}}]
            """,
    });

    private readonly TaskCompletionSource<List<AccessPoint>> _imported = new();

    private readonly Floor _floor = new() { Id = Guid.NewGuid(), LocationImageId = Guid.NewGuid(), FloorReference = new FloorReference { IncomingId = "f1", OutgoingId = "img-f1" } };

    [Fact]
    public async Task Update_round_imports_the_access_points_the_adapter_reads_for_each_floor()
    {
        var updateService = Container().GetServices<IHostedService>().Single();

        await updateService.StartAsync(CancellationToken.None);
        var accessPoints = await _imported.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await updateService.StopAsync(CancellationToken.None);

        var accessPoint = Assert.Single(accessPoints);
        Assert.Equal(("AP-1", "aa:bb:cc:00:00:10", _floor.LocationImageId), (accessPoint.Name, accessPoint.BaseMacAddress, accessPoint.AccessPointPlacementModel.FloorImageId));
        Assert.Equal((10d, 20d), (accessPoint.AccessPointPlacementModel.Position.X, accessPoint.AccessPointPlacementModel.Position.Y));
        Assert.NotEmpty(accessPoint.BssIds);
    }

    [Fact]
    public async Task A_floor_refreshed_within_the_cool_down_is_not_read_again()
    {
        var importer = Container().GetRequiredService<IAccessPointImporter>();

        await importer.UpdateChangedAccessPoints([], true, null, CancellationToken.None);
        var second = await importer.UpdateChangedAccessPoints([], true, null, CancellationToken.None);

        Assert.Empty(second);
        Assert.Single(_vendor.Requests, request => request == AccessPointsRoute);
    }

    [Fact]
    public async Task A_floor_whose_read_failed_is_read_again_on_the_next_round()
    {
        using var down = new VendorHttpServer(new Dictionary<string, string>());
        var importer = Container(down).GetRequiredService<IAccessPointImporter>();

        await importer.UpdateChangedAccessPoints([], true, null, CancellationToken.None);
        await importer.UpdateChangedAccessPoints([], true, null, CancellationToken.None);

        Assert.Equal(2, down.Requests.Count(request => request == AccessPointsRoute));
    }

    public void Dispose() => _vendor.Dispose();

    private IServiceProvider Container(VendorHttpServer vendor = null)
    {
        var provider = AdapterHost.Provider(DataProviderType.Cisco, (vendor ?? _vendor).Url);
        _floor.DataProviderId = provider.Id;
        var services = AdapterHost.Services(provider);
        services.AddSingleton(Fake<ILocationRepository>.Of(("GetAll", _ => Task.FromResult<IList<Floor>>([_floor]))));
        services.AddSingleton(Fake<IAccessPointRepository>.Of(("ImportBulk", args =>
        {
            _imported.TrySetResult(((IEnumerable<AccessPoint>)args[0]).ToList());
            return Task.FromResult<BulkAccessPointConflictResolution>(null);
        })));
        services.AddSingleton<IHostApplicationLifetime, ApplicationLifetime>();
        services.AddCiscoLocationDataAdapters();
        services.AddAccessPointsUpdateService(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["AccessPointUpdateConfiguration:AccessPointsUpdateFrequencyInSeconds"] = "3600",
            ["AccessPointUpdateConfiguration:AccessPointsCoolDownPeriodInSeconds"] = "300",
        }).Build());
        return services.BuildServiceProvider();
    }
}
