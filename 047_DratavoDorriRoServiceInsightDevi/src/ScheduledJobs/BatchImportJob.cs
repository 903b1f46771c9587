/*
 * Thin wrapper over IBatchImportDataProvider: GetLastJobRunResult returns the provider's batch
 * result and RunDataSync calls its ExecuteSyncMc, adding no logic of its own.
 */
using System;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Providers;
using Dratavo.DorriRo.Service.Contracts.Insight;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.ScheduledJobs
{
    public class BatchImportJob
    {
        private IBatchImportDataProvider DataProvider { get; }

        public BatchImportJob(IBatchImportDataProvider dataProvider)
        {
            // A null provider throws ArgumentNullException.
            DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
        }

        internal BatchImportJobResultModel GetLastJobRunResult()
        {
            return DataProvider.GetBatchResult();
        }

        internal void RunDataSync()
        {
            DataProvider.ExecuteSyncMc();
        }
    }
}
