namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Pipeline;

using Microsoft.Extensions.Logging;

/// <inheritdoc />
internal class OrderedPipeline<TInput> : IPipeline<TInput>
{
    /// <summary>
    /// Steps run in the order this sequence yields them; an empty sequence makes Execute return
    /// true.
    /// </summary>
    private readonly IEnumerable<IPipelineStep<TInput>> _steps;
    private readonly ILogger<OrderedPipeline<TInput>> _logger;

    /// <summary>
    /// Construct the processing pipeline with the specified steps.
    /// </summary>
    public OrderedPipeline(IEnumerable<IPipelineStep<TInput>> steps, ILogger<OrderedPipeline<TInput>> logger)
    {
        _steps = steps;
        _logger = logger;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the pipeline should continue processing
    /// subsequent steps even if an error occurs in a preceding step.
    /// </summary>
    /// <remarks>
    /// When set to <see langword="true"/>, the pipeline will proceed with the next step regardless of failures
    /// in earlier steps. When set to <see langword="false"/>, processing will stop at the first error encountered.
    /// </remarks>
    public bool ContinueOnError { get; internal set; }

    /// <inheritdoc />
    public async Task<bool> Execute(TInput input, CancellationToken cancellationToken)
    {
        foreach (var step in _steps)
        {
            // Checked only between steps, so a step already running is left to observe the token
            // itself.
            if (cancellationToken.IsCancellationRequested)
            {
                _logger.LogWarning("Pipeline execution cancelled at {StepType}.", step.GetType().Name);
                return false;
            }

            try
            {
                // A false result is a deliberate stop, not an error, and is never overridden by
                // ContinueOnError.
                if (!await step.Process(input, cancellationToken))
                {
                    _logger.LogTrace("Pipeline stopped at '{StepType}'", step.GetType().Name);
                    return false;
                }
            }
            catch (Exception e) when (ContinueOnError)
            {
                _logger.LogError(e, "Error in '{StepType}', will continue execution.", step.GetType().Name);
            }
        }

        return true;
    }
}
