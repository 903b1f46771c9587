using System.Net;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Claims;
using Xunit;
using Unity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Backend.Tests.LocationAdapters;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.GpsZones;
using Dratavo.DorriRo.LocationService.Database.Access.LocationImages;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Database.Access.Statistics;
using Dratavo.DorriRo.LocationService.Database.Access.System;
using Dratavo.DorriRo.Service.LocationManager.Api;
using Dratavo.DorriRo.Service.UserInfo.Database.Interface;
using StartupBase = Dratavo.DorriRo.Framework.SelfHost.StartupBase;

namespace Backend.Tests.LocationManager;

/// <summary>
/// The location-manager API as HostBundle adds it (020's Startup on the 035 Host) with its own
/// registrations (016's AddIndoorLocation, the vendor adapters); the location database's
/// repositories, which need SQL Server, are an in-memory store.
/// </summary>
// Its host reads the process-wide feature toggles (anti-forgery, content security policy) that other tests set.
[Collection(Backend.Tests.SystemManagement.SystemServiceCollection.Name)]
public sealed class LocationManagerApiTests : IDisposable
{
    private readonly Dictionary<Guid, object> _stored = new();
    private readonly TestServerHost _web = new();
    private readonly HttpClient _client;

    /// <summary>A repository fake: Create stores its first argument under a new id, the getters read it back.</summary>
    private T Repository<T>(params string[] getters) where T : class
    {
        object Read(MethodInfo method, object[] args)
        {
            var type = method.ReturnType.GetGenericArguments()[0];
            object value = null;
            if (args[0] is Guid id)
            {
                value = _stored.GetValueOrDefault(id);
            }
            else if (args[0] is IEnumerable<Guid> ids)
            {
                var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments()[0]));
                foreach (var i in ids)
                {
                    list.Add(_stored[i]);
                }

                value = list;
            }

            return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type).Invoke(null, [value]);
        }

        return FakeOf.Create<T>(getters.Select(g => (g, (Func<MethodInfo, object[], object>)Read)).Append(("Create", (_, args) =>
        {
            var id = Guid.NewGuid();
            args[0].GetType().GetProperty("Id")?.SetValue(args[0], id);
            _stored[id] = args[0];
            return Task.FromResult(id);
        })).ToArray());
    }

    public LocationManagerApiTests()
    {
        var container = _web.Container;
        // A licence that is active now (the licence check stays in force).
        container.RegisterInstance(new LicenseDetails { LicenseStartDate = DateTime.UtcNow.AddDays(-1), LicenseEndDate = DateTime.UtcNow.AddDays(1) });
        container.RegisterInstance(FakeOf.Create<IAccessControlService>(("IsUserAllowed", (_, _) => Task.FromResult(true))));
        // What the program's container (ContainerBootstrapper) gives the service: hosts, sessions, device-management clients, settings.
        container.RegisterInstance(FakeOf.Create<IReadOnlyHostProvider>());
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Framework.MobiControl.IMcDeploymentServerAddressProvider>());
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Framework.Session.Services.ISessionService>(
            ("GetSession", (_, _) => Task.FromResult(FakeOf.Create<Dratavo.DorriRo.Framework.Session.Model.IXSightSession>(("IsValid", (_, _) => true))))));
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView.ILiveViewSessionStorage>());
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Framework.MobiControl.Client.IMcServiceFactory>());
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Framework.MobiControl.IMcConnectionsDataProvider>());
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Framework.Configuration.Database.Interface.ISettingsDataProvider>());
        // Data access objects are built (never opened) from these connection strings.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ConnectionStrings:LocationService"] = "Server=127.0.0.1;Database=none",
            ["ConnectionStrings:InsightCookDatabaseConnection"] = "Server=127.0.0.1;Database=none",
            ["ConnectionStrings:SystemDatabaseConnection"] = "Server=127.0.0.1;Database=none",
        }).Build();
        _web.Start(null, new StartupBase[] { new Startup() }, services => services
            .AddSingleton<IConfiguration>(config)
            .AddSingleton(FakeOf.Create<IUserInfoDataProvider>(("Get", (_, _) => Array.Empty<UserInfoData>())))
            .AddSingleton(FakeOf.Create<IServiceInstanceRepository>(("GetServers", (_, _) => Task.FromResult<IList<ServiceInstance>>([]))))
            .AddSingleton(Repository<IDataProviderRepository>("GetById", "GetByIds"))
            .AddSingleton(FakeOf.Create<IDataProviderEndpointsRepository>(("GetAllPublicUrls", (_, _) =>
                Task.FromResult<IDictionary<DataProviderType, string>>(new Dictionary<DataProviderType, string> { [DataProviderType.Cisco] = "https://127.0.0.1/cisco" }))))
            .AddSingleton(Repository<ILocationRepository>("Get"))
            .AddSingleton(FakeOf.Create<IFloorStatisticsRepository>())
            .AddSingleton(FakeOf.Create<IXSightSystemRepository>())
            .AddSingleton(Repository<ILocationImageRepository>("GetDetails"))
            .AddSingleton(Repository<IGpsZoneRepository>("GetById"))
            .AddSingleton(Repository<IAccessPointRepository>("GetById")))
            .Services[Startup.ServiceName].StartService(container);
        _client = _web.Server.CreateClient();
        _client.DefaultRequestHeaders.Authorization = new("Bearer", _web.Tokens.GenerateHelpDeskToken(new ClaimsIdentity([new Claim("UserId", Guid.NewGuid().ToString())]), 600));
    }

    public void Dispose() => _web.Dispose();

    private async Task<Guid> CreateAsync(string path, object body)
    {
        using var response = await _client.PostAsJsonAsync(path, body);
        Assert.True(response.StatusCode == HttpStatusCode.Created, $"{path}: {response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return await response.Content.ReadFromJsonAsync<Guid>();
    }

    private async Task<JObject> GetAsync(string path)
    {
        using var response = await _client.GetAsync(path);
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{path}: {response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task DataProviderLocationWithItsFloorImageGeofenceAndAccessPoint_AreCreatedAndReadBack()
    {
        var provider = await CreateAsync("dataprovider", new { name = "spaces", dataProviderType = "Cisco", url = "http://127.0.0.1:1", credentials = new { } });
        Assert.Equal("spaces", (string)(await GetAsync($"dataprovider/{provider}"))["name"]);

        var image = await CreateAsync("location/image", new { name = "floor1.png", imageSource = Convert.ToBase64String([137, 80, 78, 71]), dimensions = new { width = 10, height = 20 } });
        var floor = await CreateAsync("location", new { name = "Floor 1", locationImageId = image, building = new { name = "HQ", position = new { type = "Point", coordinates = new[] { -79.6, 43.6 } } } });
        var floorDetails = await GetAsync($"location/{floor}");
        Assert.Equal(("Floor 1", image), ((string)floorDetails["name"], (Guid)floorDetails["locationImageId"]));
        Assert.Equal("floor1.png", (string)(await GetAsync($"location/image/{image}"))["name"]);

        var zone = await CreateAsync("geofence", new { type = "Feature", geometry = new { type = "Polygon", coordinates = new[] { new[] { new[] { 0.0, 0.0 }, new[] { 0.0, 1.0 }, new[] { 1.0, 1.0 }, new[] { 0.0, 0.0 } } } }, properties = new { name = "yard" } });
        Assert.Equal("yard", (string)(await GetAsync($"geofence/{zone}"))["properties"]["Name"]);

        var accessPoint = await CreateAsync("accesspoint", new { name = "ap-1", baseMacAddress = "00:11:22:33:44:55", locationImageId = image });
        Assert.Equal("ap-1", (string)(await GetAsync($"accesspoint/{accessPoint}"))["name"]);
    }

    [Fact]
    public async Task DataProviderTest_AsksTheVendorThroughItsAdapter()
    {
        using var vendor = new VendorHttpServer(new Dictionary<string, string> { ["/api/location/v2/map/locationhierarchy"] = """{"map":[],"children":[]}""" });
        var provider = await CreateAsync("dataprovider", new { name = "spaces", dataProviderType = "Cisco", url = vendor.Url, credentials = new { } });
        var unreachable = await CreateAsync("dataprovider", new { name = "down", dataProviderType = "Cisco", url = "http://127.0.0.1:1", credentials = new { } });

        using var response = await _client.GetAsync($"dataprovider/test?dataProviderIds={provider}&dataProviderIds={unreachable}");
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == HttpStatusCode.OK, body);
        var statuses = JArray.Parse(body);

        Assert.True(vendor.Requests.Contains("/api/location/v2/map/locationhierarchy"), body);
        Assert.Equal(2, statuses.Count);
        // The answering vendor is connected, the unreachable one is not.
        Assert.Null((string)statuses.Single(s => (Guid)s["id"] == provider)["errorCode"]);
        Assert.NotNull((string)statuses.Single(s => (Guid)s["id"] == unreachable)["errorCode"]);
    }
}
