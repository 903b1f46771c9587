using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests.LocationAdapters;

[Collection(Backend.Tests.Location.CachingCollection.Name)]
public class JuniperAdapterTests
{
    private const string Org = "11111111-1111-1111-1111-111111111111";
    private const string Site = "22222222-2222-2222-2222-222222222222";
    private const string Floor = "33333333-3333-3333-3333-333333333333";

    [Fact]
    public async Task Reads_organizations_sites_maps_and_clients_into_the_hierarchy()
    {
        using var vendor = new VendorHttpServer(new Dictionary<string, string>
        {
            ["/self"] = $$"""{"privileges":[{"org_id":"{{Org}}","name":"Acme"}]}""",
            [$"/orgs/{Org}/sites"] = $$"""[{"id":"{{Site}}","name":"HQ","org_id":"{{Org}}"}]""",
            [$"/sites/{Site}/maps"] = $$"""[{"id":"{{Floor}}","name":"Level 1","site_id":"{{Site}}","org_id":"{{Org}}","width_m":50,"height_m":25}]""",
            [$"/sites/{Site}/stats/maps/{Floor}/clients"] = $$"""[{"mac":"aabbccddeeff","map_id":"{{Floor}}","site_id":"{{Site}}","rssi":-60,"x":12.5,"y":3}]""",
        });
        var provider = AdapterHost.Provider(DataProviderType.Juniper, vendor.Url, new DataProviderCredential(CredentialType.Organization, "", "org-token"));
        var services = AdapterHost.Services(provider);
        services.AddJuniperLocationDataAdapters();
        var container = services.BuildServiceProvider();

        var map = await container.GetRequiredService<ILocationDataAdapter>().GetMapHierarchy(provider.Id, CancellationToken.None);

        var organization = Assert.Single(map.MapElements);
        var site = Assert.Single(organization.RelationshipData.Children);
        var floor = Assert.Single(site.RelationshipData.Children);
        Assert.Equal((MapElementLevel.Organization, "Acme"), (organization.Level, organization.Name));
        Assert.Equal((MapElementLevel.Building, "HQ"), (site.Level, site.Name));
        Assert.Equal((MapElementLevel.Floor, "Level 1", $"{Org}|{Site}"), (floor.Level, floor.Name, floor.OutgoingId));
        Assert.Equal(["Acme", "HQ"], floor.RelationshipData.Ancestors);
        Assert.Equal((50f, 25f), (floor.Details.Width, floor.Details.Length));
        Assert.All(vendor.Authorizations, header => Assert.Equal("Token org-token", header));

        var clients = await container.GetRequiredService<IJuniperAdapter>().GetClients(
            new FloorReference { IncomingId = Floor, OutgoingId = floor.OutgoingId }, provider, CancellationToken.None);

        var client = Assert.Single(clients);
        Assert.Equal(("aabbccddeeff", 12.5f, Floor, floor.OutgoingId), (client.MacAddress, client.X, client.IncomingId, client.OutgoingId));
    }
}
