/*
 * Provides Entity Framework Core access for any auditable entity type through one shared
 * DbContext. Reads use AsNoTracking, so returned entities are detached and later edits to them are
 * not saved; most filters load the whole table and then filter in memory. Writes return an
 * affected count, where 0 means nothing changed, and Insert is virtual so derived repositories can
 * change its duplicate key.
 */
using Application.Abstractions;
using Application.Features.OI.Cook;
using Domain.Abstractions;
using Domain.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Infrastructure.Database.Repositories;

public class GenericRepository<T>(DorriRoDbContext context) : IGenericRepository<T> where T : BaseAuditableEntity
{
    private readonly DorriRoDbContext _context = context;

    /// <summary>
    /// Inserts a single entity if not already existing.
    /// Equality should be defined in entity via Equals/GetHashCode (recommended).
    /// </summary>
    public virtual async Task<int> Insert(T entity, CancellationToken token = default)
    {
        // The duplicate check is by Id only, so an entity with a new Id but otherwise equal values
        // is still inserted.
        var existing = await _context.Set<T>()
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == entity.Id, token);

        if (existing is not null)
            return 0;

        _context.Set<T>().Add(entity);
        return await _context.SaveChangesAsync(token);
    }

    public async Task<int> DeleteById(Guid id, CancellationToken token = default)
    {
        // FindAsync looks in the context's tracked entities before querying and returns a tracked
        // instance, which Remove needs.
        var entity = await _context.Set<T>().FindAsync(new object[] { id }, token);
        if (entity is null) return 0;

        _context.Set<T>().Remove(entity);
        return await _context.SaveChangesAsync(token);
    }

    /// <summary>
    /// Get single entity by its Id (strongly recommended API shape for generic repo).
    /// </summary>
    public virtual async Task<T?> GetById(Guid id, CancellationToken token = default)
    {
        return await _context.Set<T>()
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id, token);
    }

    public virtual async Task<List<T>> GetAll(CancellationToken token = default)
    {
        return await _context.Set<T>()
            .AsNoTracking()
            .ToListAsync(token);
    }

    public virtual async Task<List<T>> GetByPeriod(TimePeriod period, CancellationToken token = default)
    {
        var items = await _context.Set<T>()
            .AsNoTracking()
            .ToListAsync(token);

        return items.Where(x => x.CreatedAt >= period.StartTime && x.CreatedAt <= period.EndTime).ToList();
    }

    public virtual async Task<List<T>> Find(Expression<Func<T, bool>> predicate, CancellationToken token = default)
    {
        // Compiling turns the expression into a delegate, so the filter runs in memory on every
        // loaded row rather than in SQL.
        var compiled = predicate.Compile();

        // NOTE: This still materializes the set in memory.
        var items = await _context.Set<T>()
            .AsNoTracking()
            .ToListAsync(token);

        return items.Where(x => compiled(x)).ToList();
    }

    public async Task<int> Count(CancellationToken token = default)
    {
        return await _context.Set<T>().AsNoTracking().CountAsync(token);
    }

    public async Task<int> DeleteAll(CancellationToken cancellationToken = default)
    {
        // Issues one DELETE statement in the database without loading rows or going through the
        // change tracker, and returns the number of rows deleted.
        return await _context.Set<T>().ExecuteDeleteAsync(cancellationToken);
    }

    public virtual async Task<T?> GetBeforeOrAt(DateTimeOffset time, CancellationToken token = default)
    {
        var list = await _context.Set<T>()
            .AsNoTracking()
            .ToListAsync(token);

        // Sorted ascending by UpdatedAt, the last match is the newest row not after time: for rows
        // at 10:00, 11:00 and 12:00 and a time of 11:00 this returns the 11:00 row, where
        // GetBefore returns the 10:00 one.
        return list.OrderBy(x => x.UpdatedAt).LastOrDefault(x => x.UpdatedAt <= time);
    }

    public virtual async Task<T?> GetBefore(DateTimeOffset time, CancellationToken token = default)
    {
        var list = await _context.Set<T>()
            .AsNoTracking()
            .ToListAsync(token);

        return list.OrderBy(x => x.UpdatedAt).LastOrDefault(x => x.UpdatedAt < time);
    }

    public async Task<int> DeleteBefore(DateTimeOffset before, CancellationToken cancellationToken = default)
    {
        var all = await GetAll(cancellationToken);
        // Ids are collected in memory and sent back as a Contains filter, so the database deletes
        // only rows created strictly before the cutoff.
        var toDelete = all.Where(x => x.CreatedAt < before).Select(x => x.Id).ToHashSet();
        if (all.Count == 0) return 0;

        return await _context.Set<T>()
            .Where(x => toDelete.Contains(x.Id))
            .ExecuteDeleteAsync(cancellationToken);
    }
}
