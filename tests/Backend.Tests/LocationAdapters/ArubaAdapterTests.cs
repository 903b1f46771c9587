using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Client;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests.LocationAdapters;

[Collection(Backend.Tests.Location.CachingCollection.Name)]
public class ArubaAdapterTests
{
    [Fact]
    public async Task Signs_in_then_reads_campuses_buildings_floors_and_floor_clients()
    {
        using var vendor = new VendorHttpServer(new Dictionary<string, string>
        {
            ["/oauth2/token"] = """{"access_token":"access-1","refresh_token":"refresh-1","token_type":"bearer","expires_in":3600}""",
            ["/visualrf_api/v1/campus"] = """{"campus":[{"campus_id":"C1","campus_name":"Main"}],"campus_count":1}""",
            ["/visualrf_api/v1/campus/C1"] = """
                {"campus":{"campus_id":"C1","campus_name":"Main"},"buildings":[{"building_id":"B1","building_name":"North","campus_id":"C1"}],"building_count":1}
                """,
            ["/visualrf_api/v1/building/B1"] = """
                {"building":{"building_id":"B1","building_name":"North","campus_id":"C1"},
                 "floors":[{"floor_id":"F1","floor_name":"Ground","building_id":"B1","floor_width":40,"floor_length":20,"units":"METERS"}],"floor_count":1}
                """,
            ["/visualrf_api/v1/floor/F1/client_location"] = """
                {"locations":[{"x":5,"y":6,"units":"METERS","error_level":3,"campus_id":"C1","building_id":"B1","floor_id":"F1","associated":true,"device_mac":"aa:bb:cc:dd:ee:02"}],"location_count":1}
                """,
        });
        var provider = AdapterHost.Provider(DataProviderType.Aruba, vendor.Url,
            new DataProviderCredential(CredentialType.User, "client-id", "client-secret"),
            new DataProviderCredential(CredentialType.Token, "", "refresh-1"));
        var services = AdapterHost.Services(provider);
        services.AddArubaLocationDataAdapters();
        var container = services.BuildServiceProvider();

        var map = await container.GetRequiredService<ILocationDataAdapter>().GetMapHierarchy(provider.Id, CancellationToken.None);

        var campus = Assert.Single(map.MapElements);
        var building = Assert.Single(campus.RelationshipData.Children);
        var floor = Assert.Single(building.RelationshipData.Children);
        Assert.Equal((MapElementLevel.Location, "Main"), (campus.Level, campus.Name));
        Assert.Equal((MapElementLevel.Floor, "F1", "Ground"), (floor.Level, floor.OutgoingId, floor.Name));
        Assert.Equal((40f, 20f), (floor.Details.Width, floor.Details.Length));
        Assert.Equal(["Main", "North"], floor.RelationshipData.Ancestors);
        Assert.Equal("Bearer access-1", vendor.Authorizations[vendor.Requests.FindIndex(r => r.StartsWith("/visualrf_api/v1/campus?"))]);

        using var client = await container.GetRequiredService<IArubaClientFactory>().CreateClient(provider, CancellationToken.None);
        var devices = await client.GetClients(new FloorReference { IncomingId = "F1", OutgoingId = "F1" }, provider, CancellationToken.None);

        var device = Assert.Single(devices);
        Assert.Equal(("aa:bb:cc:dd:ee:02", 5f, "F1"), (device.DeviceMac, device.X, device.FloorId));
    }

    [Fact]
    public async Task Reads_a_floor_s_clients_a_whole_page_further_on_each_request()
    {
        using var vendor = new VendorHttpServer(new Dictionary<string, string>
        {
            ["/oauth2/token"] = """{"access_token":"access-1","refresh_token":"refresh-1","token_type":"bearer","expires_in":3600}""",
            ["/visualrf_api/v1/floor/F1/client_location"] = """
                {"locations":[{"x":5,"y":6,"units":"METERS","error_level":3,"campus_id":"C1","building_id":"B1","floor_id":"F1","associated":true,"device_mac":"aa:bb:cc:dd:ee:02"}],"location_count":150}
                """,
        });
        var provider = AdapterHost.Provider(DataProviderType.Aruba, vendor.Url,
            new DataProviderCredential(CredentialType.User, "client-id", "client-secret"),
            new DataProviderCredential(CredentialType.Token, "", "refresh-1"));
        var services = AdapterHost.Services(provider);
        services.AddArubaLocationDataAdapters();
        var container = services.BuildServiceProvider();

        using var client = await container.GetRequiredService<IArubaClientFactory>().CreateClient(provider, CancellationToken.None);
        await client.GetClients(new FloorReference { IncomingId = "F1", OutgoingId = "F1" }, provider, CancellationToken.None);

        Assert.Equal(["offset=0&limit=100", "offset=100&limit=100"],
            vendor.Requests.Where(r => r.StartsWith("/visualrf_api/v1/floor/F1/client_location?")).Select(r => r[(r.IndexOf('?') + 1)..]));
    }
}
