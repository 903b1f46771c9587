using Backend.Tests.TorreRel;
using Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;
using Dratavo.DorriRo.LocationService.Database.Access.System;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;
using Microsoft.Extensions.DependencyInjection;

namespace Backend.Tests.LocationAdapters;

/// <summary>
/// The container the API builds for the vendor adapters, with the database repositories as fakes
/// that know one data provider.
/// </summary>
internal static class AdapterHost
{
    public static ServiceCollection Services(DataProvider provider)
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddInMemoryCache();
        services.AddSingleton(TimeProvider.System);
        services.AddSingleton(Fake<IDataProviderRepository>.Of(
            ("GetById", _ => Task.FromResult(provider)),
            ("GetAll", _ => Task.FromResult<IList<DataProvider>>([provider]))));
        services.AddSingleton(Fake<IXSightSystemRepository>.Of(("GetGlobalProxySetting", _ => null)));
        services.AddSingleton(Fake<IDataProviderEndpointsRepository>.Of());
        services.AddSingleton(Fake<IAccessPointRepository>.Of());
        services.AddSingleton(Fake<IBssIdRepository>.Of());
        services.AddSingleton(Fake<ILocationServiceClient>.Of());
        services.AddLocationDataAdapters();
        return services;
    }

    public static DataProvider Provider(DataProviderType type, string url, params DataProviderCredential[] credentials) =>
        new(type.ToString(), null, type, url, credentials.ToDictionary(c => c.CredentialType)) { Id = Guid.NewGuid() };
}
