/*
 * Reads and writes schema version rows, creating and disposing a fresh context for each call.
 * GetDbVersion reports the most recently applied script whose name starts with "Migrations".
 * AddStartMarker inserts a "ServiceStarted" row stamped with UTC time. RemoveStartMarker deletes
 * every row with that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;

namespace Dratavo.DorriRo.LocationService.Database.Access.DbVersions;

internal class SchemaVersionRepository : ISchemaVersionRepository
{
    private readonly IDbContextFactory _dbContextFactory;

    public SchemaVersionRepository(IDbContextFactory dbContextFactory)
    {
        _dbContextFactory = dbContextFactory;
    }

    public async Task<string> GetDbVersion(CancellationToken cancellationToken = default)
    {
        using var context = _dbContextFactory.CreateContext();

        // The newest Applied time wins among the matching rows; FirstAsync throws
        // InvalidOperationException when no script name starts with "Migrations".
        var version = await context.ExecuteQueryAsync<SchemaVersion, SchemaVersion>(q =>
            q.OrderByDescending(v => v.Applied)
             .FirstAsync(v => v.ScriptName.StartsWith("Migrations"), cancellationToken));

        return version.ScriptName;
    }

    public async Task RemoveStartMarker(CancellationToken cancellationToken = default)
    {
        using var context = _dbContextFactory.CreateContext();

        // There can be multiple 'ServiceStarted' markers from partial migrations, so we need to delete all of them.
        var startMarkers = await context.ExecuteQueryAsync<SchemaVersion, List<SchemaVersion>>(q =>
                                                                                                   q.Where(v => v.ScriptName == "ServiceStarted")
                                                                                                    .ToListAsync(cancellationToken));
        // Deletions are only tracked here and written together by the single SaveChangesAsync
        // below. When no markers exist, nothing is deleted.
        foreach (var recurrentScript in startMarkers)
        {
            context.Delete(recurrentScript);
        }

        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task AddStartMarker(CancellationToken cancellationToken = default)
    {
        using var context = _dbContextFactory.CreateContext();
        // Applied uses UTC, so these markers sort consistently with each other when GetDbVersion
        // orders by time.
        context.AddOrUpdate(new SchemaVersion { ScriptName = "ServiceStarted", Applied = DateTime.UtcNow });
        await context.SaveChangesAsync(cancellationToken);
    }
}
