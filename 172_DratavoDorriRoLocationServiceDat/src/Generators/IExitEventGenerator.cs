using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;

/// <summary>
/// Raises exit events for positions that are no longer current, either across all locations or for
/// the given location ids.
/// </summary>
public interface IExitEventGenerator
{

    /// <summary>
    /// Generate exit events for all locations
    /// </summary>
    /// <param name="positionInvalidationTimeoutSeconds">Timeout after which a position is considered invalid</param>
    /// <param name="cancellationToken"></param>
    Task GenerateAllExitEvents(int positionInvalidationTimeoutSeconds, CancellationToken cancellationToken);

    /// <summary>
    /// Generate exit events for specific locations
    /// </summary>
    /// <param name="locationIds">Ids of the locations</param>
    /// <param name="cancellationToken"></param>
    Task GenerateLocationExitEvents(Guid[] locationIds, CancellationToken cancellationToken);
}
