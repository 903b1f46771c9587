using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Dratavo.DorriRo.LocationService.Database.Access.Framework;

/// <summary>
/// Represents a context to perform the database operations.
/// </summary>
internal interface IDbContext : IDisposable
{
    /// <summary>
    /// Execute a query operation.
    /// </summary>
    /// <typeparam name="TEntity">Entity type.</typeparam>
    /// <typeparam name="TResult">Result type.</typeparam>
    /// <param name="queryBuilder">Query operation.</param>
    Task<TResult> ExecuteQueryAsync<TEntity, TResult>(Func<IQueryable<TEntity>, Task<TResult>> queryBuilder)
        where TEntity : class;

    /// <summary>
    /// Execute a temporal query for a period.
    /// </summary>
    /// <typeparam name="TEntity">Entity type.</typeparam>
    /// <typeparam name="TResult">Result type.</typeparam>
    /// <param name="query">Query operation.</param>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    Task<TResult> ExecuteTemporalQueryAsync<TEntity, TResult>(Func<IQueryable<TEntity>, Task<TResult>> query, DateTime from, DateTime to)
        where TEntity : class;

    /// <summary>
    /// Execute a temporal query at.
    /// </summary>
    /// <typeparam name="TEntity">Entity type.</typeparam>
    /// <typeparam name="TResult">Result type.</typeparam>
    /// <param name="query">Query operation.</param>
    /// <param name="at">At point.</param>
    Task<TResult> ExecuteTemporalQueryAsync<TEntity, TResult>(Func<IQueryable<TEntity>, Task<TResult>> query, DateTime at)
        where TEntity : class;

    /// <summary>
    /// Returns an in-memory representation of a filtered and ordered query.
    /// </summary>
    /// <typeparam name="TEntity">Entity type.</typeparam>
    IQueryable<TEntity> GetQuery<TEntity>()
        where TEntity : class;

    /// <summary>
    /// Load an entity subgraph graph supporting lazy loading or not.
    /// </summary>
    /// <typeparam name="TEntity">The entity type.</typeparam>
    /// <typeparam name="TResult">The result type.</typeparam>
    /// <returns>Then entity</returns>
    Task<TResult> LoadEntities<TEntity, TResult>(Func<IQueryable<TEntity>, Task<TResult>> query)
        where TEntity : class;

    /// <summary>
    /// Gets an entity by its Id.
    /// </summary>
    /// <param name="id">The entity Id.</param>
    /// <typeparam name="TEntity">The entity type.</typeparam>
    /// <returns>Then entity</returns>
    ValueTask<TEntity> Get<TEntity>(short id)
        where TEntity : class;

    /// <summary>
    /// Gets an entity by its Id.
    /// </summary>
    /// <param name="id">The entity Id.</param>
    /// <typeparam name="TEntity">The entity type.</typeparam>
    /// <returns>Then entity</returns>
    ValueTask<TEntity> Get<TEntity>(int id)
        where TEntity : class;

    /// <summary>
    /// Gets an entity by its Id.
    /// </summary>
    /// <param name="id">The entity Id.</param>
    /// <typeparam name="TEntity">The entity type.</typeparam>
    /// <returns>Then entity</returns>
    ValueTask<TEntity> Get<TEntity>(Guid id)
        where TEntity : class;

    /// <summary>
    /// Adds or updates a given entity.
    /// </summary>
    /// <typeparam name="TEntity">The entity type.</typeparam>
    void AddOrUpdate<TEntity>(TEntity entity)
        where TEntity : class;

    /// <summary>
    /// Attaches a given entity and marks only the given properties as modified.
    /// </summary>
    /// <typeparam name="TEntity">The entity type.</typeparam>
    void SetValues<TEntity>(TEntity entity, params Expression<Func<TEntity, object?>>[] properties)
        where TEntity : class;

    /// <summary>
    /// Deletes a given entity.
    /// </summary>
    /// <typeparam name="TEntity">The entity type.</typeparam>
    void Delete<TEntity>(TEntity entity)
        where TEntity : class;

    /// <summary>
    /// Deletes a range of given entities.
    /// </summary>
    /// <typeparam name="TEntity">The entity type.</typeparam>
    void DeleteRange<TEntity>(List<TEntity> entities)
        where TEntity : class;

    /// <summary>
    /// Save changes.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
