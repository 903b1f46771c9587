namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Pipeline;

/// <summary>
/// pipeline combines steps and executes them for an input.
/// </summary>
public interface IPipeline<in TInput>
{
    /// <summary>
    /// Flag by which the pipeline will be instructed to ignore errors and continue processing.
    /// </summary>
    bool ContinueOnError { get; }

    /// <summary>
    /// executes the pipeline and returns true if it successfully finished or false if it has encountered an error in any of its steps
    /// </summary>
    /// <param name="input">message object</param>
    Task<bool> Execute(TInput input, CancellationToken cancellationToken);
}
