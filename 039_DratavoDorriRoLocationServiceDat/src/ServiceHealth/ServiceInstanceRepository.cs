/*
 * Reads and changes service instance rows, and each operation creates and disposes its own
 * context. A status update also makes the instance primary while no row is marked primary.
 * MakeServiceInstancePrimary throws once any primary exists, so a primary can be assigned but
 * never moved. History reads run temporal queries and project the period columns into
 * ServiceInstanceHistory.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;

namespace Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;

internal partial class ServiceInstanceRepository : IServiceInstanceRepository
{
    private readonly IDbContextFactory _dbContextFactory;

    public ServiceInstanceRepository(IDbContextFactory dbContextFactory)
    {
        _dbContextFactory = dbContextFactory;
    }

    public async Task UpdateStatus(int serverId, bool isOnline, int updateFrequency, CancellationToken cancellationToken = default)
    {
        using var context = _dbContextFactory.CreateContext();

        var serverInstance = await context.ExecuteQueryAsync<ServiceInstance, ServiceInstance?>(x => x.SingleOrDefaultAsync(y => y.Id == serverId, cancellationToken: cancellationToken));
        // An unknown id throws KeyNotFoundException before any field is changed.
        _ = serverInstance ?? throw new KeyNotFoundException($"server Instance with serverId {serverId} not found");

        // This count query is started here but awaited only after the property assignments below.
        var primaryServerExists = context.ExecuteQueryAsync<ServiceInstance, int>(x => x.CountAsync(y => y.IsPrimary, cancellationToken: cancellationToken));

        serverInstance.IsOnline = isOnline;
        serverInstance.UpdatedDateTimeUtc = DateTime.UtcNow;
        serverInstance.UpdateFrequency = updateFrequency;

        // A count of 0 makes this instance primary. A count of 1 or more leaves IsPrimary as it
        // was, so this method never clears an existing primary.
        var primaryExists = (await primaryServerExists) > 0;
        if (!primaryExists)
        {
            serverInstance.IsPrimary = true;
        }

        context.AddOrUpdate(serverInstance);
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task UpdateDnses(int serverId, IList<ServiceInstanceDns> dnses, CancellationToken cancellationToken = default)
    {
        using var context = _dbContextFactory.CreateContext();

        var serviceInstance = await context.ExecuteQueryAsync<ServiceInstance, ServiceInstance?>(x => x.Include(y => y.Dnses).FirstOrDefaultAsync(y => y.Id == serverId, cancellationToken));
        _ = serviceInstance ?? throw new KeyNotFoundException($"server Instance with serverId {serverId} not found");

        // The existing DNS rows are deleted and the collection emptied before the new entries are
        // added. The supplied list therefore replaces the old entries instead of being merged with
        // them, and an empty list removes them all.
        context.DeleteRange(serviceInstance.Dnses.ToList());
        serviceInstance.Dnses.Clear();

        foreach (var dns in dnses)
        {
            serviceInstance.Dnses.Add(dns);
        }

        context.AddOrUpdate(serviceInstance);
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task<IList<ServiceInstance>> GetServers()
    {
        using var context = _dbContextFactory.CreateContext();

        // Dnses is included so the returned instances keep their DNS entries after the context is
        // disposed.
        return await context.ExecuteQueryAsync<ServiceInstance, List<ServiceInstance>>(x => x.Include(y => y.Dnses).ToListAsync());
    }

    public async Task<IList<ServiceInstanceHistory>> GetHistory(DateTime from, DateTime to, CancellationToken cancellationToken = default)
    {
        using var context = _dbContextFactory.CreateContext();
        // Runs the temporal query bounded by from and to, and projects each matched row through
        // HistoryQuery into a history entry with its ValidFrom and ValidTo.
        return await context.ExecuteTemporalQueryAsync<ServiceInstance, List<ServiceInstanceHistory>>(q => HistoryQuery(q).ToListAsync(cancellationToken), from, to);
    }

    public async Task<ServiceInstanceHistory?> GetHistory(Guid locationId, DateTime at, CancellationToken cancellationToken = default)
    {
        using var context = _dbContextFactory.CreateContext();
        // Returns the first projected row of the temporal query at the given moment, or null when
        // no row matches.
        return await context.ExecuteTemporalQueryAsync<ServiceInstance, ServiceInstanceHistory>(q => HistoryQuery(q).FirstOrDefaultAsync(cancellationToken), at);
    }

    public async Task MakeServiceInstancePrimary(int serverId, CancellationToken token)
    {
        using var context = _dbContextFactory.CreateContext();

        var instanceToMakePrimary = await context.ExecuteQueryAsync<ServiceInstance, ServiceInstance?>(x => x.SingleOrDefaultAsync(y => y.Id == serverId, cancellationToken: token));

        if (instanceToMakePrimary is null)
        {
            throw new KeyNotFoundException($"server Instance with serverId {serverId} not found");
        }

        // Any existing primary, including this same instance, makes the call throw. IsPrimary is
        // set only when the count is zero.
        var primaryExists = await context.ExecuteQueryAsync<ServiceInstance, int>(x => x.CountAsync(y => y.IsPrimary, cancellationToken: token)) > 0;
        if (primaryExists)
        {
            throw new InvalidOperationException("The Location Service must have exactly one primary instance. Changing primary is not supported.");
        }

        instanceToMakePrimary.IsPrimary = true;
        context.AddOrUpdate(instanceToMakePrimary);
        await context.SaveChangesAsync(token);
    }

    /// <summary>
    /// Projects each row with its period columns, which are shadow properties of the temporal table.
    /// </summary>
    private static IQueryable<ServiceInstanceHistory> HistoryQuery(IQueryable<ServiceInstance> query) =>
        query.Select(s => new ServiceInstanceHistory
        {
            Id = s.Id,
            IsOnline = s.IsOnline,
            IsPrimary = s.IsPrimary,
            UpdateFrequency = s.UpdateFrequency,
            UpdatedDateTimeUtc = s.UpdatedDateTimeUtc,
            ValidFrom = EF.Property<DateTime>(s, "ValidFrom"),
            ValidTo = EF.Property<DateTime>(s, "ValidTo")
        });
}
