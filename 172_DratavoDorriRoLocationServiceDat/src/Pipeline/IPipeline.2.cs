/*
 * Execute runs one input and returns a bool outcome; implementers also expose ContinueOnError.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Pipeline;

public interface IPipeline<in TInput>
{
    bool ContinueOnError { get; }

    Task<bool> Execute(TInput input, CancellationToken cancellationToken);
}
