using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.CommConnections.XvaServer.Database;

/// <summary>
/// Provides data access methods for <see cref="XvaInstanceData"/> instances.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
public interface IXvaInstanceDataProvider
{
    /// <summary>
    /// Gets all xva instance from the database.
    /// </summary>
    /// <returns>A sequence of the <see cref="XvaInstanceData"/> records.</returns>
    ICollection<XvaInstanceData> GetAll();

    /// <summary>
    /// Gets all xva instance from the database.
    /// </summary>
    /// <param name="cancellationToken">A cancellation token that will be used to cancel any executing operation.</param>
    /// <returns>A sequence of the <see cref="XvaInstanceData"/> records.</returns>
    Task<IEnumerable<XvaInstanceData>> GetAllAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Gets a xva instance from the data with the specified identifier.
    /// </summary>
    /// <param name="id">The identifier of the record to retrieve.</param>
    /// <returns>The xva instance record with the given identifier.</returns>
    XvaInstanceData Get(int? id);

    /// <summary>
    /// Gets a xva instance from the data with the specified identifier.
    /// </summary>
    /// <param name="id">The identifier of the record to retrieve.</param>
    /// <param name="cancellationToken">A cancellation token that will be used to cancel any executing operation.</param>
    /// <returns>The xva instance record with the given identifier.</returns>
    Task<XvaInstanceData> GetAsync(int? id, CancellationToken cancellationToken);

    /// <summary>
    /// Inserts a new xva instance record into the data source.
    /// </summary>
    /// <param name="value">The record to add.</param>
    void Insert(XvaInstanceData value);

    /// <summary>
    /// Inserts a new xva instance record into the data source.
    /// </summary>
    /// <param name="value">The record to add.</param>
    /// <param name="cancellationToken">A cancellation token that will be used to cancel any executing operation.</param>
    Task<int> InsertAsync(XvaInstanceData value, CancellationToken cancellationToken);

    /// <summary>
    /// Updates an existing xva instance record in the data source.
    /// </summary>
    /// <param name="value">The record to update.</param>
    /// <param name="ignoreColumns">List of columns to ignore during update.</param>
    void Update(XvaInstanceData value, XvaInstanceDataColumns ignoreColumns);

    /// <summary>
    /// Updates an existing xva instance record in the data source.
    /// </summary>
    /// <param name="value">The record to update.</param>
    /// <param name="ignoreColumns">List of columns to ignore during update.</param>
    /// <param name="cancellationToken">A cancellation token that will be used to cancel any executing operation.</param>
    Task<int> UpdateAsync(XvaInstanceData value, XvaInstanceDataColumns ignoreColumns, CancellationToken cancellationToken);

    /// <summary>
    /// Deletes the xva instance record with the given identifier from the data source.
    /// </summary>
    /// <param name="id">The identifier of the record to delete.</param>
    void Delete(int? id);

    /// <summary>
    /// Deletes the xva instance record with the given identifier from the data source.
    /// </summary>
    /// <param name="id">The identifier of the record to delete.</param>
    /// <param name="cancellationToken">A cancellation token that will be used to cancel any executing operation.</param>
    Task<int> DeleteAsync(int? id, CancellationToken cancellationToken);

    /// <summary>
    /// Gets a xva instance from the data with the specified componentId.
    /// </summary>
    /// <param name="componentId">The identifier of the record to retrieve.</param>
    /// <returns>The xva instance record with the given identifier.</returns>
    XvaInstanceData GetByComponentId(string componentId);

    /// <summary>
    /// Gets a xva instance from the data with the specified componentId.
    /// </summary>
    /// <param name="componentId">The identifier of the record to retrieve.</param>
    /// <param name="cancellationToken">A cancellation token that will be used to cancel any executing operation.</param>
    /// <returns>The xva instance record with the given identifier.</returns>
    Task<XvaInstanceData> GetByComponentIdAsync(Guid componentId, CancellationToken cancellationToken);

    void ClearRunningStatus();

    Task ClearRunningStatusAsync(CancellationToken cancellationToken);
}

/// <summary>
/// Enumeration of columns that can be ignored when updating the xva instance data record..
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
[System.Flags]
public enum XvaInstanceDataColumns : long
{
    All = -1,
    None = 0,
    Id = 1 << 0,
    ComponentId = 1 << 1,
    HostName = 1 << 2,
    IsRunning = 1 << 3,
    AppVersion = 1 << 4,
    Fqdn = 1 << 5,
}
