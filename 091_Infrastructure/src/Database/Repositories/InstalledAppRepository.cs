/*
 * Turns Insert into an upsert keyed by ExecutablePath, so saving an app whose path is already
 * stored updates that row instead of adding another.
 */
using Application.Abstractions;
using Domain.Abstractions;
using Domain.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Infrastructure.Database.Repositories;

public sealed class InstalledAppRepository(
    DorriRoDbContext context
) : GenericRepository<InstalledAppEntity>(context)
{
    private readonly DorriRoDbContext _context = context;

    public override async Task<int> Insert(InstalledAppEntity entity, CancellationToken token = default)
    {
        // Without AsNoTracking the found row stays tracked, which Entry and SetValues need to
        // update it.
        var existing = await _context.InstalledAppEntities
            .FirstOrDefaultAsync(x => x.ExecutablePath == entity.ExecutablePath, token);
        if (existing is null)
        {
            _context.InstalledAppEntities.Add(entity);
            return await _context.SaveChangesAsync(token);
        }

        var entry = _context.Entry(existing);
        // The incoming record supplies all values except Id and CreatedAt, which stay as first
        // stored.
        var updated = entity with
        {
            Id = existing.Id,
            CreatedAt = existing.CreatedAt,
        };
        // Only properties whose values differ are marked modified before saving.
        entry.CurrentValues.SetValues(updated);
        return await _context.SaveChangesAsync(token);
    }
}
