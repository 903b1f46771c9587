using System.Data;

namespace Dratavo.DorriRo.LocationService.Database.Access.RawData;

/// <summary>
/// Wrapper for bulkCopy to be able to mock this for unit tests.
/// </summary>
internal interface IBulkCopyWrapper
{
    /// <summary>
    /// Writes the table to the server.
    /// </summary>
    /// <param name="table">The DataTable to write.</param>
    /// <param name="token">The cancellation token.</param>
    Task WriteToServer(DataTable table, CancellationToken token);
}
