namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Pipeline
{
    /// <summary>
    /// step is a piece of easily testable logic that is combined into pipeline.
    /// </summary>
    internal interface IPipelineStep<in TInput>
    {
        /// <summary>
        /// processes an input and returns the result indicating whether the result of pipeline execution is 
        /// considered successful or not.
        /// </summary>
        /// <param name="input">message object</param>
        Task<bool> Process(TInput input, CancellationToken cancellationToken);
    }
}
