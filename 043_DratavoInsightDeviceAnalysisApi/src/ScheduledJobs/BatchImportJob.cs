/*
 * Thin wrapper that exposes the batch data provider's last batch result and its ExecuteSyncMc run
 * to the rest of the API.
 */
using Dratavo.HelpDesk.Service.Contracts.Insight;
using Dratavo.Insight.DeviceAnalysis.Core.Providers;

namespace Dratavo.Insight.DeviceAnalysis.Api.ScheduledJobs
{
    public class BatchImportJob
    {
        public BatchImportJob(IBatchImportDataProvider dataProvider)
        {
            // A null provider throws ArgumentNullException at construction.
            DataProvider = dataProvider ?? throw new System.ArgumentNullException(nameof(dataProvider));
        }

        private IBatchImportDataProvider DataProvider { get; }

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
