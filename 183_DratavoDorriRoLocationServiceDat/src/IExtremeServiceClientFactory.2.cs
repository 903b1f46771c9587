namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client;

using System.Threading;
using System.Threading.Tasks;
using Abstractions;
using Framework.Contracts.DataProviders;

/// <summary>
///     An interface for creating Extreme service clients.
/// </summary>
public interface IExtremeServiceClientFactory
{
    /// <summary>
    ///     Creates an <see cref="IExtremeServiceClient" /> async.
    /// </summary>
    /// <param name="dataProvider">The requesting data provider.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>
    ///     Returns an instance implementing <see cref="IExtremeServiceClient" />.
    /// </returns>
    Task<IExtremeServiceClient> CreateClient(DataProvider dataProvider, CancellationToken cancellationToken);

    /// <summary>
    ///     Tests an <see cref="IExtremeServiceClient" /> async.
    /// </summary>
    /// <param name="dataProvider">The requesting data provider.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>
    ///     Returns a task.  The task result contains the connection test result.
    /// </returns>
    Task<bool> TestClientConnection(DataProvider dataProvider, CancellationToken cancellationToken);
}
