/*
 * Turns Insert into an upsert keyed by PackageName, so each package name keeps a single row that
 * later inserts overwrite.
 */
using Application.Abstractions;
using Domain.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Infrastructure.Database.Repositories;

public sealed class LastAppStorageRepository(
    DorriRoDbContext context
) : GenericRepository<LastAppStorageEntity>(context)
{
    private readonly DorriRoDbContext _context = context;

    public override async Task<int> Insert(LastAppStorageEntity entity, CancellationToken token = default)
    {
        // The lookup is tracked, which the later Entry and SetValues calls need to update this
        // row.
        var existing = await _context.LastAppStorageEntities
            .FirstOrDefaultAsync(x => x.PackageName == entity.PackageName, token);
        if (existing is null)
        {
            _context.LastAppStorageEntities.Add(entity);
            return await _context.SaveChangesAsync(token);
        }

        var entry = _context.Entry(existing);
        // Copies the incoming values but keeps the stored Id and CreatedAt, so the row keeps its
        // identity and first creation time.
        var updated = entity with
        {
            Id = existing.Id,
            CreatedAt = existing.CreatedAt,
        };
        // Properties whose values differ are marked modified and written on save.
        entry.CurrentValues.SetValues(updated);
        return await _context.SaveChangesAsync(token);
    }
}
