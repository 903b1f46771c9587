/*
 * Reads and writes the public URL kept on each data provider type lookup row, keyed by the enum
 * value cast to short. Each method opens its own context from the factory and disposes it on
 * return, so calls share no state beyond the factory. Single-type reads and updates throw
 * KeyNotFoundException when no row matches, while the bulk read maps every row to its URL.
 */
using Microsoft.EntityFrameworkCore;

using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;

/// <summary>
/// A repository class for the data provider type lookup entities.
/// </summary>
internal class DataProviderTypeLookupRepository : IDataProviderTypeLookupRepository
{
    private readonly IDbContextFactory _dbContextFactory;

    public DataProviderTypeLookupRepository(IDbContextFactory dbContextFactory)
    {
        _dbContextFactory = dbContextFactory;
    }

    /// <inheritdoc cref="IDataProviderTypeLookupRepository.UpdatePublicUrl(DataProviderType, string, CancellationToken)" />
    public async Task UpdatePublicUrl(DataProviderType type, string publicUrl, CancellationToken cancellationToken = default)
    {
        using IDbContext context = _dbContextFactory.CreateContext();

        // The enum is cast to short to match the row key, and a null result becomes
        // KeyNotFoundException, so a missing type is never silently skipped.
        DataProviderTypeLookup dataProviderTypeLookup = await context.Get<DataProviderTypeLookup>((short)type)
            ?? throw new KeyNotFoundException($"{type} public url not found");

        dataProviderTypeLookup.PublicUrl = publicUrl;

        // Persists the new URL through the same context that loaded the row, before the using
        // block disposes it.
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <inheritdoc cref="IDataProviderTypeLookupRepository.GetPublicUrl(DataProviderType, CancellationToken)" />
    public async Task<string> GetPublicUrl(DataProviderType type, CancellationToken cancellationToken = default)
    {
        using IDbContext context = _dbContextFactory.CreateContext();

        DataProviderTypeLookup dataProviderTypeLookup = await context.Get<DataProviderTypeLookup>((short)type)
            ?? throw new KeyNotFoundException($"{type} public url not found");

        return dataProviderTypeLookup.PublicUrl;
    }

    /// <inheritdoc cref="IDataProviderTypeLookupRepository.GetAllPublicUrls(CancellationToken)" />
    public async Task<Dictionary<DataProviderType, string>> GetAllPublicUrls(CancellationToken cancellationToken = default)
    {
        using IDbContext context = _dbContextFactory.CreateContext();

        IQueryable<DataProviderTypeLookup> query = context.GetQuery<DataProviderTypeLookup>();

        List<DataProviderTypeLookup> dataProviderTypes = await query.ToListAsync(cancellationToken);

        // Ids are cast back to the enum, so a row with Id 2 becomes key (DataProviderType)2, and
        // ToDictionary throws if two rows share an Id.
        return dataProviderTypes.ToDictionary(d => (DataProviderType)d.Id, d => d.PublicUrl);
    }
}
