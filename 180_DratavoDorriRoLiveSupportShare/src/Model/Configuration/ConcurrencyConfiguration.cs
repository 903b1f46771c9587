namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration
{
    /// <summary>
    /// Wrapper for concurrency settings.
    /// </summary>
    public class ConcurrencyConfiguration
    {
        //At the moment, we only have BatchExecution Config.
        public BatchExecutionConfiguration BatchExecutionConfig { get; set; }
    }
}
