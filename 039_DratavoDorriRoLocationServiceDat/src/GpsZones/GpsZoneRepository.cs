/*
 * Reads and writes GPS zones through a fresh database context per call, created by the injected
 * factory and disposed when the method returns. Create and Update run the injected validator
 * before touching the database. Create inserts through AddOrUpdate, Update copies selected fields
 * onto the stored row, and Delete removes a row by id.
 */
using FluentValidation;

using Microsoft.EntityFrameworkCore;

using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.GpsZones;

namespace Dratavo.DorriRo.LocationService.Database.Access.GpsZones;

internal sealed class GpsZoneRepository(IDbContextFactory dbContextFactory, IValidator<GpsZone> validator) : IGpsZoneRepository
{
    private readonly IDbContextFactory _dbContextFactory = dbContextFactory;
    private readonly IValidator<GpsZone> _validator = validator;

    public async Task<GpsZone?> GetById(Guid gpsZoneId, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();

        return await context.Get<GpsZone>(gpsZoneId);
    }

    public async Task<IList<GpsZone>> GetAll(CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();
        return await context.ExecuteQueryAsync<GpsZone, List<GpsZone>>(q => q.ToListAsync(token));
    }

    public async Task<IList<GpsZoneBasic>> GetAllBasic(CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();
        // The projection leaves out Points and ModifiedDate, so EF Core selects only the listed
        // columns instead of loading whole entities.
        return await context.GetQuery<GpsZone>()
            .Select(item => new GpsZoneBasic
            {
                Id = item.Id,
                Name = item.Name,
                Area = item.Area,
                Color = item.Color,
                McInstanceId = item.McInstanceId,
                CreatedBy = item.CreatedBy,
                CreatedDate = item.CreatedDate,
                ModifiedBy = item.ModifiedBy,
                ValidFrom = item.ValidFrom
            })
            .ToListAsync(token);
    }

    public async Task<Guid> Create(GpsZone gpsZone, CancellationToken token = default)
    {
        await _validator.ValidateAndThrowAsync(gpsZone, token);

        using var context = _dbContextFactory.CreateContext();
        // CreatedDate is taken from the caller-supplied ModifiedDate, so a new zone starts with
        // both dates equal.
        gpsZone.CreatedDate = gpsZone.ModifiedDate;

        context.AddOrUpdate(gpsZone);
        await context.SaveChangesAsync(token);

        return gpsZone.Id;
    }

    public async Task<bool> Update(GpsZone gpsZone, CancellationToken token = default)
    {
        await _validator.ValidateForUpdateAsync(gpsZone, token);

        using var context = _dbContextFactory.CreateContext();
        // A missing zone raises DbUpdateConcurrencyException rather than returning false, so
        // callers handle an absent row the same way as a concurrency conflict.
        var zone = await context.Get<GpsZone>(gpsZone.Id) ?? throw new DbUpdateConcurrencyException($"GPS Zone with Id = {gpsZone.Id} is not found");
        zone.Name = gpsZone.Name;
        zone.McInstanceId = gpsZone.McInstanceId;
        zone.Color = gpsZone.Color;
        zone.Points = gpsZone.Points;
        zone.Area = gpsZone.Area;
        // A null ModifiedBy in the input keeps the stored value instead of clearing it.
        zone.ModifiedBy = gpsZone.ModifiedBy ?? zone.ModifiedBy;
        // ValidFrom is stamped with the current UTC time on every update and is not taken from the
        // input.
        zone.ValidFrom = DateTime.UtcNow;
        var actualOperation = await context.SaveChangesAsync(token);

        // True when the save wrote at least one row.
        return 0 < actualOperation;
    }

    public async Task<bool> Delete(Guid id, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();
        var zone = await context.Get<GpsZone>(id);

        // Returns false for an unknown id. Otherwise it returns true only when SaveChangesAsync
        // reports exactly one affected row.
        if (zone == null)
        {
            return false;
        }

        context.Delete(zone);

        return (await context.SaveChangesAsync(token)) == 1;
    }
}
