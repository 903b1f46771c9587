namespace Dratavo.DorriRo.Framework.RestApi.Handler
{
    using System;
    using Dratavo.DorriRo.Framework.RestApi.Providers;

    /// <summary>
    /// Reports usage once a day: the next report falls one interval after the last one.
    /// </summary>
    public class DefaultUsageReportHandler : IUsageReportHandler
    {
        private const int ReportIntervalInHours = 24;
        private readonly IUsageStatisticsReportProvider reportProvider;

        public DefaultUsageReportHandler(IUsageStatisticsReportProvider reportProvider)
        {
            this.reportProvider = reportProvider ?? throw new ArgumentNullException(nameof(reportProvider));
        }

        public int GetReportInteval() => ReportIntervalInHours;

        public DateTime GetNextReportTime()
        {
            var last = reportProvider.GetLastReportTime();
            return last == DateTime.MinValue ? DateTime.UtcNow : last.AddHours(ReportIntervalInHours);
        }
    }
}
