namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Dratavo.DorriRo.Framework.RestApi.IO;

    /// <summary>
    /// The usage reports are the zip files in the "UsageReports" folder beside the program; the last
    /// report time is the newest report's write time.
    /// </summary>
    public class DefaultUsageStatisticsReportProvider : IUsageStatisticsReportProvider
    {
        private readonly string installationId;
        private readonly IDirectory directory;
        private readonly string reportFolder = Path.Combine(AppContext.BaseDirectory, "UsageReports");

        public DefaultUsageStatisticsReportProvider(string installationId, IDirectory directory)
        {
            this.installationId = installationId;
            this.directory = directory ?? throw new ArgumentNullException(nameof(directory));
        }

        public DateTime GetLastReportTime()
        {
            var reports = GetZippedLogFileName().ToList();
            return reports.Count == 0 ? DateTime.MinValue : reports.Max(File.GetLastWriteTimeUtc);
        }

        public IEnumerable<string> GetZippedLogFileName()
        {
            return Directory.Exists(reportFolder)
                ? directory.EnumerateFiles(reportFolder).Where(f => f.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                : Enumerable.Empty<string>();
        }

        public string GetInstallationId() => installationId;
    }
}
