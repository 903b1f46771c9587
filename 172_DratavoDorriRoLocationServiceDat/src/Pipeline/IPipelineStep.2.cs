/*
 * One internal step contract: Process takes an input and returns a bool asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Pipeline;

internal interface IPipelineStep<in TInput>
{
    Task<bool> Process(TInput input, CancellationToken cancellationToken);
}
