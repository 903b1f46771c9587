/*
 * Scheduled job that commits imported data for all device analysis databases through the batch
 * import data provider, then starts one of two processing runs, chosen by the mode of the injected
 * BatchDataProcessingModel. Any exception from either step is logged and rethrown, so the success
 * message is written only when both steps finish.
 */
using FluentScheduler;

using log4net;

using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Providers;

using System;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.ScheduledJobs
{
    /// <summary>
    /// Implements a scheduled task that initiates the processing of imported data.
    /// </summary>
    public class InitiateDataProcessingTask : IJob
    {
        private readonly BatchDataProcessingModel batchDataProcessingModel;
        private static readonly ILog Log = LogManager.GetLogger(typeof(InitiateDataProcessingTask));
        private IBatchImportDataProvider DataProvider { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InitiateDataProcessingTask"/> class.
        /// </summary>
        /// <param name="dataProvider"></param>
        /// <param name="batchDataProcessingModel"></param>
        public InitiateDataProcessingTask(IBatchImportDataProvider dataProvider, BatchDataProcessingModel batchDataProcessingModel)
        {
            DataProvider = dataProvider;
            this.batchDataProcessingModel = batchDataProcessingModel;
        }

        /// <inheritdoc/>
        public void Execute()
        {
            Log.InfoFormat("{0} starting in {1} mode", nameof(InitiateDataProcessingTask), batchDataProcessingModel.Mode);
            try
            {
                // The commit runs first in both modes, so neither processing call starts unless
                // this call returns without throwing.
                DataProvider.Commit(DeviceAnalysisDb.All);
                // DataSync mode runs the MC sync; every other mode value falls through to the full
                // batch cook.
                if (batchDataProcessingModel.Mode == BatchDataProcessingMode.DataSync)
                {
                    DataProvider.ExecuteSyncMc();
                }
                else
                {
                    DataProvider.ExecuteBatchCookAll();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(InitiateDataProcessingTask)} execution failed", ex);
                // Rethrowing after logging keeps the failure visible to the caller instead of
                // letting the run end as if it had succeeded.
                throw;
            }

            Log.InfoFormat("{0} executed successfully", nameof(InitiateDataProcessingTask));
        }
    }
}
