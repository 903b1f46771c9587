using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests.LocationAdapters;

[Collection(Backend.Tests.Location.CachingCollection.Name)]
public class ExtremeAdapterTests
{
    private const string Login = """{"access_token":"xiq-token","token_type":"Bearer","expires_in":86400}""";

    [Fact]
    public async Task Logs_in_then_reads_the_location_tree_with_floor_details()
    {
        using var vendor = new VendorHttpServer(new PagedRoutes
        {
            ["/login"] = Login,
            ["/locations/tree"] = """
                [{"id":1,"name":"Global","type":"SITE_GROUP","children":[
                  {"id":2,"name":"HQ","type":"SITE","children":[
                    {"id":3,"name":"North","type":"BUILDING","children":[
                      {"id":4,"name":"Ground","type":"FLOOR"}]}]}]}]
                """,
        }.Then("/locations/floor",
            """{"page":1,"total_pages":1,"data":[{"id":4,"name":"Ground","measurement_unit":"METERS","map_size_width":40,"map_size_height":20,"map_name":"ground.png"}]}""",
            """{"page":2,"total_pages":1,"data":[]}"""));
        var (container, provider) = Start(vendor);

        var map = await container.GetRequiredService<ILocationDataAdapter>().GetMapHierarchy(provider.Id, CancellationToken.None);

        var site = Assert.Single(map.MapElements);
        var building = Assert.Single(site.RelationshipData.Children);
        var floor = Assert.Single(building.RelationshipData.Children);
        Assert.Equal((MapElementLevel.Site, "2", "HQ"), (site.Level, site.Id, site.Name));
        Assert.Equal((MapElementLevel.Floor, "North|Ground", "4"), (floor.Level, floor.Id, floor.OutgoingId));
        Assert.Equal((40f, 20f, "ground.png"), (floor.Details.Width, floor.Details.Length, floor.Details.Image.ImageName));
        Assert.Equal(["Global", "HQ", "North"], floor.RelationshipData.Ancestors);
        Assert.Equal("/login", vendor.Requests[0]);
        Assert.Equal("Bearer xiq-token", vendor.Authorizations[vendor.Requests.FindIndex(r => r.StartsWith("/locations/tree?"))]);
    }

    [Fact]
    public async Task Reads_the_floor_image_and_the_access_points_with_their_radios()
    {
        using var vendor = new VendorHttpServer(new PagedRoutes
        {
            ["/login"] = Login,
            ["/locations/tree/maps"] = """{"total_count":1,"data":[{"name":"ground.png","data":"AQID"}]}""",
            ["/locations/tree/devices"] = """{"page":1,"total_pages":1,"data":[{"device_name":"AP-1","mac_address":"AA:BB:CC:00:00:01","location_id":4,"x":3.5,"y":7}]}""",
            ["/devices"] = """{"page":1,"total_pages":1,"data":[{"id":77,"mac_address":"aa:bb:cc:00:00:01","product_type":"AP_4000"}]}""",
            ["/devices/radio-information"] = """
                {"page":1,"total_pages":1,"data":[{"device_id":77,"radios":[{"name":"wifi0","wlans":[{"ssid":"Corp","bssid":"aa:bb:cc:00:00:10"}]}]}]}
                """,
        });
        var (container, provider) = Start(vendor);
        var floor = new FloorReference { IncomingId = "North|Ground", OutgoingId = "4" };

        var image = await container.GetRequiredService<ILocationDataAdapter>().GetFloorImage(floor, provider.Id, CancellationToken.None);
        var adapter = container.GetServices<ILocationDataAdapterInternal>().Single(a => a.DataProviderType == DataProviderType.Extreme);
        var accessPoints = await adapter.GetAccessPoints(provider, floor, Guid.Empty, CancellationToken.None);

        Assert.Equal(new byte[] { 1, 2, 3 }, image);
        var accessPoint = Assert.Single(accessPoints);
        Assert.Equal(("AP-1", "AP_4000", 3.5, 7d), (accessPoint.Name, accessPoint.Model,
            accessPoint.AccessPointPlacementModel.Position.X, accessPoint.AccessPointPlacementModel.Position.Y));
        Assert.Equal("Corp", Assert.Single(accessPoint.BssIds).SsId);
        Assert.Contains(vendor.Requests, r => r == "/devices/radio-information?page=1&limit=50&deviceIds=77&includeDisabledRadio=true");
    }

    [Fact]
    public async Task A_wlan_without_an_ssid_is_skipped_and_the_access_point_keeps_its_other_wlans()
    {
        using var vendor = new VendorHttpServer(new PagedRoutes
        {
            ["/login"] = Login,
            ["/locations/tree/devices"] = """{"page":1,"total_pages":1,"data":[{"device_name":"AP-1","mac_address":"AA:BB:CC:00:00:01","location_id":4,"x":3.5,"y":7}]}""",
            ["/devices"] = """{"page":1,"total_pages":1,"data":[{"id":77,"mac_address":"aa:bb:cc:00:00:01","product_type":"AP_4000"}]}""",
            ["/devices/radio-information"] = """
                {"page":1,"total_pages":1,"data":[{"device_id":77,"radios":[{"name":"wifi0","wlans":[{"bssid":"aa:bb:cc:00:00:11"},{"ssid":"Corp","bssid":"aa:bb:cc:00:00:10"}]}]}]}
                """,
        });
        var (container, provider) = Start(vendor);
        var adapter = container.GetServices<ILocationDataAdapterInternal>().Single(a => a.DataProviderType == DataProviderType.Extreme);

        var accessPoints = await adapter.GetAccessPoints(provider, new FloorReference { IncomingId = "North|Ground", OutgoingId = "4" }, Guid.Empty, CancellationToken.None);

        Assert.Equal("Corp", Assert.Single(Assert.Single(accessPoints).BssIds).SsId);
    }

    [Fact]
    public async Task Lists_the_active_clients_of_a_floor()
    {
        using var vendor = new VendorHttpServer(new PagedRoutes
        {
            ["/login"] = Login,
            ["/clients/active"] = """{"page":1,"total_pages":1,"data":[{"id":9,"hostname":"phone","mac_address":"aa:bb:cc:dd:ee:02","location_id":4}]}""",
        });
        var (container, provider) = Start(vendor);

        var client = await container.GetRequiredService<IExtremeServiceClientFactory>().CreateClient(provider, CancellationToken.None);
        var clients = await client.ListActiveClientsAsync(location_id: [4], page: 1, limit: 100, cancellationToken: CancellationToken.None);

        var found = Assert.Single(clients.Data);
        Assert.Equal(("aa:bb:cc:dd:ee:02", 4L), (found.Mac_address, found.Location_id));
        Assert.Equal("/clients/active?locationIds=4&page=1&limit=100", vendor.Requests[^1]);
    }

    [Fact]
    public async Task A_refused_login_reports_the_provider_disconnected()
    {
        using var vendor = new VendorHttpServer(new PagedRoutes());
        var (container, provider) = Start(vendor);

        var adapter = container.GetServices<ILocationDataAdapterInternal>().Single(a => a.DataProviderType == DataProviderType.Extreme);
        var status = await adapter.TestConnection(provider, CancellationToken.None);

        Assert.Equal(Status.Disconnected, status.Status);
    }

    private static (ServiceProvider Container, DataProvider Provider) Start(VendorHttpServer vendor)
    {
        var provider = AdapterHost.Provider(DataProviderType.Extreme, vendor.Url,
            new DataProviderCredential(CredentialType.User, "admin@example.com", "secret"));
        var services = AdapterHost.Services(provider);
        services.AddExtremeLocationDataAdapters();
        return (services.BuildServiceProvider(), provider);
    }

    /// <summary>
    /// Routes for the vendor listener where a path can answer a list of bodies in turn (one per
    /// page), repeating the last.
    /// </summary>
    private sealed class PagedRoutes : Dictionary<string, string>, IDictionary<string, string>
    {
        private readonly Dictionary<string, Queue<string>> _pages = new();

        public PagedRoutes Then(string path, params string[] bodies)
        {
            _pages[path] = new Queue<string>(bodies);
            return this;
        }

        bool IDictionary<string, string>.TryGetValue(string key, out string value)
        {
            lock (_pages)
            {
                if (_pages.TryGetValue(key, out var bodies))
                {
                    value = bodies.Count > 1 ? bodies.Dequeue() : bodies.Peek();
                    return true;
                }
            }

            return TryGetValue(key, out value);
        }
    }
}
