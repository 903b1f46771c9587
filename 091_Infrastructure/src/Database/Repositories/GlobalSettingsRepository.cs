/*
 * Turns Insert into an upsert keyed by Name, so an existing setting is updated in place instead of
 * being added again.
 */
using Application.Abstractions;
using Domain.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Infrastructure.Database.Repositories;

public sealed class GlobalSettingsRepository(
    DorriRoDbContext context
) : GenericRepository<GlobalSettingsEntity>(context)
{
    private readonly DorriRoDbContext _context = context;

    public override async Task<int> Insert(
        GlobalSettingsEntity entity,
        CancellationToken token = default)
    {
        // This lookup is tracked, so the context can later write changes to this same row.
        var existing = await _context.GlobalSettingsEntities
            .FirstOrDefaultAsync(x => x.Name == entity.Name, token);

        if (existing is null)
        {
            _context.GlobalSettingsEntities.Add(entity);
            return await _context.SaveChangesAsync(token);
        }

        var entry = _context.Entry(existing);

        // Takes every incoming value but keeps the stored Id and CreatedAt, so the row's identity
        // and creation time survive an update.
        var updated = entity with
        {
            Id = existing.Id,
            CreatedAt = existing.CreatedAt
        };

        // SetValues copies onto the tracked entity and marks only properties whose values differ
        // as modified.
        entry.CurrentValues.SetValues(updated);

        return await _context.SaveChangesAsync(token);
    }
}
