/*
 * Scheduled job that commits DeviceAnalysisDb.Dw through the batch provider and then starts either
 * the sync run or the full batch cook, chosen by the Mode of the injected
 * BatchDataProcessingModel.
 */
using System;
using FluentScheduler;
using log4net;
using Dratavo.Insight.DeviceAnalysis.Api.Models;
using Dratavo.Insight.DeviceAnalysis.Core.Providers;

namespace Dratavo.Insight.DeviceAnalysis.Api.ScheduledJobs
{
    public class InitiateDataProcessingTask : IJob
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(InitiateDataProcessingTask));
        private readonly BatchDataProcessingModel batchDataProcessingModel;

        /// <summary>
        /// Neither argument is null-checked. A null model fails on the first log line of Execute,
        /// which is outside the try block, so the task's own handler does not log that failure.
        /// </summary>
        public InitiateDataProcessingTask(IBatchImportDataProvider dataProvider, BatchDataProcessingModel batchDataProcessingModel)
        {
            DataProvider = dataProvider;
            this.batchDataProcessingModel = batchDataProcessingModel;
        }

        private IBatchImportDataProvider DataProvider { get; }

        public void Execute()
        {
            Log.InfoFormat("{0} starting in {1} mode", nameof(InitiateDataProcessingTask), batchDataProcessingModel.Mode);

            try
            {
                // The commit runs before either branch, so both modes start only after it returns.
                DataProvider.Commit(DeviceAnalysisDb.Dw);

                // Any mode other than DataSync runs ExecuteBatchCookAll.
                if (batchDataProcessingModel.Mode == BatchDataProcessingMode.DataSync)
                {
                    DataProvider.ExecuteSyncMc();
                }
                else
                {
                    DataProvider.ExecuteBatchCookAll();
                }
            }
            catch (Exception exception)
            {
                Log.Error(nameof(InitiateDataProcessingTask) + " execution failed", exception);
                // The exception is rethrown after logging, so the success message is written only
                // when no exception occurred.
                throw;
            }

            Log.InfoFormat("{0} executed successfully", nameof(InitiateDataProcessingTask));
        }
    }
}
