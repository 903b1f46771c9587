namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models
{
    /// <summary>
    /// Request body for batch processing; the parameterless constructor makes FullImport the
    /// default mode when the body omits it.
    /// </summary>
    public class BatchDataProcessingModel
    {
        public BatchDataProcessingModel() : this(BatchDataProcessingMode.FullImport)
        {
        }
        /// <summary>
        /// Used when the caller chooses the mode explicitly.
        /// </summary>
        public BatchDataProcessingModel(BatchDataProcessingMode mode)
        {
            Mode = mode;
        }

        /// <summary>
        /// Batch data processing mode.
        /// By default, full import mode.
        /// </summary>
        public BatchDataProcessingMode Mode { get; set; }
    }
}
