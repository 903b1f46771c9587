using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests.LocationAdapters;

[Collection(Backend.Tests.Location.CachingCollection.Name)]
public class CiscoAdapterTests
{
    [Fact]
    public async Task Reads_the_location_hierarchy_and_floor_clients_dropping_branches_without_floors()
    {
        using var vendor = new VendorHttpServer(new Dictionary<string, string>
        {
            ["/api/location/v2/map/locationhierarchy"] = """
                {"childCount":1,"children":[{"id":"c1","name":"Campus","inferredLocationTypes":["CAMPUS"],"children":[
                  {"id":"b1","name":"North","inferredLocationTypes":["BUILDING"],"children":[
                    {"id":"f1","name":"Floor 1","inferredLocationTypes":["FLOOR"],
                     "maps":[{"imagePath":"img-f1","imageWidth":800,"imageHeight":400,"length":30,"width":60,"unit":"FEET"}]}]},
                  {"id":"b2","name":"Empty","inferredLocationTypes":["BUILDING"]}]}]}
                """,
            ["/api/location/v1/clients"] = """
                {"success":true,"morePage":false,"results":[{"deviceId":"aa:bb:cc:dd:ee:01","floorId":"f1","coordinates":[10,20]}]}
                """,
        });
        var provider = AdapterHost.Provider(DataProviderType.Cisco, vendor.Url, new DataProviderCredential(CredentialType.Secret, "", "cisco-token"));
        var services = AdapterHost.Services(provider);
        services.AddCiscoLocationDataAdapters();
        var container = services.BuildServiceProvider();

        var map = await container.GetRequiredService<ILocationDataAdapter>().GetMapHierarchy(provider.Id, CancellationToken.None);

        var campus = Assert.Single(map.MapElements);
        var building = Assert.Single(campus.RelationshipData.Children);
        var floor = Assert.Single(building.RelationshipData.Children);
        Assert.Equal((MapElementLevel.Building, "North"), (building.Level, building.Name));
        Assert.Equal((MapElementLevel.Floor, "f1", "img-f1"), (floor.Level, floor.Id, floor.OutgoingId));
        Assert.Equal(["c1", "b1"], floor.RelationshipData.AncestorsIds);
        Assert.Equal(UnitOfMeasurement.Meter, floor.Details.Units);
        Assert.Equal(18.288f, floor.Details.Width, 0.001f);
        Assert.Equal("Bearer cisco-token", vendor.Authorizations[0]);

        var clients = await container.GetRequiredService<ICiscoAdapter>()
            .GetClientsByExternalId(provider, "f1", CancellationToken.None).ToListAsync();

        var client = Assert.Single(clients);
        Assert.Equal(("aa:bb:cc:dd:ee:01", "f1"), (client.DeviceId, client.FloorId));
        Assert.Contains("/api/location/v1/clients?floorId=f1&page=1", vendor.Requests);
    }
}
