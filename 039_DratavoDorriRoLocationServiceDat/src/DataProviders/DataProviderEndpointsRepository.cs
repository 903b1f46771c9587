/*
 * Reads and updates the public URLs of data provider endpoints. Each method creates its own
 * context from the factory and disposes it when the method returns. Methods that take no instance
 * id look up the primary server through the service instance repository, using the first server
 * flagged as primary. If no server is flagged, they return an empty map or null and do not query
 * the endpoints.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;

internal class DataProviderEndpointsRepository : IDataProviderEndpointsRepository
{
    private readonly IDbContextFactory _dbContextFactory;
    private readonly IServiceInstanceRepository _serviceInstanceRepository;

    public DataProviderEndpointsRepository(IDbContextFactory dbContextFactory, IServiceInstanceRepository serviceInstanceRepository)
    {
        _dbContextFactory = dbContextFactory;
        _serviceInstanceRepository = serviceInstanceRepository;
    }

    public async Task<bool> UpdatePublicUrl(int serviceInstanceId, DataProviderType type, string publicUrl, CancellationToken cancellationToken = default)
    {
        using var context = _dbContextFactory.CreateContext();
        var dataProviderEndpointQuery = context.GetQuery<DataProviderEndpoint>()
            .Where(x => x.ServiceInstanceId == serviceInstanceId && x.DataProviderTypeId == type);

        // A missing row becomes an ArgumentException that names the type, so this method only
        // changes existing endpoints and never creates one.
        var dataProviderEndpoint = await dataProviderEndpointQuery.SingleOrDefaultAsync(cancellationToken)
            ?? throw new ArgumentException($"{type} public url not found", nameof(type));
        dataProviderEndpoint.PublicUrl = publicUrl;
        context.AddOrUpdate(dataProviderEndpoint);

        // Returns true when the save reports one or more affected rows.
        return await context.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<IDictionary<int, string>> GetAllPublicUrlsByType(DataProviderType type, CancellationToken cancellationToken = default)
    {
        using var context = _dbContextFactory.CreateContext();
        var dataProviderEndpointQuery = context.GetQuery<DataProviderEndpoint>()
            .Where(x => x.DataProviderTypeId == type);
        // Keys the map by service instance id; because the primary key includes the type, each
        // instance appears only once, so two instances with this type give a two-entry map.
        return await dataProviderEndpointQuery
            .ToDictionaryAsync(
                d => d.ServiceInstanceId,
                d => d.PublicUrl,
                cancellationToken);
    }

    public async Task<IDictionary<DataProviderType, string>> GetAllPublicUrls(CancellationToken cancellationToken = default)
    {
        // If there is no primary server there is nothing to look up, so an empty map is returned
        // instead of an error.
        var primaryServiceInstanceId = await GetPrimaryServiceInstanceId();
        if (!primaryServiceInstanceId.HasValue)
        {
            return new Dictionary<DataProviderType, string>();
        }
        return await GetAllPublicUrlsByServiceInstanceId(primaryServiceInstanceId.Value, cancellationToken);
    }

    public async Task<IDictionary<DataProviderType, string>> GetAllPublicUrlsByServiceInstanceId(int serviceInstanceId, CancellationToken cancellationToken = default)
    {
        using var context = _dbContextFactory.CreateContext();
        var dataProviderEndpointQuery = context.GetQuery<DataProviderEndpoint>()
            .Where(x => x.ServiceInstanceId == serviceInstanceId);
        // Keys the map by provider type, which is unique within one instance under the composite
        // key.
        return await dataProviderEndpointQuery
            .ToDictionaryAsync(
                d => d.DataProviderTypeId,
                d => d.PublicUrl,
                cancellationToken);
    }

    public async Task<string?> GetPublicUrl(DataProviderType type, CancellationToken cancellationToken = default)
    {
        using var context = _dbContextFactory.CreateContext();
        var primaryServiceInstanceId = await GetPrimaryServiceInstanceId();
        if (!primaryServiceInstanceId.HasValue)
        {
            // No primary server gives null, but a primary server with no endpoint of this type
            // throws below.
            return null;
        }
        var dataProviderEndpointQuery = context.GetQuery<DataProviderEndpoint>()
            .Where(x => x.ServiceInstanceId == primaryServiceInstanceId && x.DataProviderTypeId == type);

        var dataProviderEndpoint = await dataProviderEndpointQuery.SingleOrDefaultAsync(cancellationToken)
            ?? throw new ArgumentException($"{type} public url not found", nameof(type));
        return dataProviderEndpoint.PublicUrl;
    }

    /// <summary>
    /// Returns the id of the first server flagged IsPrimary, or null if none is flagged; no
    /// cancellation token is passed to GetServers.
    /// </summary>
    private async Task<int?> GetPrimaryServiceInstanceId()
    {
        var serverInstance = (await _serviceInstanceRepository.GetServers()).FirstOrDefault(x => x.IsPrimary);
        return serverInstance?.Id;
    }
}
